/*
 * Keeps a material's received total and stock balance in step with its receipt records, and
 * forwards each record change as a distributed event. On any create, update or delete of a record,
 * the record is mapped to its event object and stamped with the material's code and name. The
 * material's InCount is then recomputed from its records, and Count is set to InCount minus
 * OutCount.
 */
using Zalvotia.Ics.Cpm.Materials;
using Zalvotia.Ics.Cpm.Materials.Etos;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.ObjectMapping;

namespace Zalvotia.Ics.Cpm.LocalEventHandlers;

public class CpmMaterialRecordLocalEventHandler :
    ILocalEventHandler<EntityChangedEventData<CpmMaterialRecord>>,
    ITransientDependency
{
    private readonly IDistributedEventBus _eventbus;
    private readonly ICpmMaterialRepository _materialRepository;
    private readonly ICpmMaterialRecordRepository _recordRepository;
    private readonly IObjectMapper<CpmApplicationModule> _objectMapper;

    public CpmMaterialRecordLocalEventHandler(
        IDistributedEventBus eventbus, ICpmMaterialRepository materialRepository,
        ICpmMaterialRecordRepository recordRepository, IObjectMapper<CpmApplicationModule> objectMapper)
    {
        _eventbus = eventbus;
        _materialRepository = materialRepository;
        _recordRepository = recordRepository;
        _objectMapper = objectMapper;
    }

    public async Task HandleEventAsync(EntityChangedEventData<CpmMaterialRecord> eventData)
    {
        var entity = eventData.Entity;

        // The event is mapped from the changed record before the material is read, so it is built
        // and published even when no material matches.
        var eto = _objectMapper.Map<CpmMaterialRecord, CpmMaterialRecordEto>(eventData.Entity);

        var material = await _materialRepository.GetAsync(eto.MaterialId);
        if (material != null)
        {
            eto.MaterialCode = material.Code;
            eto.MaterialName = material.Name;

            // Sums every other receipt for the material and adds this one's current Count unless
            // it is being deleted. Example: others 100, this 20, OutCount 35 gives InCount 120 and
            // Count 85; deleting this one gives InCount 100 and Count 65.
            var query = (await _recordRepository.GetQueryableAsync())
                .Where(_ => _.MaterialId == material.Id && _.Id != entity.Id)
                .Select(_ => _.Count);
            material.InCount = await _recordRepository.AsyncExecuter.SumAsync(query) + (entity.IsDeleted ? 0 : entity.Count);
            // Count uses the OutCount already stored on the material, which this handler reads but
            // does not change.
            material.Count = material.InCount - material.OutCount;
        }

        await _eventbus.PublishAsync(eto);
    }
}
