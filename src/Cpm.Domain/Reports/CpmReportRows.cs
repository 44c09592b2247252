/*
 * Row shapes for the monthly, statement and progress reports. The report queries shown fill only
 * the object type, Id, order line, state and a count, and leave every other member at its default.
 * A progress row inherits all the statement members, so one row type can carry both the grouped
 * count and the statement totals.
 */
using Zalvotia.Ics.Cpm.Enums;

namespace Zalvotia.Ics.Cpm.Reports.Day;

/// <summary>A monthly report row: one counted object, then its order line's totals.</summary>
public class CpmReportMonthlyDto
{
    /// <summary>
    /// Copied from the planObjectType argument the repository is called with, so all rows from one
    /// query share it.
    /// </summary>
    public PlanObjectType RecordObjectType { get; set; }
    public Guid RecordObjectId { get; set; }
    /// <summary>
    /// Component rows carry the component's current state. Godown entry and drop-barge rows carry
    /// their repository's fixed stage, Warehousing or OutgoingTransport.
    /// </summary>
    public CpmComponentState? RecordState { get; set; }
    public Guid ProjectId { get; set; }
    public string ProjectName { get; set; }
    public Guid UnitProjectId { get; set; }
    public string UnitProjectName { get; set; }
    public Guid PartProjectId { get; set; }
    public string PartProjectName { get; set; }
    public Guid OrderId { get; set; }
    public string OrderCode { get; set; }
    public Guid DetailOrderId { get; set; }
    public string DetailOrderCode { get; set; }
    public string NewComponentType { get; set; }
    public string Code { get; set; }
    public float CubicMeter { get; set; }
    /// <summary>
    /// Every shown state-change query sets this to 1, so summing it over rows counts objects.
    /// </summary>
    public int OrderCount { get; set; }
    public int PlanRecordCount { get; set; }
    public int RecordCount { get; set; }
    public int GodownEntryCount { get; set; }
    public int DropBargesCount { get; set; }
}

/// <summary>A statement row of one order line: counts and volumes for a period.</summary>
public class CpmReportMonthlyStatementDto
{
    public Guid ProjectId { get; set; }
    public string ProjectName { get; set; }
    public Guid UnitProjectId { get; set; }
    public string UnitProjectName { get; set; }
    public string NewComponentType { get; set; }
    public string DetailOrderCode { get; set; }
    public float CubicMeter { get; set; }
    public int LastCount { get; set; }
    public int NowCount { get; set; }
    public int NowCompleteCount { get; set; }
    public float TotalCubicMeter { get; set; }
    public List<int> MonthlyCompletedList { get; set; }
    public int TotalMonthlyCompleted { get; set; }
    public float TotalMonthlyCubicMeter { get; set; }
    public float TotalUnitProjectCubicMeter { get; set; }
}

/// <summary>A progress row: how many objects of one order line reached a stage.</summary>
public class CpmReportProgressDto : CpmReportMonthlyStatementDto
{
    /// <summary>
    /// A RecordObjectType, a different enum from the PlanObjectType on CpmReportMonthlyDto.
    /// </summary>
    public RecordObjectType RecordObjectType { get; set; }
    public Guid PartProjectId { get; set; }
    public Guid OrderId { get; set; }
    public string OrderCode { get; set; }
    public Guid DetailOrderId { get; set; }
    /// <summary>
    /// The number of grouped objects on the order line. CpmReportRowQueries.ProgressRowsAsync fills
    /// this and sets no other count.
    /// </summary>
    public int TotelCount { get; set; }
    public int OrderCount { get; set; }
    public float UnitProjectTotalCubicMeter { get; set; }
}
