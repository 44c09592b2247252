/*
 * Tests the inventory app services: godown entries, their details, and new component types. The
 * first test checks that a failed entry leaves nothing behind. It then checks that a good entry
 * gets a generated code, the joined order, project and storage names, and moves its component to
 * Warehousing. It also covers filtering and paging the list, changing the storage and deleting.
 * The other two tests run create, filter, update, get, delete and list for the detail and
 * component type services, using free Guids where no related rows are needed.
 */
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Entities;
using Xunit;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.InventoryManagement.Dtos;

namespace Zalvotia.Ics.Cpm.Tests;

public class InventoryTests : CpmTestBase
{
    /// <summary>
    /// Same time value as RecordTests, so stored and asserted times match.
    /// </summary>
    private static readonly DateTime T = RecordTests.T;

    [Fact]
    public async Task Godown_entry_warehouses_component_generates_code_and_names_the_yard_storage()
    {
        var (order, detail) = await CreateOrderAsync("G-1", 1);
        await CreateOrderAsync("G-2", 1);
        // An unknown storage fails the output after the insert: the whole unit rolls back.
        var g2 = (await ComponentsAsync("G-2"))[0].Id;
        // A random storage id names no storage, so the call throws EntityNotFoundException.
        await Assert.ThrowsAsync<EntityNotFoundException>(() => CallAsync<CpmGodownEntryAppService>(s => s.CreateAsync(
            new CreateCpmGodownEntryDto { CpmComponentId = g2, RecordTime = T, PrefabricationYardStorageId = Guid.NewGuid() })));
        // The rollback leaves the G-2 component in ToBeProduced and no entry row saved.
        Assert.Equal(CpmComponentState.ToBeProduced, (await ComponentsAsync("G-2"))[0].CpmComponentState);
        Assert.Equal(0, await CallAsync<ICpmGodownEntryRepository, long>(r => r.GetCountAsync()));
        // Passes Code "mine" so the test can show that the returned code is generated instead.
        async Task<CpmGodownEntryDto> Enter(string code)
        {
            var id = (await ComponentsAsync(code))[0].Id;
            return await CallAsync<CpmGodownEntryAppService, CpmGodownEntryDto>(s => s.CreateAsync(
                new CreateCpmGodownEntryDto { CpmComponentId = id, RecordTime = T, PrefabricationYardStorageId = StorageId, Code = "mine" }));
        }
        var entry = await Enter("G-1");
        // The supplied code is replaced by an 18-digit code.
        Assert.Matches(@"^\d{18}$", entry.Code);
        Assert.Equal((order.Id, detail.Id, "Harbour Bridge", "North Approach", "Yard A-Row 1"),
            (entry.OrderId, entry.DetailOrderId, entry.ProjectName, entry.UnitProjectName, entry.PrefabricationYardStorageName));
        var c = (await ComponentsAsync("G-1"))[0];
        // Entry moves the component to Warehousing and sets GodownEntryTime to the entry's
        // RecordTime.
        Assert.Equal((CpmComponentState.Warehousing, (DateTime?)T), (c.CpmComponentState, c.GodownEntryTime));
        await Enter("G-2");

        Task<PagedResultDto<CpmGodownEntryDto>> List(CpmGodownEntryGetListInput input) =>
            CallAsync<CpmGodownEntryAppService, PagedResultDto<CpmGodownEntryDto>>(s => s.GetListAsync(input));
        // Two entries exist; the OrderId filter keeps only the one for G-1.
        var page = await List(new() { OrderId = order.Id });
        Assert.Equal((1L, entry.Id, "Yard A-Row 1", "Harbour Bridge"), (page.TotalCount, page.Items[0].Id, page.Items[0].PrefabricationYardStorageName, page.Items[0].ProjectName));
        // The `is var p` pattern names the awaited page so both fields fit one tuple: total 2, one
        // item returned.
        Assert.Equal((2L, 1), (await List(new() { MaxResultCount = 1 })) is var p ? (p.TotalCount, p.Items.Count) : default);

        var storage2 = Guid.Parse("55555555-0000-0000-0000-000000000002");
        await CallAsync<CpmGodownEntryAppService>(s => s.UpdateAsync(entry.Id, new UpdateCpmGodownEntryDto { RecordTime = T, PrefabricationYardStorageId = storage2 }));
        // After the storage changes, the name is expected to read Yard A-Row 2.
        Assert.Equal("Yard A-Row 2", (await CallAsync<CpmGodownEntryAppService, CpmGodownEntryDto>(s => s.GetAsync(entry.Id))).PrefabricationYardStorageName);
        await CallAsync<CpmGodownEntryAppService>(s => s.DeleteAsync(entry.Id));
        // With the G-1 entry deleted, only G-2's entry remains.
        Assert.Equal(1, (await List(new())).TotalCount);
    }

    [Fact]
    public async Task Godown_entry_details_filter_by_bill_and_component()
    {
        // Free Guids with no bill or component behind them are enough for this service.
        Guid bill1 = Guid.NewGuid(), bill2 = Guid.NewGuid(), comp1 = Guid.NewGuid(), comp2 = Guid.NewGuid();
        Task<CpmGodownEntryDetailDto> Create(Guid bill, Guid comp) => CallAsync<CpmGodownEntryDetailAppService, CpmGodownEntryDetailDto>(
            s => s.CreateAsync(new CreateUpdateCpmGodownEntryDetailDto { BillId = bill, CpmComponentId = comp }));
        Task<Guid[]> Ids(CpmGodownEntryDetailGetListInput input) => CallAsync<CpmGodownEntryDetailAppService, Guid[]>(
            async s => (await s.GetListAsync(input)).Items.Select(x => x.Id).ToArray());
        var d1 = await Create(bill1, comp1);
        var d2 = await Create(bill2, comp2);
        // Each filter alone picks one detail: bill1 gives d1, comp2 gives d2.
        Assert.Equal(new[] { d1.Id }, await Ids(new() { BillId = bill1 }));
        Assert.Equal(new[] { d2.Id }, await Ids(new() { CpmComponentId = comp2 }));

        await CallAsync<CpmGodownEntryDetailAppService>(s => s.UpdateAsync(d1.Id, new CreateUpdateCpmGodownEntryDetailDto { BillId = bill2, CpmComponentId = comp1 }));
        Assert.Equal(bill2, (await CallAsync<CpmGodownEntryDetailAppService, CpmGodownEntryDetailDto>(s => s.GetAsync(d1.Id))).BillId);
        await CallAsync<CpmGodownEntryDetailAppService>(s => s.DeleteAsync(d2.Id));
        // d1 now points at bill2 and d2 is deleted, so bill2 lists only d1.
        Assert.Equal(new[] { d1.Id }, await Ids(new() { BillId = bill2 }));
    }

    [Fact]
    public async Task Component_types_filter_by_text_and_code_and_list_all()
    {
        Task<CpmNewComponentTypeDto> Create(string text, string code) => CallAsync<CpmNewComponentTypeAppService, CpmNewComponentTypeDto>(
            s => s.CreateAsync(new CreateCpmNewComponentTypeDto { Text = text, Code = code }));
        Task<string[]> Texts(CpmNewComponentTypeGetListInput input) => CallAsync<CpmNewComponentTypeAppService, string[]>(
            async s => (await s.GetListAsync(input)).Items.Select(x => x.Text).ToArray());
        var beam = await Create("Beam", "L");
        var column = await Create("Column", "Z");
        // A partial text, "Bea", finds Beam but not Column.
        Assert.Equal(new[] { "Beam" }, await Texts(new() { Text = "Bea" }));
        // Filtering by code Z finds only Column.
        Assert.Equal(new[] { "Column" }, await Texts(new() { Code = "Z" }));

        await CallAsync<CpmNewComponentTypeAppService>(s => s.UpdateAsync(beam.Id, new UpdateCpmNewComponentTypeDto { Text = "Girder", Code = "G" }));
        // The update changes the code as well as the text.
        Assert.Equal("G", (await CallAsync<CpmNewComponentTypeAppService, CpmNewComponentTypeDto>(s => s.GetAsync(beam.Id))).Code);
        await CallAsync<CpmNewComponentTypeAppService>(s => s.DeleteAsync(column.Id));
        var all = await CallAsync<CpmNewComponentTypeAppService, ListResultDto<CpmNewComponentTypeDto>>(s => s.GetAllListAsync());
        // GetAllListAsync returns the whole unpaged list, and only the renamed Girder remains.
        Assert.Equal("Girder", Assert.Single(all.Items).Text);
    }
}
