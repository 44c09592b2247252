/*
 * Builds two kinds of monthly report: component rows for CPM entries, and progress for a monthly
 * statement's orders, which is written into a Day2 row. GetCpmMonthlyReport joins components,
 * entries, entry details and the project, unit and part rows for one month, then maps each joined
 * row into a DTO with day columns, sums and warehouse totals. GetCpmMonthlyStatementReportAsync
 * loads a statement and its orders, builds one progress DTO per order, fills a DegreeOfProgress
 * list and writes a capped percentage and quantities into Day9. PagedImport applies the same Day2
 * writes from a statement DTO supplied by the caller. Both writers build the Day2 key from the
 * current year and month, so within one month they touch the same key.
 */
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Reports.Day;
using Zalvotia.Ics.Cpm.Reports.Dtos;
using Zalvotia.Ics.ProjectManagement.Projects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Cpm.Reports
{
    /// <summary>
    /// Application service whose members here turn CPM entries and orders into monthly report DTOs,
    /// and record monthly progress through the Day2 repository.
    /// </summary>
    public class CpmReportAppService : CpmAppService, ICpmReportAppService
    {
        /// <summary>
        /// Returns one DTO per joined row, so an entry with 2 components and 3 details yields 6
        /// rows. Passing null for cpmComponentState leaves entries of every component state in the
        /// result.
        /// </summary>
        public async Task<List<CpmReportMonthlyDto>> GetCpmMonthlyReport(CpmReportMonthlyRequestDto input, CpmComponentState? cpmComponentState)
        {
            // The year and month of FirstDate filter entries, so only entries fabricated in that
            // month are returned.
            var year = input.FirstDate.Year;

            // Projects, unit projects and part projects are loaded as whole lists, while entries,
            // details and components below stay queryable; the join combines both kinds of source.
            var projects = await this.projectRepository.GetListAsync();

            var unitProjects = await this.unitProjectRepository.GetListAsync();

            var partProjects = await this.partProjectRepository.GetListAsync();

            var cpmEntries = await this.cpmEntryRepository.GetQueryableAsync();
            var cpmEntryDetails = await this.cpmEntryDetailRepository.GetQueryableAsync();
            var cpmComponents = await this.cpmComponentRepository.GetQueryableAsync();

            // All joins are inner joins, so an entry that lacks a detail, a component or a
            // matching project, unit project or part project row drops out of the report. The
            // month test compares both year and month, so the same month of another year is
            // excluded.
            var query =
                from cpmComponent in cpmComponents
                join cpmEntry in cpmEntries on cpmComponent.CpmEntryId equals cpmEntry.Id
                join cpmEntryDetail in cpmEntryDetails on cpmEntry.Id equals cpmEntryDetail.CpmEntryId
                join project in projects on cpmEntry.ProjectId equals project.Id
                join unitProject in unitProjects on cpmEntry.UnitProjectId equals unitProject.Id
                join partProject in partProjects on cpmEntry.PartProjectId equals partProject.Id
                where cpmEntry.FabricationDate.Year == year && cpmEntry.FabricationDate.Month == input.FirstDate.Month
                select new
                {
                    // Whole entity objects travel with the copied fields because the mapping loop
                    // reads CustomQuantity, CompleteTime, LotNo and LotNoOrder from them.
                    ProjectId = project.Id,
                    UnitProjectId = unitProject.Id,
                    PartProjectId = partProject.Id,
                    ProjectCode = project.Code,
                    UnitProjectCode = unitProject.Code,
                    PartProjectCode = partProject.Code,
                    MaterialCode=cpmEntryDetail.MaterialCode,
                    MaterialDescription = cpmEntryDetail.MaterialDescription,
                    MaterialGrade = cpmEntryDetail.MaterialGrade,
                    Weight = cpmEntryDetail.Weight,
                    Length = cpmEntryDetail.Length,
                    Width = cpmEntryDetail.Width,
                    Height = cpmEntryDetail.Height,
                    UnitQuantity=cpmEntryDetail.UnitQuantity,
                    Quantity =cpmEntryDetail.Quantity,
                    Thickness=cpmEntryDetail.Thickness,
                    CpmComponent = cpmComponent,
                    CpmEntry = cpmEntry,
                    CpmEntryDetail = cpmEntryDetail
                };

            // Only entries whose status is Out are reported.
            query = query.Where(x => x.CpmEntry.Status == CpmEntryState.Out);


            if (cpmComponentState!=null)
            {
                // Compares the entry's state with the nullable argument, which is known to be
                // non-null here.
                query= query.Where(x => x.CpmEntry.CpmComponentState == cpmComponentState);
            }

            // Each WhereIf adds its filter only when the id list is non-null. A non-null but empty
            // list makes Contains false for every row, so the result is empty.
            var queryFilter= query
                .WhereIf(input.ProjectIds != null, x => input.ProjectIds.Contains(x.ProjectId))
                 .WhereIf(input.UnitProjectIds != null, x => input.UnitProjectIds.Contains(x.UnitProjectId))
                 .WhereIf(input.PartProjectIds != null, x => input.PartProjectIds.Contains(x.PartProjectId));

            // Runs the composed query once. Everything after this works on the materialized rows
            // in memory.
            var cpmReportDailyBoardCuttingDtoList = await AsyncExecuter.ToListAsync(queryFilter);

            var cpmReportMonthlyDtoList = new List<CpmReportMonthlyDto>();

            cpmReportDailyBoardCuttingDtoList.ForEach(item =>
            {
                // The name and size fields are copied as they are. The numbers are converted to
                // decimal so that the day columns and sums are decimal arithmetic.
                var row = new CpmReportMonthlyDto
                {
                    ProjectCode = item.ProjectCode,
                    UnitProjectCode = item.UnitProjectCode,
                    PartProjectCode = item.PartProjectCode,
                    ProjectId = item.ProjectId,
                    UnitProjectId = item.UnitProjectId,
                    PartProjectId = item.PartProjectId,
                    MaterialCode = item.MaterialCode,
                    MaterialGrade = item.MaterialGrade,
                    Quantity = Convert.ToDecimal(item.Quantity),
                    Length = Convert.ToDecimal(item.Length),
                    Height = Convert.ToDecimal(item.Height),
                    Width = Convert.ToDecimal(item.Width),
                    MaterialDescription = item.MaterialDescription,
                };
                // Reset here and recomputed from the warehouse sums further down.
                row.TotalInventory = 0;
                // For IcsAssembly entries, the columns for days 1–6 and 8 start at the detail's
                // CustomQuantity, and days 7 and 9 start at zero. The day switch below then
                // overwrites at most one column.
                if (item.CpmEntry.CpmComponentState == CpmComponentState.IcsAssembly)
                {
                    row.Column1 = Convert.ToDecimal(item.CpmEntryDetail.CustomQuantity);
                    row.Column2 = Convert.ToDecimal(item.CpmEntryDetail.CustomQuantity);
                    row.Column3 = Convert.ToDecimal(item.CpmEntryDetail.CustomQuantity);
                    row.Column4 = Convert.ToDecimal(item.CpmEntryDetail.CustomQuantity);
                    row.Column5 = Convert.ToDecimal(item.CpmEntryDetail.CustomQuantity);
                    row.Column6 = Convert.ToDecimal(item.CpmEntryDetail.CustomQuantity);
                    row.Column7 = Convert.ToDecimal(item.CpmEntryDetail.CustomQuantity);
                    row.Column8 = Convert.ToDecimal(item.CpmEntryDetail.CustomQuantity);
                    row.Column9 = 0;

                    row.Column7 = 0;
                }

                // A null CompleteTime gives a null day, which reaches the default branch.
                // Completion days 10 to 31 also fall to default, so their quantity lands in no
                // column.
                var day = item.CpmEntryDetail.CompleteTime?.Day ;
                switch (day)
                {
                    case 1:
                        row.Column1 = Convert.ToDecimal(item.CpmEntryDetail.Quantity);
                        break;
                    case 2:
                        row.Column2 = Convert.ToDecimal(item.CpmEntryDetail.Quantity);
                        break;
                    case 3:
                        row.Column3 = Convert.ToDecimal(item.CpmEntryDetail.Quantity);
                        break;
                    case 4:
                        row.Column4 = Convert.ToDecimal(item.CpmEntryDetail.Quantity);
                        break;
                    case 5:
                        row.Column5 = Convert.ToDecimal(item.CpmEntryDetail.Quantity);
                        break;
                    case 6:
                        row.Column6 = Convert.ToDecimal(item.CpmEntryDetail.Quantity);
                        break;
                    case 7:
                        row.Column7 = Convert.ToDecimal(item.CpmEntryDetail.Quantity);
                        break;
                    case 8:
                        row.Column8 = Convert.ToDecimal(item.CpmEntryDetail.Quantity);
                        break;
                    case 9:
                        row.Column9 = Convert.ToDecimal(item.CpmEntryDetail.Quantity);
                        break;
                    default:
                        break;
                }


                // Worked example for an IcsAssembly row with CustomQuantity 5 and detail Quantity
                // 2, completed on day 3. The columns are 5, 5, 2, 5, 5, 5, 0, 5, 0, so ProcessSum
                // and AccumulateSum are 32 and Remaining is 2 − 32 = −30. Remaining is not clamped
                // and can be negative.
                row.ProcessSum = row.Column1 + row.Column2 + row.Column3 + row.Column4 + row.Column5 + row.Column6 + row.Column7 + row.Column8 + row.Column9;
                row.AccumulateSum=row.ProcessSum;
                row.Remaining= row.Quantity - row.AccumulateSum;

                // ToList on the queryable runs a separate database query for each report row. It
                // sums Quantity over the components of the same entry whose Code starts with
                // "TN1." into InventoryWarehouseA. Rows from one entry therefore all carry the
                // same warehouse totals.
                cpmComponents.Where(x => x.CpmEntryId == item.CpmEntry.Id && x.Code.StartsWith("TN1."))
                  .ToList().ForEach(s => { row.InventoryWarehouseA += Convert.ToDecimal(s.Quantity); });

                // Same per-row query for codes starting with "TN2.", accumulated into
                // InventoryWarehouseB.
                cpmComponents.Where(x => x.CpmEntryId == item.CpmEntry.Id && x.Code.StartsWith("TN2."))
                 .ToList().ForEach(s => { row.InventoryWarehouseB += Convert.ToDecimal(s.Quantity); });

                row.TotalInventory = row.InventoryWarehouseA + row.InventoryWarehouseB;

                // The warehouse labels are fixed strings, set the same way for every row.
                row.WarehouseA = "TN.1";
                row.WarehouseB = "TN.2";
                // Joins the entry lot and the detail's order with a hyphen; a lot "L7" with order
                // 3 gives "L7-3".
                row.LotNo = $"{item.CpmEntry.LotNo}-{item.CpmEntryDetail.LotNoOrder}";

                cpmReportMonthlyDtoList.Add(row);
            });

             
            // Rows keep the order in which the query returned them; no sort is applied.
            return cpmReportMonthlyDtoList;
        }

        /// <summary>
        /// Updates the current month's Day2 row from a statement DTO and its progress list. The
        /// time argument is only compared with DateTime.MinValue; when it equals MinValue, the
        /// method throws on the first order that matches a progress item.
        /// </summary>
        public async Task PagedImport(DateTime time, CpmReportMonthlyStatementDto dto)
        {
             
            // All order details are loaded into memory and searched with LINQ to Objects in both
            // passes below.
            var cpmOrderDetails = await this.cpmOrderDetailRepository.GetListAsync();

            var cpmOrder = (await this.cpmOrderRepository.GetQueryableAsync()).Where(x => x.CpmReportMonthlyId == dto.Id).ToList();


           
            // Pairs each of the statement's orders with every progress DTO and keeps the pairs
            // whose DetailOrderId equals the order's detail id. This acts as a join, so the loop
            // body runs once per matched pair.
            foreach (var item in cpmOrder.SelectMany(x => dto.ProgressDtos.Select(item => new { CpmOrder = x, Progress = item }))
                 .Where(x => x.Progress.DetailOrderId == x.CpmOrder.CpmOrderDetailId)
                 .ToList())
                 {
                     var now = DateTime.Now;
                     var year = now.Year;
                     var month = now.Month;

                     // The month is not zero-padded, so month 3 appends "3" and month 12 appends
                     // "12" to the year.
                     var key2 = $"{year}{month}";

                     if (time != DateTime.MinValue)
                     {
                         // Finds the running total already recorded for the statement's own
                         // project and unit project, if any.
                         var degreeKey = dto.DegreeOfProgress.Where(x => x.ProjectId == dto.ProjectId && x.UnitProjectId == dto.UnitProjectId)?.FirstOrDefault();

                         // Only the detail with the earliest AppointTime for this project and unit
                         // updates progress. Details without an AppointTime are skipped, and if
                         // none has one, no pair qualifies.
                         var cpmorder2 = cpmOrderDetails.Where(x => x.ProjectId == dto.ProjectId && x.UnitProjectId == dto.UnitProjectId && x.AppointTime != null)
                             .OrderBy(x => x.AppointTime).FirstOrDefault();

                         //进度
                         if (cpmorder2?.Id == item.CpmOrder.CpmOrderDetailId)
                         {
                             // When no total exists yet, a new entry is added and value becomes
                             // 100, because degreeKey stays null for the cap test. Otherwise the
                             // total is reset to the progress TotalQuantity and the order Quantity
                             // is added, capped at 100.
                             var value = 0;
                             if (degreeKey == null)
                             {
                                 dto.DegreeOfProgress.Add(new UnitProjectTotalCubicMeterDto
                                 {
                                     ProjectId = (Guid)dto.ProjectId,
                                     UnitProjectId = (Guid)dto.UnitProjectId,
                                     TotalCubicMeter = item.Progress.TotalQuantity
                                 });
                             }
                             else
                             {
                                 degreeKey.TotalCubicMeter = item.Progress.TotalQuantity;
                             }
                             //保证进度没有超过百分之百
                             if (degreeKey == null || degreeKey.TotalCubicMeter + item.CpmOrder.Quantity > 100)
                             {
                                 value = 100;
                             }
                             else
                             {
                                 // Example: a TotalQuantity of 40 with an order Quantity of 25
                                 // gives 65, and 80 with 30 gives 100. A fractional sum is rounded
                                 // by Convert.ToInt32, which rounds ties to even, so 62.5 becomes
                                 // 62.
                                 value = Convert.ToInt32(degreeKey.TotalCubicMeter + item.CpmOrder.Quantity);
                             }

                             // A new Day2 holding only Key and Day9 is passed to UpdateAsync; the
                             // stored row is not loaded first.
                             await this.dayRepository.UpdateAsync(new Day2
                             {
                                 Key = key2,
                                 Day9 = value
                             });

                             if (degreeKey != null)
                             {
                                 // The running total grows by the order quantity after the write.
                                 // The next matching pair resets it first, at the assignment
                                 // above.
                                 degreeKey.TotalCubicMeter += item.CpmOrder.Quantity;
                             }
                         }
                     }
                     else
                     {
                         // The exception names dto.LatestProcessingTime, although the value tested
                         // is the time parameter.
                         throw new ArgumentNullException(nameof(dto.LatestProcessingTime));
                     }
                 }

           
            // Second pass, run after every progress write above; it uses the same year-and-month
            // key format.
            var today = DateTime.Now;
            var key = $"{today.Year}{today.Month}";

            foreach (var item in dto.ProgressDtos)
            {
                // Visits the statement's orders that belong to this progress item's detail.
                foreach (var order1 in cpmOrder.Where(x => x.CpmOrderDetailId == item.DetailOrderId).ToList())
                    {
                        // If the detail is missing, or either PlanedCompleteTime is null, reading
                        // .Value in the query below throws.
                        var cpmOrderDetail = cpmOrderDetails.Where(x => x.Id == item.DetailOrderId)?.FirstOrDefault();

                        //保证日志计划是否是当天
                        var planedCompleteTime = (from cpmOrder1 in (from order in cpmOrder
                                                                    where order.LatestProcessingTime == dto.LatestProcessingTime
                                                                    select order)
                                                  join cpmOrderDetail1 in cpmOrderDetails
                                                  on cpmOrder1.CpmOrderDetailId equals cpmOrderDetail1.Id
                                                  where cpmOrderDetail1.PlanedCompleteTime.Value.Day == cpmOrderDetail.PlanedCompleteTime.Value.Day
                                                      && cpmOrderDetail1.PlanedCompleteTime.Value.Month == cpmOrderDetail.PlanedCompleteTime.Value.Month
                                                      && cpmOrderDetail1.PlanedCompleteTime.Value.Year == cpmOrderDetail.PlanedCompleteTime.Value.Year
                                                  select cpmOrder1).ToList().Any();
                        // Day9 receives this progress item's TotalQuantity. When several items
                        // qualify, the last one written wins.
                        if (planedCompleteTime)
                        {
                            //日志
                            await this.dayRepository.UpdateAsync(new Day2
                            {
                                Key = key,
                                Day9 = item.TotalQuantity
                            });
                        }
                    }
            }

        }


        /// <summary>
        /// GetAsync throws ABP's EntityNotFoundException for an unknown id. The returned DTO
        /// carries one progress entry per order, plus the DegreeOfProgress list built here.
        /// </summary>
        public async Task<CpmReportMonthlyStatementDto> GetCpmMonthlyStatementReportAsync(Guid id)
        {
            var cpmReportMonthlyStatement = await this.cpmReportMonthlyStatementRepository.GetAsync(id);


            var cpmOrder = (await this.cpmOrderRepository.GetQueryableAsync()).Where(x => x.CpmReportMonthlyId == cpmReportMonthlyStatement.Id).ToList();


            var cpmReportMonthlyStatementDto = ObjectMapper.Map<CpmReportMonthlyStatement, CpmReportMonthlyStatementDto>(cpmReportMonthlyStatement);
            



            // Same year-and-month key format as the writers, so the lookup below finds this
            // month's row.
            var day = DateTime.Now;
            var key = $"{day.Year}{day.Month}";


            // Whether this row exists decides two things: DegreeOfProgress is seeded only when it
            // is null, and later steps insert rather than update only then.
            var days =( await this.dayRepository.GetQueryableAsync())
               .Where(x => x.Key == key).FirstOrDefault();


            // Replaces whatever DegreeOfProgress the mapper produced with an empty list.
            cpmReportMonthlyStatementDto. DegreeOfProgress = new List<UnitProjectTotalCubicMeterDto>();

            

            foreach (var item in cpmOrder)
            {
                // First throws InvalidOperationException when the order detail's project, unit
                // project or part project has no row.
                var projectInfo = (await this.projectRepository.GetQueryableAsync()).Where(x => x.Id == item.CpmOrderDetail.ProjectId).First();
                var unitProject =( await this.unitProjectRepository.GetQueryableAsync()).Where(x=>x.Id== item.CpmOrderDetail.UnitProjectId).First();
                var partProject = (await this.partProjectRepository.GetQueryableAsync()).Where(x => x.Id == item.CpmOrderDetail.PartProjectId).First();

                

                // DetailOrderId links each progress DTO back to its order detail; the later loops
                // match orders through it.
                var progress = ObjectMapper.Map<CpmOrderDetail, CpmReportProgressDto>(item.CpmOrderDetail);
                progress.DetailOrderId = item.CpmOrderDetail.Id;
                cpmReportMonthlyStatementDto.ProgressDtos.Add(progress);

                if (days == null)
                {
                    // Takes the first detail that has an AppointTime, limited to this project and
                    // unit when both ids are set. No ordering is applied, and First throws if none
                    // exists.
                    var cpmOrder2 = progress.ProjectId == null || progress.UnitProjectId == null ? (await this.cpmOrderDetailRepository.GetQueryableAsync()).Where(x => x.AppointTime != null).First() : (await this.cpmOrderDetailRepository.GetQueryableAsync()).Where(x => x.AppointTime != null && x.ProjectId == progress.ProjectId && x.UnitProjectId == progress.UnitProjectId).First();

                    // When that detail is this order's own, a DegreeOfProgress entry is seeded
                    // with the order Quantity.
                    if (cpmOrder2.Id == progress.DetailOrderId)
                    {
                        cpmReportMonthlyStatementDto.DegreeOfProgress.Add(new UnitProjectTotalCubicMeterDto
                        {
                            ProjectId = progress.ProjectId.GetValueOrDefault(),
                            UnitProjectId = progress.UnitProjectId.GetValueOrDefault(),
                            TotalCubicMeter = item.Quantity
                        });
                    }
                }
            }

          
                // This pass has the same shape as the first loop in PagedImport, but it adds a
                // constant 9 instead of the order quantity.
                foreach (var item in cpmReportMonthlyStatementDto.ProgressDtos)
                {
                    var time = cpmReportMonthlyStatementDto.LatestProcessingTime;

                    var now = DateTime.Now;
                    var year = now.Year;
                    var month = now.Month;

                    var key2 = $"{year}{month}";
                    if (time != DateTime.MinValue)
                    {
                        var degreeKey = cpmReportMonthlyStatementDto.DegreeOfProgress.Where(x => x.ProjectId == cpmReportMonthlyStatementDto.ProjectId && x.UnitProjectId == cpmReportMonthlyStatementDto.UnitProjectId)?.FirstOrDefault();

                        // The statement order whose detail has the earliest AppointTime; only its
                        // progress item writes a percentage.
                        var cpmorder2 = cpmOrder
                            .OrderBy(x => x.CpmOrderDetail.AppointTime).FirstOrDefault();

                        //进度
                        if (cpmorder2.CpmOrderDetail.Id == item.DetailOrderId)
                        {

                            var value = 0;
                            if (degreeKey == null)
                            {
                                cpmReportMonthlyStatementDto.DegreeOfProgress.Add(new UnitProjectTotalCubicMeterDto
                                {
                                    ProjectId = (Guid)cpmReportMonthlyStatementDto.ProjectId,
                                    UnitProjectId = (Guid)cpmReportMonthlyStatementDto.UnitProjectId,
                                    TotalCubicMeter = item.TotalQuantity
                                });
                            }
                            else
                            {
                                degreeKey.TotalCubicMeter = item.TotalQuantity;
                            }
                            //保证进度没有超过百分之百
                            if (degreeKey == null || degreeKey.TotalCubicMeter + 9 > 100)
                            {
                                value = 100;
                            }
                            else
                            {
                                value = Convert.ToInt32(degreeKey.TotalCubicMeter + 9);
                            }

                            
                      
                        if(days==null)
                        {

                        }
                        else
                        {
                            // An existing month row whose Day9 is 0 stops the whole progress loop
                            // here, so no percentage is written.
                            if (days.Day9 == 0)
                            {
                                break;
                            }
                        }

                        var day2=new Day2
                            {
                                Key = key2,
                                Day9 = value
                            };

                        // With autoSave false, the row is saved when ABP's unit of work completes
                        // rather than here. Once this month's row exists it is updated instead.
                        if (days == null)
                        {
                            // After the insert, days points at the new object, so later iterations
                            // in this call update it instead of inserting again.
                            await (this.dayRepository).InsertAsync(day2, false);
                            days = day2;
                        }
                        else
                        {
                            days.Day9 = value;
                            await this.dayRepository.UpdateAsync(days, false);
                        }

                        if (degreeKey == null)
                        {

                        }
                        else
                        {
                            // The total grows after the write; the next matching item resets it at
                            // the assignment above.
                            degreeKey.TotalCubicMeter += item.TotalQuantity;
                        }
                    }
                    }
                    else
                    {
                        // Thrown on the first progress item when the statement has no
                        // LatestProcessingTime set.
                        throw new ArgumentNullException(nameof(cpmReportMonthlyStatementDto.LatestProcessingTime));
                    }
                }

            
            // Third pass: records quantities for orders planned on the same day, using the same
            // check as PagedImport.
            var dayTask= await this.dayRepository.GetQueryableAsync();

            // Read once before the loop. The insert-or-update choice below uses this row, which an
            // insert replaces, so the month's row is inserted once.
            var day1 = dayTask.Where(x => x.Key == key).FirstOrDefault();

            foreach (var item in cpmReportMonthlyStatementDto.ProgressDtos)
                {
                    foreach (var  x in cpmOrder)
                    { 
                            if (x.CpmOrderDetailId == item.DetailOrderId)
                            {
                            // Runs a fresh query for the detail on every matching order.
                            var cpmOrderDetail = (await this.cpmOrderDetailRepository.GetQueryableAsync()).Where(x => x.Id == item.DetailOrderId).FirstOrDefault();

                                //保证日志计划是否是当天
                                var planedCompleteTime = (from cpmOrder1 in (from order in cpmOrder
                                                                             where order.LatestProcessingTime == cpmReportMonthlyStatementDto.LatestProcessingTime
                                                                             select order)
                                                          join cpmOrderDetail1 in await this.cpmOrderDetailRepository.GetQueryableAsync()
                                                          on cpmOrder1.CpmOrderDetailId equals cpmOrderDetail1.Id
                                                          where cpmOrderDetail1.PlanedCompleteTime.Value.Day == cpmOrderDetail.PlanedCompleteTime.Value.Day
                                                              && cpmOrderDetail1.PlanedCompleteTime.Value.Month == cpmOrderDetail.PlanedCompleteTime.Value.Month
                                                              && cpmOrderDetail1.PlanedCompleteTime.Value.Year == cpmOrderDetail.PlanedCompleteTime.Value.Year
                                                          select cpmOrder1).ToList().Any();
                                if (planedCompleteTime)
                                {
                                    //日志
                                    var days3 = new Day2
                                    {
                                        Key = key,
                                        Day9 = item.TotalQuantity
                                    };
                                    // InsertAsync is called with its default autoSave, and day1
                                    // then points at the new row for the rest of the loop.
                                    if (day1 == null)
                                    {
                                        await this.dayRepository.InsertAsync(days3);
                                        day1 = days3;
                                    }
                                    else
                                    {
                                        // A stored Day9 of 0 leaves the inner order loop for this
                                        // progress item only; the outer loop moves on to the next
                                        // item. A row just inserted with a TotalQuantity of 0
                                        // triggers the same stop.
                                        if (day1.Day9 == 0)
                                        {
                                            break;
                                        }
                                        // Copies this item's TotalQuantity; when several items
                                        // qualify, the last one written wins.
                                        day1.Day9 = days3.Day9;
                                        await this.dayRepository.UpdateAsync(day1);
                                    }
                                }

                            }
                        
                    }
                }
        
            

            // Returns the mapped statement with its progress list and DegreeOfProgress; the Day2
            // writes in this call are not part of the DTO.
            return cpmReportMonthlyStatementDto;
        }
    }
}
