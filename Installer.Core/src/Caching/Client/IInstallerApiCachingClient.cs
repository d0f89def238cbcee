/*
 * Asynchronous queries for installer data, each cancellable: package trees for a culture, identity
 * rules, executable path groups, versions of one installable relative to a date, and a Uri for a
 * version id.
 */
using Installer.Core.DTO;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Installer.Core.Caching.Client
{
    public interface IInstallerApiCachingClient
    {
        Task<IEnumerable<InstallableVersionPackageInfoDto>> GetVersionInfosAsync(string culture, CancellationToken cancellationToken);
        Task<IEnumerable<IdentityRuleDto>> GetIdentityRulesAsync(CancellationToken cancellationToken);
        Task<IEnumerable<InstallableExecutablePathGroupDto>> GetExecutablePathGroupsServiceAsync(CancellationToken cancellationToken);
        Task<IEnumerable<InstallableVersionInfo>> GetLatestInstallableVersionsAsync(long installableId, DateTime date, CancellationToken cancellationToken);
        Task<Uri> GetVersionSasAsync(long id, CancellationToken cancellationToken);
    }
}
