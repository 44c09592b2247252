/*
 * Handles the local event raised when a CpmOrder is deleted, and only acts when the order is
 * flagged IsDeleted. It refuses the deletion with a UserFriendlyException when any record plan
 * shares the order's PartProjectId. Otherwise it removes every order detail row that points at the
 * order. The plan check runs first, so details are only removed once nothing blocks the delete.
 */
using System.Linq;
using System.Threading.Tasks;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Records;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;

namespace Zalvotia.Ics.Electric.LocalEventHandlers
{
    public class CpmOrderLocalEventHandler :
        ILocalEventHandler<EntityDeletedEventData<CpmOrder>>,

        ITransientDependency
    {
        private readonly ICpmComponentRepository _componentAppRepository;
        private readonly ICpmOrderRepository _orderRepository;
        private readonly ICpmOrderDetailRepository _orderDetailRepository;
        private readonly ICpmRecordPlanRepository _planRepository;

        public CpmOrderLocalEventHandler(
            ICpmComponentRepository componentAppRepository,
            ICpmOrderRepository orderRepository,
            ICpmOrderDetailRepository orderDetailRepository,
            ICpmRecordPlanRepository planRepository
        )
        {
            _componentAppRepository = componentAppRepository;
            _orderRepository = orderRepository;
            _orderDetailRepository = orderDetailRepository;
            _planRepository = planRepository;
        }

        public async Task HandleEventAsync(EntityDeletedEventData<CpmOrder> eventData)
        {
            var entity = eventData.Entity;
            if (entity.IsDeleted)
            {
                // Plans are matched by the order's PartProjectId, not its Id, so a plan on the
                // same part project blocks deletion even if it came from another order.
                var query = (await _planRepository.GetQueryableAsync()).Where(x => x.PartProjectId == entity.PartProjectId);
                var count = await _planRepository.AsyncExecuter.CountAsync(query);
                if (count > 0)
                {
                    // Thrown before any detail rows are touched, so a blocked delete leaves the
                    // details in place.
                    throw new UserFriendlyException("该委托单已被【生产计划】引用，无法删除！");
                }
                // Details are fetched by OrderId and deleted as one batch; an order with no
                // details yields an empty list and nothing is removed.
                var orderDetailList = await _orderDetailRepository.GetListAsync(x => x.OrderId == entity.Id);
                await _orderDetailRepository.DeleteManyAsync(orderDetailList);
            }
        }
    }
}
