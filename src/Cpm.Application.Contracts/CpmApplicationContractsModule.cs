/*
 * Registers the application contracts module on top of the Cpm domain module.
 */
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Cpm;

[DependsOn(typeof(CpmDomainModule))]
public class CpmApplicationContractsModule : AbpModule
{
}
