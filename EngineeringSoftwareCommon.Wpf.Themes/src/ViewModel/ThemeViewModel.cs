/*
 * Exposes a ThemeManager to the view, along with a parsed symbol geometry and a logo path that are
 * refreshed whenever the toggle command flips the theme.
 */
using EngineeringSoftwareCommon.WpfStyles.Base;
using EngineeringSoftwareCommon.WpfStyles.Commands;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using EngineeringSoftwareCommon.Wpf.Themes.Resources;

namespace EngineeringSoftwareCommon.Wpf.Themes.ViewModel;

public class ThemeViewModel:BaseViewModel
{

    private Geometry _themeSymbol;
    private string _themeLogo;
    public ThemeManager ThemeManager { get; set; }

    public ThemeViewModel(ThemeManager themeManager)
    {
        ThemeManager = themeManager ?? throw new System.ArgumentNullException(nameof(themeManager));
        ThemeSymbol = Geometry.Parse(ThemeManager.ThemeOppositeSymbol);
        ThemeLogo = ThemeManager.ThemeOppositeLogo;


        ToggleThemeCommand = new AsyncCommand(() =>
        {
            // The theme must change first, since the symbol and logo read next depend on the new
            // value; Light becomes Dark and anything else becomes Light.
            ThemeManager.Theme = ThemeManager.Theme == ThemeType.Light ? ThemeType.Dark : ThemeType.Light;
            ThemeSymbol = Geometry.Parse(ThemeManager.ThemeOppositeSymbol);
            ThemeLogo = ThemeManager.ThemeOppositeLogo;

            // The work is synchronous; the completed task satisfies the async command.
            return Task.CompletedTask;
        });
    }

    public Geometry ThemeSymbol
    {
        get => _themeSymbol;
        set
        {
            // Notifies on every assignment, even when the value is unchanged.
            _themeSymbol = value;
            OnPropertyChanged(nameof(ThemeSymbol));
        }
    }

    public string ThemeLogo
    {
        get => _themeLogo;
        set
        {
            _themeLogo = value;
            OnPropertyChanged(nameof(ThemeLogo));
        }
    }


    public ICommand ToggleThemeCommand { get; set; }
}
