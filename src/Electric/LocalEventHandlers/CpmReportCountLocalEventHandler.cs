/*
 * Reacts to local change events on CpmRecord and CpmRecordPlan entities by mapping the changed
 * entity to its event transfer object, filling in fields from its component when one is found, and
 * publishing it on the distributed event bus. Each handler then asks the report service for
 * current totals and publishes a separate count message tagged with the entity's tenant, so every
 * change sends two messages, entity first and counts second.
 */
using System;
using System.Threading.Tasks;
using Zalvotia.Ics.Cpm;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Records;
using Zalvotia.Ics.Cpm.Records.Estos;
using Zalvotia.Ics.Cpm.Records.Etos;
using Zalvotia.Ics.Cpm.Reports;
using Zalvotia.Ics.Cpm.Reports.Etos;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.ObjectMapping;

namespace Zalvotia.Ics.Electric.LocalEventHandlers
{
    /// <summary>
    /// cpm工厂统一统计
    /// </summary>
    public class CpmReportCountLocalEventHandler : ILocalEventHandler<EntityChangedEventData<CpmRecord>>,ILocalEventHandler<EntityChangedEventData<CpmRecordPlan>>, ITransientDependency
    {
        private readonly IDistributedEventBus _eventbus;
        private readonly ICpmReportAppService _service;
        private readonly IObjectMapper<CpmApplicationModule> _objectMapper;
        private readonly ICpmComponentRepository _cpmComponentRepository;
        public CpmReportCountLocalEventHandler(IDistributedEventBus eventbus, ICpmReportAppService service, IObjectMapper<CpmApplicationModule> objectMapper, ICpmComponentRepository cpmComponentRepository)
        {
            _eventbus = eventbus;
            _service = service;
            _objectMapper = objectMapper;
            _cpmComponentRepository = cpmComponentRepository;
        }


        public async Task HandleEventAsync(EntityChangedEventData<CpmRecordPlan> eventData)
        {
            var eto = _objectMapper.Map<CpmRecordPlan, CpmRecordPlanEto>(eventData.Entity);
            // FindAsync returns null for a missing component, and the null check below lets the
            // plan still publish without component fields.
            var c = await _cpmComponentRepository.FindAsync(eto.CpmComponentId).ConfigureAwait(false);
            // The plan message takes four component fields, while the record handler below copies
            // only the code and unique number.
            if (c != null)
            {
                eto.NewComponentType = c.NewComponentType;
                eto.ComponentCode = c.Code;
                eto.ProjectInCodeNo = c.ProjectInCodeNo;
                eto.UniqueNo = c.UniqueNo;
            }

            await _eventbus.PublishAsync(eto).ConfigureAwait(false);

            // GetCountAsync takes no tenant argument, so the entity's tenant is used only to tag
            // the count message.
            await PublishCountsAsync(eventData.Entity.TenantId).ConfigureAwait(false);
        }

        public async Task HandleEventAsync(EntityChangedEventData<CpmRecord> eventData)
        {
            var eto = _objectMapper.Map<CpmRecord, CpmRecordEto>(eventData.Entity);
            // Same component lookup as the plan handler; a missing component leaves the message
            // without component fields.
            var c = await _cpmComponentRepository.FindAsync(eto.CpmComponentId).ConfigureAwait(false);
            if (c != null)
            {
                eto.ComponentCode = c.Code;
                eto.UniqueNo = c.UniqueNo;
            }

            await _eventbus.PublishAsync(eto).ConfigureAwait(false);

          await  PublishCountsAsync(eventData.Entity.TenantId).ConfigureAwait(false);
        }


        /// <summary>
        /// A null tenantId, as for a host-level entity, passes through unchanged into the count
        /// message.
        /// </summary>
        private async Task PublishCountsAsync(Guid? tenantId)
        {
            // Totals are fetched in full after every change rather than adjusted from the changed
            // entity.
            var counts = await _service.GetCountAsync().ConfigureAwait(false);
            // Each plan and record total is copied one-to-one, per category and overall.
            var eto = new CpmReportCountEto()
            {
                TenantId = tenantId,
                SbgjPlan =counts.SbgjPlan,
                SbgjRecord = counts.SbgjRecord,
                DgzPlan = counts.DgzPlan,
                DgzRecord = counts.DgzRecord,
                PhcPlan = counts.PhcPlan,
                PhcRecord = counts.PhcRecord,
                AllPlan = counts.AllPlan,
                AllRecord = counts.AllRecord,
            };

            await _eventbus.PublishAsync(eto).ConfigureAwait(false);
        }
    }
}
