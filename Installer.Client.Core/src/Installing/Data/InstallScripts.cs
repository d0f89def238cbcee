/*
 * Builds batch script names from a flags value, and moves such a script from the install folder to
 * a target folder, optionally recording it as an installed file. Get makes the name from a fixed
 * prefix, the display names of the set flags and the .bat extension. MoveFileIfExists uses that
 * same name for both the source and the target of the move.
 */
using Installer.Client.Core.Installing.Data.Models.Entities;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Runtime.Versioning;
using System.Security.AccessControl;
using System.Text;

namespace Installer.Client.Core.Installing.Data
{
    [SupportedOSPlatform("windows")]
    public class InstallScripts
    {
        private static readonly string _prefix = "InstallerApi";
        private static readonly string _extension = ".bat";

        public static string Get(ScriptTypes usageTypes)
        {
            StringBuilder fileName = new StringBuilder();
            fileName.Append(_prefix);

            // None is excluded because HasFlag with a zero value is always true. Members come in
            // ascending numeric order, so two set flags with display names A and B give
            // InstallerApiAB.bat in whatever order the caller combined them.
            foreach (ScriptTypes e in Enum.GetValues<ScriptTypes>().Where(e => usageTypes.HasFlag(e) && e != ScriptTypes.None))
            {
                fileName.Append(GetDisplayName(e));
            }

            fileName.Append(_extension);

            return fileName.ToString();
        }

        /// <summary>
        /// Looks up the enum field named by the value and returns its Display name. A value without
        /// the attribute, or with no single matching field such as a combination, falls back to
        /// ToString.
        /// </summary>
        public static string GetDisplayName(Enum enumValue)
        {
            var displayAttribute = enumValue.GetType()
                                            .GetMember(enumValue.ToString())
                                            .FirstOrDefault()
                                            ?.GetCustomAttribute<DisplayAttribute>();

            if (displayAttribute == null)
            {
                return enumValue.ToString();
            }
            return displayAttribute.Name;
        }

        public static void MoveFileIfExists(
            string installDir,
            string destination,
            Installing.Data.ScriptTypes scriptTypes,
            List<FileData> fileDataList,
            long versionIndex,
            bool overwrite,
            bool saveInDb)
        {
            string file = Installing.Data.InstallScripts.Get(scriptTypes);
            string scriptPath = Path.Combine(installDir, file);
            string scriptTargetPath = Path.Combine(destination, file);
            if (File.Exists(scriptPath))
            {
                File.Move(scriptPath, scriptTargetPath, overwrite);
                FileSecurity fileSecurity = new FileInfo(scriptTargetPath).GetAccessControl();
                // A moved file keeps its own access rules; turning protection off makes it inherit
                // the rules of the destination folder.
                fileSecurity.SetAccessRuleProtection(false, false);
                new FileInfo(scriptTargetPath).SetAccessControl(fileSecurity);

                if (saveInDb)
                {
                    // The path is stored relative to installDir; for example, installDir C:\App
                    // and destination C:\App\bin give bin\InstallerApiA.bat. The write time is
                    // stored as a string in the current culture's format.
                    fileDataList.Add(new FileData
                    {
                        Path = Path.GetRelativePath(installDir, new DirectoryInfo(scriptTargetPath).FullName.TrimEnd('\\')),
                        Version = versionIndex,
                        LastWriteTimeUtc = new FileInfo(scriptTargetPath).LastWriteTimeUtc.ToString()
                    });
                }
            }
        }
    }
}
