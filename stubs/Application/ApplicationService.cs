// Stand-in for Volo.Abp.Ddd.Application (not served here): the application service base.
using Volo.Abp.Authorization;
using Volo.Abp.Authorization.Permissions;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Linq;
using Volo.Abp.MultiTenancy;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.Application.Services;

public interface IApplicationService : IRemoteService
{
}

/// <summary>
/// Services are resolved from DI the ordinary way; AbpDddApplicationModule makes every
/// registration of a class derived from this one set <see cref="LazyServiceProvider"/> (ABP
/// injects it as a property through Autofac, which is not used here).
/// </summary>
public abstract class ApplicationService : IApplicationService, ITransientDependency
{
    private IObjectMapper _objectMapper;

    public IAbpLazyServiceProvider LazyServiceProvider { get; set; }

    /// <summary>When set, ObjectMapper is IObjectMapper&lt;ObjectMapperContext&gt;.</summary>
    protected Type ObjectMapperContext { get; set; }

    protected Type LocalizationResource { get; set; }

    protected IObjectMapper ObjectMapper => _objectMapper ??= ObjectMapperContext == null
        ? Lazy<IObjectMapper>()
        : (IObjectMapper)Services.LazyGetRequiredService(typeof(IObjectMapper<>).MakeGenericType(ObjectMapperContext));

    protected ICurrentTenant CurrentTenant => Lazy<ICurrentTenant>();

    protected IAsyncQueryableExecuter AsyncExecuter => Lazy<IAsyncQueryableExecuter>();

    /// <summary>No-op for a null or empty name; otherwise throws AbpAuthorizationException unless granted.</summary>
    protected virtual async Task CheckPolicyAsync(string policyName)
    {
        if (string.IsNullOrEmpty(policyName)) return;
        if (!await Lazy<IPermissionChecker>().IsGrantedAsync(policyName))
            throw new AbpAuthorizationException($"Authorization failed! Given policy has not granted: {policyName}");
    }

    private IAbpLazyServiceProvider Services => LazyServiceProvider ?? throw new AbpException(
        $"{GetType().Name} was created without a service provider; resolve it from DI (see AbpDddApplicationModule).");

    private T Lazy<T>() => Services.LazyGetRequiredService<T>();
}
