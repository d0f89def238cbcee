/*
 * Loads the shared status images once, at construction, into a private dictionary keyed by the
 * full file paths from StatusImagePaths, plus the shield icon under the key "UAC". Each PNG or GIF
 * file is read fully into memory and decoded into a BitmapImage. The shield is loaded as a small
 * system icon handle and converted to a bitmap. Callers read the images through the string
 * indexer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace EngineeringSoftwareCommon.WpfStyles.Resources
{
    /// <summary>
    /// Resource handling static common and shared images.
    /// </summary>
    public class StaticImageDictionary : Dictionary<string, BitmapSource>
    {
        /// <summary>
        /// Only this field holds the images and the inherited dictionary stays empty, so reads must
        /// go through the indexer below rather than base members such as Count or ContainsKey.
        /// </summary>
        private Dictionary<string, BitmapSource> _dictionary;

        /// <summary>
        /// Contructor implementation of StaticImageDictionary
        /// </summary>
        public StaticImageDictionary()
        {
            // If any file is missing or unreadable, File.ReadAllBytes throws and the whole
            // constructor fails with it.
            _dictionary = new Dictionary<string, BitmapSource>
            {
                { StatusImagePaths.Alert, CreateImageSource(File.ReadAllBytes(StatusImagePaths.Alert)) },
                { StatusImagePaths.Check, CreateImageSource(File.ReadAllBytes(StatusImagePaths.Check)) },
                { StatusImagePaths.Error, CreateImageSource(File.ReadAllBytes(StatusImagePaths.Error)) },
                { StatusImagePaths.Update, CreateImageSource(File.ReadAllBytes(StatusImagePaths.Update)) },
                { StatusImagePaths.NewUpdate, CreateImageSource(File.ReadAllBytes(StatusImagePaths.NewUpdate)) },
                { StatusImagePaths.UserSmall, CreateImageSource(File.ReadAllBytes(StatusImagePaths.UserSmall)) },
                { StatusImagePaths.UserMedium, CreateImageSource(File.ReadAllBytes(StatusImagePaths.UserMedium)) },
                { StatusImagePaths.LoadingIndicator, CreateImageSource(File.ReadAllBytes(StatusImagePaths.LoadingIndicator)) },
                { StatusImagePaths.Uac, GetUACIcon() }
            };
        }

        /// <summary>
        /// Hides the base indexer, so it is used only when the variable's static type is
        /// StaticImageDictionary; an unknown key throws KeyNotFoundException.
        /// </summary>
        public new BitmapSource this[string key] => _dictionary[key];

        /// <summary>
        /// Given a filestream of an image, turn into a Bitmap Source
        /// </summary>
        /// <param name="logo">Stream of file image</param>
        /// <returns>BitmapSource</returns>
        private static BitmapImage CreateImageSource(byte[] logo)
        {
            BitmapImage imageSource = new BitmapImage();
            imageSource.BeginInit();
            // The properties have to be set between BeginInit and EndInit, and EndInit applies the
            // stream.
            imageSource.StreamSource = new MemoryStream(logo);
            imageSource.EndInit();
            return imageSource;
        }

        /// <summary>
        /// Gets the user Access Control Icon using LoadImage and passing the result to CreateBitmapSourceFromHIcon
        /// </summary>
        /// <returns>BitmapSource</returns>
        private BitmapSource GetUACIcon()
        {
            // A "#" string names a resource by number, and type 1 requests an icon. The width and
            // height are the system small-icon metrics cast to whole pixels.
            IntPtr UACIcon = NativeMethods.LoadImage(IntPtr.Zero, "#106", 1, (int)SystemParameters.SmallIconWidth, (int)SystemParameters.SmallIconHeight, 0);
            var icon = Imaging.CreateBitmapSourceFromHIcon(UACIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            NativeMethods.DestroyIcon(UACIcon);
            return icon;
        }
    }
}
