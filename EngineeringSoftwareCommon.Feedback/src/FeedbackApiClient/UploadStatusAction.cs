/*
 * Turns count-of-total progress into a whole percentage within a configured start-to-end range and
 * passes it to a callback. Report drops any status equal to the previous one. Inside a WPF
 * application, it queues the callback on the application dispatcher instead of calling it
 * directly.
 */
using System;
using System.Windows;

namespace EngineeringSoftwareCommon.Feedback.FeedbackApiClient
{
    public class UploadStatusAction
    {
        private UploadStatus _previousReport;
        private int _progressEndValue;
        private int _progressStartValue;

        public UploadStatusAction(Action<UploadStatus> action)
        {
            Action = action;
            // The default range covers the whole 0 to 100 scale.
            SetPercentages(0, 100);
        }

        public UploadStatusAction(Action<UploadStatus> action, int progressStartValue, int progressEndValue)
        {
            Action = action;
            SetPercentages(progressStartValue, progressEndValue);
        }

        public Action<UploadStatus> Action { get; set; }

        public int ProgressStartValue => _progressStartValue;

        public int ProgressEndValue => _progressEndValue;

        /// <summary>
        /// Accepts start of 0 or more, end of 100 or less, and start no greater than end; equal
        /// values are allowed and give a constant percentage.
        /// </summary>
        public void SetPercentages(int progressStartValue, int progressEndValue)
        {
            if (progressStartValue < 0)
            {
                throw new ArgumentException("Start percentage value needs to be greater then 0");
            }

            if (progressEndValue > 100)
            {
                throw new ArgumentException("End percentage value has to be smaller than 100");
            }

            if (progressStartValue > progressEndValue)
            {
                throw new ArgumentException("End percentage value has to be greater than start percentage value.");
            }

            _progressStartValue = progressStartValue;
            _progressEndValue = progressEndValue;
        }

        public void Report(long fileCount, long fileAmount, string info)
        {
            var progress = CalculateProgress(fileCount, fileAmount);
            var progressReport = new UploadStatus(progress, info);

            // _previousReport starts null, so the first report is always delivered; a null Action
            // delivers nothing and leaves the previous report unchanged.
            if (Action != null && !progressReport.Equals(_previousReport))
            {
                if (Application.Current != null)
                {
                    // BeginInvoke returns without waiting, so callbacks run later on the UI thread
                    // in queue order.
                    Application.Current.Dispatcher.BeginInvoke(Action, progressReport);
                }
                else
                {
                    Action.Invoke(progressReport);
                }

                _previousReport = progressReport;
            }
        }

        private int CalculateProgress(long count, long totalAmount)
        {
            // Scales count/total into the range and truncates; for example, start 20, end 80 and
            // 50 of 200 give 20 + trunc(0.25 × 60) = 35, and a total of zero or less yields the
            // end value.
            return totalAmount > 0 ? _progressStartValue + int.Parse(Math.Truncate((decimal)count / totalAmount * (_progressEndValue - (decimal)_progressStartValue)).ToString()) : _progressEndValue;
        }
    }
}
