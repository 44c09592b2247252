// Stand-in for Volo.Abp.Ddd.Domain (not served here): the audited aggregate base the entities use.
namespace Volo.Abp.Domain.Entities.Auditing;

/// <summary>
/// CreationTime is filled by AbpDbContext on insert when left default; IsDeleted is set by a
/// soft delete (see AbpDbContext).
/// </summary>
public abstract class FullAuditedAggregateRoot<TKey> : AggregateRoot<TKey>, ISoftDelete
{
    public virtual DateTime CreationTime { get; set; }
    public virtual bool IsDeleted { get; set; }
}
