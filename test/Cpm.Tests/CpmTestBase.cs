using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;
using Volo.Abp.Uow;
using Xunit;
using Zalvotia.Ics.Cpm.EntityFrameworkCore;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Orders.Dtos;

namespace Zalvotia.Ics.Cpm.Tests;

/// <summary>The host's modules, with the test assembly's event recorder registered too.</summary>
[DependsOn(typeof(CpmHttpApiHostModule))]
public class CpmTestModule : AbpModule
{
}

/// <summary>Keeps every distributed event delivered after a unit of work commits.</summary>
public class DistributedEventRecorder : IDistributedEventHandler<object>, ISingletonDependency
{
    public List<object> Events { get; } = new();

    public Task HandleEventAsync(object eventData)
    {
        Events.Add(eventData);
        return Task.CompletedTask;
    }
}

/// <summary>
/// Starts the host's modules on a SQLite file of the test's own, with the host's settings and
/// reference rows, and runs each call in a unit of work as the host does.
/// </summary>
public abstract class CpmTestBase : IAsyncLifetime
{
    public static readonly Guid ProjectId = Guid.Parse("11111111-0000-0000-0000-000000000001");
    public static readonly Guid UnitProjectId = Guid.Parse("22222222-0000-0000-0000-000000000001");
    public static readonly Guid PartProjectId = Guid.Parse("33333333-0000-0000-0000-000000000001");
    public static readonly Guid OtherPartProjectId = Guid.Parse("33333333-0000-0000-0000-000000000002");
    public static readonly Guid StorageId = Guid.Parse("55555555-0000-0000-0000-000000000001");
    public static readonly Guid PedestalId = Guid.Parse("66666666-0000-0000-0000-000000000001");

    private readonly string _databasePath = Path.Combine(Path.GetTempPath(), $"cpm-test-{Guid.NewGuid():N}.db");
    protected IAbpApplicationWithInternalServiceProvider Application { get; private set; }
    protected DistributedEventRecorder Events => Application.ServiceProvider.GetRequiredService<DistributedEventRecorder>();

    /// <summary>Settings over the host's appsettings.json; a test may change them.</summary>
    protected virtual Dictionary<string, string> Settings => new()
    {
        ["ConnectionStrings:Default"] = $"Data Source={_databasePath};Pooling=False"
    };

    public async Task InitializeAsync()
    {
        Environment.SetEnvironmentVariable("Abp__Telemetry__IsEnabled", "false");
        var configuration = new ConfigurationBuilder()
            .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
            .AddInMemoryCollection(Settings)
            .Build();
        Application = await AbpApplicationFactory.CreateAsync<CpmTestModule>(options =>
            options.Services.ReplaceConfiguration(configuration));
        await Application.InitializeAsync();
        using var scope = Application.ServiceProvider.CreateScope();
        await CpmReferenceData.SeedAsync(scope.ServiceProvider.GetRequiredService<CpmDbContext>());
    }

    public async Task DisposeAsync()
    {
        await Application.ShutdownAsync();
        Application.Dispose();
        File.Delete(_databasePath);
    }

    /// <summary>Runs <paramref name="action"/> with service T in one unit of work, as a host call does.</summary>
    protected async Task<TResult> CallAsync<T, TResult>(Func<T, Task<TResult>> action)
    {
        TResult result = default;
        await CallAsync<T>(async service => result = await action(service));
        return result;
    }

    protected async Task CallAsync<T>(Func<T, Task> action)
    {
        using var scope = Application.ServiceProvider.CreateScope();
        using var unitOfWork = scope.ServiceProvider.GetRequiredService<IUnitOfWorkManager>().Begin();
        await action(scope.ServiceProvider.GetRequiredService<T>());
        await unitOfWork.CompleteAsync();
    }

    /// <summary>An order on the seeded part project with one line of the given code and count.</summary>
    protected async Task<(CpmOrderDto Order, CpmOrderDetailDto Detail)> CreateOrderAsync(string code = "B-1", int count = 2,
        Guid? partProjectId = null, float cubicMeter = 2f)
    {
        var order = await CallAsync<CpmOrderAppService, CpmOrderDto>(s => s.CreateAsync(new CreateCpmOrderDto
        {
            ProjectId = ProjectId, UnitProjectId = UnitProjectId, PartProjectId = partProjectId ?? PartProjectId,
            Code = "ORD-" + code, CpmOrderSerialNumber = 1
        }));
        var detail = await CallAsync<CpmOrderDetailAppService, CpmOrderDetailDto>(s => s.CreateAsync(new CreateCpmOrderDetailDto
        {
            OrderId = order.Id, Code = code, Count = count, NewComponentType = "Beam", CubicMeter = cubicMeter, Sorting = 1
        }));
        return (order, detail);
    }

    /// <summary>The components of a code in creation order, as the repository holds them.</summary>
    protected Task<List<CpmComponent>> ComponentsAsync(string code) =>
        CallAsync<ICpmComponentRepository, List<CpmComponent>>(async r =>
            (await r.GetListAsync(x => x.Code == code)).OrderBy(x => x.ProjectInCodeNo).ToList());
}
