// Stand-in for Volo.Abp.MultiTenancy.Abstractions (not served here): tenant interfaces without tenant resolution.
namespace Volo.Abp.MultiTenancy;

public interface IMultiTenant
{
    Guid? TenantId { get; }
}

public interface ICurrentTenant
{
    Guid? Id { get; }
    string Name { get; }
}

/// <summary>There is no tenant resolution here: always the host side, Id and Name null.</summary>
public class NullCurrentTenant : ICurrentTenant
{
    public Guid? Id => null;
    public string Name => null;
}
