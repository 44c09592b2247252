// Stand-in for Volo.Abp.EventBus (not served here): the distributed bus, without a message broker.
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp.Uow;

namespace Volo.Abp.EventBus.Distributed;

public interface IDistributedEventBus
{
    Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true, bool useOutbox = true)
        where TEvent : class;
}

public interface IDistributedEventHandler<in TEvent>
{
    Task HandleEventAsync(TEvent eventData);
}

/// <summary>
/// No broker here. Inside a unit of work (and with onUnitOfWorkComplete) an event is queued and
/// delivered after the unit commits; nothing is delivered when it rolls back. Outside a unit it
/// is delivered at once. Delivery = a log line (event name and JSON) plus the in-process
/// IDistributedEventHandler&lt;T&gt; classes; a failing handler is logged, not rethrown (the data is
/// already committed). useOutbox is accepted and ignored.
/// </summary>
internal sealed class LocalDistributedEventBus : IDistributedEventBus
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { Encoder = JavaScriptEncoder.Create(UnicodeRanges.All) };
    private readonly UnitOfWorkManager _unitOfWorkManager;
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly EventHandlerRegistry _registry;
    private readonly ILogger<LocalDistributedEventBus> _logger;

    public LocalDistributedEventBus(IUnitOfWorkManager unitOfWorkManager, IServiceScopeFactory scopeFactory,
        EventHandlerRegistry registry, ILogger<LocalDistributedEventBus> logger)
    {
        _unitOfWorkManager = (UnitOfWorkManager)unitOfWorkManager;
        _scopeFactory = scopeFactory;
        _registry = registry;
        _logger = logger;
    }

    public async Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true, bool useOutbox = true)
        where TEvent : class
    {
        var unit = _unitOfWorkManager.Active;
        if (onUnitOfWorkComplete && unit != null)
        {
            unit.AddDistributedEvent(eventData);
            return;
        }
        await DeliverAsync(eventData);
    }

    /// <summary>Logs the event and runs its handlers in a new DI scope, outside any unit of work.</summary>
    public async Task DeliverAsync(object eventData)
    {
        var name = EventName(eventData.GetType());
        try
        {
            using var scope = _scopeFactory.CreateScope();
            _logger.LogInformation("Distributed event {EventName}: {EventData}", name, JsonSerializer.Serialize(eventData, eventData.GetType(), Json));
            await EventHandlerRegistry.InvokeAsync(_registry.DistributedHandlers, typeof(IDistributedEventHandler<>), eventData, scope.ServiceProvider);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Delivering distributed event {EventName} failed.", name);
        }
    }

    private static string EventName(Type type) => !type.IsGenericType
        ? type.FullName
        : $"{type.Namespace}.{type.Name[..type.Name.IndexOf('`')]}<{string.Join(",", type.GenericTypeArguments.Select(EventName))}>";
}
