/*
 * Turns each newly created drop barge bill into a distributed event message. The new entity is
 * mapped to its eto and enriched with its component's type code and unique number. When a godown
 * entry exists for that component, its prefabrication yard storage id is added too, and the result
 * is published on the distributed bus. The two lookups must run in this order because the godown
 * query needs the component's id.
 */
using Zalvotia.Ics.Cpm;
using Zalvotia.Ics.Cpm.DropBarges;
using Zalvotia.Ics.Cpm.DropBarges.Etos;
using Zalvotia.Ics.Cpm.InventoryManagement;
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.ObjectMapping;

namespace Zalvotia.Ics.Electric.LocalEventHandlers
{
    public class CpmDropBargeBillLocalEventHandler : ILocalEventHandler<EntityCreatedEventData<CpmDropBargeBill>>, ITransientDependency
    {
        private readonly IObjectMapper<CpmApplicationModule> _objectMapper;
        private readonly IDistributedEventBus _eventbus;
        private readonly ICpmComponentRepository _componentRepository;
        private readonly ICpmGodownEntryRepository _cpmGodownEntryRepository;
        public CpmDropBargeBillLocalEventHandler(
             IObjectMapper<CpmApplicationModule> objectMapper,
              IDistributedEventBus eventbus,
              ICpmComponentRepository componentRepository,
              ICpmGodownEntryRepository cpmGodownEntryRepository)
        {
            _eventbus = eventbus;
            _objectMapper = objectMapper;
            _componentRepository = componentRepository;
            _cpmGodownEntryRepository = cpmGodownEntryRepository;
        }

        public async Task HandleEventAsync(EntityCreatedEventData<CpmDropBargeBill> eventData)
        {
            // Mapping comes first because the component lookup reads CpmComponentId from the eto
            // rather than from the entity.
            var eto = _objectMapper.Map<CpmDropBargeBill, CpmDropBargeBillEto>(eventData.Entity);
            var c = await _componentRepository.GetAsync(eto.CpmComponentId).ConfigureAwait(false);
            if (c != null)
            {
                eto.CpmComponentTypeCode = c.Code;
                eto.CpmComponentCode=c.UniqueNo;
                // Reached only when the component was found; with no godown entry, StorageId keeps
                // whatever value the mapper gave it.
                var gdEntry = await _cpmGodownEntryRepository.GetByCpmComponentIdAsync(c.Id).ConfigureAwait(false);
                if (gdEntry!=null)
                {
                    eto.StorageId=gdEntry.PrefabricationYardStorageId;
                }
            }
            // The eto is published even when the lookups found nothing. The two true arguments are
            // ABP's onUnitOfWorkComplete and useOutbox flags, so sending waits for the current
            // unit of work to complete and goes through the outbox.
            await _eventbus.PublishAsync(eto, true, true).ConfigureAwait(false);
        }
    }
}
