// Stand-in for Volo.Abp.Uow (not served here): unit of work with one DbContext and one transaction per unit.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.ObjectMapping;

namespace Volo.Abp.Uow;

public interface IUnitOfWork : IDisposable
{
    /// <summary>
    /// Saves, raises the local entity events (repeating while handlers change entities), queues
    /// the selected distributed entity events, commits, then delivers the queued distributed events.
    /// If anything before the commit throws, the unit is rolled back and the exception rethrown.
    /// </summary>
    Task CompleteAsync();
}

public interface IUnitOfWorkManager
{
    /// <summary>
    /// Starts a unit that becomes ambient for the calling async flow (Current). Inside an active
    /// unit, Begin joins it: the returned handle completes and disposes nothing.
    /// Disposing a unit that was not completed rolls it back.
    /// </summary>
    IUnitOfWork Begin();

    /// <summary>The active unit of this async flow, or null (also once it has committed).</summary>
    IUnitOfWork Current { get; }
}

public class UnitOfWorkManager : IUnitOfWorkManager
{
    private readonly AsyncLocal<UnitOfWork> _current = new();
    private readonly IServiceScopeFactory _scopeFactory;

    public UnitOfWorkManager(IServiceScopeFactory scopeFactory) => _scopeFactory = scopeFactory;

    public IUnitOfWork Current => Active;

    internal UnitOfWork Active
    {
        get
        {
            var unit = _current.Value;
            while (unit is { IsEnded: true }) unit = unit.Outer;
            return unit;
        }
    }

    public IUnitOfWork Begin()
    {
        if (Active != null) return JoinedUnitOfWork.Instance;
        var unit = new UnitOfWork(_scopeFactory.CreateScope(), _current.Value, u => { if (_current.Value == u) _current.Value = u.Outer; });
        _current.Value = unit;
        return unit;
    }

    private sealed class JoinedUnitOfWork : IUnitOfWork
    {
        public static readonly JoinedUnitOfWork Instance = new();
        public Task CompleteAsync() => Task.CompletedTask;
        public void Dispose() { }
    }
}

internal enum EntityChangeKind { Created, Updated, Deleted }

/// <summary>
/// Owns a DI scope: DbContexts and local event handlers are resolved from it. A DbContext joins
/// the unit (and its transaction begins) when a repository first asks for it.
/// </summary>
public class UnitOfWork : IUnitOfWork
{
    private const int MaxEventRounds = 32;
    private static readonly Type[] EventTypes = { typeof(EntityCreatedEventData<>), typeof(EntityUpdatedEventData<>), typeof(EntityDeletedEventData<>) };
    private static readonly Type[] EtoTypes = { typeof(EntityCreatedEto<>), typeof(EntityUpdatedEto<>), typeof(EntityDeletedEto<>) };
    private readonly IServiceScope _scope;
    private readonly Action<UnitOfWork> _onDisposed;
    private readonly Dictionary<Type, DbContext> _dbContexts = new();
    private readonly List<IDbContextTransaction> _transactions = new();
    private readonly List<(EntityChangeKind Kind, object Entity)> _entityChanges = new();
    private readonly List<object> _distributedEvents = new();
    private bool _committed, _ended, _disposed;

    internal UnitOfWork(IServiceScope scope, UnitOfWork outer, Action<UnitOfWork> onDisposed)
    {
        _scope = scope;
        Outer = outer;
        _onDisposed = onDisposed;
    }

    internal UnitOfWork Outer { get; }
    /// <summary>Committed, rolled back or disposed: no longer Current.</summary>
    internal bool IsEnded => _ended;
    public IServiceProvider ServiceProvider => _scope.ServiceProvider;

    internal async Task<TDbContext> GetDbContextAsync<TDbContext>() where TDbContext : DbContext
    {
        if (_dbContexts.TryGetValue(typeof(TDbContext), out var existing)) return (TDbContext)existing;
        var dbContext = ServiceProvider.GetRequiredService<TDbContext>();
        if (dbContext is IAbpEfCoreDbContext abp) abp.UnitOfWork = this;
        _dbContexts.Add(typeof(TDbContext), dbContext);
        _transactions.Add(await dbContext.Database.BeginTransactionAsync());
        return dbContext;
    }

    internal void AddEntityChange(EntityChangeKind kind, object entity)
    {
        if (!_entityChanges.Any(c => c.Kind == kind && ReferenceEquals(c.Entity, entity)))
            _entityChanges.Add((kind, entity));
    }

    internal void AddDistributedEvent(object eventData) => _distributedEvents.Add(eventData);

    public async Task CompleteAsync()
    {
        if (IsEnded) throw new AbpException("This unit of work has already ended.");
        var localBus = ServiceProvider.GetRequiredService<LocalEventBus>();
        var bus = ServiceProvider.GetRequiredService<LocalDistributedEventBus>();
        try
        {
            var allChanges = new List<(EntityChangeKind Kind, object Entity)>();
            for (var round = 0; ; round++)
            {
                foreach (var dbContext in _dbContexts.Values) await dbContext.SaveChangesAsync();
                if (_entityChanges.Count == 0) break;
                if (round == MaxEventRounds)
                    throw new AbpException($"Local entity event handlers kept changing entities after {MaxEventRounds} rounds.");
                var batch = _entityChanges.ToList();
                _entityChanges.Clear();
                allChanges.AddRange(batch);
                foreach (var (kind, entity) in batch)
                    await localBus.PublishAsync(Activator.CreateInstance(EventTypes[(int)kind].MakeGenericType(entity.GetType()), entity), ServiceProvider);
            }
            QueueDistributedEntityEvents(allChanges);
            foreach (var transaction in _transactions) await transaction.CommitAsync();
            _committed = _ended = true;
        }
        catch
        {
            await RollbackAsync();
            throw;
        }
        foreach (var eventData in _distributedEvents) await bus.DeliverAsync(eventData);
    }

    private void QueueDistributedEntityEvents(List<(EntityChangeKind Kind, object Entity)> changes)
    {
        var options = ServiceProvider.GetRequiredService<IOptions<AbpDistributedEntityEventOptions>>().Value;
        IObjectMapper mapper = null;
        foreach (var (kind, entity) in changes)
        {
            var entityType = entity.GetType();
            if (!options.IsSelected(entityType)) continue;
            if (!options.EtoMappings.TryGetValue(entityType, out var etoType))
            {
                ServiceProvider.GetRequiredService<ILogger<UnitOfWork>>()
                    .LogWarning("No ETO mapping for selected entity {EntityType}; its distributed event is skipped.", entityType.FullName);
                continue;
            }
            mapper ??= ServiceProvider.GetRequiredService<IObjectMapper>();
            var eto = ObjectMapperExtensions.Map(mapper, entityType, etoType, entity);
            AddDistributedEvent(Activator.CreateInstance(EtoTypes[(int)kind].MakeGenericType(etoType), eto));
        }
    }

    private async Task RollbackAsync()
    {
        _ended = true;
        _distributedEvents.Clear();
        foreach (var transaction in _transactions)
        {
            try { await transaction.RollbackAsync(); } catch { /* connection already gone */ }
            await transaction.DisposeAsync();
        }
        _transactions.Clear();
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = _ended = true;
        foreach (var transaction in _transactions)
        {
            if (!_committed) try { transaction.Rollback(); } catch { /* connection already gone */ }
            transaction.Dispose();
        }
        _scope.Dispose();
        _onDisposed(this);
    }
}
