/*
 * Registers the AutoMapper maps for the installer client. Identity claims become user information,
 * news DTOs become view models, and package and executable-path DTOs become client entities. The
 * claim map reads single-valued fields by claim type, so a duplicated type makes SingleOrDefault
 * fail.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using AutoMapper;
using EngineeringSoftwareCommon.Wpf.Identity;
using Installer.Client.Core.Installing.Data.Models.Entities;
using Installer.Client.ViewModel.News;
using Installer.Core.DTO;

namespace Installer.Client.MapperProfiles
{
	public class InstallerClientMappingProfile : Profile
	{
		public InstallerClientMappingProfile()
		{
			CreateMap<IEnumerable<Claim>, UserInformation>()
				.ForMember(d => d.Email, op => op.MapFrom(x => x.SingleOrDefault(c => c.Type == "email")!.Value))
				.ForMember(d => d.Name, op => op.MapFrom(x => x.SingleOrDefault(c => c.Type == "name")!.Value))
				.ForMember(d => d.Id, op => op.MapFrom(x => x.SingleOrDefault(c => c.Type == "sub")!.Value))
				.ForMember(d => d.Roles, op => op.MapFrom(x => x.Where(c => c.Type == "role").Select(c => c.Value)))
				.ForMember(d => d.PictureXS, op => op.MapFrom(x => x.SingleOrDefault(c => c.Type == "picture_xs")!.Value))
				.ForMember(d => d.PictureS, op => op.MapFrom(x => x.SingleOrDefault(c => c.Type == "picture_s")!.Value))
				.ForMember(d => d.PictureM, op => op.MapFrom(x => x.SingleOrDefault(c => c.Type == "picture_m")!.Value))
				.ReverseMap();

			CreateMap<InstallerNewsDto, NewsFeedViewModel>()
				.ForMember(d => d.Message, s => s.MapFrom(x => x.Message))
				.ForMember(d => d.DateTime, s => s.MapFrom(x => x.Date.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern)))
				.ForMember(d => d.Hyperlink, s => s.MapFrom(x => x.Link))
				.ReverseMap();

			// These maps rely on AutoMapper's default same-name member matching.
			CreateMap<InstallableVersionPackageInfo, PackageInfo>();
			CreateMap<InstallableExecutablePathGroupDto, InstallableExecutablePathGroup>();
			CreateMap<InstallableExecutablePathDto, InstallableExecutablePath>();
		}
	}
}
