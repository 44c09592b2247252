// Stand-in for Volo.Abp.ObjectMapping (not served here): the object mapper abstraction.
namespace Volo.Abp.ObjectMapping;

public interface IObjectMapper
{
    TDestination Map<TSource, TDestination>(TSource source);
    TDestination Map<TSource, TDestination>(TSource source, TDestination destination);
}

/// <summary>A mapper bound to a module's mapping context (see AddAutoMapperObjectMapper).</summary>
public interface IObjectMapper<TContext> : IObjectMapper
{
}

internal static class ObjectMapperExtensions
{
    private static readonly System.Reflection.MethodInfo MapMethod = typeof(IObjectMapper).GetMethods()
        .Single(m => m.Name == nameof(IObjectMapper.Map) && m.GetParameters().Length == 1);

    /// <summary>Map with types known only at run time.</summary>
    public static object Map(IObjectMapper mapper, Type sourceType, Type destinationType, object source) =>
        MapMethod.MakeGenericMethod(sourceType, destinationType).Invoke(mapper, new[] { source });
}
