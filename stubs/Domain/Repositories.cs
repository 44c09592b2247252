// Stand-in for Volo.Abp.Ddd.Domain (not served here): the generic repository the domain's repositories extend.
using System.Linq.Expressions;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Linq;

namespace Volo.Abp.Domain.Repositories;

/// <summary>
/// Writes are saved when the unit of work completes, or at once with autoSave (and always when no
/// unit of work is active). Deleting an ISoftDelete entity only sets IsDeleted (see AbpDbContext).
/// includeDetails is accepted for compatibility; the entities here have no navigations to load.
/// </summary>
public interface IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>
{
    IAsyncQueryableExecuter AsyncExecuter { get; }

    /// <exception cref="EntityNotFoundException">No (visible) entity has this id.</exception>
    Task<TEntity> GetAsync(TKey id, bool includeDetails = true);
    /// <returns>The entity, or null when no (visible) entity has this id.</returns>
    Task<TEntity> FindAsync(TKey id, bool includeDetails = true);
    Task<List<TEntity>> GetListAsync(bool includeDetails = false);
    Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false);
    Task<IQueryable<TEntity>> GetQueryableAsync();
    Task<long> GetCountAsync();
    Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false);
    Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false);
    Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false);
    Task DeleteAsync(TKey id, bool autoSave = false);
    Task DeleteAsync(TEntity entity, bool autoSave = false);
    Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false);
}
