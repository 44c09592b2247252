/*
 * Three multi-tenant, fully audited aggregates: a record and a plan that each tie one component to
 * a time and to its project, unit project, part project, order and order line, and an inspection
 * row that points at a record. Their repository interfaces add nothing to the generic IRepository.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.Cpm.Records;

/// <summary>A production record: a component produced on a pedestal.</summary>
public class CpmRecord : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    public Guid CpmComponentId { get; set; }
    public DateTime RecordTime { get; set; }
    /// <summary>
    /// Nullable, unlike the other keys, so a record can be saved without a pedestal.
    /// </summary>
    public Guid? PedestalId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid UnitProjectId { get; set; }
    public Guid PartProjectId { get; set; }
    public Guid OrderId { get; set; }
    public Guid DetailOrderId { get; set; }
}

/// <summary>A production plan for one component.</summary>
public class CpmRecordPlan : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    public Guid CpmComponentId { get; set; }
    public DateTime RecordTime { get; set; }
    public Guid ProjectId { get; set; }
    public Guid UnitProjectId { get; set; }
    public Guid PartProjectId { get; set; }
    public Guid OrderId { get; set; }
    public Guid DetailOrderId { get; set; }
}

/// <summary>An inspection of the lashing done for a production record.</summary>
public class CpmLashedRecord : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    /// <summary>
    /// The Id of the CpmRecord this inspection belongs to. It is a plain Guid with no navigation
    /// property, so EF creates no relationship for it.
    /// </summary>
    public Guid RecordId { get; set; }
    public int State { get; set; }
    public string Inspector { get; set; }
}

public interface ICpmRecordRepository : IRepository<CpmRecord, Guid>
{
}

public interface ICpmRecordPlanRepository : IRepository<CpmRecordPlan, Guid>
{
}

public interface ICpmLashedRecordRepository : IRepository<CpmLashedRecord, Guid>
{
}
