/*
 * Serves component type records through the ABP CRUD base, with separate create and update input
 * types and a permission name for each operation. Paged list queries can be narrowed by substring
 * matches on text and code. An extra method returns the full set without paging.
 */
using Zalvotia.Ics.Cpm.InventoryManagement.Dtos;
using Volo.Abp.Application.Services;

using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;

namespace Zalvotia.Ics.Cpm.InventoryManagement
{
    public class CpmNewComponentTypeAppService : CrudAppService<CpmNewComponentType, CpmNewComponentTypeDto, Guid, CpmNewComponentTypeGetListInput, CreateCpmNewComponentTypeDto, UpdateCpmNewComponentTypeDto>, ICpmNewComponentTypeAppService
    {
        private readonly ICpmNewComponentTypeRepository _repository;
        protected override string GetPolicyName { get; set; } = "Cpm.CpmNewComponentType";
        protected override string GetListPolicyName { get; set; } = "Cpm.CpmNewComponentType";
        protected override string CreatePolicyName { get; set; } = "Cpm.CpmNewComponentType.Create";
        protected override string UpdatePolicyName { get; set; } = "Cpm.CpmNewComponentType.Update";
        protected override string DeletePolicyName { get; set; } = "Cpm.CpmNewComponentType.Delete";

        public CpmNewComponentTypeAppService(ICpmNewComponentTypeRepository repository) : base(repository)
        {
            _repository = repository;
        }

        protected override async Task<IQueryable<CpmNewComponentType>> CreateFilteredQueryAsync(CpmNewComponentTypeGetListInput input)
        {
            // A blank or whitespace-only Text or Code skips its filter; otherwise Contains keeps
            // rows whose field includes the input as a substring, so Code "AB" matches "XAB1".
            // When both are given, both must match.
            return (await base.CreateFilteredQueryAsync(input))
                .WhereIf(!input.Text.IsNullOrWhiteSpace(), x => x.Text.Contains(input.Text))
                .WhereIf(!input.Code.IsNullOrWhiteSpace(), x => x.Code.Contains(input.Code));
        }

        /// <summary>
        /// Returns every component type at once, with no paging, sorting or text and code
        /// filtering, under the list permission.
        /// </summary>
        public async Task<ListResultDto<CpmNewComponentTypeDto>> GetAllListAsync()
        {
            // The list permission is checked first, so a caller without it fails before any
            // repository query runs.
            await CheckGetListPolicyAsync();
            var result = await _repository.GetListAsync();
            return new ListResultDto<CpmNewComponentTypeDto>(await MapToGetListOutputDtosAsync(result));
        }
    }
}
