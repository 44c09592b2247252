/*
 * Keeps the component records for one part project and code in line with the total quantity
 * ordered across every order detail line that shares that code. When an order detail changes, the
 * handler loads its parent order, sums the detail counts, and walks the existing components from
 * oldest to newest. It renumbers those still wanted, creates new ToBeProduced records for any
 * shortfall, and deletes the newest surplus. Deleting a detail is refused once any matching
 * component has left the ToBeProduced state.
 */
using Zalvotia.Ics.Cpm;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Records;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus;

namespace Zalvotia.Ics.Electric.LocalEventHandlers
{
    /// <summary>
    /// ABP raises EntityChangedEventData for creation, update and deletion, so this one handler
    /// covers all three; the IsDeleted check separates the delete case.
    /// </summary>
    public class CpmOrderDetailLocalEventHandler :
        ILocalEventHandler<EntityChangedEventData<CpmOrderDetail>>,
        ITransientDependency
    {

        /// <summary>
        /// Used only to lift the soft-delete filter while the parent order is loaded.
        /// </summary>
        private readonly IDataFilter DataFilter;
        private readonly ICpmComponentRepository _componentAppRepository;
        private readonly ICpmOrderRepository _orderRepository;
        private readonly ICpmOrderDetailRepository _orderDetailRepository;
        public CpmOrderDetailLocalEventHandler(IDataFilter dataFilter, ICpmComponentRepository componentAppRepository,
            ICpmOrderRepository orderRepository,
            ICpmOrderDetailRepository orderDetailRepository,
            ICpmRecordPlanRepository planRepository)
        {
            DataFilter = dataFilter;
            _componentAppRepository = componentAppRepository;
            _orderRepository = orderRepository;
            _orderDetailRepository = orderDetailRepository;
        }

        public async Task HandleEventAsync(EntityChangedEventData<CpmOrderDetail> eventData)
        {
            var entity = eventData.Entity;
            CpmOrder order;
            using (DataFilter.Disable<ISoftDelete>())
            {
                // With the soft-delete filter disabled, the order is still found when it has
                // itself been soft-deleted.
                order = await _orderRepository.GetAsync(entity.OrderId); //获取委托单信息
            }

            // Components are matched by part project and code rather than by OrderDetailId, so
            // those created for other detail lines with the same code are reconciled together.
            var components = await _componentAppRepository.GetListAsync(x => x.PartProjectId == order.PartProjectId && x.Code == entity.Code); //获取构件信息
            var orderList = components.OrderBy(x => x.CreationTime).ToList(); //升序进行排序

            //判断是否删除了该委托单
            if (entity.IsDeleted)
            {
                // A component in any state other than ToBeProduced blocks deletion of the order
                // line; the exception aborts the handler before any renumbering or removal.
                if (orderList.Where(x => x.CpmComponentState != CpmComponentState.ToBeProduced).Count() > 0)
                {
                    throw new UserFriendlyException("该委托单已被【生产计划管理】引用，无法删除！");
                }
            }

            //查询该部位工程下同编号委托明细的构件总数
            var detailQueryable = await _orderDetailRepository.GetQueryableAsync();
            // These queryables are read outside the using block, so the repositories' default
            // soft-delete filtering applies to the sum.
            var orderQueryable = await _orderRepository.GetQueryableAsync();
            var countQuery = from D in detailQueryable
                             join O in orderQueryable on D.OrderId equals O.Id
                             where O.PartProjectId == order.PartProjectId && D.Code == entity.Code
                             select D.Count;

            // An empty join sums to 0, which sends every existing component to the removal list
            // below.
            int count = await _orderDetailRepository.AsyncExecuter.SumAsync(countQuery);

            var addlist = new List<CpmComponent>();//需要新增的构件列表
            var removelist = new List<CpmComponent>();//需要删除的构件列表
            var num = 1; //构件生产序号起始值
            for (var i = 0; i < count; i++)
            {
                if (i < orderList.Count)
                {
                    // Oldest components keep their place. For example, with 5 existing and count
                    // 7, these five get numbers 1 to 5.
                    var c1 = orderList[i];
                    c1.ProjectInCodeNo = num++;
                    // Each kept component is updated one at a time, even when its number has not
                    // changed.
                    await _componentAppRepository.UpdateAsync(c1);
                }
                else
                {
                    // New records start ToBeProduced, with no planned or actual production time.
                    var c = new CpmComponent
                    {
                        TenantId = entity.TenantId,
                        OrderDetailId = entity.Id,
                        ProjectId = order.ProjectId,
                        UnitProjectId = order.UnitProjectId,
                        PartProjectId = order.PartProjectId,
                        OrderId = entity.OrderId,
                        NewComponentType = entity.NewComponentType,
                        Code = entity.Code,
                        ProjectInCodeNo = num++,
                        UniqueNo = UniqueData.GetRandomString(6, true, true, false, false, ""),
                        CpmComponentState = CpmComponentState.ToBeProduced,
                        PlanProduceTime = null,
                        ProduceTime = null,
                        Instar = null,
                    };

                    // In the same example, the two new records get numbers 6 and 7. They point at
                    // this event's detail line even when the extra quantity came from another
                    // line.
                    addlist.Add(c);
                }
            }


            if (addlist.Count > 0)
            {
                try
                {
                    await _componentAppRepository.InsertManyAsync(addlist);
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // If the count drops from 5 to 3, components 4 and 5 (the most recently created) are
            // collected here.
            if (orderList.Count > count)
            {
                for (var i = count; i < orderList.Count; i++)
                {
                    removelist.Add(orderList[i]);
                }
            }

            if (removelist.Count > 0)
            {
                try
                {
                    await _componentAppRepository.DeleteManyAsync(removelist);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

    }
}
