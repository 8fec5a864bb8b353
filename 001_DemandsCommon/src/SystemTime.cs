/*
 * Swappable clock: Now and Today read whichever provider SetProvider last installed, defaulting to
 * local DateTime.Now.
 */
using System;

namespace Demands.Common;

public static class SystemTime
{
    public static DateTime Now => _provider();
    public static DateTime Today => _provider().Date;

    private static Func<DateTime> _provider = () => DateTime.Now;

    public static void SetProvider(Func<DateTime> provider) => _provider = provider;
}
