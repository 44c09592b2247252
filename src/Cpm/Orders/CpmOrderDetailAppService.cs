/*
 * Serves permission-checked create, read, update, delete and list operations on order detail
 * records through ABP's generic CRUD service, and adds order-aware behavior. Single-record output
 * is filled in with the parent order's code by a second repository lookup, and paged lists can be
 * narrowed to one order. Extra endpoints insert a detail with an immediate save, return all
 * details of an optional order sorted by creation time, and list distinct detail codes across one
 * project and unit project.
 */
using Zalvotia.Ics.Cpm.Orders.Dtos;
using System.Linq;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.ObjectMapping;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace Zalvotia.Ics.Cpm.Orders
{
    public class CpmOrderDetailAppService : CrudAppService<
        CpmOrderDetail,
        CpmOrderDetailDto,
        Guid,
        CpmOrderDetailPagedAndSortedResultRequestDto,
        CreateCpmOrderDetailDto,
        UpdateCpmOrderDetailDto>
        , ICpmOrderDetailAppService
    {
        private readonly ICpmOrderDetailRepository _repository;
        private readonly ICpmOrderRepository _orderRepository;
        /// <summary>
        /// Get and GetList share one policy name, while create, update and delete each check their
        /// own.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "Cpm.CpmOrderDetail";
        protected override string GetListPolicyName { get; set; } = "Cpm.CpmOrderDetail";
        protected override string CreatePolicyName { get; set; } = "Cpm.CpmOrderDetail.Create";
        protected override string UpdatePolicyName { get; set; } = "Cpm.CpmOrderDetail.Update";
        protected override string DeletePolicyName { get; set; } = "Cpm.CpmOrderDetail.Delete";

        public CpmOrderDetailAppService(
            ICpmOrderDetailRepository repository,
            ICpmOrderRepository orderRepository) : base(repository)
        {
            _repository = repository;
            _orderRepository = orderRepository;
        }

        protected override async Task<CpmOrderDetailDto> MapToGetOutputDtoAsync(CpmOrderDetail entity)
        {
            var result = await base.MapToGetOutputDtoAsync(entity);
            // Each mapped detail costs one more order query.
            var order = await _orderRepository.GetAsync(result.OrderId);
            result.OrderCode = order.Code;
            return result;
        }

        protected override async Task<IQueryable<CpmOrderDetail>> CreateFilteredQueryAsync(CpmOrderDetailPagedAndSortedResultRequestDto input)
        {
            // WhereIf adds the order filter only when OrderId has a value, so a null OrderId
            // leaves the base query unfiltered by order.
            return (await base.CreateFilteredQueryAsync(input))
                .WhereIf(input.OrderId.HasValue, x => x.OrderId == input.OrderId);
        }

        /// <summary>
        /// Returns true instead of the created DTO; autoSave true flushes the insert before
        /// returning.
        /// </summary>
        public async Task<bool> ImportCreateAndCreateComponents(CreateCpmOrderDetailDto input)
        {
            await CheckCreatePolicyAsync();

            var entity = await MapToEntityAsync(input);
            TryToSetTenantId(entity);
            await _repository.InsertAsync(entity, true);
            return true;
        }

        public async Task<ListResultDto<CpmOrderDetailDto>> GetAllListAsync(Guid? orderId)
        {
            await CheckGetListPolicyAsync();

            var queryable = await _repository.GetQueryableAsync();
            // A null orderId returns every detail, unpaged.
            var query = queryable.WhereIf(orderId.HasValue, x => x.OrderId == orderId);

            var entities = await AsyncExecuter.ToListAsync(query);

            var dto = await MapToGetListOutputDtosAsync(entities);

            // Sorting happens in memory, after all matching rows are loaded and mapped.
            return new ListResultDto<CpmOrderDetailDto>(dto.OrderBy(x => x.CreationTime).ToList());
        }

        public async Task<List<string>> GetCodeListAsync(Guid projectId, Guid unitProjectId)
        {
            await CheckGetListPolicyAsync();

            var orders = (await _orderRepository.GetQueryableAsync())
                .Where(x => x.ProjectId == projectId && x.UnitProjectId == unitProjectId);
            // The join keeps only details whose order matches both ids.
            var queryCode = from m in orders
                            join d in await _repository.GetQueryableAsync() on m.Id equals d.OrderId
                            select new { d.Code };
            // Grouping on code yields each code once, so detail codes A, A, B return A and B.
            var groupedCode = queryCode.GroupBy(x => x.Code);
            var arr = groupedCode.Select(x => x.Key);
            return await AsyncExecuter.ToListAsync(arr);
        }
    }
}
