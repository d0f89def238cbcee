using EngineeringSoftwareCommon.WpfStyles.Resources;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Uri = System.Uri;

namespace Installer.Client.Core;

[SupportedOSPlatform("windows")]
public static class IconExtractor
{
    static string _tempFolder = Path.Combine(
        Path.GetTempPath(),
        "CalletoInstaller"
    );

    public static Icon? Extract(string path, bool isSmall, bool isOpen)
    {
        var shFileInfo = new EngineeringSoftwareCommon.WpfStyles.Shell32Invokes.ShFileInfo(true);
        var size = Marshal.SizeOf(shFileInfo);

        EngineeringSoftwareCommon.WpfStyles.Shell32Invokes.Shgfi flags = EngineeringSoftwareCommon.WpfStyles.Shell32Invokes.Shgfi.Icon | (isSmall ? EngineeringSoftwareCommon.WpfStyles.Shell32Invokes.Shgfi.SmallIcon : EngineeringSoftwareCommon.WpfStyles.Shell32Invokes.Shgfi.LargeIcon);
        if (isOpen)
        {
            flags |= EngineeringSoftwareCommon.WpfStyles.Shell32Invokes.Shgfi.OpenIcon;
        }

        NativeMethods.SHGetFileInfo(path, 0, out shFileInfo, (uint)size, flags);

        var icon = (Icon)Icon.FromHandle(shFileInfo.HIcon).Clone();
        NativeMethods.DestroyIcon(shFileInfo.HIcon);
        return icon;
    }

    public static Icon? ExtractIconFromShortCut(string? executablePath)
    {
        Icon? iconForExe = null;
        if (executablePath != null)
        {
            if (File.Exists(executablePath))
            {
                try
                {
                    iconForExe = Extract(executablePath, true, false);
                }
                catch (Exception)
                {
                    Console.WriteLine("Unable to extract the icon from the binary");
                }
            }
        }

        return iconForExe;
    }

    public static async Task<string?> GetCachedPathAsync(string imageUrl)
    {
        try
        {
            var uri = new System.Uri(imageUrl);
            var iconPath = Path.Combine(_tempFolder, uri.Segments.LastOrDefault()!);

            if (!File.Exists(iconPath))
            {
                using var httpClient = new HttpClient();
                using var response = await httpClient.GetAsync(uri);

                if (response.IsSuccessStatusCode)
                {
                    if (!Directory.Exists(_tempFolder))
                    {
                        Directory.CreateDirectory(_tempFolder);
                    }

                    using var imageStream = await response.Content.ReadAsStreamAsync();

                    using (var fileStream = new FileStream(iconPath + ".part", FileMode.Create, FileAccess.Write))
                    {
                        imageStream.CopyTo(fileStream);
                    }
                    File.Move(iconPath + ".part", iconPath, true);
                }
                else
                {
                    return null;
                }
            }

            return iconPath;
        }
        catch
        {
            return null;
        }
    }

    public static async Task<Icon?> DownloadIconFromUrlAsync(string imageUrl)
    {
        var iconPath = await GetCachedPathAsync(imageUrl);
        if (iconPath != null)
        {
            return new Icon(iconPath, 16, 16);
        }

        return null;
    }

    public static System.Windows.Controls.Image? ConvertIconToControlsImage(Icon? icon)
    {
        if (icon != null)
        {
            using var bitmap = icon.ToBitmap();
            return new System.Windows.Controls.Image
            {
                Source = ConvertBitmap(bitmap)
            };
        }

        return null;
    }

    private static BitmapImage ConvertBitmap(Bitmap bitmap)
    {
        using (MemoryStream stream = new MemoryStream())
        {
            bitmap.Save(stream, ImageFormat.Png); 
            stream.Position = 0;

            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad; 
            bitmapImage.StreamSource = stream;
            bitmapImage.EndInit();
            bitmapImage.Freeze();

            return bitmapImage;
        }
    }
}
