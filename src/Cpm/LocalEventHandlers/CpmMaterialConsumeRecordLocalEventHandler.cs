using Zalvotia.Ics.Cpm.Materials;
using Zalvotia.Ics.Cpm.Materials.Etos;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;

namespace Zalvotia.Ics.Cpm.LocalEventHandlers;

/// <summary>
/// Keeps a material's issued and on-hand quantities in step with its consumption records.
/// </summary>
public class CpmMaterialConsumeRecordLocalEventHandler : ILocalEventHandler<EntityChangedEventData<CpmMaterialConsumeRecord>>, ITransientDependency
{
    private readonly IDistributedEventBus _eventbus;
    private readonly ICpmMaterialRepository _materialRepository;
    private readonly ICpmMaterialConsumeRecordRepository _consumeRecordRepository;
    public CpmMaterialConsumeRecordLocalEventHandler(
        IDistributedEventBus eventbus, ICpmMaterialRepository materialRepository,
        ICpmMaterialConsumeRecordRepository consumeRecordRepository)
    {
        _eventbus = eventbus;
        _materialRepository = materialRepository;
        _consumeRecordRepository = consumeRecordRepository;
    }

    /// <summary>
    /// Nothing is published here; the changes to the material rely on being saved with the current
    /// unit of work.
    /// </summary>
    public async Task HandleEventAsync(EntityChangedEventData<CpmMaterialConsumeRecord> eventData)
    {
        var entity = eventData.Entity;

        var material = await _materialRepository.GetAsync(entity.MaterialId);
        if (material != null)
        {
            // The changed record is excluded and its Count added separately, so an edited count is
            // taken from the new value, not the stored one. Example: stored others 30, this record
            // 5, so OutCount is 35; once this record is deleted, OutCount is 30.
            var query = (await _consumeRecordRepository.GetQueryableAsync())
                .Where(_ => _.MaterialId == material.Id && _.Id != entity.Id)
                .Select(_ => _.Count);
            material.OutCount = await _consumeRecordRepository.AsyncExecuter.SumAsync(query) + (entity.IsDeleted ? 0 : entity.Count);
            material.Count = material.InCount - material.OutCount;
        }
    }
}
