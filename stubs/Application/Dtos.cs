// Stand-in for Volo.Abp.Ddd.Application.Contracts (not served here): the DTO bases.
namespace Volo.Abp.Application.Dtos;

public class EntityDto<TKey>
{
    public TKey Id { get; set; }
}

public class CreationAuditedEntityDto<TKey> : EntityDto<TKey>
{
    public DateTime CreationTime { get; set; }
}

/// <summary>Settable, so derived list inputs bind from a query string.</summary>
public class PagedAndSortedResultRequestDto
{
    public int SkipCount { get; set; }
    public int MaxResultCount { get; set; } = 10;
    /// <summary>System.Linq.Dynamic.Core ordering, e.g. "Code desc"; empty = newest first.</summary>
    public string Sorting { get; set; }
}

public class ListResultDto<T>
{
    private IReadOnlyList<T> _items;

    public ListResultDto() { }

    public ListResultDto(IReadOnlyList<T> items) => _items = items;

    public IReadOnlyList<T> Items
    {
        get => _items ??= new List<T>();
        set => _items = value;
    }
}

public class PagedResultDto<T> : ListResultDto<T>
{
    public PagedResultDto() { }

    public PagedResultDto(long totalCount, IReadOnlyList<T> items) : base(items) => TotalCount = totalCount;

    public long TotalCount { get; set; }
}
