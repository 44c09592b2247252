/*
 * Domain layer module of Cpm, built on ABP's DDD domain module.
 */
using Volo.Abp.Domain;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Cpm;

[DependsOn(typeof(AbpDddDomainModule))]
public class CpmDomainModule : AbpModule
{
}
