using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.Reports.Day;

namespace Zalvotia.Ics.Cpm.EntityFrameworkCore;

/// <summary>The row shapes that the report queries of several repositories share.</summary>
internal static class CpmReportRowQueries
{
    /// <summary>One state-change row per object, counted once.</summary>
    public static Task<List<CpmReportMonthlyDto>> StateChangeRowsAsync<T>(IQueryable<T> objects,
        Expression<Func<T, CpmReportMonthlyDto>> toRow)
    {
        return objects.Select(toRow).ToListAsync();
    }

    /// <summary>Per order line, how many of the objects there are.</summary>
    public static Task<List<CpmReportProgressDto>> ProgressRowsAsync<T>(IQueryable<T> objects,
        Expression<Func<T, Guid>> detailOrderId, RecordObjectType recordObjectType)
    {
        return objects.GroupBy(detailOrderId)
            .Select(g => new CpmReportProgressDto
            {
                RecordObjectType = recordObjectType,
                DetailOrderId = g.Key,
                TotelCount = g.Count()
            })
            .ToListAsync();
    }
}
