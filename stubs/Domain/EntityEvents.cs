// Stand-in for Volo.Abp.Ddd.Domain (not served here): local entity change events raised by the unit of work.
namespace Volo.Abp.Domain.Entities.Events;

/// <summary>Base of the three events, so one handler of it receives creates, updates and deletes.</summary>
public class EntityChangedEventData<TEntity>
{
    public TEntity Entity { get; }

    public EntityChangedEventData(TEntity entity) => Entity = entity;
}

public class EntityCreatedEventData<TEntity> : EntityChangedEventData<TEntity>
{
    public EntityCreatedEventData(TEntity entity) : base(entity) { }
}

public class EntityUpdatedEventData<TEntity> : EntityChangedEventData<TEntity>
{
    public EntityUpdatedEventData(TEntity entity) : base(entity) { }
}

/// <summary>Raised for hard deletes and for soft deletes (then IsDeleted is already true).</summary>
public class EntityDeletedEventData<TEntity> : EntityChangedEventData<TEntity>
{
    public EntityDeletedEventData(TEntity entity) : base(entity) { }
}
