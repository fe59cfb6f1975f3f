namespace WorldCreator3.Util;

public static class AssemblyHelper
{
    /// <summary>
    /// The concrete subclasses of T that T's own assembly declares.
    /// </summary>
    public static IEnumerable<Type> GetSubTypesInAssembly<T>() =>
        typeof(T).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(T)) && !t.IsAbstract);
}
