/*
 * Exposes create, read, update, delete and paged listing of godown entry detail records through
 * the ABP CrudAppService base. Each operation is guarded by its own permission name, and list
 * queries can be narrowed by bill and component.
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
    public class CpmGodownEntryDetailAppService : CrudAppService<CpmGodownEntryDetail, CpmGodownEntryDetailDto, Guid, CpmGodownEntryDetailGetListInput, CreateUpdateCpmGodownEntryDetailDto, CreateUpdateCpmGodownEntryDetailDto>, ICpmGodownEntryDetailAppService
    {
        private readonly ICpmGodownEntryDetailRepository _repository;
        /// <summary>
        /// Get and list share one permission name, while create, update and delete each need their
        /// own child permission.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "Cpm.CpmGodownEntryDetail";
        protected override string GetListPolicyName { get; set; } = "Cpm.CpmGodownEntryDetail";
        protected override string CreatePolicyName { get; set; } = "Cpm.CpmGodownEntryDetail.Create";
        protected override string UpdatePolicyName { get; set; } = "Cpm.CpmGodownEntryDetail.Update";
        protected override string DeletePolicyName { get; set; } = "Cpm.CpmGodownEntryDetail.Delete";

        public CpmGodownEntryDetailAppService(ICpmGodownEntryDetailRepository repository) : base(repository)
        {
            _repository = repository;
        }

        protected override async Task<IQueryable<CpmGodownEntryDetail>> CreateFilteredQueryAsync(CpmGodownEntryDetailGetListInput input)
        {
            // Each WhereIf adds its predicate only when that id has a value, so two given ids must
            // both match, and an input with neither returns the base query unfiltered.
            return (await base.CreateFilteredQueryAsync(input))
                .WhereIf(input.BillId.HasValue, x => x.BillId == input.BillId)
                .WhereIf(input.CpmComponentId.HasValue, x => x.CpmComponentId == input.CpmComponentId);
        }
    }
}
