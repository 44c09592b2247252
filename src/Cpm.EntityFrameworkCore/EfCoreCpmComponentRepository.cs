/*
 * Report counts over components, fed through CpmReportRowQueries to the same row builders that
 * godown entries and drop-barge bills use. A component is matched by its own stage time columns
 * and grouped by its OrderDetailId, because it has no RecordTime.
 */
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Reports.Day;

namespace Zalvotia.Ics.Cpm.EntityFrameworkCore;

public class EfCoreCpmComponentRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, CpmComponent, Guid>(dbContextProvider), ICpmComponentRepository
{
    /// <summary>Components with any stage time in [startDate, endDate), of the given state when one is given.</summary>
    public async Task<List<CpmReportMonthlyDto>> GetStateChangeCountListAsync(DateTime startDate, DateTime endDate,
        PlanObjectType planObjectType, CpmComponentState? state)
    {
        // A component qualifies when any one of its five stage times falls in the half-open
        // window. A component planned in one month and completed in the next therefore appears in
        // both months' lists, once in each. A time that is null never matches. WhereIf drops the
        // state test when state is null, so every state counts.
        var components = (await GetQueryableAsync())
            .Where(x => (x.PlanProduceTime >= startDate && x.PlanProduceTime < endDate)
                        || (x.ProduceTime >= startDate && x.ProduceTime < endDate)
                        || (x.CompleteTime >= startDate && x.CompleteTime < endDate)
                        || (x.GodownEntryTime >= startDate && x.GodownEntryTime < endDate)
                        || (x.DropBargesTime >= startDate && x.DropBargesTime < endDate))
            .WhereIf(state.HasValue, x => x.CpmComponentState == state);
        // RecordState is the component's state now, not the state it had during the window.
        return await CpmReportRowQueries.StateChangeRowsAsync(components, x => new CpmReportMonthlyDto
        {
            RecordObjectType = planObjectType,
            RecordObjectId = x.Id,
            DetailOrderId = x.OrderDetailId,
            RecordState = x.CpmComponentState,
            OrderCount = 1
        });
    }

    /// <summary>Components completed before endDate, per order line.</summary>
    public async Task<List<CpmReportProgressDto>> GetProgressCountListAsync(DateTime startDate, DateTime endDate,
        RecordObjectType recordObjectType)
    {
        // Only CompleteTime is tested and startDate is unused, so the count is cumulative: every
        // component completed before endDate counts. A component whose CompleteTime is null is
        // left out.
        return await CpmReportRowQueries.ProgressRowsAsync((await GetQueryableAsync()).Where(x => x.CompleteTime < endDate),
            x => x.OrderDetailId, recordObjectType);
    }

    public async Task<List<CpmReportProgressDto>> GetAllProgressCountListAsync(DateTime startDate, DateTime endDate,
        RecordObjectType recordObjectType)
    {
        // No filter is applied: both dates are unused, and every component counts toward its order
        // line.
        return await CpmReportRowQueries.ProgressRowsAsync(await GetQueryableAsync(), x => x.OrderDetailId, recordObjectType);
    }
}
