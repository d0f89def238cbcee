/*
 * Represents a progress value with optional text, compared by value so that repeated identical
 * reports can be recognised and dropped.
 */
using System;

namespace EngineeringSoftwareCommon.Feedback.FeedbackApiClient
{
    public class UploadStatus : IEquatable<UploadStatus>
    {
        public UploadStatus(int percentage)
        {
            Percentage = percentage;
        }

        public UploadStatus(int percentage, string info)
        {
            Percentage = percentage;
            Info = info ?? throw new ArgumentNullException(nameof(info));
        }

        public string Info { get; set; }

        public int Percentage { get; set; }

        /// <summary>
        /// A null argument, or one that is not an UploadStatus, compares unequal; Info can be null
        /// through the first constructor, and two null Info values match.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as UploadStatus);
        }

        public bool Equals(UploadStatus other)
        {
            return other != null &&
                   Info == other.Info &&
                   Percentage == other.Percentage;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Info, Percentage);
        }
    }
}
