/*
 * Resolves a relative path against a base URI.
 */
using System;

namespace Demands;

public static class UriExtensions
{
    public static Uri Append(this Uri self, string relativePath)
    {
        // Without a trailing slash, the last segment is replaced: /a/b plus c gives /a/c.
        return new Uri(self, relativePath);
    }
}
