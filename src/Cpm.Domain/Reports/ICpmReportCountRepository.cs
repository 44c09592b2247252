using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.Reports.Day;

namespace Zalvotia.Ics.Cpm.Reports;

/// <summary>
/// A row that records a component reaching a stage (warehoused, shipped) at RecordTime, for its
/// order line; the reports count these rows.
/// </summary>
public interface ICpmStageRecord
{
    DateTime RecordTime { get; }
    Guid DetailOrderId { get; }
}

/// <summary>
/// The report rows that the component, drop-barge bill and godown entry repositories each
/// count over their own rows, with the object type stamped on every row.
/// </summary>
public interface ICpmReportCountRepository
{
    /// <summary>
    /// One row per object whose stage time lies in [startDate, endDate) and, for components,
    /// whose state equals state when given.
    /// </summary>
    Task<List<CpmReportMonthlyDto>> GetStateChangeCountListAsync(DateTime startDate, DateTime endDate,
        PlanObjectType planObjectType, CpmComponentState? state);

    /// <summary>Per order line, the objects that reached their stage before endDate.</summary>
    Task<List<CpmReportProgressDto>> GetProgressCountListAsync(DateTime startDate, DateTime endDate,
        RecordObjectType recordObjectType);

    /// <summary>Per order line, all objects, whatever their dates.</summary>
    Task<List<CpmReportProgressDto>> GetAllProgressCountListAsync(DateTime startDate, DateTime endDate,
        RecordObjectType recordObjectType);
}
