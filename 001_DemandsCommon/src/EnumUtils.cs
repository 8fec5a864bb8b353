/*
 * Lists an enum's values, optionally dropping members marked Obsolete; the full list is built once
 * per enum type and cached in a generic static holder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Demands.Common
{
    public static class EnumUtils
    {
        /// <summary>
        /// Returns the cached array itself, so a caller that writes into it changes what later
        /// calls see.
        /// </summary>
        public static T[] GetAll<T>() where T : Enum => EnumValueHolder<T>.All;

        public static IReadOnlyList<T> GetAllExceptDeprecated<T>() where T : struct, Enum
            => GetAll<T>().Where(value => !IsObsolete(value)).ToArray();

        private static bool IsObsolete<T>(T value) where T : struct, Enum
            => value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(ObsoleteAttribute), false) is { Length: > 0 };

        private static class EnumValueHolder<T> where T : Enum
        {
            public static readonly T[] All = Enum.GetValues(typeof(T)).Cast<T>().ToArray();
        }
    }
}
