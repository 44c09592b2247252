using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.Cpm.Orders;

/// <summary>An order placed against a part project.</summary>
public class CpmOrder : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    public Guid ProjectId { get; set; }
    public Guid UnitProjectId { get; set; }
    public Guid PartProjectId { get; set; }
    public string Code { get; set; }
    public int CpmOrderSerialNumber { get; set; }
}

/// <summary>A line of an order: how many components of one code it asks for.</summary>
public class CpmOrderDetail : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    public Guid OrderId { get; set; }
    public string Code { get; set; }
    public int Count { get; set; }
    public string NewComponentType { get; set; }
    public float CubicMeter { get; set; }
    public int Sorting { get; set; }
}

public interface ICpmOrderRepository : IRepository<CpmOrder, Guid>
{
}

public interface ICpmOrderDetailRepository : IRepository<CpmOrderDetail, Guid>
{
}
