// Stand-in for the Equ library's MemberwiseEquatable<T> (not served by any registry), written from
// its callers: settings classes derive from it so that two instances compare equal when all their
// members do. Every instance field along the class chain (auto-property backing fields included)
// is compared with Equals; collections other than strings are compared element by element.
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace Equ;

public abstract class MemberwiseEquatable<T> : IEquatable<T>
{
    private static readonly ConcurrentDictionary<Type, FieldInfo[]> fields = new();

    public bool Equals(T other)
    {
        object o = other;
        if (o is null) return false;
        if (ReferenceEquals(this, o)) return true;
        return o.GetType() == GetType() && Fields(GetType()).All(f => Same(f.GetValue(this), f.GetValue(o)));
    }

    public override bool Equals(object obj) => obj is T other && Equals(other);

    public override int GetHashCode()
    {
        HashCode hash = new();
        foreach (FieldInfo f in Fields(GetType()))
            hash.Add(Hash(f.GetValue(this)));
        return hash.ToHashCode();
    }

    public static bool operator ==(MemberwiseEquatable<T> left, MemberwiseEquatable<T> right)
        => left is null ? right is null : left.Equals((object)right);

    public static bool operator !=(MemberwiseEquatable<T> left, MemberwiseEquatable<T> right) => !(left == right);

    private static FieldInfo[] Fields(Type type) => fields.GetOrAdd(type, t =>
    {
        List<FieldInfo> list = new();
        for (; t != null && t != typeof(MemberwiseEquatable<T>); t = t.BaseType)
            list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
        return list.ToArray();
    });

    private static bool Same(object a, object b)
    {
        if (a is IEnumerable x && a is not string && b is IEnumerable y && b is not string)
        {
            IEnumerator ex = x.GetEnumerator(), ey = y.GetEnumerator();
            while (ex.MoveNext())
                if (!ey.MoveNext() || !Same(ex.Current, ey.Current))
                    return false;
            return !ey.MoveNext();
        }
        return Equals(a, b);
    }

    private static int Hash(object value)
    {
        if (value is not IEnumerable items || value is string)
            return value?.GetHashCode() ?? 0;
        HashCode hash = new();
        foreach (object item in items)
            hash.Add(Hash(item));
        return hash.ToHashCode();
    }
}
