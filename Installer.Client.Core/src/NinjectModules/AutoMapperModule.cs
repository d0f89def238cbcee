using AutoMapper;
using Ninject.Modules;

namespace Installer.Client.Core.NinjectModules;

/// <summary>
/// Binds <see cref="IMapper"/> to a mapper built from the given profiles.
/// </summary>
public class AutoMapperModule : NinjectModule
{
    private readonly Profile[] _profiles;

    public AutoMapperModule(params Profile[] profiles)
    {
        _profiles = profiles;
    }

    public override void Load()
    {
        Bind<IMapper>().ToConstant(new MapperConfiguration(cfg => cfg.AddProfiles(_profiles)).CreateMapper());
    }
}
