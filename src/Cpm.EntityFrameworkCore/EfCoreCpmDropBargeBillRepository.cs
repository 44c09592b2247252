using System.Linq.Dynamic.Core;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;
using Zalvotia.Ics.Cpm.DropBarges;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Reports.Day;

namespace Zalvotia.Ics.Cpm.EntityFrameworkCore;

public class EfCoreCpmDropBargeBillRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreRepository<CpmDbContext, CpmDropBargeBill, Guid>(dbContextProvider), ICpmDropBargeBillRepository
{
    public async Task<List<(CpmDropBargeBill, CpmOrderDetail, CpmComponent)>> GetDropBargeBillsWithDetailsPaginatedAsync(
        string sorting, int skipCount, int maxResultCount)
    {
        var dbContext = await GetDbContextAsync();
        // Read without tracking: the list fills display fields on the bills it returns.
        var query = from bill in dbContext.CpmDropBargeBills.AsNoTracking()
                    join detail in dbContext.CpmOrderDetails.AsNoTracking() on bill.DetailOrderId equals detail.Id
                    join component in dbContext.CpmComponents.AsNoTracking() on bill.CpmComponentId equals component.Id
                    select new { bill, detail, component };
        // Sorting names the bill's members, e.g. "RecordTime desc, Code".
        query = sorting.IsNullOrWhiteSpace()
            ? query.OrderByDescending(x => x.bill.CreationTime)
            : query.OrderBy(string.Join(",", sorting.Split(',').Select(s => "bill." + s.Trim())));
        var rows = await query.Skip(skipCount).Take(maxResultCount).ToListAsync();
        return rows.Select(x => (x.bill, x.detail, x.component)).ToList();
    }

    /// <summary>Bills recorded in [startDate, endDate); a bill is a component shipped out.</summary>
    public async Task<List<CpmReportMonthlyDto>> GetStateChangeCountListAsync(DateTime startDate, DateTime endDate,
        PlanObjectType planObjectType, CpmComponentState? state)
    {
        var bills = (await GetQueryableAsync()).Where(x => x.RecordTime >= startDate && x.RecordTime < endDate);
        return await CpmReportRowQueries.StateChangeRowsAsync(bills, x => new CpmReportMonthlyDto
        {
            RecordObjectType = planObjectType,
            RecordObjectId = x.Id,
            DetailOrderId = x.DetailOrderId,
            RecordState = CpmComponentState.OutgoingTransport,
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
