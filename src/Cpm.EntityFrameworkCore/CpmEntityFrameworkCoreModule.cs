/*
 * Loads after the domain and ABP EF Core modules and registers CpmDbContext through
 * AddAbpDbContext.
 */
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Cpm.EntityFrameworkCore;

[DependsOn(typeof(CpmDomainModule), typeof(AbpEntityFrameworkCoreModule))]
public class CpmEntityFrameworkCoreModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAbpDbContext<CpmDbContext>();
    }
}
