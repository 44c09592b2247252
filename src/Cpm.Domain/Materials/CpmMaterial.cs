/*
 * Defines the material entity with its three quantities and two movement entities, receipts and
 * consumptions, which share one shape: a material id, a count and an agent. All three are fully
 * audited, multi-tenant aggregate roots with a Guid key, and each has its own repository.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.Cpm.Materials;

/// <summary>A material with its received (InCount), issued (OutCount) and on-hand (Count) quantities.</summary>
public class CpmMaterial : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    public string Model { get; set; }
    public int InCount { get; set; }
    public int OutCount { get; set; }
    public int Count { get; set; }
}

/// <summary>A receipt of a material.</summary>
public class CpmMaterialRecord : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    /// <summary>
    /// Refers to a CpmMaterial by its Guid key.
    /// </summary>
    public Guid MaterialId { get; set; }
    public int Count { get; set; }
    public string Agent { get; set; }
}

/// <summary>A consumption (issue) of a material.</summary>
public class CpmMaterialConsumeRecord : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }
    /// <summary>
    /// Refers to a CpmMaterial by its Guid key, the same way as a receipt.
    /// </summary>
    public Guid MaterialId { get; set; }
    public int Count { get; set; }
    public string Agent { get; set; }
}

public interface ICpmMaterialRepository : IRepository<CpmMaterial, Guid>
{
}

public interface ICpmMaterialRecordRepository : IRepository<CpmMaterialRecord, Guid>
{
}

public interface ICpmMaterialConsumeRecordRepository : IRepository<CpmMaterialConsumeRecord, Guid>
{
}
