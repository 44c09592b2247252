/*
 * Publishes a distributed CpmRecordPlanEto, filled with fields from the plan's component, whenever
 * a CpmRecordPlan entity changes. On a deletion it first checks the component's state: a produced,
 * completed, inbounded or outbounded component blocks it with a user-facing error. Any other state
 * puts the component back to ToBeProduced with no planned production time before the event is
 * published.
 */
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Records;
using Zalvotia.Ics.Cpm.Records.Estos;
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.ObjectMapping;

namespace Zalvotia.Ics.Electric.LocalEventHandlers;

public class CpmRecordPlanLocalEventHandler : ILocalEventHandler<EntityChangedEventData<CpmRecordPlan>>, ITransientDependency
{
    private readonly IDistributedEventBus _eventbus;
    private readonly IObjectMapper _objectMapper;
    private readonly ICpmComponentRepository _cpmComponentRepository;
    public CpmRecordPlanLocalEventHandler(IDistributedEventBus eventbus, IObjectMapper objectMapper, ICpmComponentRepository cpmComponentRepository)
    {
        _eventbus = eventbus;
        _objectMapper = objectMapper;
        _cpmComponentRepository = cpmComponentRepository;
    }

    public async Task HandleEventAsync(EntityChangedEventData<CpmRecordPlan> eventData)
    {
        var recordPlan = eventData.Entity;
        // The component is loaded before the delete check because both the state guard and the ETO
        // enrichment read it.
        var com = await _cpmComponentRepository.GetAsync(recordPlan.CpmComponentId);
        if (eventData.Entity.IsDeleted)
        {
            // Only these four states block the deletion. Any other state, such as ToBeProduced,
            // falls through, so the component is reverted and its planned time is cleared.
            switch (com.CpmComponentState)
            {
                case Cpm.Enums.CpmComponentState.Produced:
                    throw new UserFriendlyException("已生产，无法删除！");
                case Cpm.Enums.CpmComponentState.Completed:
                    throw new UserFriendlyException("已完成，无法删除！");
                case Cpm.Enums.CpmComponentState.Inbounded:
                    throw new UserFriendlyException("已入库，无法删除！");
                case Cpm.Enums.CpmComponentState.Outbounded:
                    throw new UserFriendlyException("已出库，无法删除！");
            }

            com.CpmComponentState = Cpm.Enums.CpmComponentState.ToBeProduced;
            com.PlanProduceTime = null;
            await _cpmComponentRepository.UpdateAsync(com);
        }

        var eto = _objectMapper.Map<CpmRecordPlan, CpmRecordPlanEto>(eventData.Entity);

        if (com != null)
        {
            eto.NewComponentType = com.NewComponentType;   
            eto.ComponentCode = com.Code;
            eto.ProjectInCodeNo = com.ProjectInCodeNo;
            eto.UniqueNo = com.UniqueNo;
        }
        // The two flags ask ABP to publish when the unit of work completes and through the outbox,
        // so the event is tied to the surrounding unit of work rather than sent at once.
        await _eventbus.PublishAsync(eto, true, true);
    }
}
