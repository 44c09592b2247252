// Stand-in for Volo.Abp.Authorization (not served here): the exception a failed policy check throws.
namespace Volo.Abp.Authorization;

public class AbpAuthorizationException : AbpException
{
    public AbpAuthorizationException(string message = null, Exception innerException = null)
        : base(message, innerException) { }
}
