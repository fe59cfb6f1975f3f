/*
 * Builds compiled delegates that read or write a field or property through object-typed values,
 * avoiding reflection on every call. Each call compiles a new expression tree, so callers should
 * keep the returned delegate. T must be the member's declaring type, because the lambda's
 * parameter is typed as that declaring type.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace WorldCreator3.Util.Helpers
{
    public static class FastInvoke
    { 
        public static Func<T, object> BuildUntypedGetter<T>(MemberInfo memberInfo)
        {
            var targetType = memberInfo.DeclaringType;
            var exTarget = Expression.Parameter(targetType, "t");
            var exBody = Expression.MakeMemberAccess(exTarget, memberInfo);
            // Boxing to object lets one delegate type serve members of any value type.
            var exBody2 = Expression.Convert(exBody, typeof(object));
            var lambda = Expression.Lambda<Func<T, object>>(exBody2, exTarget);
            var action = lambda.Compile();
            return action;
        }

        public static Action<T, object> BuildUntypedSetter<T>(MemberInfo memberInfo)
        {
            var targetType = memberInfo.DeclaringType;
            var exTarget = Expression.Parameter(targetType, "t");
            var exValue = Expression.Parameter(typeof(object), "p");
            var exBody = Expression.MakeMemberAccess(exTarget, memberInfo);
            // The incoming object is cast to the member's type, so a value of the wrong type
            // throws InvalidCastException when the setter runs.
            var exBody2 = Expression.Convert(exValue, memberInfo.GetUnderlyingType());
            var exBody3 = Expression.Assign(exBody, exBody2);
            var lambda = Expression.Lambda<Action<T, object>>(exBody3, exTarget, exValue);
            var action = lambda.Compile();
            return action;
        }
        /// <summary>
        /// Gives the type of value the member holds or returns; any other member kind throws
        /// ArgumentException.
        /// </summary>
        private static Type GetUnderlyingType(this MemberInfo member)
        {
            switch (member.MemberType)
            {
                case MemberTypes.Event:
                    return ((EventInfo)member).EventHandlerType;
                case MemberTypes.Field:
                    return ((FieldInfo)member).FieldType;
                case MemberTypes.Method:
                    return ((MethodInfo)member).ReturnType;
                case MemberTypes.Property:
                    return ((PropertyInfo)member).PropertyType;
                default:
                    throw new ArgumentException("Input MemberInfo must be if type EventInfo, FieldInfo, MethodInfo, or PropertyInfo");
            }
        }
    }
}
