/*
 * Holds one news entry for display (a date string, message text and a link) and exposes a command
 * that opens the link through the Windows shell.
 */
using EngineeringSoftwareCommon.WpfStyles.Commands;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Installer.Client.ViewModel.News;

public class NewsFeedViewModel
{
	public NewsFeedViewModel()
	{
		// Reads Hyperlink when the command runs, not when it is built, so it opens whatever link
		// is set at that moment; a relative Uri makes AbsoluteUri throw.
		OpenHyperlinkCommand = new AsyncCommand(() =>
		{
			using var process = new Process();
			process.StartInfo.UseShellExecute = true;
			process.StartInfo.FileName = Hyperlink.AbsoluteUri;
			process.Start();

			return Task.CompletedTask;
		});
	}

	public string DateTime { get; set; }

	public string Message { get; set; }

	public Uri Hyperlink { get; set; }

	public ICommand OpenHyperlinkCommand { get; set; }
}
