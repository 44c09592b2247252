/*
 * Tests that changes made through the app services reach the local event handlers and the
 * distributed entity events, watched through the base class's Events list. Each test sets up
 * orders and components and performs creates, updates or deletes. It then checks the effects on
 * related rows (details, components, the pedestal, material totals) and the event objects
 * delivered. Clearing Delivered before an action limits the later assertions to that action's
 * events. A helper checks that a refused delete throws, publishes nothing and leaves its row; the
 * last test applies it at each stage that holds the one before.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Xunit;
using Zalvotia.Ics.Cpm.DropBarges;
using Zalvotia.Ics.Cpm.DropBarges.Dtos;
using Zalvotia.Ics.Cpm.DropBarges.Etos;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.InventoryManagement.Dtos;
using Zalvotia.Ics.Cpm.InventoryManagement.Etos;
using Zalvotia.Ics.Cpm.Materials;
using Zalvotia.Ics.Cpm.Materials.Dtos;
using Zalvotia.Ics.Cpm.Materials.Etos;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Orders.Dtos;
using Zalvotia.Ics.Cpm.Orders.Etos;
using Zalvotia.Ics.Cpm.Records;
using Zalvotia.Ics.Cpm.Records.Dtos;
using Zalvotia.Ics.Cpm.Records.Estos;
using Zalvotia.Ics.Cpm.Records.Etos;
using Zalvotia.Ics.Cpm.Reports.Etos;
using Zalvotia.Ics.PrefabricationYard.Pedestals;

namespace Zalvotia.Ics.Cpm.Tests;

/// <summary>The local event handlers and the distributed entity events, through the app services.</summary>
public class EventHandlerTests : CpmTestBase
{
    /// <summary>
    /// This is the base class's list itself, so the Delivered.Clear() calls below reset what later
    /// assertions see.
    /// </summary>
    private List<object> Delivered => Events.Events;

    /// <summary>
    /// Loads the entity rather than a DTO, so fields such as CompleteTime and PlanProduceTime can
    /// be checked directly.
    /// </summary>
    private Task<CpmComponent> ComponentAsync(Guid id) =>
        CallAsync<ICpmComponentRepository, CpmComponent>(r => r.GetAsync(id));

    private Task<PrefabricationYardPedestal> PedestalAsync() =>
        CallAsync<IPrefabricationYardPedestalRepository, PrefabricationYardPedestal>(r => r.GetAsync(PedestalId));

    private Task<CpmRecordPlanDto> PlanAsync(Guid componentId) =>
        CallAsync<CpmRecordPlanAppService, CpmRecordPlanDto>(s => s.CreateAsync(new CreateCpmRecordPlanDto
            { CpmComponentId = componentId, RecordTime = DateTime.Now }));

    /// <summary>
    /// Every record uses the shared PedestalId, so successive records compete for the same bed.
    /// </summary>
    private Task<CpmRecordDto> RecordAsync(Guid componentId) =>
        CallAsync<CpmRecordAppService, CpmRecordDto>(s => s.CreateAsync(new CreateCpmRecordDto
            { CpmComponentId = componentId, RecordTime = DateTime.Now, PedestalId = PedestalId }));

    [Fact]
    public async Task Order_delete_soft_deletes_its_details_and_their_components()
    {
        var (order, detail) = await CreateOrderAsync("D-1", 2);

        await CallAsync<CpmOrderAppService>(s => s.DeleteAsync(order.Id));

        // The details no longer show up in a normal query; the check below shows the row still
        // exists, marked deleted.
        Assert.Empty(await CallAsync<ICpmOrderDetailRepository, List<CpmOrderDetail>>(r => r.GetListAsync(x => x.OrderId == order.Id)));
        // Inside this scope the ISoftDelete filter is off, so GetAsync can load the deleted
        // detail.
        using (Application.ServiceProvider.GetRequiredService<IDataFilter>().Disable<ISoftDelete>())
        {
            var kept = await CallAsync<ICpmOrderDetailRepository, CpmOrderDetail>(r => r.GetAsync(detail.Id));
            Assert.True(kept.IsDeleted);
        }
        // The order's components are gone from the listing as well.
        Assert.Empty(await ComponentsAsync("D-1"));
    }

    [Fact]
    public async Task Components_follow_the_summed_count_of_the_code_details()
    {
        var (order, first) = await CreateOrderAsync("C-1", 3);
        // Sorted UniqueNo values of the first three components, so later sets can be compared
        // regardless of listing order.
        var initial = (await ComponentsAsync("C-1")).Select(c => c.UniqueNo).Order().ToList();

        // A second line of the same code in the part project adds to the total.
        var second = await CallAsync<CpmOrderDetailAppService, CpmOrderDetailDto>(s => s.CreateAsync(new CreateCpmOrderDetailDto
            { OrderId = order.Id, Code = "C-1", Count = 2, NewComponentType = "Beam" }));
        var grown = await ComponentsAsync("C-1");
        // The total for C-1 is 3 + 2 = 5, and the components come back numbered 1 to 5 within the
        // project.
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, grown.Select(c => c.ProjectInCodeNo));
        // The first three keep their UniqueNo values when more are added.
        Assert.Equal(initial, grown.Take(3).Select(c => c.UniqueNo).Order());
        // Each UniqueNo is six lower-case letters or digits, and the five are distinct.
        Assert.All(grown, c => Assert.Matches("^[0-9a-z]{6}$", c.UniqueNo));
        Assert.Equal(5, grown.Select(c => c.UniqueNo).Distinct().Count());
        // The two added components belong to the second line, not the first.
        Assert.All(grown.Skip(3), c => Assert.Equal(second.Id, c.OrderDetailId));

        // Lowering a count removes the newest surplus.
        await CallAsync<CpmOrderDetailAppService>(s => s.UpdateAsync(first.Id, new UpdateCpmOrderDetailDto
            { OrderId = order.Id, Code = "C-1", Count = 1, NewComponentType = "Beam" }));
        var shrunk = await ComponentsAsync("C-1");
        // The total falls to 1 + 2 = 3. The newest two (numbers 4 and 5, from the second line) are
        // removed rather than those of the lowered line, so the original three UniqueNo values
        // remain.
        Assert.Equal(new[] { 1, 2, 3 }, shrunk.Select(c => c.ProjectInCodeNo));
        Assert.Equal(initial, shrunk.Select(c => c.UniqueNo).Order());

        // Deleting a line drops its count from the total.
        await CallAsync<CpmOrderDetailAppService>(s => s.DeleteAsync(second.Id));
        // With the second line deleted the total is 1, leaving only component 1, which is one of
        // the original three.
        var last = Assert.Single(await ComponentsAsync("C-1"));
        Assert.Equal(1, last.ProjectInCodeNo);
        Assert.Contains(last.UniqueNo, initial);
    }

    [Fact]
    public async Task Record_puts_the_component_on_the_pedestal_and_its_delete_takes_it_back()
    {
        await CreateOrderAsync("R-1", 2);
        var component = (await ComponentsAsync("R-1"))[0];

        var record = await RecordAsync(component.Id);
        var pedestal = await PedestalAsync();
        // Recording puts the component on the pedestal, naming it by its UniqueNo rather than its
        // type code.
        Assert.Equal(component.Id, pedestal.ComponentId);
        Assert.Equal(component.UniqueNo, pedestal.ComponentCode);
        // The record event carries both the type code (R-1) and the component's UniqueNo.
        Assert.Contains(Delivered.OfType<CpmRecordEto>(), e => e.Id == record.Id && e.ComponentCode == "R-1" && e.UniqueNo == component.UniqueNo);

        // No service sets CompleteTime; the repository does, as a later stage would.
        await CallAsync<ICpmComponentRepository>(async r => (await r.GetAsync(component.Id)).CompleteTime = DateTime.Now);
        // Cleared so that the IsDeleted check below can only be met by the delete's event.
        Delivered.Clear();
        await CallAsync<CpmRecordAppService>(s => s.DeleteAsync(record.Id));

        var back = await ComponentAsync(component.Id);
        // Deleting the record returns the component to OnProduction and clears the CompleteTime
        // set above.
        Assert.Equal(CpmComponentState.OnProduction, back.CpmComponentState);
        Assert.Null(back.CompleteTime);
        pedestal = await PedestalAsync();
        Assert.Null(pedestal.ComponentId);
        // The freed pedestal holds an empty string as its code, not null.
        Assert.Equal("", pedestal.ComponentCode);
        Assert.Contains(Delivered.OfType<CpmRecordEto>(), e => e.Id == record.Id && e.IsDeleted);

        // A bed that a newer record gave to another component keeps it when the older record goes.
        var older = await RecordAsync((await ComponentsAsync("R-1"))[1].Id);
        // A newer record for the first component takes the same pedestal from the second
        // component.
        await RecordAsync(component.Id);
        await CallAsync<CpmRecordAppService>(s => s.DeleteAsync(older.Id));
        // Deleting the older record leaves the pedestal with the component of the newer one.
        Assert.Equal(component.Id, (await PedestalAsync()).ComponentId);
    }

    [Fact]
    public async Task Plan_delete_returns_the_component_to_be_produced()
    {
        await CreateOrderAsync("P-1", 1);
        var component = (await ComponentsAsync("P-1"))[0];
        var plan = await PlanAsync(component.Id);
        // Planning moves the component from ToBeProduced to Planning.
        Assert.Equal(CpmComponentState.Planning, (await ComponentAsync(component.Id)).CpmComponentState);

        await CallAsync<CpmRecordPlanAppService>(s => s.DeleteAsync(plan.Id));

        var back = await ComponentAsync(component.Id);
        Assert.Equal(CpmComponentState.ToBeProduced, back.CpmComponentState);
        // The delete also clears PlanProduceTime.
        Assert.Null(back.PlanProduceTime);
        // Even the deleted plan's event still carries the component's code, UniqueNo, number and
        // type.
        Assert.Contains(Delivered.OfType<CpmRecordPlanEto>(), e => e.Id == plan.Id && e.IsDeleted
            && e.ComponentCode == "P-1" && e.UniqueNo == component.UniqueNo && e.ProjectInCodeNo == 1 && e.NewComponentType == "Beam");
    }

    [Fact]
    public async Task Report_counts_are_published_after_the_plan_and_the_record()
    {
        await CreateOrderAsync("K-1", 1);
        var component = (await ComponentsAsync("K-1"))[0];

        Delivered.Clear();
        await PlanAsync(component.Id);
        // Exactly one count event follows the plan, and the event just before it is the plan's
        // own.
        var counts = Assert.Single(Delivered.OfType<CpmReportCountEto>());
        Assert.IsType<CpmRecordPlanEto>(Delivered[Delivered.IndexOf(counts) - 1]);
        // After one plan, each of the three plan entries is 1 and each record entry is still 0.
        Assert.Equal(new[] { 1, 1, 1 }, counts.SbgjPlan);
        Assert.Equal(new[] { 0, 0, 0 }, counts.SbgjRecord);

        Delivered.Clear();
        await RecordAsync(component.Id);
        counts = Assert.Single(Delivered.OfType<CpmReportCountEto>());
        Assert.IsType<CpmRecordEto>(Delivered[Delivered.IndexOf(counts) - 1]);
        // After the record, each record entry is 1 and the AllPlan entries stay at 1.
        Assert.Equal(new[] { 1, 1, 1 }, counts.SbgjRecord);
        Assert.Equal(new[] { 1, 1, 1 }, counts.AllPlan);

        // A plan or record whose component is gone is still published, without component fields.
        Delivered.Clear();
        // Calls the handler directly with new entities whose CpmComponentId is a fresh Guid, so no
        // component matches; each call still publishes its counts, two in all.
        await CallAsync<Electric.LocalEventHandlers.CpmReportCountLocalEventHandler>(async h =>
        {
            await h.HandleEventAsync(new EntityChangedEventData<CpmRecordPlan>(new CpmRecordPlan { CpmComponentId = Guid.NewGuid() }));
            await h.HandleEventAsync(new EntityChangedEventData<CpmRecord>(new CpmRecord { CpmComponentId = Guid.NewGuid() }));
        });
        Assert.Null(Assert.Single(Delivered.OfType<CpmRecordPlanEto>()).ComponentCode);
        Assert.Null(Assert.Single(Delivered.OfType<CpmRecordEto>()).ComponentCode);
        Assert.Equal(2, Delivered.OfType<CpmReportCountEto>().Count());
    }

    [Fact]
    public async Task Material_counts_follow_the_remaining_receipts_and_consumptions()
    {
        var materialId = (await CallAsync<CpmMaterialAppService, CpmMaterialDto>(s => s.CreateAsync(new CreateCpmMaterialDto
            { Name = "Cement", Code = "M-01", Model = "P42.5" }))).Id;
        Task<CpmMaterialDto> MaterialAsync() => CallAsync<CpmMaterialAppService, CpmMaterialDto>(s => s.GetAsync(materialId));
        // Receipts raise InCount and consumptions raise OutCount; Count is the difference.
        Task<CpmMaterialRecordDto> Receive(int count) => CallAsync<CpmMaterialRecordAppService, CpmMaterialRecordDto>(s =>
            s.CreateAsync(new CreateCpmMaterialRecordDto { MaterialId = materialId, Count = count, Agent = "A" }));

        await Receive(100);
        var receipt = await Receive(20);
        var issue = await CallAsync<CpmMaterialConsumeRecordAppService, CpmMaterialConsumeRecordDto>(s =>
            s.CreateAsync(new CreateCpmMaterialConsumeRecordDto { MaterialId = materialId, Count = 35, Agent = "A" }));
        var m = await MaterialAsync();
        // 100 + 20 received and 35 consumed gives 120, 35 and 85.
        Assert.Equal((120, 35, 85), (m.InCount, m.OutCount, m.Count));

        await CallAsync<CpmMaterialRecordAppService>(s => s.UpdateAsync(receipt.Id,
            new UpdateCpmMaterialRecordDto { MaterialId = materialId, Count = 30, Agent = "A" }));
        m = await MaterialAsync();
        // Raising the receipt from 20 to 30 gives 130 in and 130 - 35 = 95 left.
        Assert.Equal((130, 35, 95), (m.InCount, m.OutCount, m.Count));

        Delivered.Clear();
        await CallAsync<CpmMaterialRecordAppService>(s => s.DeleteAsync(receipt.Id));
        m = await MaterialAsync();
        // Deleting the 30 receipt leaves 100 in and 100 - 35 = 65.
        Assert.Equal((100, 35, 65), (m.InCount, m.OutCount, m.Count));
        Assert.All(Delivered.OfType<CpmMaterialRecordEto>(), e =>
            Assert.Equal((receipt.Id, true, "M-01", "Cement"), (e.Id, e.IsDeleted, e.MaterialCode, e.MaterialName)));
        // Without this, the Assert.All above would pass on an empty sequence.
        Assert.NotEmpty(Delivered.OfType<CpmMaterialRecordEto>());

        await CallAsync<CpmMaterialConsumeRecordAppService>(s => s.DeleteAsync(issue.Id));
        m = await MaterialAsync();
        // Removing the only consumption brings OutCount to 0 and Count back to InCount.
        Assert.Equal((100, 0, 100), (m.InCount, m.OutCount, m.Count));
    }

    [Fact]
    public async Task Godown_entry_and_bill_are_published_with_component_codes_and_storage()
    {
        await CreateOrderAsync("G-1", 1);
        var component = (await ComponentsAsync("G-1"))[0];

        var entry = await CallAsync<CpmGodownEntryAppService, CpmGodownEntryDto>(s => s.CreateAsync(new CreateCpmGodownEntryDto
            { CpmComponentId = component.Id, RecordTime = DateTime.Now, PrefabricationYardStorageId = StorageId }));
        var entries = Delivered.OfType<CpmGodownEntryEto>().ToList();
        // Guards the Assert.All below against passing on no events.
        Assert.NotEmpty(entries);
        Assert.All(entries, e => Assert.Equal((entry.Id, "G-1", component.UniqueNo, StorageId),
            (e.Id, e.CpmComponentTypeCode, e.CpmComponentCode, e.PrefabricationYardStorageId)));
        Assert.Contains(entries, e => e.NewComponentType == "Beam" && e.ProjectInCodeNo == 1);

        var bill = await CallAsync<CpmDropBargeBillAppService, CpmDropBargeBillDto>(s => s.CreateAsync(new CreateCpmDropBargeBillDto
            { CpmComponentId = component.Id, RecordTime = DateTime.Now }));
        var bills = Delivered.OfType<CpmDropBargeBillEto>().ToList();
        Assert.NotEmpty(bills);
        // The bill is created without a storage, yet its events carry StorageId, the storage the
        // entry above put the component in.
        Assert.All(bills, e => Assert.Equal((bill.Id, "G-1", component.UniqueNo, (Guid?)StorageId),
            (e.Id, e.CpmComponentTypeCode, e.CpmComponentCode, e.StorageId)));
        Assert.Contains(bills, e => e.NewComponentType == "Beam" && e.ProjectInCodeNo == 1);
    }

    [Fact]
    public async Task Entity_events_of_orders_details_entries_and_bills_are_published_after_commit_only()
    {
        var (order, detail) = await CreateOrderAsync("E-1", 1);
        var component = (await ComponentsAsync("E-1"))[0];
        // Changes the code, so the updated event below can be told from the created one by Code.
        await CallAsync<CpmOrderAppService>(s => s.UpdateAsync(order.Id, new UpdateCpmOrderDto
            { ProjectId = ProjectId, UnitProjectId = UnitProjectId, PartProjectId = PartProjectId, Code = "ORD-E-1b" }));
        var entry = await CallAsync<CpmGodownEntryAppService, CpmGodownEntryDto>(s => s.CreateAsync(new CreateCpmGodownEntryDto
            { CpmComponentId = component.Id, RecordTime = DateTime.Now, PrefabricationYardStorageId = StorageId }));
        await CallAsync<CpmGodownEntryAppService>(s => s.UpdateAsync(entry.Id, new UpdateCpmGodownEntryDto
            { RecordTime = DateTime.Now, PrefabricationYardStorageId = StorageId }));
        var bill = await CallAsync<CpmDropBargeBillAppService, CpmDropBargeBillDto>(s => s.CreateAsync(new CreateCpmDropBargeBillDto
            { CpmComponentId = component.Id, RecordTime = DateTime.Now }));
        await CallAsync<CpmDropBargeBillAppService>(s => s.DeleteAsync(bill.Id));
        var (gone, goneDetail) = await CreateOrderAsync("E-2", 1);
        await CallAsync<CpmOrderAppService>(s => s.DeleteAsync(gone.Id));

        bool Has<TEvent>(Func<TEvent, bool> match) => Delivered.OfType<TEvent>().Any(match);
        // The created event holds the code from CreateOrderAsync, the updated one holds ORD-E-1b.
        Assert.True(Has<EntityCreatedEto<CpmOrderEto>>(e => e.Entity.Id == order.Id && e.Entity.Code == "ORD-E-1"));
        Assert.True(Has<EntityUpdatedEto<CpmOrderEto>>(e => e.Entity.Id == order.Id && e.Entity.Code == "ORD-E-1b"));
        Assert.True(Has<EntityDeletedEto<CpmOrderEto>>(e => e.Entity.Id == gone.Id));
        Assert.True(Has<EntityCreatedEto<CpmOrderDetailEto>>(e => e.Entity.Id == detail.Id && e.Entity.Code == "E-1" && e.Entity.Count == 1));
        // Deleting order E-2 also publishes a deleted event for its detail.
        Assert.True(Has<EntityDeletedEto<CpmOrderDetailEto>>(e => e.Entity.Id == goneDetail.Id));
        Assert.True(Has<EntityCreatedEto<CpmGodownEntryEto>>(e => e.Entity.Id == entry.Id && e.Entity.CpmComponentId == component.Id));
        Assert.True(Has<EntityUpdatedEto<CpmGodownEntryEto>>(e => e.Entity.Id == entry.Id));
        Assert.True(Has<EntityCreatedEto<CpmDropBargeBillEto>>(e => e.Entity.Id == bill.Id));
        Assert.True(Has<EntityDeletedEto<CpmDropBargeBillEto>>(e => e.Entity.Id == bill.Id));

        // One unit creates an order and deletes a line whose component has shipped: the refusal
        // rolls the whole unit back, and nothing of it is published.
        Delivered.Clear();
        // Both calls run in the one CallAsync, so they share the unit whose rollback the existing
        // comment describes.
        await Assert.ThrowsAsync<UserFriendlyException>(() => CallAsync<IServiceProvider>(async sp =>
        {
            await sp.GetRequiredService<CpmOrderAppService>().CreateAsync(new CreateCpmOrderDto
                { ProjectId = ProjectId, UnitProjectId = UnitProjectId, PartProjectId = PartProjectId, Code = "ORD-E-3" });
            await sp.GetRequiredService<CpmOrderDetailAppService>().DeleteAsync(detail.Id);
        }));
        Assert.Empty(Delivered);
        // The order created first in the unit was not kept.
        Assert.Empty(await CallAsync<ICpmOrderRepository, List<CpmOrder>>(r => r.GetListAsync(x => x.Code == "ORD-E-3")));
    }

    /// <summary>The call is refused, its unit rolls back (nothing published) and the row is still there.</summary>
    private async Task AssertRefusedAsync<TService, TRepository, TEntity>(Func<TService, Task> delete, Guid id)
        where TRepository : Volo.Abp.Domain.Repositories.IRepository<TEntity, Guid> where TEntity : class, Volo.Abp.Domain.Entities.IEntity<Guid>
    {
        // Cleared first so Assert.Empty judges only this call.
        Delivered.Clear();
        await Assert.ThrowsAsync<UserFriendlyException>(() => CallAsync(delete));
        Assert.Empty(Delivered);
        // GetAsync finds the row again, so the refused delete left it in place.
        Assert.NotNull(await CallAsync<TRepository, TEntity>(r => r.GetAsync(id)));
    }

    [Fact]
    public async Task Deletes_are_refused_while_later_stages_depend_on_the_row()
    {
        var (order, detail) = await CreateOrderAsync("X-1", 1);
        var component = (await ComponentsAsync("X-1"))[0];
        var plan = await PlanAsync(component.Id);

        // A plan in the order's part project holds the order; a planned component holds its line.
        await AssertRefusedAsync<CpmOrderAppService, ICpmOrderRepository, CpmOrder>(s => s.DeleteAsync(order.Id), order.Id);
        await AssertRefusedAsync<CpmOrderDetailAppService, ICpmOrderDetailRepository, CpmOrderDetail>(s => s.DeleteAsync(detail.Id), detail.Id);
        // The refused detail delete kept its component too.
        Assert.Single(await ComponentsAsync("X-1"));

        // Once produced, the plan stays.
        var record = await RecordAsync(component.Id);
        await AssertRefusedAsync<CpmRecordPlanAppService, ICpmRecordPlanRepository, CpmRecordPlan>(s => s.DeleteAsync(plan.Id), plan.Id);
        // The component stays Produced after the refused plan delete.
        Assert.Equal(CpmComponentState.Produced, (await ComponentAsync(component.Id)).CpmComponentState);

        // Once completed (no service sets it; the repository does), the record stays and so does the pedestal.
        await CallAsync<ICpmComponentRepository>(async r => (await r.GetAsync(component.Id)).CpmComponentState = CpmComponentState.Completed);
        await AssertRefusedAsync<CpmRecordAppService, ICpmRecordRepository, CpmRecord>(s => s.DeleteAsync(record.Id), record.Id);
        Assert.Equal(CpmComponentState.Completed, (await ComponentAsync(component.Id)).CpmComponentState);
        // The pedestal still names the component after the refused record delete.
        Assert.Equal(component.Id, (await PedestalAsync()).ComponentId);
    }
}
