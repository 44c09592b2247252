/*
 * Keeps components and pedestals in step with changes to a production record, then announces the
 * change on the distributed event bus. Each change first loads the record's component. A soft
 * delete is refused in three later component states. Otherwise the component goes back to 已生产 and
 * its link to the record's pedestal is cleared. A non-deleted change points the record's pedestal
 * at the component instead. Both paths end by publishing a CpmRecordEto that carries the
 * component's Code and UniqueNo.
 */
using Zalvotia.Ics.Cpm.Records;
using Zalvotia.Ics.Cpm.Records.Etos;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.DependencyInjection;
using System.Threading.Tasks;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.EventBus;
using Volo.Abp.ObjectMapping;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Volo.Abp;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.PrefabricationYard.Pedestals;
using Microsoft.Extensions.Logging;
namespace Zalvotia.Ics.Cpm.LocalEventHandlers
{
    public class CpmRecordLocalEventHandler : ILocalEventHandler<EntityChangedEventData<CpmRecord>>, ITransientDependency
    {
        private readonly IDistributedEventBus _eventbus;
        private readonly IObjectMapper _objectMapper;
        private readonly ICpmComponentRepository _cpmComponentRepository;
        private readonly IPrefabricationYardPedestalRepository _pedestalRepository;
        public CpmRecordLocalEventHandler(IDistributedEventBus eventbus,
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
            CpmRecord input = eventData.Entity;
            //获取构件信息
            CpmComponent com = await _cpmComponentRepository.GetAsync(input.CpmComponentId);
            // Any throw in this branch also skips the pedestal cleanup and the publish at the end.
            if (input.IsDeleted)
            {
                //如果构件是【已完成、已入库、已出库】则不能撤销删除跟踪
                if (com.CpmComponentState == CpmComponentState.已完成)
                {
                    throw new UserFriendlyException("已完成，无法删除！", null, null, null, LogLevel.Warning);
                }
                else if (com.CpmComponentState == CpmComponentState.已入库)
                {
                    throw new UserFriendlyException("已入库，无法删除！", null, null, null, LogLevel.Warning);
                }
                else if (com.CpmComponentState == CpmComponentState.已出库)
                {
                    throw new UserFriendlyException("已出库，无法删除！", null, null, null, LogLevel.Warning);
                }
                // Every other state, including one already at 已生产, is overwritten here. The
                // completion time is cleared as well.
                com.CpmComponentState = CpmComponentState.已生产;
                com.CompleteTime = null;
                // The component is saved before the pedestal is touched. A later failure in the
                // pedestal lookup still comes after this update call.
                await _cpmComponentRepository.UpdateAsync(com);
                
                //如果构件还在台座上，则清掉台座表里关于该构件的关联字段
                if (input.PedestalId != null)
                {
                    var pedestal = await _pedestalRepository.GetAsync(input.PedestalId.Value);
                    // GetAsync throws rather than returning null, so a missing bed stops the
                    // handler here. A bed that a newer record gave to another component keeps it.
                    if (pedestal != null && pedestal.ComponentId == com.Id)
                    {
                        pedestal.ComponentId = null;
                        // The code is reset to an empty string rather than null, while the id
                        // becomes null.
                        pedestal.ComponentCode = "";
                        await _pedestalRepository.UpdateAsync(pedestal);
                    }
                }
                
            }
            else
            {
                // Any insert or update that carries a pedestal claims that pedestal for this
                // component. This replaces whichever component held it before.
                if (input.PedestalId != null)
                {
                    var pedestal = await _pedestalRepository.GetAsync(input.PedestalId.Value);
                    if (pedestal != null)
                    {
                        // The write is skipped when the pedestal already points at this component,
                        // so repeated updates cause no extra pedestal update.
                        if (pedestal.ComponentId != com.Id)
                        {
                            pedestal.ComponentId = com.Id;
                            pedestal.ComponentCode = com.UniqueNo;
                            await _pedestalRepository.UpdateAsync(pedestal);
                        }
                    }
                }
            }
            // The message is built from the same entity as input, after any component and pedestal
            // changes above.
            var cpmRecordEto = _objectMapper.Map<CpmRecord, CpmRecordEto>(eventData.Entity);
            if (com != null)
            {
                cpmRecordEto.ComponentCode = com.Code;
                cpmRecordEto.UniqueNo = com.UniqueNo;
            }

            // This is reached on both the deleted and non-deleted paths, but only when no earlier
            // step threw.
            await _eventbus.PublishAsync(cpmRecordEto);

            return;
        }
    }
}
