/*
 * Builds report data from the Cpm repositories: plan and record counts for today, this week and
 * this month, per-order state-change lists, period progress lists and monthly statements. Two
 * private helpers gather rows from the component, drop-barge bill and godown entry repositories
 * and drop rows whose detail order is not among the loaded orders. They then fill in project, unit
 * project and order data and write a per-group OrderCount sum back into each row. The public
 * methods load the project lists they need, pass them to a helper, then regroup, compare or total
 * the returned rows. GetProgressListAsync calls its helper three times, for all progress, the
 * previous period and the current period, and subtracts the two period counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Records;
using Zalvotia.Ics.Cpm.Reports.Day;
using Zalvotia.Ics.Cpm.Reports.Dtos;
using Zalvotia.Ics.ProjectManagement.Projects;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Cpm.Reports;

public partial class CpmReportAppService : CpmAppService, ICpmReportAppService
{
    /// <summary>
    /// Repositories the report queries go through; they are the class's only fields and are set
    /// once in the constructor.
    /// </summary>
    private readonly ICpmRecordPlanRepository _planRepository;
    private readonly ICpmRecordRepository _recordRepository;
    private readonly ICpmOrderRepository _orderRepository;
    private readonly ICpmOrderDetailRepository _orderDetailRepository;
    private readonly IProjectInfoRepository _projectInfoRepository;
    private readonly IUnitProjectRepository _unitProjectRepository;
    private readonly IPartProjectRepository _partProjectRepository;
    private readonly ICpmComponentRepository _cpmComponentRepository;
    private readonly DropBarges.ICpmDropBargeBillRepository _cpmDropBargeBillRepository;
    private readonly ICpmGodownEntryRepository _cpmGodownEntryRepository;

    /// <summary>
    /// Each parameter is stored in its matching field; none is checked for null here.
    /// </summary>
    public CpmReportAppService(ICpmRecordPlanRepository planRepository,
        ICpmRecordRepository recordRepository, ICpmOrderRepository orderRepository,
        ICpmOrderDetailRepository orderDetailRepository, ICpmComponentRepository cpmComponentRepository,
        IProjectInfoRepository projectInfoRepository, IUnitProjectRepository unitProjectRepository,
        DropBarges.ICpmDropBargeBillRepository cpmDropBargeBillRepository,
        ICpmGodownEntryRepository cpmGodownEntryRepository, IPartProjectRepository partProjectRepository
    )
    {
        _planRepository = planRepository;
        _recordRepository = recordRepository;
        _orderRepository = orderRepository;
        _orderDetailRepository = orderDetailRepository;
        _projectInfoRepository = projectInfoRepository;
        _unitProjectRepository = unitProjectRepository;
        _partProjectRepository = partProjectRepository;
        _cpmComponentRepository = cpmComponentRepository;
        _cpmDropBargeBillRepository = cpmDropBargeBillRepository;
        _cpmGodownEntryRepository = cpmGodownEntryRepository;
    }

    /// <summary>
    /// Each array holds three counts, in the order day, week, month. A count covers every plan or
    /// record stamped at or after the period start, with no upper bound, and each count is its own
    /// query.
    /// </summary>
    public async Task<CpmReportCountDto> GetCountAsync()
    {
        var planQuery = await _planRepository.GetQueryableAsync();
        var recordQuery = await _recordRepository.GetQueryableAsync();

        var today = DateTime.Today; //今日
        // DayOfWeek is 0 on Sunday, so the week starts on the latest Sunday: on a Wednesday (3)
        // this goes back three days, and on a Sunday it stays at today.
        var wTime = today.AddDays(-1.0 * ((int)today.DayOfWeek)); //本周
        var mTime = new DateTime(today.Year, today.Month, 1); //本月

        // A record stamped exactly at midnight of a period start is counted in that period.
        var planDCount = await AsyncExecuter.CountAsync(planQuery.Where(x => x.RecordTime >= today));
        var planWCount = await AsyncExecuter.CountAsync(planQuery.Where(x => x.RecordTime >= wTime));
        var planMCount = await AsyncExecuter.CountAsync(planQuery.Where(x => x.RecordTime >= mTime));

        var recordDCount = await AsyncExecuter.CountAsync(recordQuery.Where(x => x.RecordTime >= today));
        var recordWCount = await AsyncExecuter.CountAsync(recordQuery.Where(x => x.RecordTime >= wTime));
        var recordMCount = await AsyncExecuter.CountAsync(recordQuery.Where(x => x.RecordTime >= mTime));

        // The Dgz and Phc arrays are returned empty, and the All arrays repeat the Sbgj counts, so
        // here All holds the plan and record counts alone.
        return new CpmReportCountDto()
        {
            SbgjPlan = new[] { planDCount, planWCount, planMCount },
            SbgjRecord = new[] { recordDCount, recordWCount, recordMCount },

            DgzPlan = Array.Empty<int>(),
            DgzRecord = Array.Empty<int>(),

            PhcPlan = Array.Empty<int>(),
            PhcRecord = Array.Empty<int>(),

            AllPlan = new[] { planDCount, planWCount, planMCount },
            AllRecord = new[] { recordDCount, recordWCount, recordMCount },
        };
    }

    /// <summary>
    /// Returns one row per state change in the input range, taken from components, drop-barge bills
    /// and godown entries and filtered by cpmComponentState; the callers in this class pass null.
    /// For each kept row, its order, project, unit project and part project are found with Single,
    /// which throws when a match is missing or repeated.
    /// </summary>
    async Task<List<CpmReportMonthlyDto>> GetCpmComponentStateCountList(CpmReportMonthlyRequestDto input,
        List<ProjectInfo> projects, List<UnitProject> unitProjects, List<PartProject> partProjects,
        CpmComponentState? cpmComponentState)
    {
        // Keeps only orders whose project id and unit project id both appear in the passed lists.
        var orders = await _orderRepository.GetListAsync(x => projects.Select(c => c.Id).Contains(x.ProjectId) &&
                                                              unitProjects.Select(c => c.Id).Contains(x.UnitProjectId));

        var detailList = await _orderDetailRepository.GetListAsync(x => orders.Select(c => c.Id).Contains(x.OrderId));
        // All components are loaded so that component rows can be checked below by RecordObjectId.
        var componentList = await _cpmComponentRepository.GetListAsync();


        //查询实体件状态变化单
        var componentResult = await _cpmComponentRepository.GetStateChangeCountListAsync(input.StartDate,
            input.EndDate, PlanObjectType.CpmComponent, cpmComponentState);

        // Drop-barge bills and godown entries are read with the same range and state filter, each
        // under its own object type, and all three results are merged into one list.
        var dropBargeBillResult = await _cpmDropBargeBillRepository.GetStateChangeCountListAsync(input.StartDate,
            input.EndDate, PlanObjectType.DropBargeBill, cpmComponentState);

        var godownEntryResult = await _cpmGodownEntryRepository.GetStateChangeCountListAsync(input.StartDate,
            input.EndDate, PlanObjectType.GodownEntry, cpmComponentState);

        var list = new List<CpmReportMonthlyDto>();

        list.AddRange(componentResult);
        list.AddRange(dropBargeBillResult);
        list.AddRange(godownEntryResult);

        var result = new List<CpmReportMonthlyDto>();

        foreach (var item in list)
        {
            // SingleOrDefault throws if two details share an id. A row whose DetailOrderId matches
            // no loaded detail is skipped and is not returned.
            var detailOrder = detailList.SingleOrDefault(x => x.Id == item.DetailOrderId);
            if (detailOrder != null)
            {
                var order = orders.Single(x => x.Id == detailOrder.OrderId);
                var project = projects.Single(x => x.Id == order.ProjectId);
                var unitProject = unitProjects.Single(x => x.Id == order.UnitProjectId);
                var partProject = partProjects.Single(x => x.Id == order.PartProjectId);

                if (item.RecordObjectType == PlanObjectType.CpmComponent)
                {
                    // A component row must point at a loaded component, or Single throws.
                    var component = componentList.Single(x => x.Id == item.RecordObjectId);

                    // A component with no leave-factory code, mailing, leave-factory, leave-port,
                    // godown, send-out or drop-barge data counts as zero, so its row stays in the
                    // list but adds nothing to the group sums below.
                    if (
                        component.LeaveFactoryCode.IsNullOrWhiteSpace() &&
                        component.Mailing.IsNullOrWhiteSpace() &&
                        component.LeaveFactory == null &&
                        component.LeavePort == null &&
                        component.Godown == null &&
                        component.SendOutDeliveryTime == null &&
                        component.SendOutDeliveryTime == null &&
                        component.DropBargesTime == null
                    )
                    {
                        item.OrderCount = 0;
                    }
                }

                item.ProjectId = project.Id;
                item.ProjectName = project.Name;

                item.UnitProjectId = unitProject.Id;
                item.UnitProjectName = unitProject.Name;

                item.PartProjectId = partProject.Id;
                item.PartProjectName = partProject.Name;

                item.NewComponentType = detailOrder.NewComponentType;
                item.DetailOrderCode = detailOrder.Code;
                item.DetailOrderId = detailOrder.Id;

                item.OrderId = detailOrder.OrderId;
                item.OrderCode = order.Code;
                // Cubic meters are the detail's CubicMeter times 0.85, rounded to two places: 10
                // gives 8.5, and 3.33 gives 2.83.
                item.CubicMeter = (float)Math.Round(detailOrder.CubicMeter * 0.85f, 2);

                result.Add(item);
            }
        }

        // Groups the rows by order code, detail code, project, unit project and part project, and
        // sums OrderCount within each group.
        var orderCounts = result
            .GroupBy(x => new
                { x.OrderCode, x.DetailOrderCode, x.ProjectId, x.UnitProjectId, x.PartProjectId })
            .Select(g => new CpmReportMonthlyDto
            {
                OrderCode = g.Key.OrderCode,
                OrderCount = g.Sum(x => x.OrderCount),
                DetailOrderCode = g.Key.DetailOrderCode,
                ProjectId = g.Key.ProjectId,
                UnitProjectId = g.Key.UnitProjectId,
                PartProjectId = g.Key.PartProjectId,
            })
            .ToList();

        // Writes each group's sum back into every row of that group, so rows with counts 3 and 2
        // under one key both end with 5. Each row finds its own group, because the keys were built
        // from these same rows.
        for (var i = 0; i < result.Count; i++)
        {
            var item = result[i];

            var orderCount =
                orderCounts.SingleOrDefault(x =>
                    x.OrderCode == item.OrderCode && x.DetailOrderCode == item.DetailOrderCode &&
                    x.ProjectId == item.ProjectId && x.UnitProjectId == item.UnitProjectId &&
                    x.PartProjectId == item.PartProjectId);

            if (orderCount != null)
            {
                result[i].OrderCount = orderCount.OrderCount;
            }
        }

        return result;
    }

    /// <summary>
    /// The helper's rows already carry their group sums. They are grouped again by detail order,
    /// order and part project, and each row then takes its new group's summed OrderCount.
    /// </summary>
    public async Task<List<CpmReportMonthlyDto>> GetMonthlyListAsync(CpmReportMonthlyRequestDto input)
    {
        var projects = await _projectInfoRepository.GetListAsync();
        var unitProjects = await _unitProjectRepository.GetListAsync();
        var partProjects = await _partProjectRepository.GetListAsync();

        var totalList = await GetCpmComponentStateCountList(input, projects, unitProjects, partProjects, null);

        var groups = totalList.GroupBy(x => new { x.DetailOrderId, x.OrderId, x.PartProjectId })
            .Select(g => new
            {
                DetailOrderId = g.Key.DetailOrderId,
                OrderId = g.Key.OrderId,
                PartProjectId = g.Key.PartProjectId,
                Total = g.Sum(x => x.OrderCount),
            })
            .OrderBy(x => x.Total)
            .ToList();

        // The rows are ordered by part project, and within each part project by RecordState from
        // highest to lowest.
        totalList = totalList.OrderBy(x => x.PartProjectId).ThenByDescending(x => x.RecordState).ToList();

        for (var i = 0; i < totalList.Count; i++)
        {
            // The group is looked up by DetailOrderId alone, so Single throws if that id falls in
            // more than one group.
            var group = groups.Single(x => x.DetailOrderId == totalList[i].DetailOrderId);
            totalList[i].OrderCount = group.Total;
        }

        return totalList;
    }

    private class KeyCount
    {
        public Guid Id { get; set; }

        public int Count { get; set; }
    }

    /// <summary>
    /// Returns the helper's rows as they are, with their per-group sums and without any regrouping
    /// or sorting.
    /// </summary>
    public async Task<List<CpmReportMonthlyDto>> GetMonthlyList2Async(CpmReportMonthlyRequestDto input)
    {
        var projects = await _projectInfoRepository.GetListAsync();
        var unitProjects = await _unitProjectRepository.GetListAsync();
        var partProjects = await _partProjectRepository.GetListAsync();

        return await GetCpmComponentStateCountList(input, projects, unitProjects, partProjects, null);
    }

    /// <summary>
    /// isAll picks the repositories' all-progress queries over the range-bound progress queries,
    /// and both are passed the input dates and object type. Rows are joined as in
    /// GetCpmComponentStateCountList, but without part projects: PartProjectId stays as the
    /// repository row had it and is still part of the group key.
    /// </summary>
    async Task<List<CpmReportProgressDto>> GetProgressListByCpmComponentStateAsync(CpmReportMonthlyRequestDto input,
        List<ProjectInfo> projects, List<UnitProject> unitProjects, bool isAll)
    {
        var orders = await _orderRepository.GetListAsync(x => projects.Select(c => c.Id).Contains(x.ProjectId) &&
                                                              unitProjects.Select(c => c.Id).Contains(x.UnitProjectId));

        var detailList = await _orderDetailRepository.GetListAsync(x => orders.Select(c => c.Id).Contains(x.OrderId));

        var componentResult = isAll
            ? await _cpmComponentRepository.GetAllProgressCountListAsync(input.StartDate, input.EndDate,
                RecordObjectType.CpmComponent)
            : await _cpmComponentRepository.GetProgressCountListAsync(input.StartDate, input.EndDate,
                RecordObjectType.CpmComponent);

        var dropBargeBillResult = isAll
            ? await _cpmDropBargeBillRepository.GetAllProgressCountListAsync(input.StartDate, input.EndDate,
                RecordObjectType.DropBargeBill)
            : await _cpmDropBargeBillRepository.GetProgressCountListAsync(input.StartDate, input.EndDate,
                RecordObjectType.DropBargeBill);

        var godownEntryResult = isAll
            ? await _cpmGodownEntryRepository.GetAllProgressCountListAsync(input.StartDate, input.EndDate,
                RecordObjectType.GodownEntry)
            : await _cpmGodownEntryRepository.GetProgressCountListAsync(input.StartDate, input.EndDate,
                RecordObjectType.GodownEntry);

        var list = new List<CpmReportProgressDto>();

        list.AddRange(componentResult);
        list.AddRange(dropBargeBillResult);
        list.AddRange(godownEntryResult);

        var result = new List<CpmReportProgressDto>();

        foreach (var item in list)
        {
            // A row whose DetailOrderId matches no loaded detail is dropped.
            var detailOrder = detailList.SingleOrDefault(x => x.Id == item.DetailOrderId);
            if (detailOrder != null)
            {
                var order = orders.Single(x => x.Id == detailOrder.OrderId);
                var project = projects.Single(x => x.Id == order.ProjectId);
                var unitProject = unitProjects.Single(x => x.Id == order.UnitProjectId);

                item.ProjectId = project.Id;
                item.ProjectName = project.Name;

                item.UnitProjectId = unitProject.Id;
                item.UnitProjectName = unitProject.Name;

                item.NewComponentType = detailOrder.NewComponentType;
                item.DetailOrderCode = detailOrder.Code;
                item.DetailOrderId = detailOrder.Id;

                item.OrderId = detailOrder.OrderId;
                item.OrderCode = order.Code;
                // Uses the same cubic-meter rule as the monthly helper: CubicMeter times 0.85,
                // rounded to two places.
                item.CubicMeter = (float)Math.Round(detailOrder.CubicMeter * 0.85f, 2);

                result.Add(item);
            }
        }

        // Sums OrderCount for each order code, detail code, project, unit project and part
        // project, and the loop below writes each sum back into every row with that key.
        var orderCounts = result
            .GroupBy(x => new
                { x.OrderCode, x.DetailOrderCode, x.ProjectId, x.UnitProjectId, x.PartProjectId })
            .Select(g => new
            {
                OrderCode = g.Key.OrderCode,
                OrderCount = g.Sum(x => x.OrderCount),
                DetailOrderCode = g.Key.DetailOrderCode,
                ProjectId = g.Key.ProjectId,
                UnitProjectId = g.Key.UnitProjectId,
                PartProjectId = g.Key.PartProjectId,
            })
            .Distinct()
            .ToList();

        for (var i = 0; i < result.Count; i++)
        {
            var item = result[i];

            var orderCount =
                orderCounts.SingleOrDefault(x =>
                    x.OrderCode == item.OrderCode && x.DetailOrderCode == item.DetailOrderCode &&
                    x.ProjectId == item.ProjectId && x.UnitProjectId == item.UnitProjectId &&
                    x.PartProjectId == item.PartProjectId);

            if (orderCount != null)
            {
                result[i].OrderCount = orderCount.OrderCount;
            }
        }

        return result;
    }

    /// <summary>
    /// Compares previous-period and current-period progress totals on the rows of the all-progress
    /// list, keeps rows whose difference is not zero, gives each row its unit project's cubic-meter
    /// subtotal and appends a total row.
    /// </summary>
    public async Task<List<CpmReportProgressDto>> GetProgressListAsync(CpmReportMonthlyRequestDto input)
    {
        var projects = await _projectInfoRepository.GetListAsync();
        var unitProjects = await _unitProjectRepository.GetListAsync();
        // The all-progress rows decide which detail orders appear in the result; the two period
        // lists only add counts to them.
        var allList = await GetProgressListByCpmComponentStateAsync(input, projects, unitProjects, true);

        // The previous-period input carries only ProjectId and the end date chosen below; its
        // StartDate is not set here.
        var lastInput = new CpmReportMonthlyRequestDto() { ProjectId = input.ProjectId };

        // A one-day range (EndDate exactly one day after StartDate) is shifted back by one day,
        // and a range of exactly one calendar month is shifted back by one month. Any other range
        // ends the previous period where this one starts.
        if (input.StartDate.AddDays(1) == input.EndDate)
        {
            lastInput.EndDate = input.EndDate.AddDays(-1);
        }
        else if (input.StartDate.AddMonths(1) == input.EndDate)
        {
            // AddMonths clamps to the last day of a month. A range from the 31st to the 30th of a
            // following 30-day month counts as one month, and stepping back from it gives the 30th
            // of the start month, not the 31st.
            lastInput.EndDate = input.EndDate.AddMonths(-1);
        }
        else
        {
            lastInput.EndDate = input.StartDate;
        }

        // 处理上一个月或上次期间
        var lastList = await GetProgressListByCpmComponentStateAsync(lastInput, projects, unitProjects, false);

        // 处理当前月或本次期间
        var result = await GetProgressListByCpmComponentStateAsync(input, projects, unitProjects, false);

        // 计算NowCompleteCount
        foreach (var item in allList)
        {
            // The lists join components, drop-barge bills and godown entries, which share detail
            // orders, so a row is matched on its object type as well as project, unit project and
            // detail order.
            var lastItem = lastList.SingleOrDefault(p => p.ProjectId == item.ProjectId &&
                                                         p.UnitProjectId == item.UnitProjectId &&
                                                         p.DetailOrderId == item.DetailOrderId &&
                                                         p.RecordObjectType == item.RecordObjectType);
            // LastCount and NowCount are added to rather than set, so any value the all-progress
            // row already holds stays in the sum. SingleOrDefault throws if two period rows share
            // the key.
            if (lastItem != null)
                item.LastCount += lastItem.TotelCount;

            var nowItem = result.SingleOrDefault(p => p.ProjectId == item.ProjectId &&
                                                      p.UnitProjectId == item.UnitProjectId &&
                                                      p.DetailOrderId == item.DetailOrderId &&
                                                      p.RecordObjectType == item.RecordObjectType);
            if (nowItem != null)
                item.NowCount += nowItem.TotelCount;

            // For example, a previous total of 4 and a current total of 10 give NowCompleteCount
            // 6, and with CubicMeter 8.5 that gives a TotalCubicMeter of 51.
            item.NowCompleteCount = item.NowCount - item.LastCount;
            item.TotalCubicMeter = item.NowCompleteCount * item.CubicMeter;
        }

        // 仅保留 NowCompleteCount 不为 0 的项
        var filteredResult = new List<CpmReportProgressDto>();
        foreach (var item in allList)
        {
            // Rows with a negative difference are kept; only zero is dropped.
            if (item.NowCompleteCount != 0)
            {
                filteredResult.Add(item);
            }
        }


        // Subtotals are taken per project and unit project over the kept rows only.
        var totalCubicMeterDtos = filteredResult.GroupBy(c => new { c.ProjectId, c.UnitProjectId })
            .Select(g => new UnitProjectTotalCubicMeterDto
            {
                ProjectId = g.Key.ProjectId,
                UnitProjectId = g.Key.UnitProjectId,
                Total = g.Sum(x => x.TotalCubicMeter)
            })
            .ToList();

        foreach (var item in filteredResult)
        {
            var totalCubicMeter =
                totalCubicMeterDtos.FirstOrDefault(p => p.ProjectId == item.ProjectId &&
                                                        p.UnitProjectId == item.UnitProjectId);
            // Every kept row finds its subtotal, because the groups were built from these same
            // rows.
            if (totalCubicMeter != null)
                item.UnitProjectTotalCubicMeter = totalCubicMeter.Total;
        }

        // The total row's sums are computed before the row is added, so it does not count itself;
        // its other fields keep their defaults.
        filteredResult.Add(new CpmReportProgressDto()
        {
            ProjectName = "合计",
            UnitProjectName = "",
            NewComponentType = "",
            DetailOrderCode = "",
            NowCompleteCount = filteredResult.Sum(x => x.NowCompleteCount),
            TotalCubicMeter = filteredResult.Sum(x => x.TotalCubicMeter),
        });

        return filteredResult;
    }


    /// <summary>
    /// The range-bound list, then the rows of the all-progress list whose detail order and object
    /// type the range-bound list lacks, so each appears once in the totals.
    /// </summary>
    public async Task<List<CpmReportMonthlyStatementDto>> GetMonthlyStatementListAsync(
        CpmReportMonthlyRequestDto input)
    {
        var projects = await _projectInfoRepository.GetListAsync();
        var unitProjects = await _unitProjectRepository.GetListAsync();

        var entries = new List<CpmReportMonthlyStatementDto>();
        // The range-bound rows are kept whole. An all-progress row is added only when no range row
        // has the same detail order and object type; project and unit project are not compared
        // here.
        var rangeEntries = await GetProgressListByCpmComponentStateAsync(input, projects, unitProjects, false);
        entries.AddRange(rangeEntries);
        entries.AddRange((await GetProgressListByCpmComponentStateAsync(input, projects, unitProjects, true))
            .Where(a => !rangeEntries.Any(r => r.DetailOrderId == a.DetailOrderId && r.RecordObjectType == a.RecordObjectType)));

        // Progress rows go into a list of statement rows, so the progress type derives from the
        // statement type. Cast succeeds because every entry so far is a progress row, and the
        // total row is added only after this loop.
        foreach (var item in entries.Cast<CpmReportProgressDto>())
        {
            // In a statement the period count is the whole count of the progress row, with no
            // subtraction of earlier periods.
            item.NowCount = item.TotelCount;
            item.NowCompleteCount = item.NowCount;
            item.LastCount = 0;
            // For example, a TotelCount of 7 with CubicMeter 8.5 gives NowCompleteCount 7 and a
            // TotalCubicMeter of 59.5.
            item.TotalCubicMeter = item.NowCount * item.CubicMeter;
        }

        // Subtotals and the grand total sum the TotalCubicMeter set just above.
        // totalCubicMeterDtos is not used after it is built.
        var totalCubicMeterDtos = entries.GroupBy(c => new { c.ProjectId, c.UnitProjectId })
            .Select(g => new UnitProjectTotalCubicMeterDto
            {
                ProjectId = g.Key.ProjectId,
                UnitProjectId = g.Key.UnitProjectId,
                Total = g.Sum(x => x.TotalCubicMeter)
            })
            .ToList();

        // As in GetProgressListAsync, the sums are taken before the total row joins the list.
        // Unlike there, rows with a zero count are not filtered out first.
        entries.Add(new CpmReportMonthlyStatementDto
        {
            ProjectName = "合计",
            UnitProjectName = "",
            NewComponentType = "",
            DetailOrderCode = "",
            NowCompleteCount = entries.Sum(x => x.NowCompleteCount),
            TotalCubicMeter = entries.Sum(x => x.TotalCubicMeter),
        });

        return entries;
    }


    #region 工作管理页面使用的月报表

    /// <summary>
    /// 月报月份周期
    /// </summary>
    public async Task<List<CpmReportMonthlyDto>> GetMonthlyListAsync1(CpmReportMonthlyRequestDto input)
    {
        // Takes the same steps as GetMonthlyListAsync: helper rows with no state filter are
        // regrouped by detail order, order and part project, and each row gets its group sum. The
        // rows are then sorted by part project and by RecordState, highest first.
        var projects = await _projectInfoRepository.GetListAsync();
        var unitProjects = await _unitProjectRepository.GetListAsync();
        var partProjects = await _partProjectRepository.GetListAsync();

        var totalList = await GetCpmComponentStateCountList(input, projects, unitProjects, partProjects, null);

        var groups = totalList.GroupBy(x => new { x.DetailOrderId, x.OrderId, x.PartProjectId })
            .Select(g => new
            {
                DetailOrderId = g.Key.DetailOrderId,
                OrderId = g.Key.OrderId,
                PartProjectId = g.Key.PartProjectId,
                Total = g.Sum(x => x.OrderCount),
            })
            .OrderBy(x => x.Total)
            .ToList();

        totalList = totalList.OrderBy(x => x.PartProjectId).ThenByDescending(x => x.RecordState).ToList();

        for (var i = 0; i < totalList.Count; i++)
        {
            // Single throws if a DetailOrderId falls in more than one group.
            var group = groups.Single(x => x.DetailOrderId == totalList[i].DetailOrderId);
            totalList[i].OrderCount = group.Total;
        }

        return totalList;
    }

    #endregion
}
