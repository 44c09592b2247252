/*
 * Counts components per project, unit project and order detail, left-joins each group to its order
 * detail, and maps the rows into progress report DTOs. The query runs once in the database;
 * project and unit names are then filled in memory from the caller's lists.
 */
using Zalvotia.Ics.Cpm.Reports.Day;
using Zalvotia.Ics.Cpm.Reports.Dtos;
using Zalvotia.Ics.ProjectManagement.Projects;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Authorization;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Zalvotia.Ics.Cpm.Reports
{
    public partial class CpmReportAppService : CpmAppService, ICpmReportAppService
    {
        public async Task<List<CpmReportMonthlyStatementDto>> GenerateMonthlyStatement(CpmReportMonthlyRequestDto input)
        {
            var history = new PagedResultDto<CpmHistorySchedule>();
            var models = new List<CpmReportMonthlyStatementDto>();
            return models;

        }

        /// <summary>
        /// When isAll is true every component counts; otherwise only components with a completion
        /// time strictly before input.EndDate. The projects and unitProjects lists are read only
        /// when isAll is true.
        /// </summary>
        public async Task<List<CpmReportProgressDto>> GenerateProgressStatement(CpmReportMonthlyRequestDto input, bool isAll, List<ProjectInfo> projects, List<UnitProject> unitProjects)
        {
            var detailQuery = await _orderDetailRepository.GetQueryableAsync();
            var componentQuery = await _cpmComponentRepository.GetQueryableAsync();

            // The GroupJoin plus SelectMany with DefaultIfEmpty is a left join, so a group whose
            // OrderDetailId has no matching detail still yields a row with a null orderDetail. For
            // example, three components sharing one project, unit and order detail become one row
            // with count 3.
            var query = componentQuery
                .WhereIf(input.ProjectId != null, p => p.ProjectId == input.ProjectId)
                .Where(component => isAll ? true : component.CompleteTime != null && component.CompleteTime < input.EndDate)
                .GroupBy(component => new { component.ProjectId,component.UnitProjectId, component.OrderDetailId })
                .Select(g => new { count = g.Count(), g.Key.ProjectId, g.Key.UnitProjectId, g.Key.OrderDetailId })
                .GroupJoin(detailQuery,c=>c.OrderDetailId, orderDetail=> orderDetail.Id, (c,co)=> new {c,co})
                .SelectMany(h => h.co.DefaultIfEmpty(), (h, orderDetail) => new { orderDetail, h.c.ProjectId, h.c.UnitProjectId, h.c.count });

            var list = await AsyncExecuter.ToListAsync(query);

            var result = new List<CpmReportProgressDto>();
            foreach (var item in list)
            {
                var report = new CpmReportProgressDto();
                report.ProjectId = item.ProjectId;
                report.UnitProjectId= item.UnitProjectId;
                if (isAll)
                {
                    // A missing project or unit leaves its name null; when isAll is false, names
                    // stay unset.
                    var project = projects.FirstOrDefault(p => p.Id == item.ProjectId);
                    var unit = unitProjects.FirstOrDefault(p => p.Id == item.UnitProjectId);

                    report.ProjectName = project?.Name;
                    report.UnitProjectName= unit?.Name;
                }


                // Only a null orderDetail from the left join reaches this check as false, leaving
                // the detail fields at their defaults.
                if (item.orderDetail != null)
                {
                    report.DetailOrderId = item.orderDetail.Id;
                    report.NewComponentType = item.orderDetail.NewComponentType;
                    report.DetailOrderCode = item.orderDetail.Code;
                    report.CubicMeter = item.orderDetail.CubicMeter;
                }
                report.TotelCount = item.count;
                result.Add(report);
            }
            return result;
        }
    }
}
