/*
 * Creates, reads, lists, updates and deletes production plan records that are tied to a component,
 * with a permission name for each operation. Creating a plan first moves the component into the
 * planning state, then copies the component's project, unit, part, order and order line ids onto
 * the plan. Listing joins each plan with its order, order line and component, applies the optional
 * id filters, counts and pages the rows, then fills names per row through the single-record
 * mapping.
 */
using Zalvotia.Ics.Cpm.Records.Dtos;
using Zalvotia.Ics.ProjectManagement.Projects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Cpm.Records;

public class CpmRecordPlanAppService : CrudAppService<
        CpmRecordPlan,
        CpmRecordPlanDto,
        Guid,
        CpmRecordPlanPagedAndSortedResultRequestDto,
        CreateCpmRecordPlanDto,
        UpdateCpmRecordPlanDto>,
    ICpmRecordPlanAppService
{
    /// <summary>
    /// The plan repository also backs the base class; the others serve name lookups, order serial
    /// numbers, order lines and components.
    /// </summary>
    private readonly ICpmRecordPlanRepository _repository;
    private readonly IProjectInfoRepository _projectInfoRepository;
    private readonly IUnitProjectRepository _unitProjectRepository;
    private readonly IPartProjectRepository _partProjectRepository;
    private readonly Orders.ICpmOrderRepository _orderRepository;
    private readonly Orders.ICpmOrderDetailRepository _orderDetailRepository;
    private readonly InventoryManagement.ICpmComponentRepository _cpmComponentRepository;
    /// <summary>
    /// Reading one plan and reading the list share one permission name; create, update and delete
    /// each have their own.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "Cpm.CpmRecordPlan";
    protected override string GetListPolicyName { get; set; } = "Cpm.CpmRecordPlan";
    protected override string CreatePolicyName { get; set; } = "Cpm.CpmRecordPlan.Create";
    protected override string UpdatePolicyName { get; set; } = "Cpm.CpmRecordPlan.Update";
    protected override string DeletePolicyName { get; set; } = "Cpm.CpmRecordPlan.Delete";

    /// <summary>
    /// base(repository) makes the inherited CRUD operations read and write through the same plan
    /// repository kept in _repository.
    /// </summary>
    public CpmRecordPlanAppService(
        ICpmRecordPlanRepository repository,
        IProjectInfoRepository projectInfoRepository,
        IUnitProjectRepository unitProjectRepository,
        IPartProjectRepository partProjectRepository,
        Orders.ICpmOrderRepository orderRepository,
        InventoryManagement.ICpmComponentRepository cpmComponentRepository,
        Orders.ICpmOrderDetailRepository orderDetailRepository
        ) : base(repository)
    {
        _repository = repository;
        _projectInfoRepository = projectInfoRepository;
        _unitProjectRepository = unitProjectRepository;
        _partProjectRepository = partProjectRepository;
        _orderRepository = orderRepository;
        _orderDetailRepository = orderDetailRepository;
        _cpmComponentRepository = cpmComponentRepository;
    }

    public override async Task<CpmRecordPlanDto> CreateAsync(CreateCpmRecordPlanDto input)
    {
        // The component is changed and saved before the plan is created, so its state shows
        // Planning and its planned produce time equals the plan's record time.
        var com = await _cpmComponentRepository.GetAsync(input.CpmComponentId);
        com.CpmComponentState = Enums.CpmComponentState.Planning;
        com.PlanProduceTime = input.RecordTime;
        await _cpmComponentRepository.UpdateAsync(com);
        // These ids come from the component and overwrite whatever the caller sent, so a plan
        // always points at its component's project, unit, part, order and order line; they must be
        // set before base.CreateAsync maps input to the entity.
        input.ProjectId = com.ProjectId;
        input.UnitProjectId = com.UnitProjectId;
        input.PartProjectId = com.PartProjectId;
        input.OrderId = com.OrderId;
        input.DetailOrderId = com.OrderDetailId;
        return await base.CreateAsync(input);
    }

    /// <summary>
    /// Used both for single reads and for each list row; every call does three lookups by id, one
    /// for each name.
    /// </summary>
    protected override async Task<CpmRecordPlanDto> MapToGetOutputDtoAsync(CpmRecordPlan entity)
    {
        var dto = await base.MapToGetOutputDtoAsync(entity);
        var projectinfo = await _projectInfoRepository.GetAsync(dto.ProjectId);
        var unitproject = await _unitProjectRepository.GetAsync(dto.UnitProjectId);
        var partproject = await _partProjectRepository.GetAsync(dto.PartProjectId);

        dto.ProjectName = projectinfo.Name;
        dto.UnitProjectName = unitproject.Name;
        dto.PartProjectName = partproject.Name;

        return dto;
    }

    public override async Task<PagedResultDto<CpmRecordPlanDto>> GetListAsync(CpmRecordPlanPagedAndSortedResultRequestDto input)
    {
        // This override replaces the inherited list method, so the list permission has to be
        // checked here.
        await CheckGetListPolicyAsync();

        // Sorted by input.Sorting, newest first when it is empty; the joins keep this order.
        var query = ApplySorting(await _repository.GetQueryableAsync(), input);
        // Plans whose order, matching order line or component is missing are dropped by these
        // inner joins, so the list and its count can be smaller than the plan table. The order
        // line is matched on its own Id and OrderId.
        var linqQuery = from plan in query
                        join order in await _orderRepository.GetQueryableAsync() on plan.OrderId equals order.Id
                        join detail in await _orderDetailRepository.GetQueryableAsync() on new { plan.DetailOrderId, plan.OrderId } equals new { DetailOrderId = detail.Id, OrderId = detail.OrderId }
                        join component in await _cpmComponentRepository.GetQueryableAsync() on plan.CpmComponentId equals component.Id
                        select new
                        {
                            CpmRecordPlan = plan,
                            CpmOrderDetail = detail,
                            CpmOrderSerialNumber = order.CpmOrderSerialNumber,
                            CpmComponent = component
                        };

        // Each filter applies only when its id is given; given filters combine, so ProjectId plus
        // OrderId keeps plans matching both.
        if (input.ProjectId != null)
        {
            linqQuery = linqQuery.Where(x => x.CpmRecordPlan.ProjectId == input.ProjectId);
        }

        if (input.UnitProjectId != null)
        {
            linqQuery = linqQuery.Where(x => x.CpmRecordPlan.UnitProjectId == input.UnitProjectId);
        }

        if (input.PartProjectId != null)
        {
            linqQuery = linqQuery.Where(x => x.CpmRecordPlan.PartProjectId == input.PartProjectId);
        }

        if (input.OrderId != null)
        {
            linqQuery = linqQuery
                .Where(x => x.CpmRecordPlan.OrderId == input.OrderId);
        }

        // Count and list run on the same filtered query, so totalCount counts every matching row
        // and the list holds the page that skip and take ask for.
        var totalCount = await AsyncExecuter.CountAsync(linqQuery);
        // Paging comes after counting: with 45 matching rows, SkipCount 20 and MaxResultCount 10,
        // totalCount is 45 and the list holds rows 21 to 30.
        var linqResult = await AsyncExecuter.ToListAsync(linqQuery.Skip(input.SkipCount).Take(input.MaxResultCount));

        var dtos = new List<CpmRecordPlanDto>();

        foreach (var item in linqResult)
        {
            var dto = await MapToGetOutputDtoAsync(item.CpmRecordPlan);
            // The check item serial number is the plan's own Guid as text, and the order line
            // serial number is the order line's Sorting value.
            dto.CpmCheckItemSerialNumber = item.CpmRecordPlan.Id.ToString();
            dto.CpmOrderSerialNumber = item.CpmOrderSerialNumber;
            dto.CpmOrderDetailSerialNumber = item.CpmOrderDetail.Sorting;
            // Name is replaced with the joined component's product name, whatever the mapping set.
            dto.Name = item.CpmComponent.ProductName;
            dtos.Add(dto);
        }
        return new PagedResultDto<CpmRecordPlanDto>(
            totalCount,
            dtos
            );
    }

    /// <summary>
    /// Builds the plan query with the same four optional id filters, where WhereIf adds a filter
    /// only when its id has a value; it works on plans alone, without the order, order line and
    /// component joins.
    /// </summary>
    protected override async Task<IQueryable<CpmRecordPlan>> CreateFilteredQueryAsync(CpmRecordPlanPagedAndSortedResultRequestDto input)
    {
        var query = await base.CreateFilteredQueryAsync(input);
        return query
                .WhereIf(input.ProjectId.HasValue, x => x.ProjectId == input.ProjectId)
                .WhereIf(input.UnitProjectId.HasValue, x => x.UnitProjectId == input.UnitProjectId)
                .WhereIf(input.PartProjectId.HasValue, x => x.PartProjectId == input.PartProjectId)
                .WhereIf(input.OrderId.HasValue, x => x.OrderId == input.OrderId)
                    ;
    }
}
