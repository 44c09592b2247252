/*
 * Records that a component has gone into production on a pedestal. Creating a record first updates
 * the component's state, production time and pedestal, then copies the component's project, unit,
 * part and order links onto the record before the base CRUD service stores it. The single-record
 * output mapping adds names and codes by looking up five related entities. Lists can be fetched
 * unpaged for one project and unit, or paged with optional filters.
 */
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Records.Dtos;
using Zalvotia.Ics.ProjectManagement.Projects;
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Cpm.Records;
public class CpmRecordAppService : CrudAppService<CpmRecord, CpmRecordDto, Guid, CpmRecordPagedAndSortedResultRequestDto, CreateCpmRecordDto, UpdateCpmRecordDto>,
    ICpmRecordAppService
{
    /// <summary>
    /// Get and GetList share one read policy, while create, update and delete each need their own
    /// permission.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "Cpm.CpmRecord";
    protected override string GetListPolicyName { get; set; } = "Cpm.CpmRecord";
    protected override string CreatePolicyName { get; set; } = "Cpm.CpmRecord.Create";
    protected override string UpdatePolicyName { get; set; } = "Cpm.CpmRecord.Update";
    protected override string DeletePolicyName { get; set; } = "Cpm.CpmRecord.Delete";

    private readonly ICpmRecordRepository _repository;
    private readonly IProjectInfoRepository _projectInfoRepository;
    private readonly IUnitProjectRepository _unitProjectRepository;
    private readonly IPartProjectRepository _partProjectRepository;
    private readonly ICpmOrderRepository _orderRepository;
    private readonly ICpmOrderDetailRepository _orderDetailRepository;
    private readonly ICpmComponentRepository _cpmComponentRepository;

    public CpmRecordAppService(ICpmRecordRepository repository, IProjectInfoRepository projectInfoRepository, IUnitProjectRepository unitProjectRepository, IPartProjectRepository partProjectRepository, ICpmOrderRepository orderRepository, ICpmOrderDetailRepository orderDetailRepository, ICpmComponentRepository cpmComponentRepository) : base(repository)
    {
        _repository = repository;
        _projectInfoRepository = projectInfoRepository;
        _unitProjectRepository = unitProjectRepository;
        _partProjectRepository = partProjectRepository;
        _orderRepository = orderRepository;
        _orderDetailRepository = orderDetailRepository;
        _cpmComponentRepository = cpmComponentRepository;
    }

    public override async Task<CpmRecordDto> CreateAsync(CreateCpmRecordDto input)
    {
        // The true argument loads the component with its details; ABP's GetAsync throws
        // EntityNotFoundException if the id does not exist, so no record is created then.
        var component = await _cpmComponentRepository.GetAsync(input.CpmComponentId, true);
        component.CpmComponentState = CpmComponentState.OnProduction;
        component.ProduceTime = input.RecordTime;
        component.PedestalId = input.PedestalId;

        // The component is saved before the record is inserted, so the record's links below come
        // from the updated component.
        await _cpmComponentRepository.UpdateAsync(component);

        // These assignments overwrite whatever ids the caller sent, so a record's project, unit,
        // part and order links always match its component.
        input.ProjectId = component.ProjectId;
        input.UnitProjectId = component.UnitProjectId;
        input.PartProjectId = component.PartProjectId;
        input.OrderId = component.OrderId;
        input.DetailOrderId = component.OrderDetailId;
        return await base.CreateAsync(input);
    }

    public async Task<ListResultDto<CpmRecordDto>> GetAllListAsync(Guid projectId, Guid unitProjectId)
    {
        // This method is not one of the base CRUD operations, so it has to check the read policy
        // itself.
        await CheckGetListPolicyAsync();

        var queryable = await _repository.GetQueryableAsync();
        // Both ids must match, and no paging or sorting is applied, so every matching record is
        // returned.
        var query = queryable.Where(x => x.ProjectId == projectId && x.UnitProjectId == unitProjectId);
        var records = await AsyncExecuter.ToListAsync(query);
        return new ListResultDto<CpmRecordDto>(await MapToGetListOutputDtosAsync(records));
    }
    public override async Task<PagedResultDto<CpmRecordDto>> GetListAsync(CpmRecordPagedAndSortedResultRequestDto input)
    {
        // Filtering is added in CreateFilteredQueryAsync, which the base implementation calls.
        return await base.GetListAsync(input);
    }


    protected override async Task<CpmRecordDto> MapToGetOutputDtoAsync(CpmRecord entity)
    {

        // The base mapping fills the ids that the lookups below rely on.
        var dto = await base.MapToGetOutputDtoAsync(entity);

        // Cargar entidades relacionadas
        var projectInfo = await _projectInfoRepository.GetAsync(dto.ProjectId);
        // Each lookup throws if its row no longer exists, so one missing related entity makes the
        // whole read fail; this costs five queries per mapped record.
        var unitProject = await _unitProjectRepository.GetAsync(dto.UnitProjectId);
        var partProject = await _partProjectRepository.GetAsync(dto.PartProjectId);
        var order = await _orderRepository.GetAsync(dto.OrderId);
        var orderDetail = await _orderDetailRepository.GetAsync(dto.DetailOrderId);

        // Mapear los datos al DTO
        dto.ProjectName = projectInfo.Name;
        dto.UnitProjectName = unitProject.Name;
        dto.PartProjectName = partProject.Name;
        dto.OrderCode = order.Code;
        dto.DetailOrderCode = orderDetail.Code;
        return dto;


    }
    protected override async Task<IQueryable<CpmRecord>> CreateFilteredQueryAsync(CpmRecordPagedAndSortedResultRequestDto input)
    {
        // Each WhereIf adds its condition only when that filter has a value. For example, with
        // ProjectId set and OrderId null, results are limited to that project and any order.
        return (await base.CreateFilteredQueryAsync(input))
            .WhereIf(input.ProjectId.HasValue, x => x.ProjectId == input.ProjectId)
            .WhereIf(input.UnitProjectId.HasValue, x => x.UnitProjectId == input.UnitProjectId)
            .WhereIf(input.PartProjectId.HasValue, x => x.PartProjectId == input.PartProjectId)
            .WhereIf(input.OrderId.HasValue, x => x.OrderId == input.OrderId);
    }
}
