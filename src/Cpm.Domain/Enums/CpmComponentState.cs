namespace Zalvotia.Ics.Cpm.Enums;

/// <summary>
/// Stage of a component. The code of several versions names the same stage differently, so
/// those names are aliases of one value.
/// </summary>
public enum CpmComponentState
{
    ToBeProduced = 0,
    Planning = 1,
    OnProduction = 2,
    已生产 = OnProduction,
    Produced = OnProduction,
    UnInvestigated = OnProduction,
    Completed = 3,
    已完成 = Completed,
    Warehousing = 4,
    已入库 = Warehousing,
    In = Warehousing,
    Inbounded = Warehousing,
    OutgoingTransport = 5,
    已出库 = OutgoingTransport,
    Out = OutgoingTransport,
    Outbounded = OutgoingTransport,
    已发货 = OutgoingTransport,
    组装未完成 = 6
}

/// <summary>The kind of row a state-change report line was counted from.</summary>
public enum PlanObjectType
{
    CpmComponent,
    DropBargeBill,
    GodownEntry
}

/// <summary>The kind of row a progress report line was counted from.</summary>
public enum RecordObjectType
{
    CpmComponent,
    DropBargeBill,
    GodownEntry
}
