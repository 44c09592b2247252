/*
 * Builds a monthly statement of component completions over a window from the 26th of the previous
 * month up to the 26th of the requested month. Completed components are counted in the database
 * per project, unit project, order line and calendar day, then joined to their order details and
 * loaded into memory. Each component row of the progress list becomes one statement row. Such a
 * row holds a per-day count list over the window, its monthly total and its volume. Rows with no
 * completions are dropped, and each kept row gets the volume sum of its unit project.
 */
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Reports.Day;
using Zalvotia.Ics.Cpm.Reports.Dtos;
using Zalvotia.Ics.ProjectManagement.Projects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;


namespace Zalvotia.Ics.Cpm.Reports;
public partial class CpmReportAppService : CpmAppService, ICpmReportAppService
{
    /// <summary>
    /// Rewrites input.StartDate and input.EndDate in place before anything reads them, so the
    /// progress-list call below sees the same window as the completion query; only the year and
    /// month of the incoming start date matter.
    /// </summary>
    public async Task<List<CpmReportMonthlyStatementDto>> GetCalculateMonthlyStatement(CpmReportMonthlyRequestDto input)
    {
        var sd = input.StartDate;
        // January needs its own branch because the previous 26th lies in the prior year: a January
        // start in year Y gives 26 December of Y-1 up to 26 January of Y.
        if (sd.Month == 1)
        {
            input.StartDate = new DateTime(sd.Year - 1, 12, 26);
        }
        else
        {
            input.StartDate = new DateTime(sd.Year, sd.Month - 1, 26);
        }
        // The filter below treats the end as exclusive, so completions on the 26th itself fall
        // into the next month's statement.
        input.EndDate = new DateTime(sd.Year, sd.Month, 26);

        var projects = await _projectInfoRepository.GetListAsync();
        var unitProjects = await _unitProjectRepository.GetListAsync();

        var orderDetailListQueryable = await _orderDetailRepository.GetQueryableAsync();
        var subComponentListQueryable = await _cpmComponentRepository.GetQueryableAsync();
        // WhereIf adds the project filter only when a ProjectId is given; otherwise completions of
        // every project are counted.
        var cpmComponentQueryable = subComponentListQueryable
            .WhereIf(input.ProjectId != null, p => p.ProjectId == input.ProjectId)
            .Where(p => p.CompleteTime != null && p.CompleteTime >= input.StartDate && p.CompleteTime < input.EndDate);

        // Rows come from the component rows of the progress list, not from the completions, so an
        // order line with completions but no progress entry never appears in the statement. The
        // list's godown entry and drop-barge bill rows repeat the same order lines and are left out.
        var progress_dtos = (await GetProgressListByCpmComponentStateAsync(input, projects, unitProjects, true))
            .Where(x => x.RecordObjectType == Enums.RecordObjectType.CpmComponent);

        // Grouping on CompleteTime.Value.Date merges all completions of an order line on one
        // calendar day into a single count, whatever their time of day.
        var new_cpmComponentQueryable = cpmComponentQueryable
         .GroupBy(component => new
         {
             component.ProjectId,
             component.UnitProjectId,
             component.OrderDetailId,
             CompleteTime = component.CompleteTime.Value.Date
         })
         .Select(g => new
         {
             count = g.Count(),
             g.Key.ProjectId,
             g.Key.UnitProjectId,
             g.Key.OrderDetailId,
             g.Key.CompleteTime
         });

        // Left join: a completion group whose OrderDetailId has no order detail row is kept, with
        // orderDetail set to null.
        var newDtoQueryable = new_cpmComponentQueryable
            .GroupJoin(
            orderDetailListQueryable,
            result => result.OrderDetailId,
            orderDetail => orderDetail.Id,
            (result, orderDetailGroup) => new { result, orderDetailGroup })
            .SelectMany(
                p => p.orderDetailGroup.DefaultIfEmpty(),
                (p, orderDetail) => new
                {
                    orderDetail,
                    p.result.ProjectId,
                    p.result.UnitProjectId,
                    p.result.CompleteTime,
                    p.result.count
                });

        // Materializes the grouped counts once; the day loop below searches this in-memory list
        // for every row and every day.
        var quantity_dtos = await AsyncExecuter.ToListAsync(newDtoQueryable);


        var list = new List<CpmReportMonthlyStatementDto>();

        // Both bounds are midnight, so this is a whole number of day slots: a March start gives 26
        // February to 26 March, which is 28 slots in a common year and 29 in a leap year, and a
        // January start gives 31.
        var days = (input.EndDate.Subtract(input.StartDate)).Days;
        foreach (var item in progress_dtos)
        {
            var baseDto = new CpmReportMonthlyStatementDto();
            baseDto.ProjectId = item.ProjectId;
            baseDto.ProjectName = item.ProjectName;
            baseDto.UnitProjectId = item.UnitProjectId;
            baseDto.UnitProjectName = item.UnitProjectName;
            baseDto.NewComponentType = item.NewComponentType;
            baseDto.DetailOrderCode = item.DetailOrderCode;
            baseDto.CubicMeter = item.CubicMeter;
            baseDto.MonthlyCompletedList = new List<int>();
            for (int i = 0; i < days; i++)
            {
                // StartDate has no time part, so each slot's time equals the Date keys produced by
                // the grouping.
                var time = input.StartDate.AddDays(i);

                // Completions are grouped by the day they fall on, so one grouped row at most
                // matches a day of an order line.
                var compDto = quantity_dtos.SingleOrDefault(x => x.ProjectId == baseDto.ProjectId &&
                x.UnitProjectId == baseDto.UnitProjectId &&
                x.orderDetail?.Id == item.DetailOrderId &&
                x.CompleteTime == time);
                if (compDto != null)
                {
                    baseDto.MonthlyCompletedList.Add(compDto.count);
                }
                else
                {
                    // Days without completions still get a 0, so index i of the list always stands
                    // for StartDate plus i days.
                    baseDto.MonthlyCompletedList.Add(0);
                }

            }
            baseDto.TotalMonthlyCompleted = baseDto.MonthlyCompletedList.Sum();
            // The per-row CubicMeter is multiplied by the completed count, so 5 completions at 2.4
            // give 12.
            baseDto.TotalMonthlyCubicMeter = baseDto.TotalMonthlyCompleted * baseDto.CubicMeter;
            list.Add(baseDto);
        }

        var newList = new List<CpmReportMonthlyStatementDto>();
        foreach (var item in list)
        {
            // Order lines with no completion in the window are left out of the result.
            if (item.TotalMonthlyCompleted != 0)
            {
                newList.Add(item);
            }
        }

        var unitProjectTotalCubicMeters = newList
        .GroupBy(c => new { c.ProjectId, c.UnitProjectId })
        .Select(g => new UnitProjectTotalCubicMeterDto
        {
            ProjectId = g.Key.ProjectId,
            UnitProjectId = g.Key.UnitProjectId,
            Total = g.Sum(x => x.TotalMonthlyCubicMeter)
        }).ToList();

        foreach (var item in newList)
        {
            // Rows of the same project and unit project all receive the same
            // TotalUnitProjectCubicMeter, summed only over the rows kept above.
            var total = unitProjectTotalCubicMeters.FirstOrDefault(p => p.ProjectId == item.ProjectId && p.UnitProjectId == item.UnitProjectId);

            if (total != null)
            {
                item.TotalUnitProjectCubicMeter = total.Total;
            }

        }
        return newList;
    }
}
