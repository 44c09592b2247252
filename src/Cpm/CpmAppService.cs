/*
 * Base for application services, setting CpmResource for localized text and CpmApplicationModule
 * as the object-mapping context.
 */
using Zalvotia.Ics.Cpm.Localization;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Cpm;

public abstract class CpmAppService : ApplicationService
{
    protected CpmAppService()
    {
        LocalizationResource = typeof(CpmResource);
        ObjectMapperContext = typeof(CpmApplicationModule);
    }
}
