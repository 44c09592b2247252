/*
 * Builds a report of component counts per order code and component code. The component and order
 * queries are filtered, grouped and counted in the database, then each counted row is joined back
 * to its order and mapped to a CpmReportMonthlyDto. Project, unit project and part project lists
 * are loaded in full first, so their names are looked up in memory for each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Reports.Day;
using Zalvotia.Ics.ProjectManagement.Projects;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Cpm.Reports;

public partial class CpmReportAppService : CpmAppService, ICpmReportAppService
{
    public async Task<List<CpmReportMonthlyDto>> GetListMonthlyAsync(CpmReportMonthlyRequestDto input, CpmComponentState? cpmComponentState)
    {
        var projects = await _projectInfoRepository.GetListAsync();
        var unitProjects = await _unitProjectRepository.GetListAsync();
        var partProjects = await _partProjectRepository.GetListAsync();

        var orderQuery = await _orderRepository.GetQueryableAsync();
        var orderDetailQuery = await _orderDetailRepository.GetQueryableAsync();
        var CpmComponentQuery = await _cpmComponentRepository.GetQueryableAsync();

        // With no state given, every state passes and no date range applies. Otherwise a component
        // must be at or past that state in enum order. For 已发货 its CompleteTime must fall in
        // [StartDate, EndDate), and for 组装未完成 its GodownEntryTime must. Any other state gets no
        // date filter.
        var query = CpmComponentQuery.WhereIf(input.ProjectId.HasValue, p => p.ProjectId == input.ProjectId).Join(orderQuery, component => component.OrderId, order => order.Id, (component, order) => new { component, order })
            .Where(x => (cpmComponentState == null ? true : x.component.CpmComponentState >= cpmComponentState)
            && (cpmComponentState == CpmComponentState.已发货 ? (x.component.CompleteTime >= input.StartDate && x.component.CompleteTime < input.EndDate) : true)
            && (cpmComponentState == CpmComponentState.组装未完成 ? (x.component.GodownEntryTime >= input.StartDate && x.component.GodownEntryTime < input.EndDate) : true));

        // Each distinct pair of component code and order code becomes one row; for example, three
        // components coded A on order O1 give one row with count 3.
        var entityQuery = query.GroupBy(x => new { componentCode = x.component.Code, orderCode = x.order.Code }, t => t.component)
            .Select(g => new { count = g.Count(), orderCode = g.Key.orderCode, componentCode = g.Key.componentCode });

        // The grouped rows carry only the order code, so orders are joined again by Code to get
        // the order Id and project ids.
        var queryResult = entityQuery.Join(orderQuery, c => c.orderCode, order => order.Code, (c, order) => new {  order ,c.componentCode, c.count});

        var result = await AsyncExecuter.ToListAsync(queryResult);

        var data = new List<CpmReportMonthlyDto>();
        foreach ( var item in result)
        {
            var dto = new CpmReportMonthlyDto();

            // A lookup that finds nothing leaves that name null, while the id is still copied from
            // the order.
            var project = projects.FirstOrDefault(p => p.Id == item.order.ProjectId);
            var unitProject = unitProjects.FirstOrDefault(x => x.Id == item.order.UnitProjectId);
            var partProject = partProjects.FirstOrDefault(x => x.Id == item.order.PartProjectId);


            dto.ProjectId = item.order.ProjectId;
            dto.UnitProjectId = item.order.UnitProjectId;
            dto.PartProjectId = item.order.PartProjectId;
            
            dto.ProjectName = project?.Name;
            dto.UnitProjectName = unitProject?.Name;
            dto.PartProjectName = partProject?.Name;

            dto.OrderId = item.order.Id;
            dto.OrderCode = item.order.Code;
            dto.DetailOrderCode = item.componentCode;
            dto.OrderCount = item.count;
            data.Add(dto);
        }
        return data;
    }
}
