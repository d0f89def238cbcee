/*
 * Builds a feedback report and sends it. The program data folder is copied into a "report"
 * subfolder, that subfolder is zipped to a fixed path, and the installed packages are read from
 * the installation service. The message is then put together from the feedback and user text,
 * technical details and a package list, and sent through the feedback manager with the zip
 * attached. The constructor fills the base class's configuration, feedback manager, application
 * name and user service, which the base flow relies on.
 */
using System.Configuration;
using System.IO.Compression;
using System.Text;
using Installer.Client.Core.Installing.Data.Models.Entities;
using Installer.Client.Services.Installation;
using EngineeringSoftwareCommon.Feedback.Core.TicketReport;
using EngineeringSoftwareCommon.Feedback.FeedbackApiClient;
using EngineeringSoftwareCommon.GroupIdentityClient.Service.User;
using EngineeringSoftwareCommon.Wpf.Identity;

namespace Installer.Client.TicketReport
{
    public class ReportFactory : BaseReportFactory
    {
        private readonly IInstallationService _installationService;

        private readonly string _programDataFolder;

        /// <summary>
        /// Overwritten on every send and read only within that send.
        /// </summary>
        private IEnumerable<InstalledPackage> _installedPackages;

        public ReportFactory(
            UserService userService,
            FeedbackManager feedbackManager,
            IInstallationService installationService,
            Configuration configuration,
            string programDataFolder)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            FeedbackManager = feedbackManager ?? throw new ArgumentNullException(nameof(feedbackManager));
            // Fixed name, passed to the feedback manager with every report.
            ApplicationName = "Installer";
            UserService = userService ?? throw new ArgumentNullException(nameof(userService));

            _installationService = installationService ?? throw new ArgumentNullException(nameof(installationService));

            // Unlike the other arguments this one is not checked here; it is first used when a
            // report is sent.
            _programDataFolder = programDataFolder;
        }

        protected override async Task SendMessageAsync(
            FeedbackManager feedbackManager,
            UserInformation userInformation,
            string feedbackText,
            string subjectText,
            UploadStatusAction reportingAction,
            CancellationToken cancellationToken)
        {
            var reportTempPath = Path.Combine(_programDataFolder, "report");
            var zipFilePath = "C:/Temp/Calleto/report.zip";
            CreateDirectory(reportTempPath, zipFilePath);
            // The copy goes into the report subfolder, so the zip built next holds a snapshot of
            // the data folder's files.
            CopyFiles(reportTempPath, _programDataFolder, "*");
            Directory.CreateDirectory(Path.GetDirectoryName(zipFilePath));
            ZipFile.CreateFromDirectory(reportTempPath, zipFilePath);

            // Read after zipping, so the package list shows the state at the moment of sending.
            _installedPackages = await _installationService.GetInstalledPackagesAsync();


            await feedbackManager.SendFeedbackAsync(
                CreateMessageText(userInformation, feedbackText, _installedPackages),
                subjectText,
                zipFilePath,
                ApplicationName,
                reportingAction,
                cancellationToken);
        }

        private static string CreateMessageText(
            UserInformation userInformation,
            string feedbackText,
            IEnumerable<InstalledPackage> installedPackages)
        {
            var stringBuilder = new StringBuilder();
            // Order of the message: feedback and user details first, then technical information, a
            // line break, and the package list last.
            AppendFeedbackAndUserInformationText(stringBuilder, userInformation, feedbackText);
            AppendTechnicalInformation(stringBuilder);
            stringBuilder.AppendLine("<br />");
            AppendPackageInfo(stringBuilder, installedPackages);

            return stringBuilder.ToString();
        }

        private static void AppendPackageInfo(StringBuilder stringBuilder, IEnumerable<InstalledPackage> installedPackages)
        {
            stringBuilder.AppendLine("<div><strong>PACKAGES</strong>");
            stringBuilder.AppendLine("<br />");

            // With no installed packages, only the PACKAGES heading and the closing div are
            // written.
            foreach (var package in installedPackages)
            {
                stringBuilder.AppendLine($"{package.Package.Name} (Id: {package.Package.Id})<br />");

                if (package.InstalledInstallables.Any())
                {
                    stringBuilder.Append("InstallableVersion Ids: ");
                    package.InstalledInstallables.ForEach(x => stringBuilder.Append($"{x.InstalledInstallableVersion} "));
                    stringBuilder.AppendLine("<br />");
                }
            }

            stringBuilder.AppendLine("</div>");
        }

        private static void AppendTechnicalInformation(StringBuilder stringBuilder)
        {
            stringBuilder.AppendLine("<div><strong>TECHNICAL INFORMATION</strong>");
            stringBuilder.AppendLine("<br />");
            // The process's friendly name plus the executing assembly's version.
            stringBuilder.AppendLine($"Application: {AppDomain.CurrentDomain.FriendlyName} " +
                                     $"{System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()}<br />");
            stringBuilder.AppendLine(
                $"DateTime UTC: {DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture)}<br />");
            stringBuilder.AppendLine($"</div>");
        }
    }
}
