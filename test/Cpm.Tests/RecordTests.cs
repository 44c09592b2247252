/*
 * Checks production records: plans, records and lashed records. Creating a plan or a record for a
 * component is expected to move that component to a new state and stamp it with the record time.
 * The order, detail, project and names are expected to come from the component, not from the ids
 * in the input. Lists are then checked for their filters, joined fields and paging.
 */
using Volo.Abp.Application.Dtos;
using Xunit;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Orders.Dtos;
using Zalvotia.Ics.Cpm.Records;
using Zalvotia.Ics.Cpm.Records.Dtos;

namespace Zalvotia.Ics.Cpm.Tests;

public class RecordTests : CpmTestBase
{
    /// <summary>
    /// One fixed time is used for every RecordTime, so the component's plan and production times
    /// can be compared with it exactly.
    /// </summary>
    public static readonly DateTime T = new(2026, 3, 10, 8, 0, 0);

    /// <summary>
    /// ProjectId is a fresh random id, yet the assertions expect the record to report the
    /// component's own project.
    /// </summary>
    private Task<CpmRecordDto> RecordAsync(Guid componentId) => CallAsync<CpmRecordAppService, CpmRecordDto>(s => s.CreateAsync(
        new CreateCpmRecordDto { CpmComponentId = componentId, RecordTime = T, PedestalId = PedestalId, ProjectId = Guid.NewGuid() }));

    [Fact]
    public async Task Plan_moves_component_to_planning_and_list_joins_order_detail_and_component()
    {
        // Serial number 7 here and detail Sorting 3 below reappear in the plan list as the order
        // and detail serial numbers.
        var order = await CallAsync<CpmOrderAppService, CpmOrderDto>(s => s.CreateAsync(new CreateCpmOrderDto
            { ProjectId = ProjectId, UnitProjectId = UnitProjectId, PartProjectId = PartProjectId, Code = "ORD-P", CpmOrderSerialNumber = 7 }));
        var detail = await CallAsync<CpmOrderDetailAppService, CpmOrderDetailDto>(s => s.CreateAsync(
            new CreateCpmOrderDetailDto { OrderId = order.Id, Code = "P-1", Count = 1, Sorting = 3 }));
        var c = (await ComponentsAsync("P-1"))[0];
        // Sets ProductName directly on the stored component; the plan list is expected to show it
        // as Name.
        await CallAsync<ICpmComponentRepository>(async r => (await r.GetAsync(c.Id)).ProductName = "Deck slab");
        // A second order line whose component gets a plan without an order id, so the OrderId
        // filter has something to exclude.
        await CreateOrderAsync("P-2", 1);

        var plan = await CallAsync<CpmRecordPlanAppService, CpmRecordPlanDto>(s => s.CreateAsync(
            new CreateCpmRecordPlanDto { CpmComponentId = c.Id, RecordTime = T, OrderId = Guid.NewGuid() }));
        Assert.Equal((order.Id, detail.Id, PartProjectId, "Harbour Bridge", "North Approach", "Deck Segments"),
            (plan.OrderId, plan.DetailOrderId, plan.PartProjectId, plan.ProjectName, plan.UnitProjectName, plan.PartProjectName));
        // c is read again because the earlier copy was taken before the plan existed.
        c = (await ComponentsAsync("P-1"))[0];
        Assert.Equal((CpmComponentState.Planning, (DateTime?)T), (c.CpmComponentState, c.PlanProduceTime));
        var c2 = (await ComponentsAsync("P-2"))[0].Id;
        await CallAsync<CpmRecordPlanAppService>(s => s.CreateAsync(new CreateCpmRecordPlanDto { CpmComponentId = c2, RecordTime = T }));

        var list = await CallAsync<CpmRecordPlanAppService, PagedResultDto<CpmRecordPlanDto>>(s => s.GetListAsync(
            new CpmRecordPlanPagedAndSortedResultRequestDto { OrderId = order.Id }));
        var item = Assert.Single(list.Items);
        // The check item serial number is the plan's own id as text.
        Assert.Equal((1L, plan.Id.ToString(), 7, 3, "Deck slab", "Deck Segments"), (list.TotalCount, item.CpmCheckItemSerialNumber,
            item.CpmOrderSerialNumber, item.CpmOrderDetailSerialNumber, item.Name, item.PartProjectName));
        Assert.Equal(2, (await CallAsync<CpmRecordPlanAppService, PagedResultDto<CpmRecordPlanDto>>(
            s => s.GetListAsync(new CpmRecordPlanPagedAndSortedResultRequestDto()))).TotalCount);

        // Newest first, or as sorted, one page at a time.
        foreach (var input in new CpmRecordPlanPagedAndSortedResultRequestDto[] { new() { SkipCount = 1, MaxResultCount = 1 }, new() { Sorting = "CreationTime", MaxResultCount = 1 } })
        {
            // Newest first, skipping 1 of the 2 plans leaves the older one, the first plan.
            // Ascending CreationTime taking 1 gives the same plan, and both report a total of 2.
            var page = await CallAsync<CpmRecordPlanAppService, PagedResultDto<CpmRecordPlanDto>>(s => s.GetListAsync(input));
            Assert.Equal((2L, plan.Id), (page.TotalCount, Assert.Single(page.Items).Id));
        }
    }

    [Fact]
    public async Task Record_moves_component_to_production_on_its_pedestal_with_names_and_codes()
    {
        // This order line has two components; only the first one gets a record.
        var (order, detail) = await CreateOrderAsync("R-1", 2);
        var (order2, _) = await CreateOrderAsync("R-2", 1);
        var c = (await ComponentsAsync("R-1"))[0];
        var rec = await RecordAsync(c.Id);
        Assert.Equal((ProjectId, order.Id, detail.Id, (Guid?)PedestalId), (rec.ProjectId, rec.OrderId, rec.DetailOrderId, rec.PedestalId));
        Assert.Equal(("Harbour Bridge", "North Approach", "Deck Segments", "ORD-R-1", "R-1"),
            (rec.ProjectName, rec.UnitProjectName, rec.PartProjectName, rec.OrderCode, rec.DetailOrderCode));
        c = (await ComponentsAsync("R-1"))[0];
        // Recording sets the state to OnProduction, the production time to T and the pedestal to
        // the one given.
        Assert.Equal((CpmComponentState.OnProduction, (DateTime?)T, (Guid?)PedestalId), (c.CpmComponentState, c.ProduceTime, c.PedestalId));
        await RecordAsync((await ComponentsAsync("R-2"))[0].Id);

        Assert.Equal("ORD-R-1", (await CallAsync<CpmRecordAppService, CpmRecordDto>(s => s.GetAsync(rec.Id))).OrderCode);
        var page = await CallAsync<CpmRecordAppService, PagedResultDto<CpmRecordDto>>(s => s.GetListAsync(
            new CpmRecordPagedAndSortedResultRequestDto { OrderId = order2.Id }));
        Assert.Equal((1L, "R-2", "ORD-R-2"), (page.TotalCount, page.Items[0].DetailOrderCode, page.Items[0].OrderCode));
        // Both records fall in the base project and unit; the second unit has none.
        Assert.Equal(2, (await CallAsync<CpmRecordAppService, ListResultDto<CpmRecordDto>>(
            s => s.GetAllListAsync(ProjectId, UnitProjectId))).Items.Count);
        Assert.Empty((await CallAsync<CpmRecordAppService, ListResultDto<CpmRecordDto>>(
            s => s.GetAllListAsync(ProjectId, OrderTests.Unit2))).Items);
    }

    [Fact]
    public async Task Lashed_records_take_names_through_their_record_and_filter_by_state_and_inspector()
    {
        await CreateOrderAsync("L-1", 1);
        var rec = await RecordAsync((await ComponentsAsync("L-1"))[0].Id);
        // Lashed records point to a record, not a component, and get their project and unit names
        // through it.
        Task<CpmLashedRecordDto> Create(int state, string inspector) => CallAsync<CpmLashedRecordAppService, CpmLashedRecordDto>(
            s => s.CreateAsync(new CreateCpmLashedRecordDto { RecordId = rec.Id, State = state, Inspector = inspector }));
        Task<string[]> Inspectors(CpmLashedRecordPagedAndSortedResultRequestDto input) => CallAsync<CpmLashedRecordAppService, string[]>(
            async s => (await s.GetListAsync(input)).Items.Select(x => x.Inspector).ToArray());
        var a = await Create(1, "Li Wei");
        var b = await Create(2, "Zhang");
        Assert.Equal(("Harbour Bridge", "North Approach"), (a.ProjectName, a.UnitProjectName));
        // State must match exactly, while the inspector filter matches a fragment.
        Assert.Equal(new[] { "Zhang" }, await Inspectors(new() { State = 2 }));
        Assert.Equal(new[] { "Li Wei" }, await Inspectors(new() { Inspector = "Li" }));

        await CallAsync<CpmLashedRecordAppService>(s => s.UpdateAsync(b.Id, new UpdateCpmLashedRecordDto { RecordId = rec.Id, State = 3, Inspector = "Wang" }));
        var got = await CallAsync<CpmLashedRecordAppService, CpmLashedRecordDto>(s => s.GetAsync(b.Id));
        Assert.Equal((3, "Wang", "North Approach"), (got.State, got.Inspector, got.UnitProjectName));
        await CallAsync<CpmLashedRecordAppService>(s => s.DeleteAsync(a.Id));
        // An empty filter lists what is left, which is only the updated record.
        Assert.Equal(new[] { "Wang" }, await Inspectors(new()));
    }
}
