/*
 * Privacy and registration popup that edits the user's type, country and analytics consent.
 * ShowPopup loads the stored settings and fills defaults when no user is stored. Changes to user
 * type and analytics are passed straight to the tracking service. Everything is written back to
 * storage only when the popup is accepted, which then fires NextTrigger (Idle unless changed). The
 * getters tolerate missing data, but the setters write into the loaded object, so ShowPopup must
 * run before any of them.
 */
using EngineeringSoftwareCommon.WpfStyles.Commands;
using Installer.Client.Core.ApplicationStorage.PersistentModels;
using Installer.Client.Services.Persistence;
using Installer.Client.Services.Tracking;
using Installer.Client.StateMachine;
using Ninject.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Installer.Client.ViewModel.Popups;

public class PrivacyPopupViewModel : BasePopupViewModel
{
	private readonly IPersistentStorageService _persistentStorageService;
	private readonly ITrackingService _trackingService;

	public PrivacyPopupViewModel(ILogger logger, InstallerStateMachine installerMachine, IPersistentStorageService persistentStorageService, ITrackingService trackingService) : base(logger, installerMachine)
	{
		_persistentStorageService = persistentStorageService ?? throw new ArgumentException(null, nameof(persistentStorageService));
		_trackingService = trackingService ?? throw new ArgumentException(null, nameof(trackingService));

		NextTrigger = InstallerTriggers.Idle;
		// Builds one RegionInfo per specific culture, sorted by English name, with duplicates
		// removed because several cultures share a region; en-US and es-US, for example, both
		// yield United States.
		Countries = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
			.Select(x => new RegionInfo(x.Name))
			.OrderBy(x => x.EnglishName)
			.DistinctBy(x => x.EnglishName)
			.ToList();

		AcceptPopupCommand = new AsyncCommand(async () =>
		{
			await SavePopupAsync();
		});

		OpenDisclaimerCommand = new AsyncCommand(() =>
		{
			var uri = new Uri(Installer.i18n.Resources.info_privacy_analytics_condition_hyperlink);
			// Opens the localized privacy link in the default handler and disposes the returned
			// Process object when one is returned.
			Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true })?.Dispose();

			return Task.CompletedTask;
		});
	}

	private InstallerClientDataDto _data;
	private List<RegionInfo> _countries;

	public ICommand AcceptPopupCommand { get; set; }
	public ICommand OpenDisclaimerCommand { get; set; }

	public InstallerTriggers NextTrigger { get; set; }

	public bool DataAnalyticsEnabled
	{
		get => _data?.User?.DataAnalyticsEnabled ?? false;
		set
		{
			_data.User.DataAnalyticsEnabled = value;
			_trackingService.SetPrivacyInformation(_data);
			OnPropertyChanged(nameof(DataAnalyticsEnabled));
		}
	}

	public List<RegionInfo> Countries
	{
		get => _countries;
		set
		{
			_countries = value;
			OnPropertyChanged(nameof(Countries));
		}
	}

	public int SelectedUserType
	{
		// Without loaded user data this reports UserType.Normal.
		get => (int?)_data?.User?.UserType ?? (int)UserType.Normal;
		set
		{
			_data.User.UserType = (UserType)value;
			_trackingService.SetPrivacyInformation(_data);
			OnPropertyChanged(nameof(SelectedUserType));
		}
	}

	public string SelectedCountry
	{
		// Without a stored country this reports the current region's three-letter ISO code, for
		// example "DEU" for Germany.
		get => _data?.User?.Country ?? new RegionInfo(RegionInfo.CurrentRegion.Name).ThreeLetterISORegionName;
		set
		{
			_data.User.Country = value;
			OnPropertyChanged(nameof(SelectedCountry));
		}
	}

	public override void ShowPopup(bool allowCancel)
	{
		AllowCancel = allowCancel;
		Logger.Info("Show registration popup");
		PopupDisplayed = true;

		_data = _persistentStorageService.LoadMainApplicationsSettings();

		// Raised right after loading so the bindings re-read the values; if nothing was stored,
		// _data is still null here and the getters return their defaults.
		OnPropertyChanged(nameof(SelectedUserType));
		OnPropertyChanged(nameof(SelectedCountry));
		OnPropertyChanged(nameof(DataAnalyticsEnabled));

		if (_data == null)
		{
			_data = new InstallerClientDataDto();
		}

		// A new user gets the Normal type and the current region. The user-type setter also hands
		// the data to the tracking service, but nothing reaches storage until SavePopupAsync.
		if (_data.User == null)
		{
			_data.User = new UserDataDto();
			SelectedUserType = (int)UserType.Normal;
			SelectedCountry = new RegionInfo(RegionInfo.CurrentRegion.Name).ThreeLetterISORegionName;

			Logger.Info("Save registration data");
		}
	}

	/// <summary>
	/// Persists the data loaded in ShowPopup with all setter changes, then closes with NextTrigger.
	/// </summary>
	public async Task SavePopupAsync()
	{
		_persistentStorageService.SaveMainApplicationsSettings(_data);

		await CloseAsync(NextTrigger);
	}

}
