/*
 * Wires the application layer onto its domain and contracts modules, turns on AutoMapper object
 * mapping, and publishes automatic distributed events for four entity types, each sent as its own
 * event transfer object.
 */
using Zalvotia.Ics.Cpm.DropBarges.Etos;
using Zalvotia.Ics.Cpm.DropBarges;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.InventoryManagement.Etos;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Orders.Etos;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.Modularity;

namespace Zalvotia.Ics.Cpm
{
    [DependsOn(
        typeof(CpmDomainModule),
        typeof(CpmApplicationContractsModule),
        typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule)

    )]
    public class CpmApplicationModule : AbpModule
    {
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddAutoMapperObjectMapper<CpmApplicationModule>();

            Configure<AbpAutoMapperOptions>(options =>
            {
                // With validate set to true, AutoMapper checks these profiles at startup, so a
                // destination member with no mapping fails early rather than at first use.
                options.AddMaps<CpmApplicationModule>(validate: true);
            });

            // Each entity needs both lines. The selector turns on automatic created, updated and
            // deleted events, and the Eto mapping picks the payload type those events carry.
            Configure<AbpDistributedEntityEventOptions>(options =>
            {
                //Entity to Entity Event
                options.AutoEventSelectors.Add<CpmOrder>();              
                options.EtoMappings.Add<CpmOrder, CpmOrderEto>();
                options.AutoEventSelectors.Add<CpmOrderDetail>();
                options.EtoMappings.Add<CpmOrderDetail, CpmOrderDetailEto>();

                options.AutoEventSelectors.Add<CpmGodownEntry>(); // Sync updates automatically
                options.EtoMappings.Add<CpmGodownEntry, CpmGodownEntryEto>();

                options.AutoEventSelectors.Add<CpmDropBargeBill>(); // Sync updates automatically
                options.EtoMappings.Add<CpmDropBargeBill, CpmDropBargeBillEto>();

            });
        }
    }
}
