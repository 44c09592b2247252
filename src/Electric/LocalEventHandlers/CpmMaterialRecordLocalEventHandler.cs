/*
 * Forwards changes to a material record onto the distributed bus, adding the material's code and
 * name looked up by MaterialId.
 */
using Zalvotia.Ics.Cpm;
using Zalvotia.Ics.Cpm.Materials;
using Zalvotia.Ics.Cpm.Materials.Etos;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.ObjectMapping;

namespace Zalvotia.Ics.Electric.LocalEventHandlers
{
    /// <summary>
    /// Because it subscribes to EntityChangedEventData, ABP calls this handler for creates, updates
    /// and deletes alike, unlike the created-only handlers above.
    /// </summary>
    public class CpmMaterialRecordLocalEventHandler : ILocalEventHandler<EntityChangedEventData<CpmMaterialRecord>>, ITransientDependency
    {
        private readonly IDistributedEventBus _eventbus;
        private readonly ICpmMaterialRepository _materialRepository;
        private readonly IObjectMapper<CpmApplicationModule> _objectMapper;

        public CpmMaterialRecordLocalEventHandler(IDistributedEventBus eventbus, ICpmMaterialRepository materialRepository, IObjectMapper<CpmApplicationModule> objectMapper)
        {
            _eventbus = eventbus;
            _materialRepository = materialRepository;
            _objectMapper = objectMapper;
        }

        public async Task HandleEventAsync(EntityChangedEventData<CpmMaterialRecord> eventData)
        {
            // 映射eto实体
            var eto = _objectMapper.Map<CpmMaterialRecord, CpmMaterialRecordEto>(eventData.Entity);

            // When the lookup returns null, the eto keeps whatever code and name the mapper gave
            // it and is still published.
            var material = await _materialRepository.GetAsync(eto.MaterialId).ConfigureAwait(false);
            if (material != null)
            {
                eto.MaterialCode = material.Code;
                eto.MaterialName = material.Name;
            }
            // Both true flags make publishing wait for unit-of-work completion and go through the
            // outbox.
            await _eventbus.PublishAsync(eto, true, true).ConfigureAwait(false);
        }

    }
}
