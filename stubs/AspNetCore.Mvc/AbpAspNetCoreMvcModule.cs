// Stand-in for Volo.Abp.AspNetCore.Mvc (not served here): module and options of the auto API.
using System.Reflection;
using Volo.Abp.Application;
using Volo.Abp.Modularity;

namespace Volo.Abp.AspNetCore.Mvc;

/// <summary>Nothing to register: the routes are mapped by MapAbpConventionalControllers.</summary>
[DependsOn(typeof(AbpDddApplicationModule))]
public class AbpAspNetCoreMvcModule : AbpModule
{
}

public class AbpAspNetCoreMvcOptions
{
    public ConventionalControllerSettingList ConventionalControllers { get; } = new();
}

public class ConventionalControllerSettingList
{
    internal List<Assembly> Assemblies { get; } = new();

    /// <summary>Exposes every application service class of <paramref name="assembly"/> as /api/app routes.</summary>
    public void Create(Assembly assembly)
    {
        if (!Assemblies.Contains(assembly)) Assemblies.Add(assembly);
    }
}
