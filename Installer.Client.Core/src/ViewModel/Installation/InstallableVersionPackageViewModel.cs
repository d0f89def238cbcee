using EngineeringSoftwareCommon.WpfStyles.Base;
using EngineeringSoftwareCommon.WpfStyles.Resources;
using Installer.Client.Core.Installing.Data;
using Installer.Client.Core.Installing.Data.Models.Entities;
using Installer.Core.DTO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Installer.Client.Core.ViewModel.Installation;

[SupportedOSPlatform("windows")]
public class InstallableVersionPackageViewModel : BaseViewModel
{
    private readonly string _tempFolder = Path.Combine(
            Path.GetTempPath(),
            "CalletoInstaller"
        );
    private StaticImageDictionary _staticImages;
    private PackageInfo _packageInfo;
    private ImageSource _statusImageSource;
    private string _statusImageMargin;
    private bool? _startButtonActive;
    private bool _installActive;
    private bool _uninstallActive;
    private string _installUpdateButtonName;
    private int _progressCount;
    private List<InstallableVersionInfo> _installableDeltaVersions;
    private int _downloadPercentage;
    private bool _showCancelButton;
    private bool _showProgress;
    private string _installInfo;
    private string _installSpeedInfo;
    private string _installInfoFontWeight;
    private DateTime? _lastModifiedDate;
    private InstallationStatus _installationStatus;
    private int _totalCount;
    private List<InstallableVersionPackageViewModel> _children;
    private bool _showPackageDescription;
    private Collection<Control> _menuItems;
    private string _installationPath;

    public InstallableVersionPackageViewModel()
    {
    }

    public InstallableVersionPackageViewModel(StaticImageDictionary staticImages, string installationPath)
    {
        Init(staticImages, installationPath);
    }

    #region Commands

    public ICommand InstallUpdateCommand { get; set; }

    public ICommand UninstallCommand { get; set; }

    public ICommand StartApplicationCommand { get; set; }

    public ICommand SelectSubPackageCommand { get; set; }

    #endregion

    #region Properties

    public double TaskBarItemProgressValue
    {
        get
        {
            if (TotalCount != 0)
            {
                return (double)ProgressCount / TotalCount + 0.01;
            }
            else
            {
                return 0;
            }
        }
    }

    public long DownloadedBytes { get; set; }

    public string IconUrl
    {
        get
        {
            var iconLocal =  Path.Combine(_tempFolder, new Uri(PackageInfo.IconUrl).Segments.LastOrDefault()!);
            if (File.Exists(iconLocal))
            {
                return iconLocal;
            }

            return PackageInfo.IconUrl;
        }
    }

    public PackageInfo PackageInfo
    {
        get { return _packageInfo; }
        set
        {
            _packageInfo = value;
            if (value != null && string.IsNullOrEmpty(value.Description))
            {
                _packageInfo.Description = string.Empty;
            }
            OnPropertyChanged();
            OnPropertyChanged(nameof(IconUrl));
        }
    }

    public ImageSource StatusImageSource
    {
        get { return _statusImageSource; }
        set
        {
            StatusImageMargin = value != null ? "0,0,10,5" : "0,0,0,0";
            _statusImageSource = value;
            OnPropertyChanged();
        }
    }

    public string StatusImageMargin
    {
        get { return _statusImageMargin; }
        set
        {
            _statusImageMargin = value;
            OnPropertyChanged();
        }
    }

    public bool ShowPackageDescription
    {
        get { return _showPackageDescription; }
        set
        {
            _showPackageDescription = value;
            OnPropertyChanged();
        }
    }

    public Collection<Control> MenuItems
    {
        get { return _menuItems; }
        set
        {
            _menuItems = value;
            OnPropertyChanged();
        }
    }

    public bool StartButtonActive
    {
        get
        {
            return (_startButtonActive ??
                (
                    !string.IsNullOrEmpty(PackageInfo.StartPath)
                   && _installationPath != null && UninstallActive && !InstallActive && File.Exists(Path.Combine(_installationPath, PackageInfo.StartPath))
                ))
                   || InstallationStatus == InstallationStatus.Browseable;
        }
        set
        {
            _startButtonActive = value;
            OnPropertyChanged();
        }
    }

    public bool InstallActive
    {
        get
        {
            return _installActive && InstallationStatus != InstallationStatus.Browseable;
        }
        set
        {
            InstallationStatus = InstallationStatus.Installed;
            _installActive = value;
            OnPropertyChanged();
        }
    }

    public bool UninstallActive
    {
        get { return _uninstallActive; }
        set
        {
            _uninstallActive = value;
            OnPropertyChanged();
        }
    }

    public string InstallUpdateButtonName
    {
        get { return _installUpdateButtonName; }
        set
        {
            _installUpdateButtonName = value;
            OnPropertyChanged();
        }
    }

    public int ProgressCount
    {
        get { return _progressCount; }
        set
        {
            _progressCount = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Progress));
            OnPropertyChanged(nameof(TaskBarItemProgressValue));
        }
    }

    public List<InstallableVersionInfo> InstallableDeltaVersions
    {
        get { return _installableDeltaVersions; }
        set
        {
            _installableDeltaVersions = value;
            OnPropertyChanged();
        }
    }

    public List<InstallableDto> Installables { get; set; }

    public int DownloadPercentage
    {
        get { return _downloadPercentage; }
        set
        {
            _downloadPercentage = value;
            OnPropertyChanged();
        }
    }

    public bool ShowCancelButton
    {
        get { return _showCancelButton; }
        set
        {
            _showCancelButton = value;
            OnPropertyChanged();
        }
    }

    public bool ShowProgress
    {
        get { return _showProgress; }
        set
        {
            _showProgress = value;
            OnPropertyChanged();
        }
    }

    public string InstallInfo
    {
        get { return _installInfo; }
        set
        {
            _installInfo = value;
            OnPropertyChanged();
        }

    }

    public string InstallSpeedInfo
    {
        get { return _installSpeedInfo; }
        set
        {
            _installSpeedInfo = value;
            OnPropertyChanged();
        }
    }

    public string InstallInfoFontWeight
    {
        get { return _installInfoFontWeight; }
        set
        {
            _installInfoFontWeight = value;
            OnPropertyChanged();
        }
    }

    public DateTime? LastModifiedDate
    {
        get { return _lastModifiedDate; }
        set
        {
            _lastModifiedDate = value;
            OnPropertyChanged();
        }
    }

    public int TotalCount
    {
        get
        {
            if (InstallableDeltaVersions == null || InstallableDeltaVersions.Count == 0)
            {
                return _totalCount;
            }
            return InstallableDeltaVersions.Count;
        }
        set
        {
            _totalCount = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(Progress));
            OnPropertyChanged(nameof(TaskBarItemProgressValue));
        }
    }

    public string Progress
    {
        get
        {
            if (!ShowProgress || TotalCount == 0)
            {
                return string.Empty;
            }

            return $"({ProgressCount}/{TotalCount})";
        }
    }

    public InstallableVersionPackageViewModel Parent { get; set; }

    public bool HasParent => Parent != null;

    public InstallationStatus InstallationStatus
    {
        get
        {
            return _installationStatus;
        }
        set
        {
            _installationStatus = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(IsBrowseable));
            OnPropertyChanged(nameof(InstallationStatus));
        }
    }

    public List<InstallableVersionPackageViewModel> Children
    {
        get { return _children; }
        set { _children = value; }
    }

    public bool IsBrowseable => InstallationStatus == InstallationStatus.Browseable;

    public bool HasChildren => _children != null && _children.Count != 0;

    public bool ShowConfigurationButton => HasChildren && InstallationStatus == InstallationStatus.NotInstalled;

    public bool ShowOpenButton => HasChildren && !ShowConfigurationButton && InstallationStatus == InstallationStatus.Installed;

    public StaticImageDictionary StaticImages
    {
        get { return _staticImages; }
        set
        {
            _staticImages = value;
        }
    }

    #endregion

    private void Init(StaticImageDictionary staticImages, string installationPath)
    {
        UninstallActive = true;
        InstallActive = true;
        ShowProgress = false;

        InstallInfoFontWeight = "Normal";
        StatusImageMargin = "0,0,0,0";

        _staticImages = staticImages;

        _installationPath = installationPath;
    }
}
