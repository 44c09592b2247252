/*
 * Blocks or completes the deletion of an order entity. It reacts to the local deleted event and
 * acts only when the order was soft-deleted. If any record plan still points at the order's part
 * project, it throws and stops. Otherwise it soft-deletes every detail row belonging to the order.
 */
using Zalvotia.Ics.Cpm.Orders;
using System.Threading.Tasks;
using Volo.Abp.Domain.Entities.Events;
using Zalvotia.Ics.Cpm.Records;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using Volo.Abp.DependencyInjection;
using System.Linq;
using Volo.Abp;
using Microsoft.Extensions.Logging;
namespace Zalvotia.Ics.Cpm.LocalEventHandlers
{
    public class CpmOrderLocalEventHandler : ILocalEventHandler<EntityDeletedEventData<CpmOrder>>, ITransientDependency
    {
        private readonly ICpmOrderDetailRepository _orderDetailRepository;
        private readonly ICpmRecordPlanRepository _planRepository;
        public CpmOrderLocalEventHandler(ICpmOrderDetailRepository orderDetailRepository, ICpmRecordPlanRepository planRepository)
        {
            _orderDetailRepository = orderDetailRepository;
            _planRepository = planRepository;
        }
        public async Task HandleEventAsync(EntityDeletedEventData<CpmOrder> eventData)
        {
            var order = eventData.Entity;
            // 只有当委托单被标记为删除（软删除）时触发
            if (order.IsDeleted)
            {
                // Plans are matched by PartProjectId, not by the order's Id. So any plan for the
                // same part project blocks the deletion, even if that plan came from another
                // order.
                var queryable = (await _planRepository.GetQueryableAsync()).Where(x => x.PartProjectId == order.PartProjectId);
                var count =await  _planRepository.AsyncExecuter.CountAsync(queryable);
                if (count >0)
                {
                    // This throws before the details are read, so a blocked deletion leaves the
                    // detail rows untouched.
                    throw new UserFriendlyException("该委托单已被【生产计划】引用，无法删除！", null, null, null, LogLevel.Warning);
                }

                // 查询关联的明细行
                var details = await _orderDetailRepository.GetListAsync(x => x.OrderId == order.Id);

                // 同步删除（设置 IsDeleted = true）
                await _orderDetailRepository.DeleteManyAsync(details);
            }
        }
    }
}
