using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Zalvotia.Ics.Cpm.EntityFrameworkCore;
using Zalvotia.Ics.PrefabricationYard.Infos;
using Zalvotia.Ics.PrefabricationYard.Pedestals;
using Zalvotia.Ics.PrefabricationYard.Storages;
using Zalvotia.Ics.ProjectManagement.Projects;

namespace Zalvotia.Ics.Cpm;

/// <summary>
/// The rows of the other modules (projects, yards, pedestals) that no service here creates,
/// read from reference-data.json and written on the first start.
/// </summary>
public class CpmReferenceData
{
    public List<ProjectInfo> ProjectInfos { get; set; }
    public List<UnitProject> UnitProjects { get; set; }
    public List<PartProject> PartProjects { get; set; }
    public List<PrefabricationYardInfo> PrefabricationYardInfos { get; set; }
    public List<PrefabricationYardStorage> PrefabricationYardStorages { get; set; }
    public List<PrefabricationYardPedestal> PrefabricationYardPedestals { get; set; }

    /// <summary>Creates the schema, then the reference rows unless there are projects already.</summary>
    public static async Task SeedAsync(CpmDbContext dbContext)
    {
        await dbContext.Database.EnsureCreatedAsync();
        if (await dbContext.ProjectInfos.AnyAsync())
        {
            return;
        }

        var json = await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "reference-data.json"));
        var data = JsonSerializer.Deserialize<CpmReferenceData>(json);
        dbContext.AddRange(data.ProjectInfos);
        dbContext.AddRange(data.UnitProjects);
        dbContext.AddRange(data.PartProjects);
        dbContext.AddRange(data.PrefabricationYardInfos);
        dbContext.AddRange(data.PrefabricationYardStorages);
        dbContext.AddRange(data.PrefabricationYardPedestals);
        await dbContext.SaveChangesAsync();
    }
}
