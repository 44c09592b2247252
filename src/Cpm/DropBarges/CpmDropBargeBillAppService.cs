/*
 * A CRUD application service for drop-barge bills that guards reads and writes with permission
 * policies. On create, it takes the bill's project, unit project, order and order detail from the
 * referenced component and switches that component to outgoing transport. Outputs built through
 * MapToGetOutputDtoAsync also get project and unit project names. Listing filters bills and passes
 * them to the repository for sorting and paging. It then copies component and order detail values
 * onto each bill before mapping it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalvotia.Ics.Cpm.DropBarges.Dtos;
using Zalvotia.Ics.Cpm.InventoryManagement;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.ProjectManagement.Projects;
using Microsoft.AspNetCore.Authorization;
using System.Linq.Dynamic.Core;
using Microsoft.Extensions.Logging;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;


namespace Zalvotia.Ics.Cpm.DropBarges;

public class CpmDropBargeBillAppService : CrudAppService<CpmDropBargeBill,
    //The CpmDropBargeBill entity
    CpmDropBargeBillDto,
    //Used to show Cpm-DropBarge-Bills
    Guid,
    //Primary key of the Cpm-DropBarge-Bill entity
    CpmDropBargeBillPagedAndSortedResultRequestDto,
    //Used for paging/sorting
    CreateCpmDropBargeBillDto,
    //Used to create a new Cpm-DropBarge-Bill
    UpdateCpmDropBargeBillDto>, //Used to update a Cpm-DropBarge-Bill
    ICpmDropBargeBillAppService
{
    // --- Policies ---
    
    protected override string GetPolicyName { get; set; } = "Cpm.CpmDropBargeBill"; 
    protected override string GetListPolicyName { get; set; } = "Cpm.CpmDropBargeBill";
    /// <summary>
    /// Get and GetList share one read policy, while create, update and delete each need their own.
    /// </summary>
    protected override string CreatePolicyName { get; set; } = "Cpm.CpmDropBargeBill.Create"; 
    protected override string UpdatePolicyName { get; set; } = "Cpm.CpmDropBargeBill.Update";
    protected override string DeletePolicyName { get; set; } = "Cpm.CpmDropBargeBill.Delete";
    
    private readonly ICpmDropBargeBillRepository _repository;
    private readonly IProjectInfoRepository _projectInfoRepository;
    private readonly IUnitProjectRepository _unitProjectRepository;
    private readonly ICpmComponentRepository  _cpmComponentRepository;
    private readonly ICpmOrderDetailRepository _orderDetailRepository;

    public CpmDropBargeBillAppService(ICpmDropBargeBillRepository repository, IProjectInfoRepository projectInfoRepository, IUnitProjectRepository unitProjectRepository, ICpmOrderDetailRepository orderDetailRepository,ICpmComponentRepository cpmComponentRepository) : base(repository)
    {
        _repository = repository;
        _projectInfoRepository = projectInfoRepository;
        _unitProjectRepository = unitProjectRepository;
        _orderDetailRepository = orderDetailRepository;
        _cpmComponentRepository = cpmComponentRepository;
    }

    /// <summary>
    /// The component is loaded first, so an unknown CpmComponentId fails before the bill is
    /// created.
    /// </summary>
    public override async Task<CpmDropBargeBillDto> CreateAsync(CreateCpmDropBargeBillDto input)
    {
        var component = await _cpmComponentRepository.GetAsync(input.CpmComponentId);
        component.CpmComponentState = CpmComponentState.OutgoingTransport;
        component.DropBargesTime = input.RecordTime;
        await _cpmComponentRepository.UpdateAsync(component);
        // Caller-supplied ProjectId, UnitProjectId, OrderId and DetailOrderId are overwritten, so
        // these links always come from the component.
        input.ProjectId= component.ProjectId;
        input.UnitProjectId = component.UnitProjectId;
        // The bill code is generated here from the current tenant name, and any input value is
        // replaced.
        input.Code = UniqueData.Gener(CurrentTenant.Name, 4);
        input.OrderId = component.OrderId;
        input.DetailOrderId = component.OrderDetailId;
        return await base.CreateAsync(input);
    }

    protected override async Task<CpmDropBargeBillDto> MapToGetOutputDtoAsync(
        CpmDropBargeBill entity)
    {
        var dto = await base.MapToGetOutputDtoAsync(entity);

        // Each mapped bill costs two repository lookups, so a page of 10 bills issues 20. Both ids
        // must exist for the lookups to succeed.
        var projectInfo = await _projectInfoRepository.GetAsync(dto.ProjectId);
        var unitProject = await _unitProjectRepository.GetAsync(dto.UnitProjectId);
        dto.ProjectName = projectInfo.Name;
        dto.UnitProjectName = unitProject.Name;

        return dto;
    }

    protected override async Task<IQueryable<CpmDropBargeBill>> CreateFilteredQueryAsync(CpmDropBargeBillPagedAndSortedResultRequestDto input)
    {
        // Each filter applies only when its id has a value; a null id leaves that field
        // unrestricted. Given filters combine, so ProjectId and OrderId together match bills
        // having both.
        return (await base.CreateFilteredQueryAsync(input))
            .WhereIf(input.ProjectId.HasValue, x => x.ProjectId == input.ProjectId)
            .WhereIf(input.UnitProjectId.HasValue, x => x.UnitProjectId == input.UnitProjectId)
            .WhereIf(input.OrderId.HasValue, x => x.OrderId == input.OrderId);
    }
    
    /// <summary>
    /// The bills of CreateFilteredQueryAsync (the ProjectId, UnitProjectId and OrderId filters)
    /// reach the repository with the sorting and paging.
    /// </summary>
    public override async Task<PagedResultDto<CpmDropBargeBillDto>> GetListAsync(CpmDropBargeBillPagedAndSortedResultRequestDto input)
    {
        await CheckGetListPolicyAsync();
        var bills = await CreateFilteredQueryAsync(input);
        // Each returned tuple holds the bill, a collection whose count becomes
        // DetailOrderQuantity, and an object that supplies the component code and type.
        var query = await _repository.GetDropBargeBillsWithDetailsPaginatedAsync(input.Sorting, input.SkipCount, input.MaxResultCount, bills);
        
        // The total counts every filtered bill, not the page, so it stays the same whatever the
        // paging input.
        var totalCount = await AsyncExecuter.CountAsync(bills);
        
        var dto= new List<CpmDropBargeBillDto>();
        foreach (var v in query)
        {
            // The values are set on the entity before mapping so they carry into the DTO. For
            // example, an Item2 with 3 elements gives DetailOrderQuantity 3.
            v.Item1.CpmComponentCode = v.Item3.Code;
            v.Item1.ComponentTypeId =  v.Item3.ComponentTypeId;
            v.Item1.DetailOrderQuantity = v.Item2.Count;
            dto.Add(await MapToGetOutputDtoAsync(v.Item1));
        }
        
        // totalCount covers every filtered bill, while the list holds only the current page.
        return new PagedResultDto<CpmDropBargeBillDto>(totalCount, dto);
    }
}
