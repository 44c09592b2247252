// Stand-in for Volo.Abp.Authorization.Abstractions (not served here): permission checks without a sign-in service.
using Microsoft.Extensions.Configuration;

namespace Volo.Abp.Authorization.Permissions;

public interface IPermissionChecker
{
    Task<bool> IsGrantedAsync(string name);
}

/// <summary>
/// There is no sign-in here: exactly the names listed in configuration "Permissions:Granted"
/// (a string array, read at each check) are granted.
/// </summary>
public class ConfigurationPermissionChecker : IPermissionChecker
{
    private readonly IConfiguration _configuration;

    public ConfigurationPermissionChecker(IConfiguration configuration) => _configuration = configuration;

    public Task<bool> IsGrantedAsync(string name) => Task.FromResult(
        _configuration.GetSection("Permissions:Granted").GetChildren().Any(c => string.Equals(c.Value, name, StringComparison.Ordinal)));
}
