/*
 * Turns each newly created drop barge bill into a distributed event. The bill is mapped to its
 * event object and enriched with codes and project number from its component. Where that component
 * has a godown entry, the entry's prefabrication yard storage is added too, and the event is then
 * published on the distributed bus. The handler only subscribes to creation, so later changes to a
 * bill publish nothing from here.
 */
using Zalvotia.Ics.Cpm.DropBarges;
using Zalvotia.Ics.Cpm.DropBarges.Etos;
using Zalvotia.Ics.Cpm.InventoryManagement;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.ObjectMapping;

namespace Zalvotia.Ics.Cpm.LocalEventHandlers;

public class CpmDropBargeBillLocalEventHandler : ILocalEventHandler<EntityCreatedEventData<CpmDropBargeBill>>, ITransientDependency
{
    private readonly IObjectMapper<CpmApplicationModule> _objectMapper;
    private readonly IDistributedEventBus _eventbus;
    private readonly ICpmComponentRepository _componentRepository;
    private readonly ICpmGodownEntryRepository _cpmGodownEntryRepository;

    public CpmDropBargeBillLocalEventHandler(IObjectMapper<CpmApplicationModule> objectMapper,
        IDistributedEventBus eventbus, ICpmComponentRepository componentRepository, ICpmGodownEntryRepository cpmGodownEntryRepository)
    {
        _eventbus = eventbus;
        _objectMapper = objectMapper;
        _componentRepository = componentRepository;
        _cpmGodownEntryRepository = cpmGodownEntryRepository;
    }

    public async Task HandleEventAsync(EntityCreatedEventData<CpmDropBargeBill> eventData)
    {
        // Mapping comes first so the published object carries the bill's own fields even when the
        // lookups below find nothing.
        var eto = _objectMapper.Map<CpmDropBargeBill, CpmDropBargeBillEto>(eventData.Entity);

        var component = await _componentRepository.GetAsync(eto.CpmComponentId);
        if (component != null)
        {
            eto.CpmComponentTypeCode = component.Code;
            eto.CpmComponentCode = component.UniqueNo;
            eto.NewComponentType = component.NewComponentType;
            eto.ProjectInCodeNo = component.ProjectInCodeNo;

            // The storage lookup sits inside the component check because it is keyed by the
            // component's Id.
            var godownEntry = await _cpmGodownEntryRepository.GetByCpmComponentIdAsync(component.Id);
            if (godownEntry != null)
            {
                eto.StorageId = godownEntry.PrefabricationYardStorageId;
            }
        }

        await _eventbus.PublishAsync(eto);
    }
}
