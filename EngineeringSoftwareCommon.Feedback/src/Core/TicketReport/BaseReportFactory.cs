/*
 * Base for report senders. ReportInformationAsync looks up the current user's identity through
 * UserService and, only when one is found, passes it with the feedback and FeedbackManager to the
 * subclass's SendMessageAsync. The static helpers build an HTML fragment from the feedback text
 * and the user details, and prepare a working folder of copied files. CreateDirectory clears both
 * the folder and the zip path, so it belongs before CopyFiles, which adds to that folder.
 * FeedbackManager and UserService must be set before reporting, because both are used without null
 * checks.
 */
using EngineeringSoftwareCommon.Feedback.FeedbackApiClient;
using EngineeringSoftwareCommon.GroupIdentityClient.Service.User;
using EngineeringSoftwareCommon.Wpf.Identity;
using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace EngineeringSoftwareCommon.Feedback.Core.TicketReport
{
    public abstract class BaseReportFactory
    {
        protected string ApplicationName { get; set; }

        protected Configuration Configuration { get; set; }

        protected FeedbackManager FeedbackManager { get; set; }
        protected UserService UserService { get; set; }

        public async Task ReportInformationAsync(string feedbackText, string subjectText, UploadStatusAction reportingAction, CancellationToken cancellationToken)
        {
            // A null identity ends the call without sending anything and without raising an error.
            var userInformation = await UserService.GetIdentityAsync(cancellationToken);

            if (userInformation != null)
            {
                await SendMessageAsync(FeedbackManager, userInformation, feedbackText, subjectText, reportingAction, cancellationToken);
            }
        }

        /// <summary>
        /// Subclasses implement this; it receives the FeedbackManager held here and the resolved,
        /// non-null user information.
        /// </summary>
        protected abstract Task SendMessageAsync(FeedbackManager feedbackManager, UserInformation userInformation, string feedbackText, string subjectText, UploadStatusAction reportingAction, CancellationToken cancellationToken);

        /// <summary>
        /// Wraps the feedback and then the user details in one div, with each part followed by a
        /// newline.
        /// </summary>
        protected static void AppendFeedbackAndUserInformationText(StringBuilder stringBuilder, UserInformation userInformation, string feedbackText)
        {
            stringBuilder.Append("<div>");
            AppendFeedback(stringBuilder, feedbackText);
            stringBuilder.AppendLine();
            AppendUserInformation(stringBuilder, userInformation);
            stringBuilder.AppendLine();
            stringBuilder.Append("</div>");
        }

        protected static void AppendFeedback(StringBuilder stringBuilder, string feedbackText)
        {
            // Only CRLF pairs become <br />, so a lone \n stays as is; feedbackText must not be
            // null, because Replace is called on it.
            stringBuilder.AppendLine(feedbackText.Replace("\r\n", "<br />"));
            stringBuilder.AppendLine("<br /><br /><br />");
        }

        protected static void AppendUserInformation(StringBuilder stringBuilder, UserInformation userInformation)
        {
            stringBuilder.AppendLine("<div><strong>USER INFORMATION</strong>");
            stringBuilder.AppendLine("<br />");
            stringBuilder.AppendLine($"Name : {userInformation.Name}<br />");
            stringBuilder.AppendLine($"E-Mail : {userInformation.Email}<br />");
            stringBuilder.AppendLine($"Id : {userInformation.Id}<br />");

            // Roles must be non-null; each role is appended on its own line as raw text, after the
            // Id line.
            foreach (var role in userInformation.Roles)
            {
                stringBuilder.AppendLine(role);
            }

            stringBuilder.AppendLine("</div>");
        }

        protected static void CopyFiles(string reportTempPath, string sourcePath, string wildcards)
        {
            // Environment variables in sourcePath are expanded first; if the resulting folder does
            // not exist, nothing is copied.
            var fullConfigFilePath = Environment.ExpandEnvironmentVariables(sourcePath);

            if (Directory.Exists(fullConfigFilePath))
            {
                // Searches recursively with the wildcard pattern and recreates each file's
                // relative subfolder under reportTempPath, so <source>\logs\a.log goes to
                // <temp>\logs\a.log; existing targets are overwritten.
                foreach (var file in Directory.GetFiles(fullConfigFilePath, wildcards, SearchOption.AllDirectories))
                {
                    var targetPath = Path.Combine(reportTempPath, Path.GetRelativePath(fullConfigFilePath, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                    File.Copy(file, targetPath, true);
                }
            }
        }

        /// <summary>
        /// Resets the working area: deletes the temp folder with all its contents and any earlier
        /// zip, then recreates the folder empty.
        /// </summary>
        protected static void CreateDirectory(string reportTempPath, string zipFilePath)
        {
            if (Directory.Exists(reportTempPath))
            {
                Directory.Delete(reportTempPath, true);
            }

            if (File.Exists(zipFilePath))
            {
                File.Delete(zipFilePath);
            }

            Directory.CreateDirectory(reportTempPath);
        }
    }
}
