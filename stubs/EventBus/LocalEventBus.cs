// Stand-in for Volo.Abp.EventBus (not served here): local event handlers, found among the service registrations.
using System.Runtime.ExceptionServices;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.EventBus.Distributed;

namespace Volo.Abp.EventBus;

public interface ILocalEventHandler<in TEvent>
{
    Task HandleEventAsync(TEvent eventData);
}

/// <summary>
/// Handler classes in registration order, collected from the service registrations by
/// AbpDddDomainModule: the conventional registrar registers a handler class as itself, not under
/// its handler interfaces.
/// </summary>
internal sealed class EventHandlerRegistry
{
    public List<Type> LocalHandlers { get; } = new();
    public List<Type> DistributedHandlers { get; } = new();

    public void TryAdd(Type type)
    {
        if (Implements(type, typeof(ILocalEventHandler<>)) && !LocalHandlers.Contains(type)) LocalHandlers.Add(type);
        if (Implements(type, typeof(IDistributedEventHandler<>)) && !DistributedHandlers.Contains(type)) DistributedHandlers.Add(type);
    }

    private static bool Implements(Type type, Type openInterface) =>
        type.IsClass && !type.IsAbstract && HandlerInterfaces(type, openInterface).Any();

    public static IEnumerable<Type> HandlerInterfaces(Type type, Type openInterface) =>
        type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == openInterface);

    /// <summary>
    /// Calls HandleEventAsync of every handler interface (of <paramref name="handlerTypes"/>, in
    /// order) whose event type accepts the event. Handlers come from <paramref name="serviceProvider"/>.
    /// </summary>
    public static async Task InvokeAsync(IEnumerable<Type> handlerTypes, Type openInterface, object eventData, IServiceProvider serviceProvider)
    {
        foreach (var handlerType in handlerTypes)
        {
            var interfaces = HandlerInterfaces(handlerType, openInterface)
                .Where(i => i.GenericTypeArguments[0].IsInstanceOfType(eventData)).ToList();
            if (interfaces.Count == 0) continue;
            var handler = serviceProvider.GetService(handlerType) ?? ActivatorUtilities.CreateInstance(serviceProvider, handlerType);
            foreach (var handlerInterface in interfaces)
            {
                Task task;
                try
                {
                    task = (Task)handlerInterface.GetMethod("HandleEventAsync")!.Invoke(handler, new[] { eventData });
                }
                catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                await task;
            }
        }
    }
}

/// <summary>Hands an event to the local handlers; used by the unit of work for entity events.</summary>
internal sealed class LocalEventBus
{
    private readonly EventHandlerRegistry _registry;

    public LocalEventBus(EventHandlerRegistry registry) => _registry = registry;

    public Task PublishAsync(object eventData, IServiceProvider serviceProvider) =>
        EventHandlerRegistry.InvokeAsync(_registry.LocalHandlers, typeof(ILocalEventHandler<>), eventData, serviceProvider);
}
