using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Reports.Day;

namespace Zalvotia.Ics.Cpm.EntityFrameworkCore;

public class EfCoreCpmGodownEntryRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, CpmGodownEntry, Guid>(dbContextProvider), ICpmGodownEntryRepository
{
    public async Task<CpmGodownEntry> GetByCpmComponentIdAsync(Guid cpmComponentId)
    {
        return await (await GetQueryableAsync())
            .OrderByDescending(x => x.RecordTime)
            .FirstOrDefaultAsync(x => x.CpmComponentId == cpmComponentId);
    }

    /// <summary>Entries recorded in [startDate, endDate); an entry is a component warehoused.</summary>
    public async Task<List<CpmReportMonthlyDto>> GetStateChangeCountListAsync(DateTime startDate, DateTime endDate,
        PlanObjectType planObjectType, CpmComponentState? state)
    {
        var entries = (await GetQueryableAsync()).Where(x => x.RecordTime >= startDate && x.RecordTime < endDate);
        return await CpmReportRowQueries.StateChangeRowsAsync(entries, x => new CpmReportMonthlyDto
        {
            RecordObjectType = planObjectType,
            RecordObjectId = x.Id,
            DetailOrderId = x.DetailOrderId,
            RecordState = CpmComponentState.Warehousing,
            OrderCount = 1
        });
    }

    public async Task<List<CpmReportProgressDto>> GetProgressCountListAsync(DateTime startDate, DateTime endDate,
        RecordObjectType recordObjectType)
    {
        return await CpmReportRowQueries.ProgressRowsAsync((await GetQueryableAsync()).Where(x => x.RecordTime < endDate),
            x => x.DetailOrderId, recordObjectType);
    }

    public async Task<List<CpmReportProgressDto>> GetAllProgressCountListAsync(DateTime startDate, DateTime endDate,
        RecordObjectType recordObjectType)
    {
        return await CpmReportRowQueries.ProgressRowsAsync(await GetQueryableAsync(), x => x.DetailOrderId, recordObjectType);
    }
}
