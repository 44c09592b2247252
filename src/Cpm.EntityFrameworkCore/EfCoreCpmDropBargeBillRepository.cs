/*
 * Adds to the stage-record report queries a paged list that joins each drop-barge bill to its
 * order line and component. The three are returned as tuples so callers can fill the bill's
 * unmapped display members.
 */
using System.Linq.Dynamic.Core;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;
using Zalvotia.Ics.Cpm.DropBarges;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Orders;

namespace Zalvotia.Ics.Cpm.EntityFrameworkCore;

/// <summary>A bill is a component shipped out.</summary>
public class EfCoreCpmDropBargeBillRepository(IDbContextProvider<CpmDbContext> dbContextProvider)
    : EfCoreCpmStageRecordRepository<CpmDropBargeBill>(dbContextProvider, CpmComponentState.OutgoingTransport), ICpmDropBargeBillRepository
{
    /// <summary>
    /// When bills is given, it is a prefiltered query over this repository's own context. The inner
    /// joins drop any bill whose order line or component row is missing.
    /// </summary>
    public async Task<List<(CpmDropBargeBill, CpmOrderDetail, CpmComponent)>> GetDropBargeBillsWithDetailsPaginatedAsync(
        string sorting, int skipCount, int maxResultCount, IQueryable<CpmDropBargeBill> bills = null)
    {
        var dbContext = await GetDbContextAsync();
        // Read without tracking: the list fills display fields on the bills it returns.
        var query = from bill in (bills ?? dbContext.CpmDropBargeBills).AsNoTracking()
                    join detail in dbContext.CpmOrderDetails.AsNoTracking() on bill.DetailOrderId equals detail.Id
                    join component in dbContext.CpmComponents.AsNoTracking() on bill.CpmComponentId equals component.Id
                    select new { bill, detail, component };
        // Sorting names the bill's members, e.g. "RecordTime desc, Code".
        query = sorting.IsNullOrWhiteSpace()
            ? query.OrderByDescending(x => x.bill.CreationTime)
            : query.OrderBy(string.Join(",", sorting.Split(',').Select(s => "bill." + s.Trim())));
        // Paging runs after sorting on the joined rows. For example, skipCount 20 with
        // maxResultCount 10 returns rows 21 to 30.
        var rows = await query.Skip(skipCount).Take(maxResultCount).ToListAsync();
        return rows.Select(x => (x.bill, x.detail, x.component)).ToList();
    }
}
