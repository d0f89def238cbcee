/*
 * Uploads a zipped feedback package and registers it with the feedback API. SendFeedbackAsync
 * first asks the API for an upload grant and maps it to SasForFeedbackUpload. It then renames the
 * zip to the granted blob name and uploads it to blob storage while reporting progress. Finally it
 * sends the text, the file size and the file's MD5 to the API. The action and the file size are
 * kept in fields for the progress callback, so one instance should run only one send at a time.
 */
using AutoMapper;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using EngineeringSoftwareCommon.ApiClient;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace EngineeringSoftwareCommon.Feedback.FeedbackApiClient
{
    public class FeedbackManager
    {
        private readonly IMapper _mapper;
        private readonly IApiDataProviderFactory<FeedbackApiClient> _apiClient;
        private long _fileSize;
        private UploadStatusAction _action;

        public FeedbackManager(IApiDataProviderFactory<FeedbackApiClient> apiClient, IMapper mapper)
        {
            _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
            _apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
        }

        public async Task SendFeedbackAsync(string feedbackText, string subjectText, string zipPath, string applicationName, UploadStatusAction action, CancellationToken cancellationToken)
        {
            SasForFeedbackUploadDto response = await RequestUploadAsync(cancellationToken);
            // When mapping yields null, nothing is uploaded and only the zip is deleted.
            SasForFeedbackUpload sas = _mapper.Map<SasForFeedbackUpload>(response);

            if (sas != null)
            {
                _action = action;
                // The zip is moved within its own folder to the granted blob name, so zipPath no
                // longer exists afterwards.
                string newPath = Path.Combine(Path.GetDirectoryName(zipPath), sas.BlobName);
                File.Move(zipPath, newPath);
                BlobClient blobClient = new BlobClient(sas.BlobSas);
                // Progress<long> raises its event on the synchronization context that was current
                // when it was constructed, if there was one.
                Progress<long> progressHandler = new Progress<long>();
                progressHandler.ProgressChanged += UploadProgressChanged;

                // The size is stored before the upload so that progress callbacks can turn byte
                // counts into a percentage.
                _fileSize = new FileInfo(newPath).Length;
                blobClient.Upload(newPath, null, null, null, progressHandler, null, default, cancellationToken);

                if (!await SendFeedbackToApi(feedbackText, subjectText, sas.BlobName, _fileSize, GetMd5Hash(newPath), applicationName, cancellationToken))
                {
                    throw new InvalidOperationException("The feedback was not accepted.");
                }

                Console.WriteLine("Done");

                if (File.Exists(newPath))
                {
                    File.Delete(newPath);
                }
            }

            // File.Delete does not throw for a missing file, which is the case after the move
            // above.
            File.Delete(zipPath);
        }

        private static byte[] GetMd5Hash(string filePath)
        {
            using (MD5 md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(filePath))
                {
                    return md5.ComputeHash(stream);
                }
            }
        }

        private async Task<bool> SendFeedbackToApi(string feedbackText, string subjectText, string blobName, long fileLength, byte[] md5Hash, string applicationName, CancellationToken cancellationToken)
        {
            // The hash is sent as uppercase hex without separators; for example, bytes 0xAB 0x0C
            // become "AB0C".
            return await _apiClient.WithProviderAsync(x => x.SendFeedbackAsync(feedbackText, subjectText, blobName, fileLength, BitConverter.ToString(md5Hash).Replace("-", string.Empty), applicationName), cancellationToken);
        }

        private async Task<SasForFeedbackUploadDto> RequestUploadAsync(CancellationToken cancellationToken)
        {
            return await _apiClient.WithProviderAsync(x => x.RequestUploadAsync(cancellationToken), cancellationToken);
        }

        private void UploadProgressChanged(object sender, long bytesUploaded)
        {
            // Passes raw byte counts; UploadStatusAction converts them into its percentage range.
            _action.Report(bytesUploaded, _fileSize, string.Empty);
        }
    }
}
