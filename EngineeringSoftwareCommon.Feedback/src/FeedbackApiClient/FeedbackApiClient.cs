/*
 * Calls the feedback server's API over a shared HttpClient. RequestUploadAsync asks for an upload
 * slot and returns a SAS URI with a blob name. SendFeedbackAsync then submits the texts together
 * with that blob name and the file's length and MD5 hash. Both throw HttpRequestException on a
 * non-success status.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace EngineeringSoftwareCommon.Feedback.FeedbackApiClient
{
    /// <summary>
    /// Client of the feedback server's API.
    /// </summary>
    public class FeedbackApiClient
    {
        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        public FeedbackApiClient(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl;
            _httpClient = httpClient;
        }

        public async Task<SasForFeedbackUploadDto> RequestUploadAsync(CancellationToken cancellationToken)
        {
            // Sends a POST with an empty body; the blob name comes back in the response rather
            // than being chosen here.
            using var response = await _httpClient.PostAsync($"{_baseUrl}/api/Feedback/RequestUpload", null, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<SasForFeedbackUploadDto>(cancellationToken);
        }

        public async Task<bool> SendFeedbackAsync(string feedbackText, string subjectText, string blobName, long fileLength, string md5Hash, string applicationName)
        {
            // The anonymous object is serialized with web defaults, so its property names go out
            // in camel case, e.g. feedbackText.
            using var response = await _httpClient.PostAsJsonAsync($"{_baseUrl}/api/Feedback/SendFeedback", new { feedbackText, subjectText, blobName, fileLength, md5Hash, applicationName });
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<bool>();
        }
    }

    public class SasForFeedbackUploadDto
    {
        public Uri BlobSas { get; set; }
        public string BlobName { get; set; }
    }
}
