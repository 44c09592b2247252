// Stand-in for Volo.Abp.EntityFrameworkCore (not served here): DbContext base with soft delete and entity change tracking.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using Microsoft.EntityFrameworkCore.Query;
using Volo.Abp.Data;
using Volo.Abp.Uow;

namespace Volo.Abp.EntityFrameworkCore;

internal interface IAbpEfCoreDbContext
{
    IDataFilter DataFilter { get; set; }
    UnitOfWork UnitOfWork { get; set; }
}

/// <summary>
/// Every root entity type implementing ISoftDelete gets a query filter hiding IsDeleted rows while
/// <c>IDataFilter.IsEnabled&lt;ISoftDelete&gt;()</c>. It is added by a model-finalizing convention
/// (so it also covers entities configured after <c>base.OnModelCreating</c>); a derived context
/// that overrides ConfigureConventions must call the base. An anonymous filter the context sets
/// itself is combined with it (AND).
/// On save: Added entities get a new Guid Id when empty and CreationTime when default; a deleted
/// ISoftDelete entity is kept with IsDeleted = true; the changes are recorded as entity events in
/// the unit of work the context belongs to (none outside a unit).
/// </summary>
public abstract class AbpDbContext<TDbContext> : DbContext, IAbpEfCoreDbContext where TDbContext : DbContext
{
    protected AbpDbContext(DbContextOptions<TDbContext> options) : base(options) { }

    /// <summary>Set by AddAbpDbContext when the context is created; null means filters on.</summary>
    public IDataFilter DataFilter { get; set; }

    UnitOfWork IAbpEfCoreDbContext.UnitOfWork { get; set; }

    /// <summary>Read by the soft-delete query filter; EF Core evaluates it per query.</summary>
    protected bool IsSoftDeleteFilterEnabled => DataFilter?.IsEnabled<ISoftDelete>() ?? true;

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        base.ConfigureConventions(configurationBuilder);
        configurationBuilder.Conventions.Add(_ => new SoftDeleteFilterConvention(this));
    }

    private Expression<Func<TEntity, bool>> CreateSoftDeleteFilter<TEntity>() =>
        e => !IsSoftDeleteFilterEnabled || !EF.Property<bool>(e, nameof(ISoftDelete.IsDeleted));

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        ApplyAbpConcepts();
        return base.SaveChanges(acceptAllChangesOnSuccess);
    }

    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        ApplyAbpConcepts();
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    private void ApplyAbpConcepts()
    {
        ChangeTracker.DetectChanges();
        var unit = ((IAbpEfCoreDbContext)this).UnitOfWork;
        foreach (var entry in ChangeTracker.Entries().ToList())
        {
            if (entry.Metadata.IsOwned()) continue;
            switch (entry.State)
            {
                case EntityState.Added:
                    SetNewGuidId(entry);
                    if (entry.Metadata.FindProperty("CreationTime") is { } p && p.ClrType == typeof(DateTime)
                        && (DateTime)entry.Property(p.Name).CurrentValue == default)
                        entry.Property(p.Name).CurrentValue = DateTime.Now;
                    unit?.AddEntityChange(EntityChangeKind.Created, entry.Entity);
                    break;
                case EntityState.Modified:
                    var softDeleted = entry.Entity is ISoftDelete { IsDeleted: true }
                        && entry.Property(nameof(ISoftDelete.IsDeleted)) is { IsModified: true, OriginalValue: false };
                    unit?.AddEntityChange(softDeleted ? EntityChangeKind.Deleted : EntityChangeKind.Updated, entry.Entity);
                    break;
                case EntityState.Deleted:
                    if (entry.Entity is ISoftDelete && entry.Metadata.FindProperty(nameof(ISoftDelete.IsDeleted)) != null)
                    {
                        entry.State = EntityState.Modified;
                        entry.Property(nameof(ISoftDelete.IsDeleted)).CurrentValue = true;
                    }
                    unit?.AddEntityChange(EntityChangeKind.Deleted, entry.Entity);
                    break;
            }
        }
    }

    private static void SetNewGuidId(EntityEntry entry)
    {
        if (entry.Metadata.FindPrimaryKey()?.Properties is [{ ClrType: var type, Name: var name }] && type == typeof(Guid)
            && (Guid)entry.Property(name).CurrentValue == Guid.Empty)
            entry.Property(name).CurrentValue = Guid.NewGuid();
    }

    private sealed class SoftDeleteFilterConvention : IModelFinalizingConvention
    {
        private static readonly MethodInfo CreateFilterMethod = typeof(AbpDbContext<TDbContext>)
            .GetMethod(nameof(CreateSoftDeleteFilter), BindingFlags.Instance | BindingFlags.NonPublic)!;
        private readonly AbpDbContext<TDbContext> _context;

        public SoftDeleteFilterConvention(AbpDbContext<TDbContext> context) => _context = context;

        public void ProcessModelFinalizing(IConventionModelBuilder modelBuilder, IConventionContext<IConventionModelBuilder> context)
        {
            foreach (var entityType in modelBuilder.Metadata.GetEntityTypes().ToList())
            {
                if (entityType.BaseType != null || entityType.IsOwned() || !typeof(ISoftDelete).IsAssignableFrom(entityType.ClrType)) continue;
                var filter = (LambdaExpression)CreateFilterMethod.MakeGenericMethod(entityType.ClrType).Invoke(_context, null)!;
                var existing = entityType.GetDeclaredQueryFilters().FirstOrDefault(f => f.IsAnonymous)?.Expression;
                if (existing != null)
                {
                    var body = ReplacingExpressionVisitor.Replace(existing.Parameters[0], filter.Parameters[0], existing.Body);
                    filter = Expression.Lambda(Expression.AndAlso(body, filter.Body), filter.Parameters);
                }
                entityType.SetQueryFilter(filter);
            }
        }
    }
}
