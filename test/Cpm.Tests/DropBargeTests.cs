/*
 * Tests for drop-barge bills and their details, driven through the app services that CallAsync
 * resolves. The first test creates bills for the components of an order. It checks the generated
 * code, the order and project names joined onto each bill, and the component's change of state. It
 * then pages, sorts and filters the bill list. The second test builds records across two orders
 * and watches which records the detail service offers for a bill as details are created, moved and
 * deleted.
 */
using Volo.Abp.Application.Dtos;
using Xunit;
using Zalvotia.Ics.Cpm.DropBarges;
using Zalvotia.Ics.Cpm.DropBarges.Dtos;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Orders.Dtos;
using Zalvotia.Ics.Cpm.Records;
using Zalvotia.Ics.Cpm.Records.Dtos;

namespace Zalvotia.Ics.Cpm.Tests;

public class DropBargeTests : CpmTestBase
{
    /// <summary>
    /// Reuses RecordTests.T so the times stored here and the times asserted are the same value.
    /// </summary>
    private static readonly DateTime T = RecordTests.T;

    /// <summary>
    /// The caller passes Code "mine" on every bill, so the code assertions can show that the
    /// returned code is generated rather than taken from the input.
    /// </summary>
    private Task<CpmDropBargeBillDto> BillAsync(Guid componentId, DateTime time) => CallAsync<CpmDropBargeBillAppService, CpmDropBargeBillDto>(
        s => s.CreateAsync(new CreateCpmDropBargeBillDto { CpmComponentId = componentId, RecordTime = time, Code = "mine" }));

    [Fact]
    public async Task Bill_ships_component_generates_code_and_lists_the_joined_page()
    {
        var (order, detail) = await CreateOrderAsync("D-1", 3);
        var cs = await ComponentsAsync("D-1");
        var bill = await BillAsync(cs[0].Id, T);
        // The supplied "mine" is not kept: the bill comes back with a code of exactly 18 digits.
        Assert.Matches(@"^\d{18}$", bill.Code);
        Assert.Equal((order.Id, detail.Id, "Harbour Bridge", "North Approach"), (bill.OrderId, bill.DetailOrderId, bill.ProjectName, bill.UnitProjectName));
        var c = (await ComponentsAsync("D-1"))[0];
        // Shipping moves the component to OutgoingTransport and stamps DropBargesTime with the
        // bill's RecordTime.
        Assert.Equal((CpmComponentState.OutgoingTransport, (DateTime?)T), (c.CpmComponentState, c.DropBargesTime));
        // This bill is one day later, so ascending and descending RecordTime give opposite orders
        // and can be told apart.
        var bill2 = await BillAsync(cs[1].Id, T.AddDays(1));

        // Returns the total, the item ids in the order the service listed them, and the whole page
        // for field checks.
        async Task<(long, Guid[], PagedResultDto<CpmDropBargeBillDto>)> Page(string sorting, int skip = 0, int max = 10)
        {
            var r = await CallAsync<CpmDropBargeBillAppService, PagedResultDto<CpmDropBargeBillDto>>(s => s.GetListAsync(
                new CpmDropBargeBillPagedAndSortedResultRequestDto { Sorting = sorting, SkipCount = skip, MaxResultCount = max }));
            return (r.TotalCount, r.Items.Select(x => x.Id).ToArray(), r);
        }
        var (total, ids, page) = await Page(null);
        Assert.Equal(2L, total);
        // With no Sorting, bill2 (created later and with the later RecordTime) is listed first.
        Assert.Equal(new[] { bill2.Id, bill.Id }, ids);
        Assert.All(page.Items, x => Assert.Equal(("D-1", 3, "Harbour Bridge"), (x.CpmComponentCode, x.DetailOrderQuantity, x.ProjectName)));
        Assert.Equal(new[] { bill.Id, bill2.Id }, (await Page("RecordTime")).Item2);
        // Descending order is bill2 then bill; skipping 1 and taking 1 leaves only bill.
        Assert.Equal(new[] { bill.Id }, (await Page("RecordTime desc", 1, 1)).Item2);
        Assert.Equal(bill.Code, (await CallAsync<CpmDropBargeBillAppService, CpmDropBargeBillDto>(s => s.GetAsync(bill.Id))).Code);

        // A second order with its own component gives a bill that the OrderId filter must exclude
        // from the first order's view.
        var (other, _) = await CreateOrderAsync("D-2", 1);
        var bill3 = await BillAsync((await ComponentsAsync("D-2"))[0].Id, T);
        var filtered = await CallAsync<CpmDropBargeBillAppService, PagedResultDto<CpmDropBargeBillDto>>(s => s.GetListAsync(
            new CpmDropBargeBillPagedAndSortedResultRequestDto { OrderId = other.Id }));
        // Three bills exist, but the OrderId filter returns only the one for D-2, with a total of
        // 1.
        Assert.Equal((1L, bill3.Id), (filtered.TotalCount, Assert.Single(filtered.Items).Id));
    }

    [Fact]
    public async Task Bill_details_carry_codes_and_offer_only_unselected_records_of_the_bill_unit()
    {
        // E-1 has two components; the order below is in OrderTests.Unit2 and another part project,
        // and adds E-9 with one component.
        await CreateOrderAsync("E-1", 2);
        var other = await CallAsync<CpmOrderAppService, CpmOrderDto>(s => s.CreateAsync(new CreateCpmOrderDto
            { ProjectId = ProjectId, UnitProjectId = OrderTests.Unit2, PartProjectId = OtherPartProjectId, Code = "ORD-X" }));
        await CallAsync<CpmOrderDetailAppService, CpmOrderDetailDto>(s => s.CreateAsync(new CreateCpmOrderDetailDto { OrderId = other.Id, Code = "E-9", Count = 1 }));
        // cs[0] and cs[1] are E-1's components and cs[2] is E-9's, so records[2] below belongs to
        // the other unit.
        var cs = (await ComponentsAsync("E-1")).Concat(await ComponentsAsync("E-9")).ToList();
        var records = new List<CpmRecordDto>();
        foreach (var c in cs)
            records.Add(await CallAsync<CpmRecordAppService, CpmRecordDto>(s => s.CreateAsync(new CreateCpmRecordDto { CpmComponentId = c.Id, RecordTime = T })));
        var bill = await BillAsync(cs[0].Id, T);
        Task<Guid[]> Unselected() => CallAsync<CpmDropBargeDetailAppService, Guid[]>(async s => (await s.GetUnSelectRecordListAsync(bill.Id)).Items.Select(x => x.Id).ToArray());
        // The bill is on E-1's first component, and only records of the bill's unit are offered,
        // so records[2] from Unit2 is absent. Order() makes the comparison ignore listing order.
        Assert.Equal(new[] { records[0].Id, records[1].Id }.Order(), (await Unselected()).Order());

        var detail = await CallAsync<CpmDropBargeDetailAppService, CpmDropBargeDetailDto>(s => s.CreateAsync(new CreateCpmDropBargeDetailDto { BillId = bill.Id, RecordId = records[0].Id }));
        Assert.Equal((bill.Code, "E-1"), (detail.BillCode, detail.ComponentTypeCode));
        // Once records[0] is used by a detail, it drops out of the offer.
        Assert.Equal(new[] { records[1].Id }, await Unselected());

        var page = await CallAsync<CpmDropBargeDetailAppService, PagedResultDto<CpmDropBargeDetailDto>>(s => s.GetListAsync(new() { BillId = bill.Id }));
        Assert.Equal((1L, detail.Id, bill.Code), (page.TotalCount, page.Items[0].Id, page.Items[0].BillCode));
        // Moving the detail to records[1] frees records[0] and takes records[1].
        await CallAsync<CpmDropBargeDetailAppService>(s => s.UpdateAsync(detail.Id, new UpdateCpmDropBargeDetailDto { BillId = bill.Id, RecordId = records[1].Id }));
        Assert.Equal(new[] { records[0].Id }, await Unselected());
        await CallAsync<CpmDropBargeDetailAppService>(s => s.DeleteAsync(detail.Id));
        // Deleting the detail makes both E-1 records selectable again.
        Assert.Equal(2, (await Unselected()).Length);
    }
}
