/*
 * Switches the application theme by placing a shared dark or light resource dictionary, loaded by
 * pack URI from this assembly, into the first merged slot of a caller-supplied dictionary. Each
 * Theme assignment, including the ones in the constructors, performs the swap. Other properties
 * give a symbol path and a logo path for the view model.
 */
using EngineeringSoftwareCommon.Wpf.Themes.Resources;
using EngineeringSoftwareCommon.WpfStyles.Resources;
using Microsoft.Win32;
using System;
using System.Windows;

namespace EngineeringSoftwareCommon.Wpf.Themes;

public class ThemeManager
{
    public ThemeManager(ResourceDictionary themeDictionary, ThemeType themeType)
    {
        _themeDictionary = themeDictionary;
        Theme = themeType;
    }

    public ThemeManager(ResourceDictionary themeDictionary)
    {
        _themeDictionary = themeDictionary;

        // Only a stored 0 selects Dark; a missing value (the -1 default) or a missing key (null)
        // falls back to Light.
        var val = Registry.GetValue(
                @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Themes\Personalize",
                "AppsUseLightTheme", -1) as int?;

        Theme = val == 0 ? ThemeType.Dark : ThemeType.Light;
    }

    private static string _assemblyName = typeof(ThemeType).Assembly.GetName().Name;
    /// <summary>
    /// This relies on _assemblyName being initialized first, so field order matters; for example,
    /// an assembly named EngineeringSoftwareCommon.Wpf.Themes would give Resources.
    /// </summary>
    private static string _componentLocation = typeof(ThemeType).Namespace.Replace(_assemblyName + ".", string.Empty).Replace(".", "/");
    private static string _packageNamespace = @"pack://application:,,,/" + _assemblyName + ";component/" + _componentLocation;

    /// <summary>
    /// Created once and shared by every ThemeManager instance.
    /// </summary>
    private static ResourceDictionary _darkResource =
        new ResourceDictionary
        {
            Source = new Uri($"{_packageNamespace}/DarkTheme.xaml", UriKind.Absolute)
        };
    private static ResourceDictionary _lightResource =
        new ResourceDictionary
        {
            Source = new Uri($"{_packageNamespace}/LightTheme.xaml", UriKind.Absolute)
        };

    private static string _darkLogoPath = $@"pack://application:,,,/{_assemblyName};component/Resources/calleto_logo_whiteblue.png";
    private static string _lightLogoPath = $@"pack://application:,,,/{_assemblyName};component/Resources/calleto_logo_yellowblue.png";

    private ResourceDictionary _themeDictionary;
    private ThemeType _themeType;

    public string ThemeOppositeSymbol =>
        _themeType switch
        {
            ThemeType.Dark => VectorImagePaths.Light,
            ThemeType.Light => VectorImagePaths.Dark,
            _ => null,
        };

    public string ThemeOppositeLogo =>
        _themeType switch
        {
            ThemeType.Dark => DarkLogoPath,
            ThemeType.Light => LightLogoPath,
            _ => null,
        };

    public ThemeType Theme
    {
        get => _themeType;
        set
        {
            _themeType = value;
            ChangeTheme();
        }
    }

    /// <summary>
    /// Backed by a static field, so setting it changes the path for all instances.
    /// </summary>
    public string DarkLogoPath
    {
        get => _darkLogoPath;
        set
        {
            _darkLogoPath = value;
            ChangeTheme();
        }
    }

    public string LightLogoPath
    {
        get => _lightLogoPath;
        set
        {
            _lightLogoPath = value;
            ChangeTheme();
        }
    }

    /// <summary>
    /// _themeDictionary must already hold at least one merged dictionary; slot 0 is replaced rather
    /// than added to, so repeated switches don't pile up.
    /// </summary>
    private void ChangeTheme()
    {
        switch (_themeType)
        {
            case ThemeType.Dark: _themeDictionary.MergedDictionaries[0] = _darkResource; break;
            case ThemeType.Light: _themeDictionary.MergedDictionaries[0] = _lightResource; break;
        }
    }
}
