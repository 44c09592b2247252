/*
 * Application service for drop-barge detail rows, each linking a bill to a record. It inherits
 * CRUD behaviour from the framework base class. List queries are narrowed to one bill. Each
 * single-item output is enriched with the bill code and the order detail code. A separate query
 * returns the records in the bill's project and unit project that no detail row references yet.
 */
using Zalvotia.Ics.Cpm.DropBarges.Dtos;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Records;
using Zalvotia.Ics.Cpm.Records.Dtos;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Cpm.DropBarges
{
    /// <summary>
    /// DropBargeDetail应用服务实现
    /// </summary>
    public class CpmDropBargeDetailAppService : CrudAppService<
        CpmDropBargeDetail,
        CpmDropBargeDetailDto,
        Guid,
        CpmDropBargeDetailPagedAndSortedResultRequestDto,
        CreateCpmDropBargeDetailDto,
        UpdateCpmDropBargeDetailDto>, ICpmDropBargeDetailAppService
    {
        /// <summary>
        /// Get and list share one permission, while create, update and delete each need their own
        /// sub-permission.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "Cpm.CpmDropBargeDetail";
        protected override string GetListPolicyName { get; set; } = "Cpm.CpmDropBargeDetail";
        protected override string CreatePolicyName { get; set; } = "Cpm.CpmDropBargeDetail.Create";
        protected override string UpdatePolicyName { get; set; } = "Cpm.CpmDropBargeDetail.Update";
        protected override string DeletePolicyName { get; set; } = "Cpm.CpmDropBargeDetail.Delete";
        /// <summary>
        /// This is the same instance passed to the base constructor. It is used for the detail
        /// subquery and to execute the record query.
        /// </summary>
        private readonly ICpmDropBargeDetailRepository _repository;
        private readonly ICpmDropBargeBillRepository _dropBargeBillRepository;
        private readonly ICpmRecordRepository _recordRepository;
        private readonly ICpmOrderDetailRepository _orderDetailRepository;

        public CpmDropBargeDetailAppService(
            ICpmDropBargeDetailRepository repository,
            ICpmDropBargeBillRepository dropBargeBillRepository,
            ICpmRecordRepository recordRepository,
            ICpmOrderDetailRepository orderDetailRepository)
            : base(repository)
        {
            _repository = repository;
            _dropBargeBillRepository = dropBargeBillRepository;
            _recordRepository = recordRepository;
            _orderDetailRepository = orderDetailRepository;
        }


        protected override async Task<CpmDropBargeDetailDto> MapToGetOutputDtoAsync(CpmDropBargeDetail entity)
        {
            var dto = await base.MapToGetOutputDtoAsync(entity);
            // The Guid casts throw if BillId or RecordId is null. The order detail is reached
            // through the record's DetailOrderId, so each mapped entity costs three lookups that
            // throw if any row is missing.
            var bill = await _dropBargeBillRepository.GetAsync((Guid)dto.BillId);
            var record = await _recordRepository.GetAsync((Guid)dto.RecordId);
            var orderDetail = await _orderDetailRepository.GetAsync(record.DetailOrderId);
            dto.BillCode = bill.Code;
            dto.ComponentTypeCode = orderDetail.Code;
            return dto;
        }

        protected override async Task<IQueryable<CpmDropBargeDetail>> CreateFilteredQueryAsync(CpmDropBargeDetailPagedAndSortedResultRequestDto input)
        {

            // The list endpoint only ever returns details belonging to the requested bill.
            return (await base.CreateFilteredQueryAsync(input)).Where(x => x.BillId == input.BillId);
        }

        /// <summary>
        /// 获取所有没有选择的RecordList
        /// </summary>
        /// <param name="billId"></param>
        /// <returns></returns>
        public async Task<ListResultDto<CpmRecordDto>> GetUnSelectRecordListAsync(Guid billId)
        {
            // This custom method is outside the base CRUD checks, so it must ask for the list
            // permission itself.
            await CheckGetListPolicyAsync();
            //获取ProjectId和UnitProjectId
            var bill = await _dropBargeBillRepository.GetAsync(billId);
            var detailQuery = await _repository.GetQueryableAsync();
            // The detail subquery is not filtered by bill, so a record used by a detail in any
            // bill is excluded. The query stays composed and runs as one database query.
            var query = (await _recordRepository.GetQueryableAsync())
                //单个工程下的
                .Where(R => R.ProjectId == bill.ProjectId)
                //单个合同下的
                .Where(R => R.UnitProjectId == bill.UnitProjectId)
                //未被选择
                .Where(R => !detailQuery.Select(D => D.RecordId).Contains(R.Id));
            var recordList = await _repository.AsyncExecuter.ToListAsync(query);

            // An empty list is returned when every matching record is already selected.
            return new ListResultDto<CpmRecordDto>(ObjectMapper.Map<List<CpmRecord>, List<CpmRecordDto>>(recordList));
        }
    }
}
