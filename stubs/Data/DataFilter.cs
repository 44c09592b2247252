// Stand-in for Volo.Abp.Data (not served here): switchable data filters (soft delete), on by default.
namespace Volo.Abp.Data;

public interface IDataFilter
{
    IDisposable Disable<TFilter>() where TFilter : class;
    bool IsEnabled<TFilter>() where TFilter : class;
}

/// <summary>
/// State lives in an AsyncLocal per filter type, so a Disable() applies to the awaiting flow that
/// made it (and what it calls), whichever DI scope the repositories came from. Disposing the
/// returned handle restores the previous state.
/// </summary>
public class DataFilter : IDataFilter
{
    private static class State<TFilter>
    {
        public static readonly AsyncLocal<bool?> Enabled = new();
    }

    public IDisposable Disable<TFilter>() where TFilter : class => Set<TFilter>(false);
    public bool IsEnabled<TFilter>() where TFilter : class => State<TFilter>.Enabled.Value ?? true;

    private static IDisposable Set<TFilter>(bool enabled) where TFilter : class
    {
        var previous = State<TFilter>.Enabled.Value;
        State<TFilter>.Enabled.Value = enabled;
        return new DisposeAction(() => State<TFilter>.Enabled.Value = previous);
    }
}
