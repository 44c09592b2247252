// Stand-in for Volo.Abp.AutoMapper (not served here): IObjectMapper on top of AutoMapper 14.
using System.Reflection;
using AutoMapper;
using AutoMapper.Internal;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.AutoMapper;

/// <summary>
/// Registers IObjectMapper and builds the AutoMapper configuration at application
/// initialization, so a profile that fails validation stops the start.
/// </summary>
public class AbpAutoMapperModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.TryAddSingleton<AbpAutoMapperAccessor>();
        context.Services.TryAddTransient<IObjectMapper, AutoMapperObjectMapper>();
    }

    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        _ = context.ServiceProvider.GetRequiredService<AbpAutoMapperAccessor>().Mapper;
    }
}

public class AbpAutoMapperOptions
{
    internal List<(Assembly Assembly, bool Validate)> Maps { get; } = new();

    /// <summary>
    /// Loads the AutoMapper profiles of <typeparamref name="TModule"/>'s assembly. With
    /// <paramref name="validate"/>, those profiles are asserted (AssertConfigurationIsValid) when
    /// the configuration is built.
    /// </summary>
    public void AddMaps<TModule>(bool validate = false) => Maps.Add((typeof(TModule).Assembly, validate));
}

/// <summary>One AutoMapper configuration holding every added map, built on first use.</summary>
public class AbpAutoMapperAccessor
{
    private readonly Lazy<IMapper> _mapper;

    public AbpAutoMapperAccessor(IOptions<AbpAutoMapperOptions> options) =>
        _mapper = new Lazy<IMapper>(() => Build(options.Value));

    public IMapper Mapper => _mapper.Value;

    private static IMapper Build(AbpAutoMapperOptions options)
    {
        var assemblies = options.Maps.Select(m => m.Assembly).Distinct().ToArray();
        var configuration = new MapperConfiguration(cfg => cfg.AddMaps(assemblies));
        foreach (var assembly in options.Maps.Where(m => m.Validate).Select(m => m.Assembly).Distinct())
        {
            foreach (var profile in assembly.GetTypes().Where(t => typeof(Profile).IsAssignableFrom(t) && !t.IsAbstract))
                ((IGlobalConfiguration)configuration).AssertConfigurationIsValid(profile.FullName);
        }
        return configuration.CreateMapper();
    }
}

public class AutoMapperObjectMapper : IObjectMapper
{
    private readonly AbpAutoMapperAccessor _accessor;

    public AutoMapperObjectMapper(AbpAutoMapperAccessor accessor) => _accessor = accessor;

    public TDestination Map<TSource, TDestination>(TSource source) =>
        _accessor.Mapper.Map<TSource, TDestination>(source);

    public TDestination Map<TSource, TDestination>(TSource source, TDestination destination) =>
        _accessor.Mapper.Map(source, destination);
}

/// <summary>Same configuration as the plain mapper: all added maps are shared.</summary>
public class AutoMapperObjectMapper<TContext> : AutoMapperObjectMapper, IObjectMapper<TContext>
{
    public AutoMapperObjectMapper(AbpAutoMapperAccessor accessor) : base(accessor) { }
}

public static class AbpAutoMapperServiceCollectionExtensions
{
    /// <summary>Registers IObjectMapper&lt;TContext&gt; (needs AbpAutoMapperModule).</summary>
    public static IServiceCollection AddAutoMapperObjectMapper<TContext>(this IServiceCollection services) =>
        services.Replace(ServiceDescriptor.Transient<IObjectMapper<TContext>, AutoMapperObjectMapper<TContext>>());
}
