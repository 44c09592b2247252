/*
 * Builds one report row for each order line that has a plan or a record inside a date window,
 * optionally limited to one project. The distinct order-line ids from records and plans are
 * merged, and the matching lines are joined to their orders to get project, unit and part ids and
 * codes. Names are then filled in memory from fully loaded project lists. Rows come back sorted by
 * project, unit, part, order and line.
 */
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Reports.Day;
using Zalvotia.Ics.Cpm.Records;
using Zalvotia.Ics.ProjectManagement.Projects;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Application.Dtos;
using System;
using Microsoft.Extensions.Logging;
using Volo.Abp.MultiTenancy;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;

namespace Zalvotia.Ics.Cpm.Reports
{
    public partial class CpmReportAppService : CpmAppService,ICpmReportAppService
    {

        public async Task<List<CpmReportMonthlyDto>> ReportMonthlyAsync(CpmReportMonthlyRequestDto input)
        {
            // The dates form a half-open window: a time equal to StartDate is included and one
            // equal to EndDate is not. When ProjectId is null, no project filter is applied.
            var planQuery = (await _planRepository.GetQueryableAsync())
                .Where(x => x.RecordTime >= input.StartDate && x.RecordTime < input.EndDate)
                .WhereIf(input.ProjectId != null, x => x.ProjectId == input.ProjectId);
                    
            var recordQuery = (await _recordRepository.GetQueryableAsync())
                .Where(x => x.RecordTime >= input.StartDate && x.RecordTime < input.EndDate)
                .WhereIf(input.ProjectId != null, x => x.ProjectId == input.ProjectId);
            
            var orderQuery = await _orderRepository.GetQueryableAsync();
            var orderDetailQuery = await _orderDetailRepository.GetQueryableAsync();
            
            // Grouping by DetailOrderId and taking each Key yields each record's order-line id
            // once, however many records share it.
            var orderIds = await _recordRepository.AsyncExecuter.ToListAsync(recordQuery.GroupBy(x => x.DetailOrderId).Select(x => x.Key));

            // Plan line ids are appended only when absent, which gives a union without duplicates.
            // For example, records on lines A and B plus plans on B and C give A, B, C.
            foreach (var id in await _planRepository.AsyncExecuter.ToListAsync(planQuery.GroupBy(x => x.DetailOrderId).Select(x => x.Key)))
            {
                if (!orderIds.Any(x => x == id))
                {
                    orderIds.Add(id);
                }
            }

            await _planRepository.AsyncExecuter.ToListAsync(planQuery);

            await _recordRepository.AsyncExecuter.ToListAsync(recordQuery);

            // Only the order lines collected above are listed. Each is joined to its order on
            // OrderId, so a line whose order is missing produces no row.
            var orderLineQuery = orderDetailQuery
                .Where(od => orderIds.Contains(od.Id))
                .Join(orderQuery,
                    od => od.OrderId,
                    o => o.Id,
                    (od, o) =>
                        new
                        {
                            o.ProjectId,
                            o.UnitProjectId,
                            o.PartProjectId,
                            od.OrderId,
                            OrderCode = o.Code,
                            DetailOrderId = od.Id,
                            DetailOrderCode = od.Code,
                            OrderCount = od.Count
                        })
                .Select(x=> new CpmReportMonthlyDto
                {
                    ProjectId = x.ProjectId,
                    UnitProjectId = x.UnitProjectId,
                    PartProjectId = x.PartProjectId,
                    OrderId = x.OrderId,
                    OrderCode = x.OrderCode,
                    DetailOrderId = x.DetailOrderId,
                    DetailOrderCode = x.DetailOrderCode,
                    OrderCount = x.OrderCount
                });
            
            var data = await _recordRepository.AsyncExecuter.ToListAsync(orderLineQuery);
            // Every project, unit project and part project is loaded with no filter, and each
            // lookup below is a linear search over these lists.
            var projectInfos = await _projectInfoRepository.GetListAsync();
            var unitProjects = await _unitProjectRepository.GetListAsync();
            var partProjects = await _partProjectRepository.GetListAsync();
            foreach (var dto in data)
            {
                var projectInfo = projectInfos.FirstOrDefault(x => x.Id == dto.ProjectId);
                var unitProject = unitProjects.FirstOrDefault(x => x.Id == dto.UnitProjectId);
                var partProject = partProjects.FirstOrDefault(x => x.Id == dto.PartProjectId);
                
                
                // A project, unit or part that is not found leaves the matching name null instead
                // of failing.
                dto.ProjectName = projectInfo?.Name;
                dto.UnitProjectName = unitProject?.Name;
                dto.PartProjectName = partProject?.Name;
                
            }
            
            // Enumerable.OrderBy is stable, so each later OrderBy becomes the primary key and
            // earlier ones only break ties. Rows end up sorted by ProjectId, then UnitProjectId,
            // PartProjectId, OrderId and DetailOrderId.
            return data.OrderBy(x=>x.DetailOrderId).OrderBy(x=>x.OrderId).OrderBy(x=>x.PartProjectId)
                .OrderBy(x=>x.UnitProjectId).OrderBy(x=>x.ProjectId).ToList();
        }
    }
}
