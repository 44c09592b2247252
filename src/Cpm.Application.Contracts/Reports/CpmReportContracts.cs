using Volo.Abp.Application.Services;
using Zalvotia.Ics.Cpm.Reports.Dtos;

namespace Zalvotia.Ics.Cpm.Reports
{
    public interface ICpmReportAppService : IApplicationService
    {
        Task<CpmReportCountDto> GetCountAsync();
    }
}

namespace Zalvotia.Ics.Cpm.Reports.Day
{
    /// <summary>A report period [StartDate, EndDate), optionally for one project.</summary>
    public class CpmReportMonthlyRequestDto
    {
        public Guid? ProjectId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    /// <summary>A schedule of an earlier statement; the monthly statement pages over them.</summary>
    public class CpmHistorySchedule
    {
    }
}

namespace Zalvotia.Ics.Cpm.Reports.Dtos
{
    /// <summary>Counts of plans and records for today, this week and this month, per product line.</summary>
    public class CpmReportCountDto
    {
        public int[] SbgjPlan { get; set; }
        public int[] SbgjRecord { get; set; }
        public int[] DgzPlan { get; set; }
        public int[] DgzRecord { get; set; }
        public int[] PhcPlan { get; set; }
        public int[] PhcRecord { get; set; }
        public int[] AllPlan { get; set; }
        public int[] AllRecord { get; set; }
    }

    public class UnitProjectTotalCubicMeterDto
    {
        public Guid ProjectId { get; set; }
        public Guid UnitProjectId { get; set; }
        public float Total { get; set; }
    }
}

namespace Zalvotia.Ics.Cpm.Reports.Etos
{
    public class CpmReportCountEto : CpmReportCountDto
    {
        public Guid? TenantId { get; set; }
    }
}
