/*
 * Counts component records per project, unit, part, order, order detail and code, for each of four
 * stages whose timestamp falls in the requested window. Components are first filtered in the
 * database and grouped into DTOs. Order-detail quantities and the project, unit, part and order
 * lists are then loaded whole and joined in memory to fill in names, order codes and order counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using AutoMapper;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Reports.Day;
using Zalvotia.Ics.ProjectManagement.Projects;
using Microsoft.Extensions.Logging;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.ObjectMapping;


namespace Zalvotia.Ics.Cpm.Reports;
    public partial class CpmReportAppService : CpmAppService , ICpmReportAppService
    {
        /// <summary>
        /// A component is kept if any of its four timestamps lies in the half-open range
        /// [StartDate, EndDate), but it adds to a stage count only when that stage's own timestamp
        /// is in range. For example, a component planned before StartDate and completed inside the
        /// window adds 1 to RecordCount and 0 to PlanRecordCount. The name fields start as Id
        /// strings and are replaced later.
        /// </summary>
        public async Task<List<CpmReportMonthlyDto>> GetListAsync(CpmReportMonthlyRequestDto input)
        {
            // 1. 查询预制件月度统计数据
            var queryable = (await _cpmComponentRepository.GetQueryableAsync())
                .WhereIf(input.ProjectId != null, x => x.ProjectId == input.ProjectId)
                .Where(x=>(x.PlanProduceTime >= input.StartDate && x.PlanProduceTime < input.EndDate)
                          ||(x.CompleteTime >= input.StartDate && x.CompleteTime < input.EndDate)
                          ||(x.GodownEntryTime >= input.StartDate && x.GodownEntryTime < input.EndDate)
                          ||(x.DropBargesTime >= input.StartDate && x.DropBargesTime < input.EndDate));
            //按项目、项目单元、分区 、合同ID、合同明细、构件找出该订单的生产数据
            var groupedData = queryable.GroupBy(x => new { x.ProjectId, x.UnitProjectId, x.PartProjectId,
                x.OrderId, x.OrderDetailId,x.Code}).Select(
                g => new CpmReportMonthlyDto()
                {
                    ProjectId = g.Key.ProjectId,
                    ProjectName = g.Key.ProjectId.ToString(),
                    UnitProjectId = g.Key.UnitProjectId,
                    UnitProjectName = g.Key.UnitProjectId.ToString(),
                    PartProjectId = g.Key.PartProjectId,
                    PartProjectName = g.Key.PartProjectId.ToString(),
                    OrderId = g.Key.OrderId,
                    OrderCode = g.Key.OrderId.ToString(),
                    NewComponentType = g.Key.Code,
                    DetailOrderId = g.Key.OrderDetailId,
                    DetailOrderCode = g.Key.Code,
                    Code = g.Key.Code,
                    OrderCount = 0,
                    PlanRecordCount = g.Count(gg=>(gg.PlanProduceTime >= input.StartDate && gg.PlanProduceTime < input.EndDate)),
                    RecordCount = g.Count(gg => (gg.CompleteTime >= input.StartDate && gg.CompleteTime < input.EndDate)),
                    GodownEntryCount = g.Count(gg => (gg.GodownEntryTime >= input.StartDate && gg.GodownEntryTime < input.EndDate)),
                    DropBargesCount = g.Count(gg => (gg.DropBargesTime >= input.StartDate && gg.DropBargesTime < input.EndDate))
                }).ToList();

            //拿到查询结果后再查询合同数量数据
            var orderDetailQueryable = (await _orderDetailRepository.GetQueryableAsync()).GroupBy(x => new { x.Id, x.Code }).Select(g => new
            {
                Id=g.Key.Id,
                Code=g.Key.Code,
                Count=g.Sum(x=>x.Count),
                    });
            // Runs the grouped query, so each entry carries the summed Count for one Id and Code
            // pair.
            var orderDetailList = await _orderDetailRepository.AsyncExecuter.ToListAsync(orderDetailQueryable);
            //查询项目信息数据
            var projectInfoList = await _projectInfoRepository.GetListAsync(false);
            //查询项目单元信息数据
            var unitProjectList = await _unitProjectRepository.GetListAsync(false);
            //查询分区信息数据
            var partProjectList = await _partProjectRepository.GetListAsync(false);

            // All orders are loaded without a filter, along with the full project, unit and part
            // lists above, because every lookup below runs in memory.
            var OrderList = await _orderRepository.GetListAsync(false);
            // Each DTO is changed in place, and every lookup is a linear scan, so the work grows
            // with the number of groups times the size of each list.
            groupedData.ForEach(item =>
            {
                // If no project matches, the name becomes null and the Id string set earlier is
                // lost.
                item.ProjectName = projectInfoList.FirstOrDefault(x => x.Id == item.ProjectId)?.Name;
                item.PartProjectName = partProjectList.FirstOrDefault(x =>
                    x.Id == item.PartProjectId)?.Name;
                item.UnitProjectName = unitProjectList.FirstOrDefault(x =>
                    x.Id == item.UnitProjectId)?.Name;
                // Each order detail Id forms its own group upstream, so this match finds at most
                // one entry, and no match yields 0.
                item.OrderCount = orderDetailList.Where(x=>x.Id==item.DetailOrderId).Sum(x => x.Count);
                // The code comes from the order list, and it is null when the order is not found.
                item.OrderCode = OrderList.FirstOrDefault(x => x.Id == item.OrderId)?.Code;
            });
            
            
            
            
            // If no component matched the filter, the list is empty and no lookups ran.
            return groupedData;
            
        }

    }
