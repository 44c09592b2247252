/*
 * Provides CRUD operations for material consumption records on the ABP CrudAppService base, using
 * its own policy names. Paged lists can be narrowed by an agent substring and by an exact material
 * id. Each mapping to a single-record output DTO fills in the material's name, which it loads
 * through a second repository given to the constructor.
 */
using System;
using Zalvotia.Ics.Cpm.Materials.Dtos;
using System.Threading.Tasks;
using System.Linq;
using Volo.Abp.Application.Services;

namespace Zalvotia.Ics.Cpm.Materials;

public class CpmMaterialConsumeRecordAppService : CrudAppService<
    CpmMaterialConsumeRecord,
    CpmMaterialConsumeRecordDto,
    Guid,
    CpmMaterialConsumeRecordPagedAndSortedResultRequestDto,
    CreateCpmMaterialConsumeRecordDto,
    UpdateCpmMaterialConsumeRecordDto>, ICpmMaterialConsumeRecordAppService
{
    private readonly ICpmMaterialConsumeRecordRepository _repository;
    /// <summary>
    /// Used only to look up the material name while mapping a record to its output DTO.
    /// </summary>
    private readonly ICpmMaterialRepository _materialRepository;

    protected override string GetPolicyName { get; set; } = "Cpm.CpmMaterialConsumeRecord";
    protected override string GetListPolicyName { get; set; } = "Cpm.CpmMaterialConsumeRecord";
    protected override string CreatePolicyName { get; set; } = "Cpm.CpmMaterialConsumeRecord.Create";
    protected override string UpdatePolicyName { get; set; } = "Cpm.CpmMaterialConsumeRecord.Update";
    protected override string DeletePolicyName { get; set; } = "Cpm.CpmMaterialConsumeRecord.Delete";

    public CpmMaterialConsumeRecordAppService(
        ICpmMaterialConsumeRecordRepository repository,
        ICpmMaterialRepository materialRepository)
        : base(repository)
    {
        _repository = repository;
        _materialRepository = materialRepository;
    }

    protected override async Task<IQueryable<CpmMaterialConsumeRecord>> CreateFilteredQueryAsync(CpmMaterialConsumeRecordPagedAndSortedResultRequestDto input)
    {
        var query = await base.CreateFilteredQueryAsync(input);
        
        // The agent filter matches a substring, while the material filter matches the id exactly.
        // Each filter applies only when its input is present.
        return query
            .WhereIf(!input.Agent.IsNullOrWhiteSpace(), x => x.Agent.Contains(input.Agent))
            .WhereIf(input.MaterialId.HasValue, x => x.MaterialId == input.MaterialId);
    }

    protected override async Task<CpmMaterialConsumeRecordDto> MapToGetOutputDtoAsync(CpmMaterialConsumeRecord entity)
    {
        var dto = await base.MapToGetOutputDtoAsync(entity);
        // This costs one extra repository read for each mapped record. ABP's GetAsync throws
        // EntityNotFoundException when no material has that id, so the mapping fails instead of
        // leaving the name empty.
        var material = await _materialRepository.GetAsync(dto.MaterialId);
        dto.MaterialName = material.Name;
        return dto;
    }
}
