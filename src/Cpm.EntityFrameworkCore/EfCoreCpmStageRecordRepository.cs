/*
 * Shared base for repositories whose rows each mark one component reaching one stage. The subclass
 * fixes the stage. The three report queries filter on RecordTime and group on DetailOrderId
 * through CpmReportRowQueries, giving rows shaped like those of the component repository.
 */
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.Reports;
using Zalvotia.Ics.Cpm.Reports.Day;

namespace Zalvotia.Ics.Cpm.EntityFrameworkCore;

/// <summary>
/// The report queries of the godown entry and drop-barge bill repositories: each row is one
/// component reaching <paramref name="stage"/> at its RecordTime.
/// </summary>
public abstract class EfCoreCpmStageRecordRepository<TEntity>(IDbContextProvider<CpmDbContext> dbContextProvider, CpmComponentState stage)
    : EfCoreRepository<CpmDbContext, TEntity, Guid>(dbContextProvider), ICpmReportCountRepository
    where TEntity : class, ICpmStageRecord, Volo.Abp.Domain.Entities.IEntity<Guid>
{
    /// <summary>Rows recorded in [startDate, endDate).</summary>
    public async Task<List<CpmReportMonthlyDto>> GetStateChangeCountListAsync(DateTime startDate, DateTime endDate,
        PlanObjectType planObjectType, CpmComponentState? state)
    {
        // The state argument is not used: every row already stands for the fixed stage, which is
        // stamped as RecordState.
        var rows = (await GetQueryableAsync()).Where(x => x.RecordTime >= startDate && x.RecordTime < endDate);
        return await CpmReportRowQueries.StateChangeRowsAsync(rows, x => new CpmReportMonthlyDto
        {
            RecordObjectType = planObjectType,
            RecordObjectId = x.Id,
            DetailOrderId = x.DetailOrderId,
            RecordState = stage,
            OrderCount = 1
        });
    }

    public async Task<List<CpmReportProgressDto>> GetProgressCountListAsync(DateTime startDate, DateTime endDate,
        RecordObjectType recordObjectType)
    {
        // Cumulative, since startDate is unused: every row recorded before endDate counts.
        return await CpmReportRowQueries.ProgressRowsAsync((await GetQueryableAsync()).Where(x => x.RecordTime < endDate),
            x => x.DetailOrderId, recordObjectType);
    }

    public async Task<List<CpmReportProgressDto>> GetAllProgressCountListAsync(DateTime startDate, DateTime endDate,
        RecordObjectType recordObjectType)
    {
        // Every row in the table counts toward its order line, whatever its RecordTime.
        return await CpmReportRowQueries.ProgressRowsAsync(await GetQueryableAsync(), x => x.DetailOrderId, recordObjectType);
    }
}
