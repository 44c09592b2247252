/*
 * Maps this module's order, component, record, godown, component-type, drop-barge and material
 * entities, plus the project and prefabrication-yard entities of other modules, into one context.
 * CpmEntityFrameworkCoreModule registers the context. Every repository reaches it through
 * IDbContextProvider, and the host seeds the reference rows through it at start. Tables follow EF
 * conventions except where OnModelCreating says otherwise.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;
using Zalvotia.Ics.Cpm.DropBarges;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Materials;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Records;
using Zalvotia.Ics.PrefabricationYard.Infos;
using Zalvotia.Ics.PrefabricationYard.Pedestals;
using Zalvotia.Ics.PrefabricationYard.Storages;
using Zalvotia.Ics.ProjectManagement.Projects;

namespace Zalvotia.Ics.Cpm.EntityFrameworkCore;

/// <summary>
/// One SQLite database for this module's entities and the rows of the other modules it reads.
/// The schema is the model, created on first start.
/// </summary>
public class CpmDbContext : AbpDbContext<CpmDbContext>
{
    public DbSet<CpmOrder> CpmOrders { get; set; }
    public DbSet<CpmOrderDetail> CpmOrderDetails { get; set; }
    public DbSet<CpmComponent> CpmComponents { get; set; }
    public DbSet<CpmRecord> CpmRecords { get; set; }
    public DbSet<CpmRecordPlan> CpmRecordPlans { get; set; }
    public DbSet<CpmLashedRecord> CpmLashedRecords { get; set; }
    public DbSet<CpmGodownEntry> CpmGodownEntries { get; set; }
    public DbSet<CpmGodownEntryDetail> CpmGodownEntryDetails { get; set; }
    public DbSet<CpmNewComponentType> CpmNewComponentTypes { get; set; }
    public DbSet<CpmDropBargeBill> CpmDropBargeBills { get; set; }
    public DbSet<CpmDropBargeDetail> CpmDropBargeDetails { get; set; }
    public DbSet<CpmMaterial> CpmMaterials { get; set; }
    public DbSet<CpmMaterialRecord> CpmMaterialRecords { get; set; }
    public DbSet<CpmMaterialConsumeRecord> CpmMaterialConsumeRecords { get; set; }
    /// <summary>
    /// Other modules' rows are kept in this database so this module's repositories can read and
    /// join them; CpmReferenceData fills them.
    /// </summary>
    public DbSet<ProjectInfo> ProjectInfos { get; set; }
    public DbSet<UnitProject> UnitProjects { get; set; }
    public DbSet<PartProject> PartProjects { get; set; }
    public DbSet<PrefabricationYardInfo> PrefabricationYardInfos { get; set; }
    public DbSet<PrefabricationYardStorage> PrefabricationYardStorages { get; set; }
    public DbSet<PrefabricationYardPedestal> PrefabricationYardPedestals { get; set; }

    public CpmDbContext(DbContextOptions<CpmDbContext> options) : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // This call comes first because AbpDbContext's model setup configures ABP's base
        // properties and global query filters for the entities. Without it, that setup is skipped.
        base.OnModelCreating(modelBuilder);

        // Filled from the component and order line when bills are listed.
        modelBuilder.Entity<CpmDropBargeBill>(b =>
        {
            // An ignored member gets no column. Its value is never saved and reads back as the
            // default, so it has to be set after loading.
            b.Ignore(x => x.CpmComponentCode);
            b.Ignore(x => x.ComponentTypeId);
            b.Ignore(x => x.DetailOrderQuantity);
        });
    }
}
