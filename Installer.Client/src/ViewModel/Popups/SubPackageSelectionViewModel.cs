/*
 * Popup that lists the child packages of one installable package. Setting Package also replaces
 * Packages with that package's children, and ShowPopup re-announces both so the view refreshes
 * them when reopened.
 */
using Installer.Client.Core.ViewModel.Installation;
using Installer.Client.StateMachine;
using Ninject.Extensions.Logging;
using System.Collections.Generic;

namespace Installer.Client.ViewModel.Popups;



public class SubPackageSelectionViewModel : BasePopupViewModel
{
	public SubPackageSelectionViewModel(ILogger logger, InstallerStateMachine installerMachine) : base(logger, installerMachine)
	{

	}

	private InstallableVersionPackageViewModel _package;
	private long _packageId;
	private IEnumerable<InstallableVersionPackageViewModel> _packages;

	public InstallableVersionPackageViewModel Package
	{
		get => _package;
		set
		{
			_package = value;

			OnPropertyChanged(nameof(Package));
			// Package must not be null here, since its Children become the listed packages.
			Packages = _package.Children;
		}
	}

	public long PackageId
	{
		get => _packageId;
		set
		{
			_packageId = value;
			OnPropertyChanged(nameof(PackageId));
		}
	}

	public IEnumerable<InstallableVersionPackageViewModel> Packages
	{
		get => _packages;
		set
		{
			_packages = value;
			OnPropertyChanged(nameof(Packages));
		}
	}

	public override void ShowPopup(bool allowCancel = false)
	{
		AllowCancel = allowCancel;
		PopupDisplayed = true;

		// When packages are already set, re-raises the change notifications so the view refreshes
		// its bindings on reopen.
		if (Packages != null)
		{
			OnPropertyChanged(nameof(Package));
			OnPropertyChanged(nameof(Packages));
		}
	}
}
