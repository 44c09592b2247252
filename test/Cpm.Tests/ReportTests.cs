using Xunit;
using Zalvotia.Ics.Cpm.DropBarges;
using Zalvotia.Ics.Cpm.DropBarges.Dtos;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.InventoryManagement.Dtos;
using Zalvotia.Ics.Cpm.Records;
using Zalvotia.Ics.Cpm.Records.Dtos;
using Zalvotia.Ics.Cpm.Reports;
using Zalvotia.Ics.Cpm.Reports.Day;
using Zalvotia.Ics.ProjectManagement.Projects;

namespace Zalvotia.Ics.Cpm.Tests;

/// <summary>
/// Two order lines: A (3 components, 2 m³ each, reported as 1.7) and B (2 components, 4 m³,
/// reported as 3.4), with stages in March 2026 and one either side of it:
/// a0 planned 10 Mar and produced 11 Mar; a1 completed 12 Mar 15:00 and warehoused 13 Mar; a2 completed
/// 1 Apr (outside [1 Mar, 1 Apr)); b0 completed 2 Mar and shipped 14 Mar; b1 completed 20 Feb.
/// </summary>
public class ReportTests : CpmTestBase
{
    private static readonly DateTime March = new(2026, 3, 1);
    private static readonly CpmReportMonthlyRequestDto MarchInput = new() { StartDate = March, EndDate = March.AddMonths(1) };

    private async Task SeedMarchAsync()
    {
        await CreateOrderAsync("A", 3, cubicMeter: 2f);
        await CreateOrderAsync("B", 2, cubicMeter: 4f);
        var a = await ComponentsAsync("A");
        var b = await ComponentsAsync("B");
        await CompleteAsync(a[1].Id, March.AddDays(11).AddHours(15));
        await CompleteAsync(a[2].Id, March.AddMonths(1));
        await CompleteAsync(b[0].Id, March.AddDays(1));
        await CompleteAsync(b[1].Id, March.AddDays(-9));
        await CallAsync<CpmRecordPlanAppService>(s => s.CreateAsync(new CreateCpmRecordPlanDto { CpmComponentId = a[0].Id, RecordTime = March.AddDays(9) }));
        await CallAsync<CpmRecordAppService>(s => s.CreateAsync(new CreateCpmRecordDto { CpmComponentId = a[0].Id, RecordTime = March.AddDays(10) }));
        await CallAsync<CpmGodownEntryAppService>(s => s.CreateAsync(new CreateCpmGodownEntryDto
        {
            CpmComponentId = a[1].Id, RecordTime = March.AddDays(12), PrefabricationYardStorageId = StorageId
        }));
        await CallAsync<CpmDropBargeBillAppService>(s => s.CreateAsync(new CreateCpmDropBargeBillDto { CpmComponentId = b[0].Id, RecordTime = March.AddDays(13) }));
    }

    // No service completes a component: the factory's completion is written as it would be stored.
    private Task CompleteAsync(Guid componentId, DateTime completeTime) =>
        CallAsync<ICpmComponentRepository>(async r =>
        {
            var component = await r.GetAsync(componentId);
            component.CompleteTime = completeTime;
            component.CpmComponentState = CpmComponentState.Completed;
            await r.UpdateAsync(component);
        });

    private Task<T> ReportAsync<T>(Func<CpmReportAppService, Task<T>> report) => CallAsync(report);

    [Fact]
    public async Task Monthly_lists_count_the_stages_of_the_half_open_period_per_order_line()
    {
        await SeedMarchAsync();

        var rows = await ReportAsync(s => s.GetMonthlyList2Async(MarchInput));
        // a0, a1 and a1's entry for A; b0 and its bill for B; a2 (1 Apr) and b1 (20 Feb) are outside.
        Assert.Equal(3, rows.Count(x => x.DetailOrderCode == "A"));
        Assert.Equal(2, rows.Count(x => x.DetailOrderCode == "B"));
        Assert.Equal(2, rows.Count(x => x.RecordObjectType == PlanObjectType.CpmComponent && x.DetailOrderCode == "A"));
        // Components count only once they have left the factory (b0 has a drop-barge time); each row
        // carries its order line's total.
        Assert.All(rows.Where(x => x.DetailOrderCode == "A"), x => Assert.Equal(1, x.OrderCount));
        Assert.All(rows.Where(x => x.DetailOrderCode == "B"), x => Assert.Equal(2, x.OrderCount));
        Assert.All(rows, x => Assert.Equal(x.DetailOrderCode == "A" ? 1.7f : 3.4f, x.CubicMeter, 3));
        Assert.All(rows, x => Assert.Equal(("Harbour Bridge", "North Approach", "Deck Segments"), (x.ProjectName, x.UnitProjectName, x.PartProjectName)));

        foreach (var monthly in new[] { await ReportAsync(s => s.GetMonthlyListAsync(MarchInput)), await ReportAsync(s => s.GetMonthlyListAsync1(MarchInput)) })
        {
            // The rows of a line are regrouped and given the sum of their line totals, latest state first.
            Assert.Equal(5, monthly.Count);
            Assert.All(monthly, x => Assert.Equal(x.DetailOrderCode == "A" ? 3 : 4, x.OrderCount));
            Assert.Equal(monthly.OrderByDescending(x => x.RecordState).Select(x => x.RecordState), monthly.Select(x => x.RecordState));
        }
    }

    [Fact]
    public async Task Progress_list_counts_what_each_source_reached_in_the_period()
    {
        await SeedMarchAsync();

        var rows = await ReportAsync(s => s.GetProgressListAsync(MarchInput));

        // Before 1 Apr: A completed a1 (1), B completed b0 and b1 of which b1 before 1 Mar (2 - 1).
        var total = rows.Last();
        var lines = rows.SkipLast(1).ToList();
        Assert.Equal(new[] { ("A", RecordObjectType.CpmComponent, 1), ("A", RecordObjectType.GodownEntry, 1), ("B", RecordObjectType.CpmComponent, 1), ("B", RecordObjectType.DropBargeBill, 1) },
            lines.Select(x => (x.DetailOrderCode, x.RecordObjectType, x.NowCompleteCount)).OrderBy(x => x.DetailOrderCode).ThenBy(x => x.RecordObjectType));
        Assert.Equal(1, lines.Single(x => x.DetailOrderCode == "B" && x.RecordObjectType == RecordObjectType.CpmComponent).LastCount);
        Assert.All(lines, x => Assert.Equal(10.2f, x.UnitProjectTotalCubicMeter, 3));
        Assert.Equal(("合计", 4), (total.ProjectName, total.NowCompleteCount));
        Assert.Equal(10.2f, total.TotalCubicMeter, 3);

        // Any other range: the period before ends where this one starts (b1, 20 Feb).
        var partial = await ReportAsync(s => s.GetProgressListAsync(new() { StartDate = March, EndDate = March.AddDays(19) }));
        var b = partial.Single(x => x.DetailOrderCode == "B" && x.RecordObjectType == RecordObjectType.CpmComponent);
        Assert.Equal((1, 1), (b.LastCount, b.NowCompleteCount));
    }

    [Fact]
    public async Task Monthly_statement_list_holds_each_line_and_source_once_and_a_total()
    {
        await SeedMarchAsync();

        var rows = await ReportAsync(s => s.GetMonthlyStatementListAsync(MarchInput));

        // Completed before 1 Apr: A 1 component + 1 entry, B 2 components + 1 bill; the all-progress
        // rows of the same lines and sources are not repeated.
        var progress = rows.SkipLast(1).Cast<CpmReportProgressDto>().ToList();
        Assert.Equal(4, progress.Count);
        // Each row counts its whole progress count; the total row sums counts and volumes (A 2 × 1.7, B 3 × 3.4).
        Assert.Equal(progress.Select(x => x.TotelCount), progress.Select(x => x.NowCompleteCount));
        Assert.Equal(("合计", 5), (rows.Last().ProjectName, rows.Last().NowCompleteCount));
        Assert.Equal(13.6f, rows.Last().TotalCubicMeter, 3);

        // Up to 5 Mar only B's 2 components count; A's 3 components and entry and B's bill come from the all-progress list.
        var early = await ReportAsync(s => s.GetMonthlyStatementListAsync(new() { StartDate = March, EndDate = March.AddDays(4) }));
        Assert.Equal((5, 7), (early.Count, early.Last().NowCompleteCount));
    }

    [Fact]
    public async Task List_monthly_counts_components_per_order_from_a_state_on()
    {
        await SeedMarchAsync();

        var all = await ReportAsync(s => s.GetListMonthlyAsync(MarchInput, null));
        Assert.Equal(new[] { ("ORD-A", "A", 3), ("ORD-B", "B", 2) },
            all.Select(x => (x.OrderCode, x.DetailOrderCode, x.OrderCount)).OrderBy(x => x.OrderCode));
        Assert.All(all, x => Assert.Equal("Deck Segments", x.PartProjectName));

        // Shipped and completed in the period: b0 only (b1 is not shipped, a2 neither).
        var shipped = await ReportAsync(s => s.GetListMonthlyAsync(MarchInput, CpmComponentState.已发货));
        Assert.Equal(("ORD-B", "B", 1), (shipped.Single().OrderCode, shipped.Single().DetailOrderCode, shipped.Single().OrderCount));
    }

    [Fact]
    public async Task Report_monthly_lists_the_order_lines_planned_or_recorded_in_the_period_with_their_count()
    {
        await SeedMarchAsync();

        var rows = await ReportAsync(s => s.ReportMonthlyAsync(MarchInput));

        // Only A has a plan and a record in March.
        Assert.Equal(("A", 3, "North Approach"), (Assert.Single(rows).DetailOrderCode, rows[0].OrderCount, rows[0].UnitProjectName));
        Assert.Empty(await ReportAsync(s => s.ReportMonthlyAsync(new() { StartDate = March, EndDate = March.AddMonths(1), ProjectId = OrderTests.Project2 })));
    }

    [Fact]
    public async Task List_counts_plans_completions_entries_and_shipments_per_order_line()
    {
        await SeedMarchAsync();

        var rows = await ReportAsync(s => s.GetListAsync(MarchInput));

        Assert.Equal(new[] { ("A", 1, 1, 1, 0, 3, "ORD-A"), ("B", 0, 1, 0, 1, 2, "ORD-B") },
            rows.Select(x => (x.Code, x.PlanRecordCount, x.RecordCount, x.GodownEntryCount, x.DropBargesCount, x.OrderCount, x.OrderCode))
                .OrderBy(x => x.Code));
        Assert.All(rows, x => Assert.Equal("Harbour Bridge", x.ProjectName));
    }

    [Fact]
    public async Task Calculated_statement_runs_from_the_26th_to_the_26th()
    {
        await SeedMarchAsync();

        // March's statement: 26 Feb up to 26 Mar, day by day (28 days).
        var rows = await ReportAsync(s => s.GetCalculateMonthlyStatement(new CpmReportMonthlyRequestDto { StartDate = new DateTime(2026, 3, 5) }));
        var a = rows.Single(x => x.DetailOrderCode == "A");
        var b = rows.Single(x => x.DetailOrderCode == "B");
        Assert.Equal(28, a.MonthlyCompletedList.Count);
        Assert.Equal(1, a.MonthlyCompletedList[14]); // 12 Mar 15:00 lands on its day
        Assert.Equal(1, b.MonthlyCompletedList[4]); // 2 Mar; b1 (20 Feb) and a2 (1 Apr) are outside
        Assert.Equal((1, 1), (a.TotalMonthlyCompleted, b.TotalMonthlyCompleted));
        Assert.Equal(5.1f, a.TotalUnitProjectCubicMeter, 3);

        // January's statement starts on 26 December of the year before; a completion on the 26th
        // of a month belongs to the next statement.
        var a0 = (await ComponentsAsync("A"))[0].Id;
        await CompleteAsync(a0, new DateTime(2026, 1, 26, 10, 0, 0));
        await CompleteAsync((await ComponentsAsync("A"))[2].Id, new DateTime(2025, 12, 27, 8, 30, 0));
        var january = await ReportAsync(s => s.GetCalculateMonthlyStatement(new CpmReportMonthlyRequestDto { StartDate = new DateTime(2026, 1, 10) }));
        Assert.Equal(31, january.Single().MonthlyCompletedList.Count);
        Assert.Equal((1, 1), (january.Single().MonthlyCompletedList[1], january.Single().TotalMonthlyCompleted));
        var february = await ReportAsync(s => s.GetCalculateMonthlyStatement(new CpmReportMonthlyRequestDto { StartDate = new DateTime(2026, 2, 10) }));
        Assert.Equal(1, february.Single(x => x.DetailOrderCode == "A").MonthlyCompletedList[0]);
        Assert.Equal(1, february.Single(x => x.DetailOrderCode == "B").MonthlyCompletedList[25]); // 20 Feb
    }

    [Fact]
    public async Task Generated_progress_statement_counts_completions_per_order_line()
    {
        await SeedMarchAsync();
        var projects = await CallAsync<IProjectInfoRepository, List<ProjectInfo>>(r => r.GetListAsync());
        var unitProjects = await CallAsync<IUnitProjectRepository, List<UnitProject>>(r => r.GetListAsync());

        var completed = await ReportAsync(s => s.GenerateProgressStatement(MarchInput, false, projects, unitProjects));
        Assert.Equal(new[] { ("A", 1), ("B", 2) }, completed.Select(x => (x.DetailOrderCode, x.TotelCount)).OrderBy(x => x.DetailOrderCode));
        Assert.All(completed, x => Assert.Null(x.ProjectName));

        var all = await ReportAsync(s => s.GenerateProgressStatement(MarchInput, true, projects, unitProjects));
        Assert.Equal(new[] { ("A", 3, 2f), ("B", 2, 4f) }, all.Select(x => (x.DetailOrderCode, x.TotelCount, x.CubicMeter)).OrderBy(x => x.DetailOrderCode));
        Assert.All(all, x => Assert.Equal("Harbour Bridge", x.ProjectName));

        Assert.Empty(await ReportAsync(s => s.GenerateMonthlyStatement(MarchInput)));
    }

    [Fact]
    public async Task Count_holds_plans_and_records_after_the_start_of_today_week_and_month()
    {
        var (_, _) = await CreateOrderAsync("C", 2);
        var c = await ComponentsAsync("C");
        await CallAsync<CpmRecordPlanAppService>(s => s.CreateAsync(new CreateCpmRecordPlanDto { CpmComponentId = c[0].Id, RecordTime = DateTime.Now }));
        await CallAsync<CpmRecordAppService>(s => s.CreateAsync(new CreateCpmRecordDto { CpmComponentId = c[1].Id, RecordTime = DateTime.Today.AddMonths(-1) }));

        var count = await ReportAsync(s => s.GetCountAsync());

        Assert.Equal(new[] { 1, 1, 1 }, count.SbgjPlan);
        Assert.Equal(new[] { 0, 0, 0 }, count.SbgjRecord);
        Assert.Equal(count.SbgjPlan, count.AllPlan);
        Assert.Empty(count.DgzPlan);
    }
}
