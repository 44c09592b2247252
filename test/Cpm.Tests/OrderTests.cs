/*
 * Checks orders, order details and authorization in the CPM application services. OrderTests
 * covers how orders and details resolve project, unit and part names from their ids, and how they
 * filter, sort and page. It also covers refusing unknown or deleted ids and creating components
 * from details. PolicyTests replaces some granted permissions through test settings. It expects
 * the refused calls to throw while the paged order list still answers.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Xunit;
using Zalvotia.Ics.Cpm.DropBarges;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Materials;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Orders.Dtos;

namespace Zalvotia.Ics.Cpm.Tests;

public class OrderTests : CpmTestBase
{
    /// <summary>
    /// Fixed ids of a second project and unit. RecordTests and ReportTests reuse them, and the
    /// tests here expect names to resolve for both.
    /// </summary>
    public static readonly Guid Project2 = Guid.Parse("11111111-0000-0000-0000-000000000002");
    public static readonly Guid Unit2 = Guid.Parse("22222222-0000-0000-0000-000000000002");

    /// <summary>
    /// Every order made here sits under the base unit project; only the project and the part vary.
    /// </summary>
    private Task<CpmOrderDto> OrderAsync(string code, Guid project, Guid part) =>
        CallAsync<CpmOrderAppService, CpmOrderDto>(s => s.CreateAsync(new CreateCpmOrderDto
            { ProjectId = project, UnitProjectId = UnitProjectId, PartProjectId = part, Code = code }));

    /// <summary>
    /// Fixing the service type lets the compiler infer T from the lambda alone.
    /// </summary>
    private Task<T> Orders<T>(Func<CpmOrderAppService, Task<T>> f) => CallAsync(f);
    private Task<T> Details<T>(Func<CpmOrderDetailAppService, Task<T>> f) => CallAsync(f);

    [Fact]
    public async Task Orders_carry_names_filter_and_list_all_by_project()
    {
        // Created first, in the second project, so the GetAll ordering below shows sorting by
        // project rather than by creation order.
        var other = await OrderAsync("X-9", Project2, OtherPartProjectId);
        var (order, _) = await CreateOrderAsync("B-1");
        Assert.Equal(("Harbour Bridge", "North Approach", "Deck Segments"), (order.ProjectName, order.UnitProjectName, order.PartProjectName));
        Assert.Equal(("ORD-B-1", "Deck Segments"), ((await Orders(s => s.GetAsync(order.Id))) is var g ? (g.Code, g.PartProjectName) : default));

        // The code filter matches a fragment: B- finds ORD-B-1 and skips X-9, so TotalCount is 1.
        var byCode = await Orders(s => s.GetListAsync(new CpmOrderPagedAndSortedResultRequestDto { Code = "B-" }));
        Assert.Equal((1L, order.Id, "Harbour Bridge"), (byCode.TotalCount, byCode.Items[0].Id, byCode.Items[0].ProjectName));
        Assert.Equal(other.Id, Assert.Single((await Orders(s => s.GetListAsync(new CpmOrderPagedAndSortedResultRequestDto { PartProjectId = OtherPartProjectId }))).Items).Id);

        // GetAll lists order by ProjectId: project 1 first although created second.
        Assert.Equal(new[] { order.Id, other.Id }, (await Orders(s => s.GetAllListAsync(null))).Items.Select(x => x.Id));
        Assert.Equal(other.Id, Assert.Single((await Orders(s => s.GetAllListAsync(OtherPartProjectId))).Items).Id);
        var filtered = Assert.Single((await Orders(s => s.GetAllListFilterAsync(new GetAllListFilterDto { ProjectId = Project2 }))).Items);
        Assert.Equal(("Metro Line 3", "Platform Slabs"), (filtered.ProjectName, filtered.PartProjectName));

        // The project and unit change here, so the names in the returned DTO must follow the new
        // ids, not the old ones.
        var updated = await Orders(s => s.UpdateAsync(other.Id, new UpdateCpmOrderDto
            { ProjectId = ProjectId, UnitProjectId = Unit2, PartProjectId = OtherPartProjectId, Code = "X-10", CpmOrderSerialNumber = 4 }));
        Assert.Equal(("X-10", "Harbour Bridge", "Station A", 4), (updated.Code, updated.ProjectName, updated.UnitProjectName, updated.CpmOrderSerialNumber));
        await CallAsync<CpmOrderAppService>(s => s.DeleteAsync(other.Id));
        Assert.Equal(order.Id, Assert.Single((await Orders(s => s.GetAllListAsync(null))).Items).Id);
    }

    [Fact] // CrudAppService rules: default newest first, Sorting, paging, total; unknown and deleted ids not found
    public async Task GetList_sorts_pages_and_GetAsync_refuses_unknown_ids()
    {
        // Created out of code order, so newest first (O-3, O-1, O-2) differs from sorting by Code.
        foreach (var code in new[] { "O-2", "O-1", "O-3" }) await OrderAsync(code, ProjectId, PartProjectId);
        async Task<(long, string)> Page(string sorting, int skip = 0, int max = 10)
        {
            var r = await Orders(s => s.GetListAsync(new CpmOrderPagedAndSortedResultRequestDto { Sorting = sorting, SkipCount = skip, MaxResultCount = max }));
            return (r.TotalCount, string.Join(",", r.Items.Select(x => x.Code)));
        }
        Assert.Equal((3L, "O-3,O-1,O-2"), await Page(null));
        Assert.Equal((3L, "O-1,O-2,O-3"), await Page("Code"));
        // Descending by code gives O-3, O-2, O-1. Skipping 1 and taking 1 leaves O-2, and
        // TotalCount still counts all 3.
        Assert.Equal((3L, "O-2"), await Page("Code desc", 1, 1));

        await Assert.ThrowsAsync<EntityNotFoundException>(() => Orders(s => s.GetAsync(Guid.NewGuid())));
        // Whichever order GetAll lists first is deleted; reading it back must then fail just like
        // an id that never existed.
        var first = (await Orders(s => s.GetAllListAsync(null))).Items[0];
        await CallAsync<CpmOrderAppService>(s => s.DeleteAsync(first.Id));
        await Assert.ThrowsAsync<EntityNotFoundException>(() => Orders(s => s.GetAsync(first.Id)));
    }

    [Fact]
    public async Task Order_details_carry_order_code_list_oldest_first_and_give_distinct_codes()
    {
        // The second argument is the component count: d1 is detail C-1 with one component under
        // order ORD-C-1.
        var (order, d1) = await CreateOrderAsync("C-1", 1);
        Assert.Equal("ORD-C-1", d1.OrderCode);
        // The import path returns true and creates one component per unit of Count, numbered 1 and
        // 2 within code C-2.
        Assert.True(await Details(s => s.ImportCreateAndCreateComponents(new CreateCpmOrderDetailDto { OrderId = order.Id, Code = "C-2", Count = 2 })));
        Assert.Equal(new[] { 1, 2 }, (await ComponentsAsync("C-2")).Select(c => c.ProjectInCodeNo));

        var order2 = await OrderAsync("ORD-2", ProjectId, OtherPartProjectId);
        // A second detail with code C-1 in the same project and unit, so the code list below can
        // show that duplicates are dropped.
        var d3 = await Details(s => s.CreateAsync(new CreateCpmOrderDetailDto { OrderId = order2.Id, Code = "C-1", Count = 1 }));
        var order3 = await OrderAsync("ORD-3", Project2, OtherPartProjectId);
        await Details(s => s.CreateAsync(new CreateCpmOrderDetailDto { OrderId = order3.Id, Code = "C-9", Count = 1 }));

        var all = (await Details(s => s.GetAllListAsync(order.Id))).Items;
        // Details of one order list oldest first, and each one carries its order's code.
        Assert.Equal(new[] { "C-1", "C-2" }, all.Select(x => x.Code));
        Assert.All(all, x => Assert.Equal("ORD-C-1", x.OrderCode));
        var page = await Details(s => s.GetListAsync(new CpmOrderDetailPagedAndSortedResultRequestDto { OrderId = order2.Id }));
        Assert.Equal((1L, d3.Id, "ORD-2"), (page.TotalCount, page.Items[0].Id, page.Items[0].OrderCode));
        // C-1 exists twice in this project and unit but is listed once, and C-9 belongs to the
        // other project. Order() sorts because the service's output order is not asserted.
        Assert.Equal(new[] { "C-1", "C-2" }, (await Details(s => s.GetCodeListAsync(ProjectId, UnitProjectId))).Order());

        var updated = await Details(s => s.UpdateAsync(d3.Id, new UpdateCpmOrderDetailDto { OrderId = order2.Id, Code = "C-1", Count = 1, Sorting = 5 }));
        // The Sorting value set on update comes back, and a fresh read still reports the order's
        // code.
        Assert.Equal((5, "ORD-2"), (updated.Sorting, (await Details(s => s.GetAsync(d3.Id))).OrderCode));
        await CallAsync<CpmOrderDetailAppService>(s => s.DeleteAsync(d3.Id));
        // Deleting the only detail of order2 leaves its list empty.
        Assert.Empty((await Details(s => s.GetAllListAsync(order2.Id))).Items);
    }
}

/// <summary>
/// Permissions:Granted[1] ("Cpm.CpmOrder.Create") and the list policies of godown entries, component
/// types, bills, bill details and materials replaced: those are refused, the others still pass.
/// </summary>
public class PolicyTests : CpmTestBase
{
    /// <summary>
    /// Starts from the base settings and sets each listed index of Permissions:Granted to none; the
    /// indexer adds the key if it is absent.
    /// </summary>
    protected override Dictionary<string, string> Settings
    {
        get
        {
            var s = base.Settings;
            foreach (var i in new[] { 1, 20, 28, 32, 36, 40 }) s[$"Permissions:Granted:{i}"] = "none";
            return s;
        }
    }

    [Fact]
    public async Task A_policy_not_granted_is_refused()
    {
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => CallAsync<CpmOrderAppService>(s => s.CreateAsync(
            new CreateCpmOrderDto { ProjectId = ProjectId, UnitProjectId = UnitProjectId, PartProjectId = PartProjectId, Code = "P" })));
        // Create was refused, so no order exists, and the paged list, still granted, returns a
        // total of 0.
        var list = await CallAsync<CpmOrderAppService, PagedResultDto<CpmOrderDto>>(s => s.GetListAsync(new CpmOrderPagedAndSortedResultRequestDto()));
        Assert.Equal(0, list.TotalCount);

        // The unpaged and joined lists ask for the list policy too.
        foreach (var call in new Func<Task>[]
                 {
                     () => CallAsync<CpmGodownEntryAppService>(s => s.GetListAsync(new())),
                     () => CallAsync<CpmNewComponentTypeAppService>(s => s.GetAllListAsync()),
                     () => CallAsync<CpmDropBargeBillAppService>(s => s.GetListAsync(new())),
                     () => CallAsync<CpmDropBargeDetailAppService>(s => s.GetUnSelectRecordListAsync(Guid.NewGuid())),
                     () => CallAsync<CpmMaterialAppService>(s => s.GetAllListAsync())
                 })
            await Assert.ThrowsAsync<AbpAuthorizationException>(call);
    }
}
