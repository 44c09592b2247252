/*
 * Serves create, read, update, delete and paged listing of material receipt records through the
 * ABP CRUD base class. Each operation is gated by a permission name, and listing is narrowed by
 * optional agent and material filters. Single-record output is filled with the related material's
 * name.
 */
using Zalvotia.Ics.Cpm.Materials.Dtos;
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Cpm.Materials
{
    public class CpmMaterialRecordAppService :
        CrudAppService<
            CpmMaterialRecord,
            CpmMaterialRecordDto,
            Guid,
            CpmMaterialRecordPagedAndSortedResultRequestDto,
            CreateCpmMaterialRecordDto,
            UpdateCpmMaterialRecordDto>,
        ICpmMaterialRecordAppService
    {
        /// <summary>
        /// Reading one record and listing share the same permission; create, update and delete each
        /// need their own.
        /// </summary>
        protected override string GetPolicyName { get; set; }
         = "Cpm.CpmMaterialRecord";
        protected override string GetListPolicyName { get; set; }
         = "Cpm.CpmMaterialRecord";
        protected override string CreatePolicyName { get; set; }
         = "Cpm.CpmMaterialRecord.Create";
        protected override string UpdatePolicyName { get; set; }
         = "Cpm.CpmMaterialRecord.Update";
        protected override string DeletePolicyName { get; set; }
         = "Cpm.CpmMaterialRecord.Delete";
        private readonly ICpmMaterialRecordRepository _repository;
        private readonly ICpmMaterialRepository _materialRepository;
        public CpmMaterialRecordAppService(
            ICpmMaterialRecordRepository repository,
            ICpmMaterialRepository materialRepository)
            : base(repository)
        {
            _repository = repository;
            _materialRepository = materialRepository;
        }
        protected override async Task<IQueryable<CpmMaterialRecord>> CreateFilteredQueryAsync(CpmMaterialRecordPagedAndSortedResultRequestDto input)
        {
            var queryable = await base.CreateFilteredQueryAsync(input);

            // WhereIf adds a condition only when its flag is true, so an empty or whitespace agent
            // and a missing material id leave the list unfiltered. The agent match is a substring
            // test, so agent "ab" also matches "xaby".
            return queryable
                .WhereIf(!input.Agent.IsNullOrWhiteSpace(),x=>x.Agent.Contains(input.Agent))
                .WhereIf(input.MaterialId.HasValue,x=>x.MaterialId== input.MaterialId);
        }
        protected override async Task<CpmMaterialRecordDto> MapToGetOutputDtoAsync(CpmMaterialRecord entity)
        {
            var dto = await base.MapToGetOutputDtoAsync(entity);

            // Fills MaterialName from the material that the dto's MaterialId points to, at the
            // cost of one extra repository read per mapped record.
            var material = await _materialRepository.GetAsync(dto.MaterialId);
            dto.MaterialName=material.Name;

            return dto;
        }
    }
}
