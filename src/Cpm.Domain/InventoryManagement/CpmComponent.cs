/*
 * Defines the domain entities for components, godown entries with their detail lines, and
 * component types, plus their repositories. Each entity is a fully audited, multi-tenant aggregate
 * root keyed by Guid. A godown entry and its detail line reference a component through
 * CpmComponentId. The component in turn points to its project, unit project, part project, order
 * and order line.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.Reports;

namespace Zalvotia.Ics.Cpm.InventoryManagement;

/// <summary>
/// One precast component of an order line, numbered within its part project and code. The
/// times record when it reached each stage.
/// </summary>
public class CpmComponent : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid UnitProjectId { get; set; }
    public Guid PartProjectId { get; set; }
    public Guid OrderId { get; set; }
    public Guid OrderDetailId { get; set; }
    public string Code { get; set; }
    public string UniqueNo { get; set; }
    public int ProjectInCodeNo { get; set; }
    /// <summary>
    /// NewComponentType is a string type name; ComponentTypeId is a separate optional id.
    /// </summary>
    public string NewComponentType { get; set; }
    public Guid? ComponentTypeId { get; set; }
    public string ProductName { get; set; }
    /// <summary>
    /// Because the enum values are aliased, a check against Inbounded also matches Warehousing and
    /// 已入库, since all three equal 4.
    /// </summary>
    public CpmComponentState CpmComponentState { get; set; }
    /// <summary>
    /// Names the casting bed; null when there is none.
    /// </summary>
    public Guid? PedestalId { get; set; }
    /// <summary>
    /// Each stage time is nullable; null means no time has been recorded for that stage.
    /// </summary>
    public DateTime? PlanProduceTime { get; set; }
    public DateTime? ProduceTime { get; set; }
    public DateTime? CompleteTime { get; set; }
    public DateTime? GodownEntryTime { get; set; }
    public DateTime? DropBargesTime { get; set; }
    public DateTime? Instar { get; set; }
    public string LeaveFactoryCode { get; set; }
    public string Mailing { get; set; }
    public DateTime? LeaveFactory { get; set; }
    public DateTime? LeavePort { get; set; }
    public DateTime? Godown { get; set; }
    public DateTime? SendOutDeliveryTime { get; set; }
}

/// <summary>A warehouse entry: a component put into a yard storage.</summary>
public class CpmGodownEntry : FullAuditedAggregateRoot<Guid>, IMultiTenant, ICpmStageRecord
{
    public Guid? TenantId { get; set; }
    public string Code { get; set; }
    public Guid CpmComponentId { get; set; }
    public DateTime RecordTime { get; set; }
    public Guid PrefabricationYardStorageId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid UnitProjectId { get; set; }
    public Guid OrderId { get; set; }
    public Guid DetailOrderId { get; set; }
}

/// <summary>
/// Links a bill to one component through two required ids; the drop-barge detail's links are
/// nullable.
/// </summary>
public class CpmGodownEntryDetail : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    public Guid BillId { get; set; }
    public Guid CpmComponentId { get; set; }
}

public class CpmNewComponentType : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    public string Text { get; set; }
    public string Code { get; set; }
}

public interface ICpmComponentRepository : IRepository<CpmComponent, Guid>, ICpmReportCountRepository
{
}

public interface ICpmGodownEntryRepository : IRepository<CpmGodownEntry, Guid>, ICpmReportCountRepository
{
    /// <summary>The component's entry, or null when it was never warehoused.</summary>
    Task<CpmGodownEntry> GetByCpmComponentIdAsync(Guid cpmComponentId);
}

public interface ICpmGodownEntryDetailRepository : IRepository<CpmGodownEntryDetail, Guid>
{
}

public interface ICpmNewComponentTypeRepository : IRepository<CpmNewComponentType, Guid>
{
}
