/*
 * The host's root module: loading it loads the application, EF Core and MVC modules in dependency
 * order.
 */
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Modularity;
using Zalvotia.Ics.Cpm.EntityFrameworkCore;

namespace Zalvotia.Ics.Cpm;

/// <summary>Serves every application service of the Cpm application layer over HTTP.</summary>
[DependsOn(
    typeof(CpmApplicationModule),
    typeof(CpmEntityFrameworkCoreModule),
    typeof(AbpAspNetCoreMvcModule)
)]
public class CpmHttpApiHostModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        Configure<AbpAspNetCoreMvcOptions>(options =>
        {
            // Routes and HTTP verbs come from ABP's conventional controller rules, so renaming a
            // service method changes its endpoint.
            options.ConventionalControllers.Create(typeof(CpmApplicationModule).Assembly);
        });
    }
}
