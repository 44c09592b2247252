/*
 * Provides the create, read, update, delete and list operations for materials on top of the ABP
 * CrudAppService base, which does the repository access, the mapping to DTOs and the permission
 * checks. Each operation is guarded by one of the policy names declared below. Paged list requests
 * are narrowed by optional substring filters on name, code and model. GetAllListAsync reads
 * straight from the same repository.
 */
using System;
using Zalvotia.Ics.Cpm.Materials.Dtos;
using System.Threading.Tasks;
using System.Linq;
using Volo.Abp.Application.Services;
using Volo.Abp.Application.Dtos;

namespace Zalvotia.Ics.Cpm.Materials;

public class CpmMaterialAppService : CrudAppService<
    CpmMaterial,
    CpmMaterialDto,
    Guid,
    CpmMaterialPagedAndSortedResultRequestDto,
    CreateCpmMaterialDto,
    UpdateCpmMaterialDto>, ICpmMaterialAppService
{
    private readonly ICpmMaterialRepository _repository;

    /// <summary>
    /// Single and list reads share one policy, while create, update and delete each need their own.
    /// </summary>
    protected override string GetPolicyName { get; set; } = "Cpm.CpmMaterial";
    protected override string GetListPolicyName { get; set; } = "Cpm.CpmMaterial";
    protected override string CreatePolicyName { get; set; } = "Cpm.CpmMaterial.Create";
    protected override string UpdatePolicyName { get; set; } = "Cpm.CpmMaterial.Update";
    protected override string DeletePolicyName { get; set; } = "Cpm.CpmMaterial.Delete";

    public CpmMaterialAppService(ICpmMaterialRepository repository)
        : base(repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Each filter is added only when its input is not blank, and the filters combine with AND. For
    /// example, Name "bolt" with Code "A1" keeps only materials whose name contains "bolt" and
    /// whose code contains "A1".
    /// </summary>
    protected override async Task<IQueryable<CpmMaterial>> CreateFilteredQueryAsync(CpmMaterialPagedAndSortedResultRequestDto input)
    {
        var query = await base.CreateFilteredQueryAsync(input);
        
        return query
            .WhereIf(!input.Name.IsNullOrWhiteSpace(), x => x.Name.Contains(input.Name))
            .WhereIf(!input.Code.IsNullOrWhiteSpace(), x => x.Code.Contains(input.Code))
            .WhereIf(!input.Model.IsNullOrWhiteSpace(), x => x.Model.Contains(input.Model));
    }

    /// <summary>
    /// Returns every material without paging, sorting or the name, code and model filters, under
    /// the list permission.
    /// </summary>
    public async Task<ListResultDto<CpmMaterialDto>> GetAllListAsync()
    {
        // The permission check runs before the repository read, so a caller without the list
        // permission is stopped before any query.
        await CheckGetListPolicyAsync();
        var materials = await _repository.GetListAsync();
        return new ListResultDto<CpmMaterialDto>(
            await MapToGetListOutputDtosAsync(materials)
        );
    }
}
