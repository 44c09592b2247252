// Stand-in for Volo.Abp.EntityFrameworkCore (not served here): the EF Core repository base.
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Linq;

namespace Volo.Abp.Domain.Repositories.EntityFrameworkCore;

/// <summary>
/// Works on the DbContext of the current unit of work. Writes are saved at unit completion, or
/// at once with autoSave or when no unit is active. A derived repository registers under its
/// default interface through Volo.Abp.Core's conventional registration (ITransientDependency).
/// </summary>
public class EfCoreRepository<TDbContext, TEntity, TKey> : IRepository<TEntity, TKey>, ITransientDependency
    where TDbContext : DbContext
    where TEntity : class, IEntity<TKey>
{
    /// <summary>
    /// Each call gets the DbContext from the provider and works on its DbSet; a write is saved at
    /// once only with autoSave or when the context belongs to no unit of work.
    /// </summary>
    private readonly IDbContextProvider<TDbContext> _dbContextProvider;

    public EfCoreRepository(IDbContextProvider<TDbContext> dbContextProvider) => _dbContextProvider = dbContextProvider;

    public IAsyncQueryableExecuter AsyncExecuter { get; } = AsyncQueryableExecuter.Instance;

    protected Task<TDbContext> GetDbContextAsync() => _dbContextProvider.GetDbContextAsync();

    protected async Task<DbSet<TEntity>> GetDbSetAsync() => (await GetDbContextAsync()).Set<TEntity>();

    public virtual async Task<TEntity> GetAsync(TKey id, bool includeDetails = true) =>
        await FindAsync(id, includeDetails) ?? throw new EntityNotFoundException(typeof(TEntity), id);

    /// <summary>
    /// In this stub includeDetails is ignored, and GetListAsync ignores it too, unlike ABP, which
    /// loads the configured details when it is true.
    /// </summary>
    public virtual async Task<TEntity> FindAsync(TKey id, bool includeDetails = true) =>
        await (await GetDbSetAsync()).FirstOrDefaultAsync(IdEquals(id));

    public virtual async Task<List<TEntity>> GetListAsync(bool includeDetails = false) =>
        await (await GetDbSetAsync()).ToListAsync();

    public virtual async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false) =>
        await (await GetDbSetAsync()).Where(predicate).ToListAsync();

    public virtual async Task<IQueryable<TEntity>> GetQueryableAsync() => await GetDbSetAsync();

    public virtual async Task<long> GetCountAsync() => await (await GetDbSetAsync()).LongCountAsync();

    public virtual async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false)
    {
        var dbContext = await GetDbContextAsync();
        // This stub assigns a plain Guid.NewGuid() to an empty Guid Id, unlike ABP, which takes
        // the new Id from its IGuidGenerator.
        SetNewGuidId(entity);
        await dbContext.Set<TEntity>().AddAsync(entity);
        await SaveAsync(dbContext, autoSave);
        return entity;
    }

    public virtual async Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false)
    {
        var dbContext = await GetDbContextAsync();
        var list = entities.ToList();
        list.ForEach(SetNewGuidId);
        await dbContext.Set<TEntity>().AddRangeAsync(list);
        await SaveAsync(dbContext, autoSave);
    }

    /// <summary>A tracked entity needs nothing (its changes are detected); a detached one is attached as modified.</summary>
    public virtual async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false)
    {
        var dbContext = await GetDbContextAsync();
        if (dbContext.Entry(entity).State == EntityState.Detached) dbContext.Update(entity);
        await SaveAsync(dbContext, autoSave);
        return entity;
    }

    /// <summary>Does nothing when no (visible) entity has this id.</summary>
    public virtual async Task DeleteAsync(TKey id, bool autoSave = false)
    {
        var entity = await FindAsync(id);
        if (entity != null) await DeleteAsync(entity, autoSave);
    }

    public virtual async Task DeleteAsync(TEntity entity, bool autoSave = false)
    {
        var dbContext = await GetDbContextAsync();
        dbContext.Set<TEntity>().Remove(entity);
        await SaveAsync(dbContext, autoSave);
    }

    public virtual async Task DeleteManyAsync(IEnumerable<TEntity> entities, bool autoSave = false)
    {
        var dbContext = await GetDbContextAsync();
        dbContext.Set<TEntity>().RemoveRange(entities);
        await SaveAsync(dbContext, autoSave);
    }

    private static async Task SaveAsync(DbContext dbContext, bool autoSave)
    {
        if (autoSave || (dbContext as IAbpEfCoreDbContext)?.UnitOfWork == null) await dbContext.SaveChangesAsync();
    }

    private static void SetNewGuidId(TEntity entity)
    {
        if (entity is Entity<Guid> e && e.Id == Guid.Empty) e.Id = Guid.NewGuid();
    }

    private sealed class IdHolder
    {
        public TKey Value;
    }

    /// <summary>e => e.Id == id, with id as a query parameter.</summary>
    private static Expression<Func<TEntity, bool>> IdEquals(TKey id)
    {
        var e = Expression.Parameter(typeof(TEntity), "e");
        var value = Expression.Field(Expression.Constant(new IdHolder { Value = id }), nameof(IdHolder.Value));
        return Expression.Lambda<Func<TEntity, bool>>(Expression.Equal(Expression.Property(e, nameof(IEntity<TKey>.Id)), value), e);
    }
}
