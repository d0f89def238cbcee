using Installer.Client.Core.Extensions;
using System.Diagnostics;
using System.IO;

namespace Installer.Client.Core;

public static class ApplicationProcess
{
    public static Process Run(string? installationPath, string? startPath, string? arguments)
    {
        Process process = new Process();

        var absoluteFilePath = Path.Combine(installationPath ?? string.Empty, startPath ?? string.Empty);

        if (File.Exists(absoluteFilePath))
        {
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.FileName = absoluteFilePath;
            if (!string.IsNullOrEmpty(arguments))
            {
                process.StartInfo.Arguments = arguments;
            }
            process.Start();
        }
        else if (startPath.IsValidUri())
        {
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.FileName = startPath;
            process.Start();
        }

        return process;
    }
}
