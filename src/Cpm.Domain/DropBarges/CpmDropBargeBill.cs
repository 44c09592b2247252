using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Reports;

namespace Zalvotia.Ics.Cpm.DropBarges;

/// <summary>A drop-barge (shipping) bill for one component.</summary>
public class CpmDropBargeBill : FullAuditedAggregateRoot<Guid>, IMultiTenant, ICpmStageRecord
{
    public Guid? TenantId { get; set; }
    public string Code { get; set; }
    public Guid CpmComponentId { get; set; }
    public DateTime RecordTime { get; set; }
    public Guid ProjectId { get; set; }
    public Guid UnitProjectId { get; set; }
    public Guid OrderId { get; set; }
    public Guid DetailOrderId { get; set; }

    // Filled from the component and order line when bills are listed; not stored.
    public string CpmComponentCode { get; set; }
    public Guid? ComponentTypeId { get; set; }
    public int DetailOrderQuantity { get; set; }
}

public class CpmDropBargeDetail : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    public Guid? BillId { get; set; }
    public Guid? RecordId { get; set; }
}

public interface ICpmDropBargeBillRepository : IRepository<CpmDropBargeBill, Guid>, ICpmReportCountRepository
{
    /// <summary>
    /// Bills (of <paramref name="bills"/> when given) with their order line (DetailOrderId) and
    /// component (CpmComponentId), sorted (newest first when sorting is empty) and paged.
    /// </summary>
    Task<List<(CpmDropBargeBill, CpmOrderDetail, CpmComponent)>> GetDropBargeBillsWithDetailsPaginatedAsync(
        string sorting, int skipCount, int maxResultCount, IQueryable<CpmDropBargeBill> bills = null);
}

public interface ICpmDropBargeDetailRepository : IRepository<CpmDropBargeDetail, Guid>
{
}
