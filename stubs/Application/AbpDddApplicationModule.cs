// Stand-in for Volo.Abp.Ddd.Application (not served here): the module that makes app services resolvable.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain;
using Volo.Abp.Modularity;

namespace Volo.Abp.Application;

[DependsOn(typeof(AbpDddDomainModule))]
public class AbpDddApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.TryAddTransient<IPermissionChecker, ConfigurationPermissionChecker>();
    }

    /// <summary>
    /// Runs after every module registered its services: each registration whose implementation
    /// derives from ApplicationService becomes a factory that builds it with ActivatorUtilities and
    /// sets its LazyServiceProvider.
    /// </summary>
    public override void PostConfigureServices(ServiceConfigurationContext context)
    {
        var services = context.Services;
        for (var i = 0; i < services.Count; i++)
        {
            var descriptor = services[i];
            if (descriptor.IsKeyedService || descriptor.ImplementationType is not { IsAbstract: false } type
                || !typeof(ApplicationService).IsAssignableFrom(type)) continue;
            var factory = ActivatorUtilities.CreateFactory(type, Type.EmptyTypes);
            services[i] = ServiceDescriptor.Describe(descriptor.ServiceType, sp =>
            {
                var service = (ApplicationService)factory(sp, null);
                service.LazyServiceProvider = new AbpLazyServiceProvider(sp);
                return service;
            }, descriptor.Lifetime);
        }
    }
}
