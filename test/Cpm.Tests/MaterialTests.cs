/*
 * Runs three material services end to end through CallAsync: materials, receipts of materials and
 * consumption of materials. Each test first creates two materials. It then checks create, the
 * filters of the paged list, update, get and delete in turn, and each later assertion relies on
 * the records made earlier in the same test.
 */
using Volo.Abp.Application.Dtos;
using Xunit;
using Zalvotia.Ics.Cpm.Materials;
using Zalvotia.Ics.Cpm.Materials.Dtos;

namespace Zalvotia.Ics.Cpm.Tests;

public class MaterialTests : CpmTestBase
{
    /// <summary>
    /// Creates a material and returns the DTO the service sends back; the tests keep its Id for
    /// later calls.
    /// </summary>
    private Task<CpmMaterialDto> MaterialAsync(string name, string code, string model) => CallAsync<CpmMaterialAppService, CpmMaterialDto>(
        s => s.CreateAsync(new CreateCpmMaterialDto { Name = name, Code = code, Model = model }));

    [Fact]
    public async Task Materials_filter_by_name_code_and_model_and_list_all()
    {
        var cement = await MaterialAsync("Cement", "M-1", "P42.5");
        var steel = await MaterialAsync("Steel", "M-2", "HRB400");
        // Reduces a filtered page to names only, so one assertion can compare both the matched
        // materials and their order as an array.
        Task<string[]> Names(CpmMaterialPagedAndSortedResultRequestDto input) => CallAsync<CpmMaterialAppService, string[]>(
            async s => (await s.GetListAsync(input)).Items.Select(x => x.Name).ToArray());
        // A partial name matches: Cem finds Cement and not Steel.
        Assert.Equal(new[] { "Cement" }, await Names(new() { Name = "Cem" }));
        Assert.Equal(new[] { "Steel" }, await Names(new() { Code = "M-2" }));
        // The model filter also matches a fragment: HRB finds HRB400.
        Assert.Equal(new[] { "Steel" }, await Names(new() { Model = "HRB" }));

        await CallAsync<CpmMaterialAppService>(s => s.UpdateAsync(cement.Id, new UpdateCpmMaterialDto { Name = "Sand", Code = "M-3", Model = "fine" }));
        // Reading the record back shows the update was stored, not only returned.
        Assert.Equal("M-3", (await CallAsync<CpmMaterialAppService, CpmMaterialDto>(s => s.GetAsync(cement.Id))).Code);
        await CallAsync<CpmMaterialAppService>(s => s.DeleteAsync(steel.Id));
        // After Steel is deleted, the unpaged list holds only the renamed Cement.
        var all = await CallAsync<CpmMaterialAppService, ListResultDto<CpmMaterialDto>>(s => s.GetAllListAsync());
        Assert.Equal("Sand", Assert.Single(all.Items).Name);
    }

    [Fact]
    public async Task Material_receipts_carry_material_name_and_filter_by_agent_and_material()
    {
        var cement = await MaterialAsync("Cement", "M-1", "P42.5");
        var steel = await MaterialAsync("Steel", "M-2", "HRB400");
        // Every receipt is made with a count of 5; only the material and the agent vary.
        Task<CpmMaterialRecordDto> Receive(Guid material, string agent) => CallAsync<CpmMaterialRecordAppService, CpmMaterialRecordDto>(
            s => s.CreateAsync(new CreateCpmMaterialRecordDto { MaterialId = material, Count = 5, Agent = agent }));
        Task<string[]> Agents(CpmMaterialRecordPagedAndSortedResultRequestDto input) => CallAsync<CpmMaterialRecordAppService, string[]>(
            async s => (await s.GetListAsync(input)).Items.Select(x => x.Agent).ToArray());
        var r1 = await Receive(cement.Id, "Li Wei");
        var r2 = await Receive(steel.Id, "Zhang");
        // MaterialName is not part of the input, so the service fills it in from MaterialId.
        Assert.Equal("Cement", r1.MaterialName);
        Assert.Equal(new[] { "Li Wei" }, await Agents(new() { Agent = "Li" }));
        Assert.Equal(new[] { "Zhang" }, await Agents(new() { MaterialId = steel.Id }));

        // Moving the receipt to the other material must refresh MaterialName in the returned DTO,
        // here from Steel to Cement. The new count of 2 is checked on a fresh read.
        var updated = await CallAsync<CpmMaterialRecordAppService, CpmMaterialRecordDto>(s => s.UpdateAsync(r2.Id, new UpdateCpmMaterialRecordDto { MaterialId = cement.Id, Count = 2, Agent = "Wang" }));
        Assert.Equal(("Cement", 2), (updated.MaterialName, (await CallAsync<CpmMaterialRecordAppService, CpmMaterialRecordDto>(s => s.GetAsync(r2.Id))).Count));
        await CallAsync<CpmMaterialRecordAppService>(s => s.DeleteAsync(r1.Id));
        // With the first receipt deleted, only the moved one is left under Cement, and it carries
        // its new agent.
        Assert.Equal(new[] { "Wang" }, await Agents(new() { MaterialId = cement.Id }));
    }

    [Fact]
    public async Task Material_consumption_carries_material_name_and_filters_by_agent_and_material()
    {
        var cement = await MaterialAsync("Cement", "M-1", "P42.5");
        var steel = await MaterialAsync("Steel", "M-2", "HRB400");
        Task<CpmMaterialConsumeRecordDto> Consume(Guid material, string agent) => CallAsync<CpmMaterialConsumeRecordAppService, CpmMaterialConsumeRecordDto>(
            s => s.CreateAsync(new CreateCpmMaterialConsumeRecordDto { MaterialId = material, Count = 1, Agent = agent }));
        Task<string[]> Agents(CpmMaterialConsumeRecordPagedAndSortedResultRequestDto input) => CallAsync<CpmMaterialConsumeRecordAppService, string[]>(
            async s => (await s.GetListAsync(input)).Items.Select(x => x.Agent).ToArray());
        var c1 = await Consume(cement.Id, "Li Wei");
        var c2 = await Consume(steel.Id, "Zhang");
        Assert.Equal(("Cement", "Steel"), (c1.MaterialName, c2.MaterialName));
        Assert.Equal(new[] { "Li Wei" }, await Agents(new() { Agent = "Li" }));
        Assert.Equal(new[] { "Zhang" }, await Agents(new() { MaterialId = steel.Id }));

        await CallAsync<CpmMaterialConsumeRecordAppService>(s => s.UpdateAsync(c2.Id, new UpdateCpmMaterialConsumeRecordDto { MaterialId = steel.Id, Count = 4, Agent = "Wang" }));
        // is var g always matches; it only binds the fetched record so that two of its fields can
        // be compared as one tuple.
        Assert.Equal(("Wang", "Steel"), (await CallAsync<CpmMaterialConsumeRecordAppService, CpmMaterialConsumeRecordDto>(s => s.GetAsync(c2.Id))) is var g ? (g.Agent, g.MaterialName) : default);
        await CallAsync<CpmMaterialConsumeRecordAppService>(s => s.DeleteAsync(c1.Id));
        // An empty filter returns every remaining record, which after the delete is only the
        // updated one.
        Assert.Equal(new[] { "Wang" }, await Agents(new()));
    }
}
