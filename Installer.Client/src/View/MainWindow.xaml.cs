using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace Installer.Client.View;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Opens the sign-in page in the default browser; its answer reaches the loopback listener of the login.
    /// </summary>
    private void OpenInBrowser(object sender, RequestNavigateEventArgs e)
    {
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true })?.Dispose();
        e.Handled = true;
    }
}
