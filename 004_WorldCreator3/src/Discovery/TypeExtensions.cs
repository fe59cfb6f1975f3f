using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Discovery
{
	internal static class TypeExtensions
	{
		/// <summary>
		/// Public properties only; attributes inherited from base members count.
		/// </summary>
		public static IEnumerable<(T, PropertyInfo)> GetAttributedProperties<T>(this Type type) where T : Attribute
		{
			foreach (var prop in type.GetProperties())
			{
				var att = prop.GetCustomAttribute<T>(true);
				if (att != default)
					yield return (att, prop);
			}
		}

		public static T GetAttribute<T>(this Type type) where T : Attribute
		{
			var attType = typeof(T);

			foreach (var att in type.GetCustomAttributes())
			{
				if (attType.IsInstanceOfType(att))
					return (T)att;
			}
			return default;
		}

		public static IEnumerable<Type> FindAllDerivedTypes(this Type type)
		{
			// Sees only assemblies already loaded; type itself is included when it is concrete.
			return AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetTypes())
		   .Where(t => t.IsClass && !t.IsAbstract && type.IsAssignableFrom(t));
		}

		// The callers' base types are abstract, so the concrete derived types are their subclasses.
		public static IEnumerable<Type> GetSubclasses(this Type type) => type.FindAllDerivedTypes();
		public static IEnumerable<Type> GetDerivedTypes(this Type type) => type.FindAllDerivedTypes();
		public static IEnumerable<Type> GetParameterDerivedTypes(this Type type) => type.FindAllDerivedTypes();
		public static IEnumerable<Type> GetSubTypes(this Type type) => type.FindAllDerivedTypes();
		public static IEnumerable<Type> GetAllInheritedTypes(this Type type) => type.FindAllDerivedTypes();
		public static IEnumerable<Type> GetAllImplementations(this Type type) => type.FindAllDerivedTypes();

		/// <summary>
		/// Converts a boxed value of another type (e.g. a double or int property) to T.
		/// </summary>
		public static T ConvertTo<T>(object value) => (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);

		/// <summary>
		/// Every loaded type assignable to type, interfaces and abstract classes included.
		/// </summary>
		public static IEnumerable<Type> GetTypesOf(this Type type)
		{
			return AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetTypes()).Where(type.IsAssignableFrom);
		}
	}

}
