namespace Zalvotia.Ics.Cpm.Localization;

/// <summary>
/// The module's localization resource; app services name it as their LocalizationResource.
/// </summary>
public class CpmResource
{
}
