// Stand-in for Volo.Abp.Users.Abstractions (not served here): only so that `using Volo.Abp.Users;` resolves.
namespace Volo.Abp.Users;

/// <summary>Imported by CpmDropBargeBillAppService but not called; not registered.</summary>
public interface ICurrentUser
{
    Guid? Id { get; }
}
