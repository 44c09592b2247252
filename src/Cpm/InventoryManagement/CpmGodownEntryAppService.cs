/*
 * Records the entry of prefabricated components into storage, using ABP's CRUD service base with
 * the permission names set below. Creating an entry first marks the referenced component as
 * warehoused at the entry's record time. It then copies the component's project, unit project and
 * order ids onto the input, generates a code and lets the base class insert the entry. Listing
 * filters the entries, inner-joins each one to its component and order detail, then counts and
 * pages the joined rows. Each returned entry is mapped on its own, adding project, unit project
 * and storage location names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zalvotia.Ics.Cpm.Enums;
using Zalvotia.Ics.Cpm.InventoryManagement.Dtos;
using Zalvotia.Ics.Cpm.Orders;
using Zalvotia.Ics.Cpm.Orders.Dtos;
using Zalvotia.Ics.PrefabricationYard.Infos;
using Zalvotia.Ics.PrefabricationYard.Storages;
using Zalvotia.Ics.ProjectManagement.Projects;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Zalvotia.Ics.Cpm.InventoryManagement
{
    public class CpmGodownEntryAppService : CrudAppService<
        CpmGodownEntry,
        CpmGodownEntryDto,
        Guid,
        CpmGodownEntryGetListInput,
        CreateCpmGodownEntryDto,
        UpdateCpmGodownEntryDto>,
        ICpmGodownEntryAppService
    {
        private readonly ICpmGodownEntryRepository _repository;
        private readonly IProjectInfoRepository _projectInfoRepository;
        private readonly IUnitProjectRepository _unitProjectRepository;
        private readonly ICpmComponentRepository _cpmComponentRepository;
        private readonly ICpmOrderDetailRepository _orderDetailRepository;
        private readonly IPrefabricationYardStorageRepository _prefabricationYardStorageRepository;
        private readonly IPrefabricationYardInfoRepository _prefabricationYardInfoRepository;
        /// <summary>
        /// Reading one entry and listing entries share this permission; create, update and delete
        /// each need their own child permission.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "Cpm.CpmGodownEntry";
        protected override string GetListPolicyName { get; set; } = "Cpm.CpmGodownEntry";
        protected override string CreatePolicyName { get; set; } = "Cpm.CpmGodownEntry.Create";
        protected override string UpdatePolicyName { get; set; } = "Cpm.CpmGodownEntry.Update";
        protected override string DeletePolicyName { get; set; } = "Cpm.CpmGodownEntry.Delete";
        public CpmGodownEntryAppService(ICpmGodownEntryRepository repository,
            IProjectInfoRepository projectInfoRepository,
            IUnitProjectRepository unitProjectRepository,
           ICpmOrderDetailRepository orderDetailRepository,
            ICpmComponentRepository cpmComponentRepository,
            IPrefabricationYardStorageRepository prefabricationYardStorageRepository,
            IPrefabricationYardInfoRepository prefabricationYardInfoRepository
        ) : base(repository)
        {
            _repository = repository;
            _projectInfoRepository = projectInfoRepository;
            _unitProjectRepository = unitProjectRepository;
            _orderDetailRepository = orderDetailRepository;
            _cpmComponentRepository = cpmComponentRepository;
            _prefabricationYardStorageRepository = prefabricationYardStorageRepository;
            _prefabricationYardInfoRepository = prefabricationYardInfoRepository;
        }


        /// <summary>
        /// 入库
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override async Task<CpmGodownEntryDto> CreateAsync(CreateCpmGodownEntryDto input)
        {
            // GetAsync throws when no component has this id, so no entry is created for an unknown
            // component.
            var cpmComponent = await _cpmComponentRepository.GetAsync(input.CpmComponentId);
            // The component is updated before the entry is inserted, and both steps run within
            // this one call.
            cpmComponent.CpmComponentState = CpmComponentState.Warehousing;
            cpmComponent.GodownEntryTime = input.RecordTime;
            await _cpmComponentRepository.UpdateAsync(cpmComponent);

            // Any client-sent values for these ids are overwritten, so an entry always carries the
            // ownership of its component.
            input.ProjectId = cpmComponent.ProjectId;
            input.UnitProjectId = cpmComponent.UnitProjectId;
            // The code is assigned here from the current tenant name, replacing whatever the
            // client sent.
            input.Code = UniqueData.Gener(CurrentTenant.Name, 4);
            input.OrderId = cpmComponent.OrderId;
            input.DetailOrderId = cpmComponent.OrderDetailId;

            // The base call checks CreatePolicyName, maps the input to an entity and inserts it.
            // It returns the result of MapToGetOutputDtoAsync, so the created entry comes back
            // with its names filled in.
            return await base.CreateAsync(input);
        }


        /// <summary>
        /// 出入库列表
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override async Task<PagedResultDto<CpmGodownEntryDto>> GetListAsync(CpmGodownEntryGetListInput input)
        {
            await CheckGetListPolicyAsync();
            var queryCpmGodownEntry = await CreateFilteredQueryAsync(input);



            // CreateFilteredQueryAsync already applies these same three filters. Applying them
            // again narrows nothing further. They are sorted by input.Sorting, newest first when it
            // is empty; the joins keep this order.
            var godownEntries = ApplySorting(queryCpmGodownEntry
               .WhereIf(input.ProjectId.HasValue, x => x.ProjectId == input.ProjectId)
               .WhereIf(input.UnitProjectId.HasValue, x => x.UnitProjectId == input.UnitProjectId)
               .WhereIf(input.OrderId.HasValue, x => x.OrderId == input.OrderId), input);
            var componentQuery = await _cpmComponentRepository.GetQueryableAsync();
            // This is an inner join, so an entry whose component no longer exists drops out of
            // both the count and the page.
            var entryComponents = from godownEntry in godownEntries
                                  join component in componentQuery on godownEntry.CpmComponentId equals component.Id
                                  select new { godownEntry, component };
            var orderQuery = await _orderDetailRepository.GetQueryableAsync();
            // This is also an inner join on DetailOrderId. For example, with 10 matching entries
            // where one points to a missing order detail, TotalCount is 9.
            var combinedQuery = from entryComponent in entryComponents
                                join orderDetail in orderQuery on entryComponent.godownEntry.DetailOrderId equals orderDetail.Id
                                select new
                                {
                                    entryComponent.godownEntry,
                                    orderDetail,
                                    entryComponent.component
                                };

            // The count runs on the joined query, so TotalCount agrees with the rows that paging
            // can return.
            var count = await AsyncExecuter.CountAsync(combinedQuery);
            // The entries are ordered before Skip/Take, so pages follow one order.
            var list = await AsyncExecuter.ToListAsync(combinedQuery
               .Skip(input.SkipCount)
               .Take(input.MaxResultCount));

            var godownEntryDtos = new List<CpmGodownEntryDto>();
            // Items are mapped one after another, and only the entry from each joined row is
            // passed on. Each mapping does four repository reads, so a page of 10 items costs 40
            // lookups.
            foreach (var item in list)
            {
                godownEntryDtos.Add(await MapToGetOutputDtoAsync(item.godownEntry));
            }

            return new PagedResultDto<CpmGodownEntryDto>
            {
                TotalCount = count,
                Items = godownEntryDtos
            };
        }


        /// <summary>
        /// WhereIf adds a predicate only when the nullable id has a value, so a null ProjectId,
        /// UnitProjectId or OrderId leaves that filter off.
        /// </summary>
        protected override async Task<IQueryable<CpmGodownEntry>> CreateFilteredQueryAsync(CpmGodownEntryGetListInput input)
        {
            var queryCpmGodownEntry = await base.CreateFilteredQueryAsync(input);

            var godownEntries = queryCpmGodownEntry
                .WhereIf(input.ProjectId.HasValue, x => x.ProjectId == input.ProjectId)
                .WhereIf(input.UnitProjectId.HasValue, x => x.UnitProjectId == input.UnitProjectId)
                .WhereIf(input.OrderId.HasValue, x => x.OrderId == input.OrderId);

            return godownEntries;


        }

        protected override async Task<CpmGodownEntryDto> MapToGetOutputDtoAsync(CpmGodownEntry entity)
        {
            CpmGodownEntryDto output = await base.MapToGetOutputDtoAsync(entity);
            // Each of these GetAsync calls throws if the referenced record is missing, so a single
            // dangling reference makes the whole list request fail.
            var projectInfo = await _projectInfoRepository.GetAsync(output.ProjectId);
            var unitProject = await _unitProjectRepository.GetAsync(output.UnitProjectId);
            var prefabricationYardStorage = await _prefabricationYardStorageRepository.GetAsync(entity.PrefabricationYardStorageId);
            // The storage record gives the yard id, and the yard record supplies the first part of
            // the location name.
            var prefabricationYardInfo = await _prefabricationYardInfoRepository.GetAsync(prefabricationYardStorage.YardId);
            output.ProjectName = projectInfo.Name;
            output.UnitProjectName = unitProject.Name;
            // Yard and storage names are joined with a hyphen; yard "North" and storage "A3" give
            // "North-A3".
            output.PrefabricationYardStorageName = prefabricationYardInfo.Name + "-" + prefabricationYardStorage.Name;
            return output;
        }




    }
}
