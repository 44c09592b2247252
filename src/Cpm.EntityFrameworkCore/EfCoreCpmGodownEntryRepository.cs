/*
 * Adds to the stage-record report queries a lookup of the godown entry recorded for a component.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement;

namespace Zalvotia.Ics.Cpm.EntityFrameworkCore;

/// <summary>An entry is a component warehoused.</summary>
public class EfCoreCpmGodownEntryRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreCpmStageRecordRepository<CpmGodownEntry>(dbContextProvider, CpmComponentState.Warehousing), ICpmGodownEntryRepository
{
    public async Task<CpmGodownEntry> GetByCpmComponentIdAsync(Guid cpmComponentId)
    {
        // Sorting newest first means a component entered more than once yields its latest entry.
        // If there is none, the result is null.
        return await (await GetQueryableAsync())
            .OrderByDescending(x => x.RecordTime)
            .FirstOrDefaultAsync(x => x.CpmComponentId == cpmComponentId);
    }
}
