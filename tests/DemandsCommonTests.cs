/*
 * Unit tests for a comparer built from a key selector, enum listing, the replaceable SystemTime
 * clock, task helpers and DllModule registration. Each test builds its own inputs, except the
 * SystemTime test: it swaps a static provider, so it puts the real clock back in a finally block.
 */
using Demands;
using Demands.Common;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests;

public record Item(string? Name, int Value);

public class DemandsCommonTests
{
    /// <summary>
    /// Green is marked obsolete so that GetAllExceptDeprecated has a value to leave out.
    /// </summary>
    enum Color { Red, [Obsolete] Green, Blue }

    class Marker;

    class MarkerModule(IConfiguration configuration) : DllModule(configuration)
    {
        public override void RegisterServices(IServiceCollection services) => services.AddSingleton<Marker>();
    }

    [Fact]
    public void CompareByComparesTheSelectedKey()
    {
        var comparer = Compare.By<Item, string?>(x => x.Name);

        // Only Name is compared, so items differing only in Value count as equal.
        Assert.True(comparer.Equals(new Item("a", 1), new Item("a", 2)));
        Assert.False(comparer.Equals(new Item("a", 1), new Item("b", 1)));
        // A null key hashes to 0 and does not throw.
        Assert.Equal(0, comparer.GetHashCode(new Item(null, 1)));
    }

    [Fact]
    public void EnumUtilsListsAllValuesOrThoseNotObsolete()
    {
        Assert.Equal(new[] { Color.Red, Color.Green, Color.Blue }, EnumUtils.GetAll<Color>());
        Assert.Equal(new[] { Color.Red, Color.Blue }, EnumUtils.GetAllExceptDeprecated<Color>());
    }

    [Fact]
    public void SystemTimeReadsTheReplacedProvider()
    {
        SystemTime.SetProvider(() => new DateTime(2024, 3, 5, 14, 30, 0));
        try
        {
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), SystemTime.Now);
            Assert.Equal(new DateTime(2024, 3, 5), SystemTime.Today);
        }
        finally
        {
            // Runs even when an assertion fails, so later code reading SystemTime gets the real
            // clock back.
            SystemTime.SetProvider(() => DateTime.Now);
        }
    }

    [Fact]
    public async Task TaskExCompletesCombinesAndBlocks()
    {
        Assert.True(await TaskEx.Success);
        Assert.False(await TaskEx.Failure);
        // Results come back in input order, not completion order: 3 waits longest yet stays first.
        Assert.Equal(new[] { 3, 1, 2 }, await new[] { Delayed(3, 40), Delayed(1, 0), Delayed(2, 20) }.WhenAll());
        Assert.Equal(7, TaskEx.RunSync(() => 7.AsTask()));

        // RunSync wraps the task's failure in an AggregateException that holds the original
        // exception as its inner exception.
        var error = Assert.Throws<AggregateException>(() => TaskEx.RunSync(() => Task.FromException(new InvalidOperationException())));
        Assert.IsType<InvalidOperationException>(error.InnerException);

        static async Task<int> Delayed(int value, int milliseconds)
        {
            await Task.Delay(milliseconds);
            return value;
        }
    }

    [Fact]
    public void AddModuleLetsTheModuleRegisterItsServices()
    {
        var services = new ServiceCollection();

        // An empty configuration is enough here, since MarkerModule only registers Marker.
        services.AddModule(new MarkerModule(new ConfigurationBuilder().Build()));

        Assert.NotNull(services.BuildServiceProvider().GetService<Marker>());
    }
}
