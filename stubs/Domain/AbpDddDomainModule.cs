// Stand-in for Volo.Abp.Ddd.Domain (not served here): the module registering the domain-side services.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Data;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Linq;
using Volo.Abp.Modularity;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;

namespace Volo.Abp.Domain;

/// <summary>
/// Unit of work manager, local + distributed event bus, data filter, current tenant and async
/// executer. Event handler classes (ILocalEventHandler / IDistributedEventHandler) are collected
/// from the registrations in PostConfigureServices, i.e. after every module's ConfigureServices,
/// in registration order. (Volo.Abp.Core's OnRegistered callbacks only run under ABP's Autofac
/// integration, which is not used here, so they cannot be used for this.)
/// </summary>
public class AbpDddDomainModule : AbpModule
{
    public override void PostConfigureServices(ServiceConfigurationContext context)
    {
        var registry = new EventHandlerRegistry();
        foreach (var descriptor in context.Services.Where(d => !d.IsKeyedService && d.ImplementationType != null))
            registry.TryAdd(descriptor.ImplementationType);
        context.Services.AddSingleton(registry);
    }

    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var services = context.Services;
        services.TryAddSingleton<IDataFilter, DataFilter>();
        services.TryAddSingleton<ICurrentTenant, NullCurrentTenant>();
        services.TryAddSingleton<IUnitOfWorkManager, UnitOfWorkManager>();
        services.TryAddSingleton<LocalEventBus>();
        services.TryAddSingleton<LocalDistributedEventBus>();
        services.TryAddSingleton<IDistributedEventBus>(sp => sp.GetRequiredService<LocalDistributedEventBus>());
        services.TryAddSingleton<IAsyncQueryableExecuter>(AsyncQueryableExecuter.Instance);
    }
}
