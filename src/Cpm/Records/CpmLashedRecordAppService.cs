/*
 * Exposes lashed records through ABP's generic CRUD service, adding per-operation permission
 * names, list filtering and name lookups. The base class drives each request and calls the
 * overrides below: list queries pass through the filter, and single-record output is built from
 * the mapped DTO plus data read through the linked CPM record.
 */
using System;
using System.Linq.Dynamic.Core;
using Volo.Abp.Application.Services;
using Zalvotia.Ics.Cpm.Records.Dtos;
using Microsoft.Extensions.Logging;
using Volo.Abp.EventBus.Distributed;
using Zalvotia.Ics.Cpm;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using System.Linq;
using Zalvotia.Ics.ProjectManagement.Projects;
using Zalvotia.Ics.Cpm.Records;

namespace Zalvotia.Ics.Cpm.Records
{
    public class CpmLashedRecordAppService : CrudAppService<CpmLashedRecord, CpmLashedRecordDto, Guid, CpmLashedRecordPagedAndSortedResultRequestDto, CreateCpmLashedRecordDto, UpdateCpmLashedRecordDto>, ICpmLashedRecordAppService
    {
        private readonly ICpmLashedRecordRepository _repository;

        private readonly IProjectInfoRepository _projectInfoRepository;

        private readonly IUnitProjectRepository _unitProjectRepository;

        private readonly IPartProjectRepository _partProjectRepository;

        private readonly ICpmRecordRepository _recordRepository;

        /// <summary>
        /// Reading one record and reading the list share a single permission, while create, update
        /// and delete each require their own suffixed one.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "Cpm.CpmLashedRecord";

        protected override string GetListPolicyName { get; set; } = "Cpm.CpmLashedRecord";

        protected override string CreatePolicyName { get; set; } = "Cpm.CpmLashedRecord.Create";

        protected override string UpdatePolicyName { get; set; } = "Cpm.CpmLashedRecord.Update";

        protected override string DeletePolicyName { get; set; } = "Cpm.CpmLashedRecord.Delete";

        public CpmLashedRecordAppService(
            ICpmLashedRecordRepository repository,
            IProjectInfoRepository projectInfoRepository,
            IUnitProjectRepository unitProjectRepository,
            IPartProjectRepository partProjectRepository,

            ICpmRecordRepository recordRepository) : base(repository)
        {
            _repository = repository;

            _projectInfoRepository = projectInfoRepository;
            _unitProjectRepository = unitProjectRepository;
            _partProjectRepository = partProjectRepository;

            _recordRepository = recordRepository;
        }

        /// <summary>
        /// Each condition applies only when its input is given. State must match exactly, while
        /// Inspector matches as a substring. For example, a null State with Inspector "Li" keeps
        /// every state whose inspector contains "Li".
        /// </summary>
        protected override async Task<IQueryable<CpmLashedRecord>> CreateFilteredQueryAsync(CpmLashedRecordPagedAndSortedResultRequestDto input)
        {
            return (await base.CreateFilteredQueryAsync(input))
                    .WhereIf(input.State.HasValue, x => x.State == input.State)
                    .WhereIf(!input.Inspector.IsNullOrWhiteSpace(), x => x.Inspector.Contains(input.Inspector));
        }

        /// <summary>
        /// Names are found in two hops: RecordId leads to the CPM record, whose ProjectId and
        /// UnitProjectId are then loaded. ABP's GetAsync throws when an entity is missing, so any
        /// broken link fails the request rather than leaving the names blank.
        /// </summary>
        protected override async Task<CpmLashedRecordDto> MapToGetOutputDtoAsync(CpmLashedRecord entity)
        {
            var dto = await base.MapToGetOutputDtoAsync(entity);

            var record = await _recordRepository.GetAsync(dto.RecordId);

            var projectInfoEntity = await _projectInfoRepository.GetAsync(record.ProjectId);

            var unitProjectEntity = await _unitProjectRepository.GetAsync(record.UnitProjectId);

            dto.ProjectName = projectInfoEntity.Name;
            dto.UnitProjectName = unitProjectEntity.Name;

            return dto;
        }
    }
}
