/*
 * Reacts to every create, update or delete of a CpmRecord by syncing the record's component and
 * casting bed (pedestal), then republishing the record on the distributed event bus. On a delete
 * it refuses when the component is Completed, In or Out. Otherwise it resets the component to
 * UnInvestigated with no CompleteTime and frees the pedestal if that pedestal still holds the
 * component. On any other change it assigns the component to the record's pedestal. The published
 * ETO is mapped from the record and given the component's Code and UniqueNo.
 */
using System.Threading.Tasks;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Records;
using Zalvotia.Ics.Cpm.Records.Etos;
using Zalvotia.Ics.PrefabricationYard.Pedestals;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.ObjectMapping;

namespace Zalvotia.Ics.Electric.LocalEventHandlers
{
    public class CpmRecordLocalEventHandler :
        ILocalEventHandler<EntityChangedEventData<CpmRecord>>,
        ITransientDependency
    {
        private readonly IDistributedEventBus _eventbus;
        private readonly IObjectMapper _objectMapper;
        private readonly ICpmComponentRepository _cpmComponentRepository;
        private readonly IPrefabricationYardPedestalRepository _pedestalRepository;

        public CpmRecordLocalEventHandler(
            IDistributedEventBus eventbus,
            IObjectMapper objectMapper,
            ICpmComponentRepository cpmComponentRepository,
            IPrefabricationYardPedestalRepository pedestalRepository)
        {
            _eventbus = eventbus;
            _objectMapper = objectMapper;
            _cpmComponentRepository = cpmComponentRepository;
            _pedestalRepository = pedestalRepository;
        }

        public async Task HandleEventAsync(EntityChangedEventData<CpmRecord> eventData)
        {
            var entity = eventData.Entity;
            // Loaded before branching because the delete checks, both pedestal paths and the ETO
            // enrichment all need the component.
            var com = await _cpmComponentRepository.GetAsync(entity.CpmComponentId);
           
            // IsDeleted separates a delete from a create or update. A delete is only allowed while
            // the component has not reached Completed, In or Out.
            if (entity.IsDeleted)
            {
                //删除检验

                if (com.CpmComponentState == Cpm.Enums.CpmComponentState.Completed)
                {
                    throw new UserFriendlyException("已完成，无法删除！");
                }
                if (com.CpmComponentState == Cpm.Enums.CpmComponentState.In)
                {
                    throw new UserFriendlyException("已入库，无法删除！");
                }
                if (com.CpmComponentState == Cpm.Enums.CpmComponentState.Out)
                {
                    throw new UserFriendlyException("已出库，无法删除！");
                }

                //清除构件的完成时间
                com.CpmComponentState = Cpm.Enums.CpmComponentState.UnInvestigated;
                // Reached only after all three state checks pass, so a rejected delete leaves the
                // component unchanged.
                com.CompleteTime = null;
                await _cpmComponentRepository.UpdateAsync(com);

                // Frees the casting bed the record occupied, clearing both its component id and
                // code, unless a newer record has put another component on it.
                if (entity.PedestalId!=null)
                {
                    var ped = await _pedestalRepository.GetAsync(entity.PedestalId.Value);
                    if (ped!=null && ped.ComponentId == com.Id)
                    {
                        ped.ComponentId = null;
                        ped.ComponentCode = "";
                        await _pedestalRepository.UpdateAsync(ped);
                    }
                }
            }
            else
            {
                // Covers creates and ordinary updates: a record with a pedestal claims it for its
                // component, replacing any component the pedestal held before.
                if (entity.PedestalId != null)
                {
                    var ped = await _pedestalRepository.GetAsync(entity.PedestalId.Value);
                    if (ped != null)
                    {
                        //如果台座上的构件不是当前构件
                        if (ped.ComponentId != com.Id)
                        {
                            //更新台座信息
                            ped.ComponentId = com.Id;
                            // The pedestal stores the component's UniqueNo as its code, while the
                            // ETO below carries both Code and UniqueNo.
                            ped.ComponentCode = com.UniqueNo;
                            // Written only when the pedestal holds a different component, so
                            // repeated updates of the same record leave the pedestal alone.
                            await _pedestalRepository.UpdateAsync(ped);
                        }
                    }
                }
            }
            // Runs for deletes and other changes alike, after the component and pedestal writes. A
            // blocked delete throws earlier and publishes nothing.
            var eto = _objectMapper.Map<CpmRecord, CpmRecordEto>(eventData.Entity);
            if (com != null)
            {
                eto.ComponentCode = com.Code;
                eto.UniqueNo = com.UniqueNo;
            }
            
            await _eventbus.PublishAsync(eto);

        }
    }
}
