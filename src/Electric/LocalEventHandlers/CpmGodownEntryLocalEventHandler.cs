/*
 * Publishes a distributed event for each newly created godown entry. The entity is mapped to its
 * eto, and the linked component's type code and unique number are copied in when the component
 * lookup returns one; the result is then sent on the distributed bus.
 */
using Zalvotia.Ics.Cpm;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.InventoryManagement.Etos;
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.ObjectMapping;

namespace Zalvotia.Ics.Electric.LocalEventHandlers
{
    public class CpmGodownEntryLocalEventHandler : ILocalEventHandler<EntityCreatedEventData<CpmGodownEntry>>, ITransientDependency
    {
        private readonly IObjectMapper<CpmApplicationModule> _objectMapper;
        private readonly IDistributedEventBus _eventbus;
        private readonly ICpmComponentRepository _componentRepository;
        public CpmGodownEntryLocalEventHandler(
             IObjectMapper<CpmApplicationModule> objectMapper,
              IDistributedEventBus eventbus,
              ICpmComponentRepository componentRepository)
        {
            _eventbus = eventbus;
            _objectMapper = objectMapper;
            _componentRepository = componentRepository;
        }

        public async Task HandleEventAsync(EntityCreatedEventData<CpmGodownEntry> eventData)
        {
            var eto = _objectMapper.Map<CpmGodownEntry, CpmGodownEntryEto>(eventData.Entity);
            var c = await _componentRepository.GetAsync(eto.CpmComponentId).ConfigureAwait(false);
            // A null component leaves both code fields as the mapper set them, and the eto is
            // still published.
            if (c != null)
            {
                eto.CpmComponentTypeCode = c.Code;
                eto.CpmComponentCode = c.UniqueNo;
            }
            // The two true flags make sending wait for unit-of-work completion and route it
            // through the outbox.
            await _eventbus.PublishAsync(eto, true, true).ConfigureAwait(false);
        }
    }
}
