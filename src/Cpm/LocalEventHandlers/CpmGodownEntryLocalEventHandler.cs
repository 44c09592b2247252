/*
 * Republishes every change to a godown entry as a distributed event. The entry is mapped to its
 * event object, and the component's type code, unique number, new component type and project
 * number are copied onto it when the component is found. The result is then published.
 */
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.InventoryManagement.Etos;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.ObjectMapping;

namespace Zalvotia.Ics.Cpm.LocalEventHandlers;

/// <summary>
/// EntityChangedEventData covers creation, update and deletion alike, so deleted entries are
/// published too.
/// </summary>
public class CpmGodownEntryLocalEventHandler : ILocalEventHandler<EntityChangedEventData<CpmGodownEntry>>, ITransientDependency
{
    private readonly IObjectMapper<CpmApplicationModule> _objectMapper;
    private readonly IDistributedEventBus _eventbus;
    private readonly ICpmComponentRepository _componentRepository;

    public CpmGodownEntryLocalEventHandler(IObjectMapper<CpmApplicationModule> objectMapper,
        IDistributedEventBus eventbus, ICpmComponentRepository componentRepository)
    {
        _eventbus = eventbus;
        _objectMapper = objectMapper;
        _componentRepository = componentRepository;
    }

    public async Task HandleEventAsync(EntityChangedEventData<CpmGodownEntry> eventData)
    {
        var eto = _objectMapper.Map<CpmGodownEntry, CpmGodownEntryEto>(eventData.Entity);

        var component = await _componentRepository.GetAsync(eto.CpmComponentId);
        if (component != null)
        {
            eto.CpmComponentTypeCode = component.Code;
            eto.CpmComponentCode = component.UniqueNo;
            eto.NewComponentType = component.NewComponentType;
            eto.ProjectInCodeNo = component.ProjectInCodeNo;
        }

        // Publishing happens whether or not the component was found; in that case the enrichment
        // fields stay unset.
        await _eventbus.PublishAsync(eto);
    }
}
