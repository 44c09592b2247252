// Stand-in for Volo.Abp.EntityFrameworkCore (not served here): module, DbContext registration and provider.
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Data;
using Volo.Abp.Domain;
using Volo.Abp.Modularity;
using Volo.Abp.Uow;

namespace Volo.Abp.EntityFrameworkCore;

[DependsOn(typeof(AbpDddDomainModule))]
public class AbpEntityFrameworkCoreModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.TryAddTransient(typeof(IDbContextProvider<>), typeof(UnitOfWorkDbContextProvider<>));
    }
}

public interface IDbContextProvider<TDbContext> where TDbContext : DbContext
{
    Task<TDbContext> GetDbContextAsync();
}

/// <summary>
/// Inside a unit of work: the unit's context (created on first use, with its transaction).
/// Outside one: the context of the DI scope this provider was resolved from; repositories then
/// save every write at once and no entity events are raised.
/// </summary>
public class UnitOfWorkDbContextProvider<TDbContext> : IDbContextProvider<TDbContext> where TDbContext : DbContext
{
    private readonly UnitOfWorkManager _unitOfWorkManager;
    private readonly IServiceProvider _serviceProvider;

    public UnitOfWorkDbContextProvider(IUnitOfWorkManager unitOfWorkManager, IServiceProvider serviceProvider)
    {
        _unitOfWorkManager = (UnitOfWorkManager)unitOfWorkManager;
        _serviceProvider = serviceProvider;
    }

    public Task<TDbContext> GetDbContextAsync() =>
        _unitOfWorkManager.Active is { } unit
            ? unit.GetDbContextAsync<TDbContext>()
            : Task.FromResult(_serviceProvider.GetRequiredService<TDbContext>());
}

public static class AbpEfCoreServiceCollectionExtensions
{
    /// <summary>
    /// Registers <typeparamref name="TDbContext"/> (scoped, created with ActivatorUtilities and
    /// given the IDataFilter) and its DbContextOptions (singleton). Without
    /// <paramref name="configure"/> it uses SQLite with the connection string "Default"
    /// (configuration key ConnectionStrings:Default); otherwise <paramref name="configure"/>
    /// sets the provider, e.g. <c>o => o.UseSqlite(connection)</c>.
    /// </summary>
    public static IServiceCollection AddAbpDbContext<TDbContext>(this IServiceCollection services,
        Action<DbContextOptionsBuilder> configure = null) where TDbContext : DbContext
    {
        services.Replace(ServiceDescriptor.Singleton(sp =>
        {
            var builder = new DbContextOptionsBuilder<TDbContext>();
            if (configure != null) configure(builder);
            else builder.UseSqlite(sp.GetRequiredService<IConfiguration>().GetConnectionString("Default")
                ?? throw new AbpException("Connection string 'Default' (ConnectionStrings:Default) is not configured."));
            return builder.Options;
        }));
        services.Replace(ServiceDescriptor.Scoped(sp =>
        {
            var dbContext = ActivatorUtilities.CreateInstance<TDbContext>(sp);
            if (dbContext is IAbpEfCoreDbContext abp) abp.DataFilter = sp.GetService<IDataFilter>();
            return dbContext;
        }));
        return services;
    }
}
