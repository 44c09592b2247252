// Stand-in for Volo.Abp.Ddd.Application (not served here): the CRUD application service base.
using System.Linq.Dynamic.Core;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace Volo.Abp.Application.Services;

public abstract class CrudAppService<TEntity, TGetOutputDto, TKey, TGetListInput, TCreateInput, TUpdateInput>
    : ApplicationService
    where TEntity : class, IEntity<TKey>
{
    protected CrudAppService(IRepository<TEntity, TKey> repository) => Repository = repository;

    protected IRepository<TEntity, TKey> Repository { get; }

    protected virtual string GetPolicyName { get; set; }
    protected virtual string GetListPolicyName { get; set; }
    protected virtual string CreatePolicyName { get; set; }
    protected virtual string UpdatePolicyName { get; set; }
    protected virtual string DeletePolicyName { get; set; }

    public virtual async Task<TGetOutputDto> GetAsync(TKey id)
    {
        await CheckGetPolicyAsync();
        return await MapToGetOutputDtoAsync(await Repository.GetAsync(id));
    }

    /// <summary>
    /// Filter (CreateFilteredQueryAsync) → count → sort (ApplySorting) → page (SkipCount /
    /// MaxResultCount) → map.
    /// </summary>
    public virtual async Task<PagedResultDto<TGetOutputDto>> GetListAsync(TGetListInput input)
    {
        await CheckGetListPolicyAsync();
        var query = await CreateFilteredQueryAsync(input);
        var totalCount = await AsyncExecuter.CountAsync(query);
        query = ApplySorting(query, input);
        // Here, only an input deriving from PagedAndSortedResultRequestDto is paged. ABP pages any
        // IPagedResultRequest.
        if (input is PagedAndSortedResultRequestDto paged) query = query.Skip(paged.SkipCount).Take(paged.MaxResultCount);
        var entities = await AsyncExecuter.ToListAsync(query);
        return new PagedResultDto<TGetOutputDto>(totalCount, await MapToGetListOutputDtosAsync(entities));
    }

    public virtual async Task<TGetOutputDto> CreateAsync(TCreateInput input)
    {
        await CheckCreatePolicyAsync();
        var entity = await MapToEntityAsync(input);
        TryToSetTenantId(entity);
        await Repository.InsertAsync(entity, autoSave: true);
        return await MapToGetOutputDtoAsync(entity);
    }

    public virtual async Task<TGetOutputDto> UpdateAsync(TKey id, TUpdateInput input)
    {
        await CheckUpdatePolicyAsync();
        var entity = await Repository.GetAsync(id);
        await MapToEntityAsync(input, entity);
        await Repository.UpdateAsync(entity, autoSave: true);
        return await MapToGetOutputDtoAsync(entity);
    }

    public virtual async Task DeleteAsync(TKey id)
    {
        await CheckDeletePolicyAsync();
        await Repository.DeleteAsync(id);
    }

    protected virtual Task CheckGetPolicyAsync() => CheckPolicyAsync(GetPolicyName);
    protected virtual Task CheckGetListPolicyAsync() => CheckPolicyAsync(GetListPolicyName);
    protected virtual Task CheckCreatePolicyAsync() => CheckPolicyAsync(CreatePolicyName);
    protected virtual Task CheckUpdatePolicyAsync() => CheckPolicyAsync(UpdatePolicyName);
    protected virtual Task CheckDeletePolicyAsync() => CheckPolicyAsync(DeletePolicyName);

    protected virtual Task<IQueryable<TEntity>> CreateFilteredQueryAsync(TGetListInput input) => Repository.GetQueryableAsync();

    /// <summary>input.Sorting (System.Linq.Dynamic.Core); else newest first by CreationTime when the entity has it, else by Id.</summary>
    protected virtual IQueryable<TEntity> ApplySorting(IQueryable<TEntity> query, TGetListInput input)
    {
        // Sorting is read only from PagedAndSortedResultRequestDto, where ABP accepts any
        // ISortedResultRequest.
        var sorting = (input as PagedAndSortedResultRequestDto)?.Sorting;
        return query.OrderBy(!string.IsNullOrWhiteSpace(sorting) ? sorting
            : typeof(TEntity).GetProperty("CreationTime") != null ? "CreationTime desc" : "Id");
    }

    protected virtual Task<TGetOutputDto> MapToGetOutputDtoAsync(TEntity entity) =>
        Task.FromResult(ObjectMapper.Map<TEntity, TGetOutputDto>(entity));

    /// <summary>One MapToGetOutputDtoAsync call per entity, so its overrides apply to lists too.</summary>
    protected virtual async Task<List<TGetOutputDto>> MapToGetListOutputDtosAsync(List<TEntity> entities)
    {
        var dtos = new List<TGetOutputDto>(entities.Count);
        foreach (var entity in entities) dtos.Add(await MapToGetOutputDtoAsync(entity));
        return dtos;
    }

    /// <summary>
    /// This stub only maps. ABP's version also gives an entity with an empty Guid Id a new one from
    /// its GuidGenerator.
    /// </summary>
    protected virtual Task<TEntity> MapToEntityAsync(TCreateInput createInput) =>
        Task.FromResult(ObjectMapper.Map<TCreateInput, TEntity>(createInput));

    protected virtual Task MapToEntityAsync(TUpdateInput updateInput, TEntity entity)
    {
        ObjectMapper.Map(updateInput, entity);
        return Task.CompletedTask;
    }

    /// <summary>Sets TenantId from CurrentTenant.Id on an IMultiTenant entity with a setter (no-op without a tenant).</summary>
    protected virtual void TryToSetTenantId(TEntity entity)
    {
        if (entity is not IMultiTenant || CurrentTenant.Id is not { } tenantId) return;
        var property = entity.GetType().GetProperty(nameof(IMultiTenant.TenantId));
        if (property?.SetMethod != null) property.SetValue(entity, tenantId);
    }
}
