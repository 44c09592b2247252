/*
 * Exposes create, read, update, delete and paged listing of CpmOrder through ABP's CrudAppService,
 * with each action guarded by the permission names set below. Reading a single order adds the
 * names of its project, unit project and part project, each fetched by id from its own repository.
 * The paged list can be narrowed by optional ids and a code substring. Two extra methods return
 * every matching order, unpaged, sorted by project id in memory.
 */
using Zalvotia.Ics.Cpm.Orders.Dtos;
using Zalvotia.Ics.ProjectManagement.Projects;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using System.Linq.Dynamic.Core;

namespace Zalvotia.Ics.Cpm.Orders;

public class CpmOrderAppService :
    CrudAppService<
        CpmOrder, //The CpmOrder entity
        CpmOrderDto, //Used to show CpmOrders
        Guid, //Primary key of the CpmOrder entity
        CpmOrderPagedAndSortedResultRequestDto, //Used for paging/sorting
        CreateCpmOrderDto, //Used to create a CpmOrder
        UpdateCpmOrderDto>, ICpmOrderAppService //Used to update a CpmOrder
{
    private readonly ICpmOrderRepository _repository;
    private readonly IProjectInfoRepository _projectInfoRepository;
    private readonly IUnitProjectRepository _unitProjectRepository;
    private readonly IPartProjectRepository _partProjectRepository;

    #region Policy
    /// <summary>
    /// Get and GetList share one permission, while create, update and delete each need their own
    /// child permission.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "Cpm.CpmOrder";
    protected override string GetListPolicyName { get; set; } = "Cpm.CpmOrder";
    protected override string CreatePolicyName { get; set; } = "Cpm.CpmOrder.Create";
    protected override string UpdatePolicyName { get; set; } = "Cpm.CpmOrder.Update";
    protected override string DeletePolicyName { get; set; } = "Cpm.CpmOrder.Delete";
    #endregion
    public CpmOrderAppService(
        ICpmOrderRepository repository,
        IProjectInfoRepository projectInfoRepository,
        IUnitProjectRepository unitProjectRepository,
        IPartProjectRepository partProjectRepository
        )
        : base(repository)
    {
        _repository = repository;
        _projectInfoRepository = projectInfoRepository;
        _unitProjectRepository = unitProjectRepository;
        _partProjectRepository = partProjectRepository;
    }

    /// <summary>
    /// Makes three extra repository calls per order. ABP's GetAsync throws when an id is not found,
    /// so a dangling project, unit project or part project id makes the whole read fail instead of
    /// leaving a name empty.
    /// </summary>
    protected override async Task<CpmOrderDto> MapToGetOutputDtoAsync(CpmOrder entity)
    {
        var output = await base.MapToGetOutputDtoAsync(entity);
        var projectInfo = await _projectInfoRepository.GetAsync(output.ProjectId);
        var unitProject = await _unitProjectRepository.GetAsync(output.UnitProjectId);
        var partProject = await _partProjectRepository.GetAsync(output.PartProjectId);

        output.ProjectName = projectInfo.Name;
        output.UnitProjectName = unitProject.Name;
        output.PartProjectName = partProject.Name;
        return output;
    }

    /// <summary>
    /// Each WhereIf adds its predicate only when that input is set. For example, a ProjectId with
    /// Code "A1" keeps that project's orders whose code contains "A1". A blank or whitespace Code
    /// is ignored, and all-empty input leaves the base query unchanged.
    /// </summary>
    protected override async Task<IQueryable<CpmOrder>> CreateFilteredQueryAsync(CpmOrderPagedAndSortedResultRequestDto input)
    {
        return (await base.CreateFilteredQueryAsync(input))
            .WhereIf(input.ProjectId.HasValue, x => x.ProjectId == input.ProjectId)
            .WhereIf(input.UnitProjectId.HasValue, x => x.UnitProjectId == input.UnitProjectId)
            .WhereIf(input.PartProjectId.HasValue, x => x.PartProjectId == input.PartProjectId)
            .WhereIf(!string.IsNullOrWhiteSpace(input.Code), x => x.Code.Contains(input.Code));
    }

    /// <summary>
    /// This custom method is outside the base CRUD checks, so it checks the list permission itself.
    /// A null partProjectId returns every order with no paging.
    /// </summary>
    public async Task<ListResultDto<CpmOrderDto>> GetAllListAsync(Guid? partProjectId)
    {
        await CheckGetListPolicyAsync();
        var queryable = await _repository.GetQueryableAsync();
        var entities = await _repository.AsyncExecuter.ToListAsync(
            queryable.WhereIf(partProjectId.HasValue, x => x.PartProjectId == partProjectId)
            );
        var mapper = await MapToGetListOutputDtosAsync(entities);
        // Sorting runs on the mapped list in memory, by Guid order of ProjectId.
        return new ListResultDto<CpmOrderDto>(mapper.OrderBy(x => x.ProjectId).ToList());
    }

    /// <summary>
    /// Works like GetAllListAsync, but filters on any of three optional ids and has no code filter.
    /// </summary>
    public async Task<ListResultDto<CpmOrderDto>> GetAllListFilterAsync(GetAllListFilterDto input)
    {
        await CheckGetListPolicyAsync();
        var queryable = await _repository.GetQueryableAsync();
        var entities = await _repository.AsyncExecuter.ToListAsync(
            queryable
                .WhereIf(input.ProjectId.HasValue, x => x.ProjectId == input.ProjectId)
                .WhereIf(input.UnitProjectId.HasValue, x => x.UnitProjectId == input.UnitProjectId)
                .WhereIf(input.PartProjectId.HasValue, x => x.PartProjectId == input.PartProjectId)
            );
        var mapper = await MapToGetListOutputDtosAsync(entities);
        return new ListResultDto<CpmOrderDto>(mapper.OrderBy(x => x.ProjectId).ToList());
    }
}
