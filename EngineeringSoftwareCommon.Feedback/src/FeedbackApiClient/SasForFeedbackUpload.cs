/*
 * Describes an upload grant as a blob SAS URI and a blob name; the parameterless constructor
 * leaves both null, while the other constructor rejects null arguments.
 */
using System;

namespace EngineeringSoftwareCommon.Feedback.FeedbackApiClient
{
    public class SasForFeedbackUpload
    {
        public SasForFeedbackUpload(Uri blobSas, string blobName)
        {
            BlobSas = blobSas ?? throw new ArgumentNullException(nameof(blobSas));
            BlobName = blobName ?? throw new ArgumentNullException(nameof(blobName));
        }

        public SasForFeedbackUpload()
        {
        }

        public Uri BlobSas { get; set; }
        public string BlobName { get; set; }
    }
}
