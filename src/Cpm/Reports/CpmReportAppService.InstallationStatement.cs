/*
 * Builds three installation reports by narrowing projects to top-level unit projects, then to
 * order details of authorized, non-deleted orders in those unit projects, and aggregating in two
 * stages. The first stage is a database join with installed components, and the second is
 * in-memory grouping that turns the rows into DTOs. The monthly statement groups per order for one
 * structure and month, the progress report groups per order across all projects, and the yearly
 * report counts orders per location and authorization month. Each method loads its project and
 * unit-project lists before it uses them as filters in the detail query.
 */
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Reports.Day;
using Zalvotia.Ics.Cpm.Reports.Dtos;
using Zalvotia.Ics.ProjectManagement.Constants;
using Zalvotia.Ics.ProjectManagement.Projects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zalvotia.Ics.Cpm.Reports;

public partial class CpmReportAppService : CpmAppService, ICpmReportAppService
{

    /// <summary>
    /// Returns one row per order that has at least one component installed in the requested month,
    /// with detail-level totals and installed area split by installation type.
    /// </summary>
    public async Task<List<CpmReportMonthlyStatementDto>> GetReportMonthlyStatementAsync(CpmReportMonthlyRequestDto input)
    {
      // Only projects whose Segment2Id equals the requested structure take part, so an unknown
      // structure yields no projects and an empty report.
      var projects = await _projectInfoRepository.GetListAsync(x => input.StructureId == x.Segment2Id);
      // Unit projects are linked to projects by code, not by id, and only top-level ones (no
      // parent) are kept, because orders point at those.
      var unitProjects = await _unitProjectRepository.GetListAsync(x => x.ParentId == null && projects.Any(y => y.Code == x.ProjectCode));
      // The detail query is only composed here; it runs when the join below is executed.
      var cpmOrderDetails = (await _cpmOrderDetailRepository.GetQueryableAsync())
          .Where(x => x.Order.Deleted == false && // the order has not been deleted
              x.Order.AuthorizationDate != null && // the order has been authorized
              unitProjects.Any(y => y.Id == x.Order.UnitProjectId) && // the order has matching projectInfo
              (x.Order.PrefabricationCompletedDate == null || (x.Order.PrefabricationCompletedDate.Value.Year == input.Year && x.Order.PrefabricationCompletedDate.Value.Month == input.Month)) && // the order is not completed yet or has been completed in the year and month of the report
              x.Order.Status != CpmOrderStatusType.Canceled // the order is not cancelled
              );
      // The month and year filter applies to installation date, so a component produced earlier
      // but installed this month still counts.
      var components = (await _cpmComponentRepository.GetQueryableAsync()).Where(x => x.InstallationDate != null // the component has been installed
                                                                                      && (x.InstallationDate.Value.Year == input.Year && x.InstallationDate.Value.Month == input.Month) // the component has been installed in the year and month of the report, this is used for the installationDate
      );
      // The inner join yields one row per installed component, so an order detail with three
      // components installed this month appears three times; the detail-level sums below take
      // each detail once. Details with no component installed in the month drop out entirely.
      var StatementItems = await AsyncExecuter.ToListAsync(cpmOrderDetails.Join(components, x => x.Id, y => y.CpmOrderDetailId,
                    (x, y) => new
                    {
                        CpmOrderDetail = x,
                        y.InstallationDate,
                        y.TotalM2,
                        y.TypeOfInstallation,
                        CpmOrderDetailTotalProduction = x.Components.Sum(z => z.TotalM2),
                    }).OrderBy(x => x.CpmOrderDetail.OrderId));
        // Grouping runs in memory on the loaded rows. Example: detail A (TotalM2 10) has interior
        // components of 2 and 3 m2 installed this month and a 4 m2 one installed earlier. This
        // gives two rows, TotalM2 10 counted once, TotalM2Production 9 because it covers all of
        // A's components, and TotalM2Interior 5 because only the joined rows count. Types other
        // than the three literal strings add to no column.
        return StatementItems.GroupBy(x => x.CpmOrderDetail.OrderId).Select(x => new CpmReportMonthlyStatementDto
        {
            OrderNumber = x.FirstOrDefault()?.CpmOrderDetail.Order.GenerateOrderCode(),
            PrefabricationCompletedDate = x.FirstOrDefault()?.CpmOrderDetail.Order.PrefabricationCompletedDate,

            TotalM2 = x.DistinctBy(y => y.CpmOrderDetail.Id).Sum(y => y.CpmOrderDetail.TotalM2),
            TotalKg = x.DistinctBy(y => y.CpmOrderDetail.Id).Sum(y => y.CpmOrderDetail.TotalKg),

            TotalM2Production = x.DistinctBy(y => y.CpmOrderDetail.Id).Sum(y => y.CpmOrderDetailTotalProduction),

            TotalM2Interior = x.Sum(y => y.TypeOfInstallation == "Interior" ? y.TotalM2 : 0),
            TotalM2Exterior = x.Sum(y => y.TypeOfInstallation == "Exterior" ? y.TotalM2 : 0),
            TotalM2Rio = x.Sum(y => y.TypeOfInstallation == "Rio" ? y.TotalM2 : 0),
        }).ToList();
    }


    /// <summary>
    /// Reports production and installation progress per order over all projects, with no date
    /// range, for orders that have at least one installed component.
    /// </summary>
    public async Task<List<CpmReportProgressDto>> GetReportProgressAsync()
    {
        // All projects are loaded here, so no structure filter applies.
        var projects = await _projectInfoRepository.GetListAsync();
        // Same top-level unit-project selection as the monthly statement, matched by project code.
        var unitProjects = await _unitProjectRepository.GetListAsync(x => x.ParentId == null && projects.Any(y => y.Code == x.ProjectCode));
        // Unlike the monthly statement, this filter does not check order status or prefabrication
        // date.
        var cpmOrderDetails = (await _cpmOrderDetailRepository.GetQueryableAsync()).Where(x => x.Order.Deleted == false && x.Order.AuthorizationDate != null && unitProjects.Any(y => y.Id == x.Order.UnitProjectId));
        // The inner join with installed components leaves out details that have nothing installed
        // yet, even if they have produced components.
        var components = (await _cpmComponentRepository.GetQueryableAsync()).Where(x => x.InstallationDate != null);
        // As in the monthly statement, each detail is repeated once per installed component; the
        // per-order sums below take each detail once.
        var StatementItems = await AsyncExecuter.ToListAsync(cpmOrderDetails.Join(components, x => x.Id, y => y.CpmOrderDetailId,
                    (x, y) => new
                    {
                        CpmOrderDetail = x
                    }).OrderBy(x => x.CpmOrderDetail.OrderId).Select(x => new
                    {
                        CpmOrderDetail = x.CpmOrderDetail,
                        ProductionM2Percentage = Math.Round((decimal)((decimal)(x.CpmOrderDetail.Components.Sum(y => y.TotalM2) / x.CpmOrderDetail.TotalM2)) * 100, 2),
                        ProductionM2Ammount = Math.Round((decimal)x.CpmOrderDetail.Components.Sum(y => y.TotalM2), 2),
            InstallationM2Percentage = Math.Round((decimal)((decimal)(x.CpmOrderDetail.Components.Where(y => y.InstallationDate != null).Sum(y => y.TotalM2) / x.CpmOrderDetail.TotalM2)) * 100, 2),
            InstallationM2Amount = Math.Round((decimal)x.CpmOrderDetail.Components.Where(y => y.InstallationDate != null).Sum(y => y.TotalM2), 2),
        }));


        // Duplicates from the join are removed per detail before grouping by the order entity.
        // Order percentages are recomputed from summed m2, not averaged. Example: details of 20 m2
        // with 15 produced and 10 m2 with 10 produced give 25/30 = 83.33%. The kg figures scale
        // OrderWeight by the same ratio, so an OrderWeight of 600 gives 500.00. Files is taken
        // from the first detail's location only.
        var query = StatementItems.DistinctBy(x => x.CpmOrderDetail.Id).GroupBy(x => x.CpmOrderDetail.Order).Select(items => new
        {
            items.Key.CodeReference,
            items.Key.ProviderName,
            AutorizationDate = items.Key.AuthorizationDate,
            ExtendedTotal = items.Key.ExtendedTotal,
            Files = items.FirstOrDefault()?.CpmOrderDetail.Location.DesignDownloadUrl,
            TotalM2 = items.Sum(x => x.CpmOrderDetail.TotalM2),
            TotalKg = items.Sum(x => x.CpmOrderDetail.TotalKg),

            ProductionM2Ammount = items.Sum(x => x.ProductionM2Ammount),
            ProductionM2Percentage = Math.Round((decimal)((items.Sum(x => x.ProductionM2Ammount) / items.Sum(x => x.CpmOrderDetail.TotalM2))) * 100, 2),
            InstallationM2Amount = items.Sum(x => x.InstallationM2Amount),
            InstallationM2Percentage = Math.Round((decimal)((items.Sum(x => x.InstallationM2Amount) / items.Sum(x => x.CpmOrderDetail.TotalM2))) * 100, 2),
            TotalKgLoployeed = Math.Round((decimal)((items.Sum(x => x.ProductionM2Ammount) * (decimal)items.Key.OrderWeight) / items.Sum(x => x.CpmOrderDetail.TotalM2)), 2),
            TotalKgInstalled = Math.Round((decimal)((items.Sum(x => x.InstallationM2Amount) * (decimal)items.Key.OrderWeight) / items.Sum(x => x.CpmOrderDetail.TotalM2)), 2),
        });
        // The anonymous rows are materialized and then mapped. The two kg figures go into the
        // Loployeed fields, and Status is "Completed" only when production percentage equals 100
        // after rounding, otherwise "On track".
        return query.ToList().Select(x => new CpmReportProgressDto()
        {
            CodeReference = x.CodeReference,
            ProviderName = x.ProviderName,
            AutorizationDate = x.AutorizationDate,
            ExtendedTotal = x.ExtendedTotal,
            Files = x.Files,

            TotalM2 = x.TotalM2,
            TotalKg = x.TotalKg,
            ProductionM2Ammount = x.ProductionM2Ammount,
            ProductionM2Percentage = x.ProductionM2Percentage,
            InstallationM2Amount = x.InstallationM2Amount,
            InstallationM2Percentage = x.InstallationM2Percentage,
            TotalPrefabricationLoployeed = x.TotalKgLoployeed,
            TotalInstallationLoployeed = x.TotalKgInstalled,
            Status = x.ProductionM2Percentage == 100 ? "Completed" : "On track",
        }).ToList();
    }

    /// <summary>
    /// Counts, per location, how many distinct orders were authorized in each month of the given
    /// year.
    /// </summary>
    public async Task<List<CpmReportMonthlyDto>> GetReportMonthlyAsync(int year)
    {
        // All projects are loaded, so every top-level unit project with a matching code is
        // included.
        var projects = await _projectInfoRepository.GetListAsync();
        // Unit projects are limited to top-level ones whose code matches a loaded project.
        var unitProjects = await _unitProjectRepository.GetListAsync(x => x.ParentId == null && projects.Any(y => y.Code == x.ProjectCode));
        // Details are kept only when their order is not deleted and its authorization date falls
        // in the requested year.
        var ordersDetails = (await _cpmOrderDetailRepository.GetQueryableAsync()).Where(x => x.Order.Deleted == false && x.Order.AuthorizationDate.Value.Year == year && unitProjects.Any(y => y.Id == x.Order.UnitProjectId));
        // Grouping by location happens in the query. Each month counts distinct order ids, so an
        // order with three details at one location counts once there. An order whose details span
        // two locations counts once in each. Locations with no details in the year produce no row.
        var items = await AsyncExecuter.ToListAsync(ordersDetails.GroupBy(x => x.Location).Select(items => new {
            LocationId = items.Key.Id,
            LocationDescription = items.Key.Description1,
            Jan = items.Where(y => y.Order.AuthorizationDate.Value.Month == 1)
                        .Select(y => new
                        {
                            OderNumber = y.OrderId
                        })
                        .Distinct()
                        .Count(),
            Feb = items.Where(y => y.Order.AuthorizationDate.Value.Month == 2)
                        .Select(y => new
                        {
                            OderNumber = y.OrderId
                        })
                        .Distinct()
                        .Count(),
            Mar = items.Where(y => y.Order.AuthorizationDate.Value.Month == 3)
                        .Select(y => new
                        {
                            OderNumber = y.OrderId
                        })
                        .Distinct()
                        .Count(),
            Apr = items.Where(y => y.Order.AuthorizationDate.Value.Month == 4)
                        .Select(y => new
                        {
                            OderNumber = y.OrderId
                        })
                        .Distinct()
                        .Count(),
            May = items.Where(y => y.Order.AuthorizationDate.Value.Month == 5)
                        .Select(y => new
                        {
                            OderNumber = y.OrderId
                        })
                        .Distinct()
                        .Count(),
            Jun = items.Where(y => y.Order.AuthorizationDate.Value.Month == 6)
                        .Select(y => new
                        {
                            OderNumber = y.OrderId
                        })
                        .Distinct()
                        .Count(),
            Jul = items.Where(y => y.Order.AuthorizationDate.Value.Month == 7)
                        .Select(y => new
                        {
                            OderNumber = y.OrderId
                        })
                        .Distinct()
                        .Count(),
            Aug = items.Where(y => y.Order.AuthorizationDate.Value.Month == 8)
                        .Select(y => new
                        {
                            OderNumber = y.OrderId
                        })
                        .Distinct()
                        .Count(),
            Sep = items.Where(y => y.Order.AuthorizationDate.Value.Month == 9)
                        .Select(y => new
                        {
                            OderNumber = y.OrderId
                        })
                        .Distinct()
                        .Count(),
            Oct = items.Where(y => y.Order.AuthorizationDate.Value.Month == 10)
                        .Select(y => new
                        {
                            OderNumber = y.OrderId
                        })
                        .Distinct()
                        .Count(),
            Nov = items.Where(y => y.Order.AuthorizationDate.Value.Month == 11)
                        .Select(y => new
                        {
                            OderNumber = y.OrderId
                        })
                        .Distinct()
                        .Count(),
            Dec = items.Where(y => y.Order.AuthorizationDate.Value.Month == 12)
                        .Select(y => new
                        {
                            OderNumber = y.OrderId
                        })
                        .Distinct()
                        .Count()
        }));

        // Maps location id and Description1 to the DTO's id and yard description, and copies the
        // twelve monthly counts unchanged.
        return items.Select(x => new CpmReportMonthlyDto
        {
            QueryableId = x.LocationId,
            PrefabricationYardDescription = x.LocationDescription,
            JanOrders = x.Jan,
            FebOrders = x.Feb,
            MarOrders = x.Mar,
            AprOrders = x.Apr,
            MayOrders = x.May,
            JunOrders = x.Jun,
            JulOrders = x.Jul,
            AugOrders = x.Aug,
            SepOrders = x.Sep,
            OctOrders = x.Oct,
            NovOrders = x.Nov,
            DecOrders = x.Dec,
        }).ToList();
    }
}
