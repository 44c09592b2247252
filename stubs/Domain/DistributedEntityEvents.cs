// Stand-in for Volo.Abp.Ddd.Domain (not served here): distributed entity events and their options.
namespace Volo.Abp.Domain.Entities.Events.Distributed;

public class EntityCreatedEto<TEntityEto>
{
    public TEntityEto Entity { get; set; }
    public EntityCreatedEto(TEntityEto entity) => Entity = entity;
}

public class EntityUpdatedEto<TEntityEto>
{
    public TEntityEto Entity { get; set; }
    public EntityUpdatedEto(TEntityEto entity) => Entity = entity;
}

public class EntityDeletedEto<TEntityEto>
{
    public TEntityEto Entity { get; set; }
    public EntityDeletedEto(TEntityEto entity) => Entity = entity;
}

/// <summary>
/// Entity types whose changes the unit of work publishes on the distributed bus, and the ETO type
/// each is mapped to (through IObjectMapper) before publishing.
/// </summary>
public class AbpDistributedEntityEventOptions
{
    public List<NamedTypeSelector> AutoEventSelectors { get; } = new();
    public EtoMappingDictionary EtoMappings { get; } = new();

    public bool IsSelected(Type entityType) => AutoEventSelectors.Any(s => s.Predicate(entityType));
}

/// <summary>Entity type → ETO type.</summary>
public class EtoMappingDictionary : Dictionary<Type, Type>
{
    public void Add<TEntity, TEntityEto>() => this[typeof(TEntity)] = typeof(TEntityEto);
}

public static class EntitySelectorListExtensions
{
    /// <summary>Selects <typeparamref name="TEntity"/> and types derived from it.</summary>
    public static void Add<TEntity>(this IList<NamedTypeSelector> selectors)
    {
        selectors.Add(new NamedTypeSelector(typeof(TEntity).FullName, t => typeof(TEntity).IsAssignableFrom(t)));
    }
}
