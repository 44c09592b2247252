// Stand-in for Volo.Abp.Ddd.Domain (not served here): runs queries asynchronously when the provider can.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;

namespace Volo.Abp.Linq;

public interface IAsyncQueryableExecuter
{
    Task<List<T>> ToListAsync<T>(IQueryable<T> queryable);
    Task<int> CountAsync<T>(IQueryable<T> queryable);
    Task<int> SumAsync(IQueryable<int> queryable);
}

/// <summary>Uses EF Core's async operators for EF queries, LINQ to Objects otherwise.</summary>
public class AsyncQueryableExecuter : IAsyncQueryableExecuter
{
    public static AsyncQueryableExecuter Instance { get; } = new();

    private static bool IsEf<T>(IQueryable<T> q) => q.Provider is IAsyncQueryProvider;

    public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable) =>
        IsEf(queryable) ? queryable.ToListAsync() : Task.FromResult(queryable.ToList());

    public Task<int> CountAsync<T>(IQueryable<T> queryable) =>
        IsEf(queryable) ? queryable.CountAsync() : Task.FromResult(queryable.Count());

    public Task<int> SumAsync(IQueryable<int> queryable) =>
        IsEf(queryable) ? queryable.SumAsync() : Task.FromResult(queryable.Sum());
}
