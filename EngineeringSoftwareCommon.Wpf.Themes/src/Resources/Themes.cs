/*
 * Declares the two theme kinds and an empty resource dictionary class for each.
 */
using System.Windows;

namespace EngineeringSoftwareCommon.Wpf.Themes.Resources;

public enum ThemeType
{
    Dark,Light
}

public class LightTheme : ResourceDictionary
{
    public LightTheme() { }
}

public class DarkTheme : ResourceDictionary
{
    public DarkTheme() { }
}
