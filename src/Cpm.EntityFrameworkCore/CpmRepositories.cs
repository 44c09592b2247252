/*
 * EF Core repositories that bind each of this module's entity interfaces, and those of the project
 * and yard entities, to CpmDbContext. Each is a primary-constructor class that passes the context
 * provider to EfCoreRepository and inherits all of its queries and writes. Because every body is
 * empty, each interface implemented here may declare nothing beyond what EfCoreRepository already
 * provides.
 */
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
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

// The repositories with no query of their own. The component, godown entry and drop-barge bill
// repositories are in files of their own.

public class EfCoreCpmOrderRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, CpmOrder, Guid>(dbContextProvider), ICpmOrderRepository;

/// <summary>
/// Order lines are read and written here as plain rows. The report queries group other tables on
/// their order-line Id but do not query this repository.
/// </summary>
public class EfCoreCpmOrderDetailRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, CpmOrderDetail, Guid>(dbContextProvider), ICpmOrderDetailRepository;

/// <summary>
/// Records, plans and inspections each get a plain repository. None of the three has the report
/// count methods that the component, godown entry and drop-barge bill repositories add.
/// </summary>
public class EfCoreCpmRecordRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, CpmRecord, Guid>(dbContextProvider), ICpmRecordRepository;

public class EfCoreCpmRecordPlanRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, CpmRecordPlan, Guid>(dbContextProvider), ICpmRecordPlanRepository;

public class EfCoreCpmLashedRecordRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, CpmLashedRecord, Guid>(dbContextProvider), ICpmLashedRecordRepository;

/// <summary>
/// The detail rows of godown entries use this generic repository. The entries themselves use
/// EfCoreCpmGodownEntryRepository, which adds stage-report queries.
/// </summary>
public class EfCoreCpmGodownEntryDetailRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, CpmGodownEntryDetail, Guid>(dbContextProvider), ICpmGodownEntryDetailRepository;

public class EfCoreCpmNewComponentTypeRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, CpmNewComponentType, Guid>(dbContextProvider), ICpmNewComponentTypeRepository;

/// <summary>
/// Likewise, drop-barge details are plain, while the bills use EfCoreCpmDropBargeBillRepository
/// with its joined, paged list.
/// </summary>
public class EfCoreCpmDropBargeDetailRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, CpmDropBargeDetail, Guid>(dbContextProvider), ICpmDropBargeDetailRepository;

/// <summary>
/// The material, material record and consume record repositories add no query of their own.
/// </summary>
public class EfCoreCpmMaterialRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, CpmMaterial, Guid>(dbContextProvider), ICpmMaterialRepository;

public class EfCoreCpmMaterialRecordRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, CpmMaterialRecord, Guid>(dbContextProvider), ICpmMaterialRecordRepository;

public class EfCoreCpmMaterialConsumeRecordRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, CpmMaterialConsumeRecord, Guid>(dbContextProvider), ICpmMaterialConsumeRecordRepository;

/// <summary>
/// These read the project rows that CpmReferenceData seeds into this module's own database, through
/// the same context as everything else.
/// </summary>
public class EfCoreProjectInfoRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, ProjectInfo, Guid>(dbContextProvider), IProjectInfoRepository;

public class EfCoreUnitProjectRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, UnitProject, Guid>(dbContextProvider), IUnitProjectRepository;

public class EfCorePartProjectRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, PartProject, Guid>(dbContextProvider), IPartProjectRepository;

/// <summary>
/// The yard, storage and pedestal rows also come from the seeded reference data in this database.
/// </summary>
public class EfCorePrefabricationYardInfoRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, PrefabricationYardInfo, Guid>(dbContextProvider), IPrefabricationYardInfoRepository;

public class EfCorePrefabricationYardStorageRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, PrefabricationYardStorage, Guid>(dbContextProvider), IPrefabricationYardStorageRepository;

public class EfCorePrefabricationYardPedestalRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, PrefabricationYardPedestal, Guid>(dbContextProvider), IPrefabricationYardPedestalRepository;
