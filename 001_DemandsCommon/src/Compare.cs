/*
 * Builds equality comparers that treat two items as equal when a selector maps them to equal
 * identity values, usable wherever an IEqualityComparer is expected.
 */
using System;
using System.Collections.Generic;

namespace Demands.Common;

public static class Compare
{
    private class DelegateComparer<T,TIdentity> : IEqualityComparer<T>
    {
        private readonly Func<T, TIdentity> _identitySelector;

        public DelegateComparer(Func<T,TIdentity> identitySelector)
        {
            _identitySelector = identitySelector;
        }

        /// <summary>
        /// Uses the static object.Equals, so two null identities count as equal and null against
        /// non-null does not.
        /// </summary>
        public bool Equals(T x, T y)
            => Equals(_identitySelector(x), _identitySelector(y));

        /// <summary>
        /// A null identity hashes to zero.
        /// </summary>
        public int GetHashCode(T obj)
            => _identitySelector(obj)?.GetHashCode() ?? 0;
    }

    public static IEqualityComparer<TSource> By<TSource,TIdentity>(Func<TSource,TIdentity> identitySelector)
        => new DelegateComparer<TSource,TIdentity>(identitySelector);
}
