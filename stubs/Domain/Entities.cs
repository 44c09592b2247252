// Stand-in for Volo.Abp.Ddd.Domain (not served here): entity and aggregate bases, not-found exception.
namespace Volo.Abp.Domain.Entities;

public interface IEntity<TKey>
{
    TKey Id { get; }
}

public abstract class Entity<TKey> : IEntity<TKey>
{
    /// <summary>Public setter so reference rows can be seeded with fixed ids.</summary>
    public virtual TKey Id { get; set; }
}

public abstract class AggregateRoot<TKey> : Entity<TKey>
{
}

public class EntityNotFoundException : AbpException
{
    public Type EntityType { get; }
    public object Id { get; }

    public EntityNotFoundException(Type entityType, object id)
        : base($"There is no such an entity. Entity type: {entityType.FullName}, id: {id}")
    {
        EntityType = entityType;
        Id = id;
    }
}
