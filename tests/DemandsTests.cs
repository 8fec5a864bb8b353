/*
 * Unit tests for the collection, enum, date, Guid, quantity wording, logging, stream, URI and
 * service-collection extensions. Each test builds its own data, and many assertions trace edge
 * cases: empty input, missing keys, null values, trailing partial batches and clamped ranges. The
 * service-collection test runs as one sequence on a single collection, so each assertion depends
 * on the registrations left by the steps before it.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Demands;
using Demands.Common;
using Demands.Common.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

namespace Tests;

public class DemandsTests
{
    /// <summary>
    /// Only Small carries a Display name, so Large tests the case with no attribute.
    /// </summary>
    enum Size { [Display(Name = "Small one")] Small, Large }

    interface IService;
    class ServiceA : IService;
    class ServiceB : IService;
    class ServiceC : IService;

    [Fact]
    public void AddRangeAddsAllAndRemoveRangeRemovesOnePerValue()
    {
        ICollection<int> items = new List<int> { 1 };

        // The list becomes 1,2,2,3; RemoveRange then takes out one 2, and the missing 4 is
        // ignored, which leaves 1,2,3.
        items.AddRange(2, 2, 3);
        items.RemoveRange(new[] { 2, 4 });

        Assert.Equal(new[] { 1, 2, 3 }, items);
    }

    [Fact]
    public void Sha256HashesStreamAndText()
    {
        // The expected lowercase hex digest shared by the text and stream overloads.
        const string abc = "ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad";

        Assert.Equal(abc, Convert.ToHexStringLower("abc".ComputeToSHA256()));
        Assert.Equal(abc, Convert.ToHexStringLower(new MemoryStream("abc"u8.ToArray()).ComputeSHA256()));
    }

    [Fact]
    public void IndexOfFindsInListsAndOtherReadOnlyLists()
    {
        IReadOnlyList<string> list = new List<string> { "a", "b" };
        IReadOnlyList<string> array = new[] { "a", "b" };

        Assert.Equal(1, list.IndexOf("b"));
        // An array has to work through IReadOnlyList too, not only List.
        Assert.Equal(1, array.IndexOf("b"));
        Assert.Equal(-1, array.IndexOf("c"));
    }

    [Fact]
    public void DateTimeConvertsAndFindsPreviousMonday()
    {
        var thursday = new DateTime(2024, 3, 7, 14, 30, 15);

        Assert.Equal(new TimeOnly(14, 30, 15), thursday.ToTimeOnly());
        Assert.Equal(new DateOnly(2024, 3, 7), thursday.ToDateOnly());
        // Thursday 7 March gives Monday 4 March at midnight, with the time dropped.
        Assert.Equal(new DateTime(2024, 3, 4), thursday.GetPreviousMonday());
        // A Monday maps to itself at midnight, not to the week before.
        Assert.Equal(new DateTime(2024, 3, 4), new DateTime(2024, 3, 4, 9, 0, 0).GetPreviousMonday());
        // The first eight bytes of the Guid hold the DateTime ticks.
        Assert.Equal(thursday.Ticks, BitConverter.ToInt64(thursday.ToGuid().ToByteArray()));
    }

    [Fact]
    public void EnumDisplayNameAndIn()
    {
        Assert.Equal("Small one", Size.Small.GetDisplayName());
        Assert.Null(Size.Large.GetDisplayName());
        Assert.Equal("Small one", Size.Small.GetDisplayNameOrDefault());
        // A null enum yields null instead of throwing.
        Assert.Null(((Enum?)null).GetDisplayNameOrDefault());
        Assert.True(Size.Large.In(Size.Small, Size.Large));
        // A null nullable enum is in no set.
        Assert.False(((Size?)null).In(Size.Small));
    }

    [Fact]
    public void SetOperations()
    {
        IEnumerable<int> numbers = [1, 2, 3];
        Item[] items = [new("a", 1), new("b", 2)];
        Item[] others = [new("b", 7)];

        Assert.True(numbers.ContainsAny(new[] { 5, 3 }));
        // An empty candidate set never matches.
        Assert.False(numbers.ContainsAny(Array.Empty<int>()));
        Assert.Equal(new[] { 1, 3 }, numbers.Except(2));
        Assert.Equal(new[] { 1, 2, 3, 4 }, numbers.Union(4));
        // Replace keeps the position: 2 becomes 9 in the middle.
        Assert.Equal(new[] { 1, 3, 9 }, numbers.Replace(2, 9));
        Assert.True(numbers.SequenceEqual(1, 2, 3));
        Assert.Equal(new[] { "a", "c" }, new[] { "a" }.UnionIfNotNull("c"));
        // A null value is skipped, not appended.
        Assert.Equal(new[] { "a" }, new[] { "a" }.UnionIfNotNull(null));
        Assert.Equal(new[] { items[0] }, items.ExceptBy(others, x => x.Name));
        Assert.Equal(new[] { items[0] }, items.ExceptBy(new[] { "b" }, x => x.Name, name => name));
        // IntersectBy keeps items from the first sequence, so the result is ("b", 2), not ("b",
        // 7).
        Assert.Equal(new[] { items[1] }, items.IntersectBy(others, x => x.Name));
        // Only names are compared, so the differing Values are ignored.
        Assert.True(items.SequenceEqualBy([new("a", 0), new("b", 0)], x => x.Name));
    }

    [Fact]
    public void SingleWhenOnlyGivesTheOnlyElementElseDefault()
    {
        // Zero elements give the default value.
        Assert.Equal(0, Array.Empty<int>().SingleWhenOnly());
        Assert.Equal(5, new List<int> { 5 }.SingleWhenOnly());
        // Two elements also give the default value, not an exception.
        Assert.Equal(0, Enumerable.Range(5, 2).SingleWhenOnly());
        // The predicate is applied first, and only 3 is above 2.
        Assert.Equal(3, Enumerable.Range(1, 3).SingleWhenOnly(x => x > 2));
    }

    [Fact]
    public void SlicingAndVisiting()
    {
        var ten = Enumerable.Range(0, 10);

        Assert.Equal(new[] { 2, 3, 4 }, ten.GetRangeCustom(2, 3));
        // A count running past the end is cut short: from 8, only 8 and 9 remain.
        Assert.Equal(new[] { 8, 9 }, ten.GetRangeCustom(8, 5));
        Assert.Empty(ten.GetRangeCustom(11, 1));
        // A start equal to the length gives an empty result.
        Assert.Empty(new[] { 7 }.GetRangeCustom(1, 1));
        // The last batch holds what is left, here just 5.
        Assert.Equal(new[] { new[] { 1, 2 }, new[] { 3, 4 }, new[] { 5 } }, Enumerable.Range(1, 5).Batch(2));
        Assert.Equal(new[] { ("a", 0), ("b", 1) }, new[] { "a", "b" }.WithIndex());
        Assert.True(Array.Empty<int>().IsEmpty());
        Assert.False(ten.IsEmpty());

        var sum = 0;
        new List<int> { 1, 2 }.ForEach(x => sum += x);
        ten.ForEach(x => sum += x);
        // 1+2 from List.ForEach plus 0..9 (45) from the IEnumerable extension makes 48.
        Assert.Equal(48, sum);
    }

    [Fact]
    public void ForkFilterAndConcurrentDictionary()
    {
        // Fork splits by the predicate: matching elements first, the rest second.
        var (even, odd) = Enumerable.Range(1, 5).Fork(x => x % 2 == 0).ToList();
        Assert.Equal(new[] { 2, 4 }, even);
        Assert.Equal(new[] { 1, 3, 5 }, odd);
        Assert.Empty(new[] { 2, 4 }.Fork(x => x % 2 == 0).Negative);

        var errors = new List<string>();
        // The reason is recorded once, even though three odd numbers are dropped.
        Assert.Equal(new[] { 2, 4 }, Enumerable.Range(1, 5).FilterWithReason(x => x % 2 == 0, errors, "odd skipped"));
        Assert.Equal(new[] { "odd skipped" }, errors);

        Assert.Equal(1, new[] { KeyValuePair.Create("a", 1) }.ToConcurrentDictionary()["a"]);
    }

    [Fact]
    public void GuidXorReverseAndMd5()
    {
        var first = Guid.NewGuid();
        var second = Guid.NewGuid();

        // XOR undoes itself: first ^ second ^ first gives second.
        Assert.Equal(second, first.Xor(second).Xor(first));
        Assert.Equal(Guid.Empty, first.Xor(first));
        // Reverse flips the 16 bytes as ToByteArray orders them.
        Assert.Equal(first.ToByteArray().Reverse(), first.Reverse().ToByteArray());
        // The MD5 of the UTF-8 bytes of the Guid's default string form becomes the new Guid.
        Assert.Equal(MD5.HashData(Encoding.UTF8.GetBytes(first.ToString())), first.ToMD5Guid().ToByteArray());
    }

    /// <summary>
    /// 1 and 21 take the first form and 2 takes the second; 5, and also 11, 12 and 111 even though
    /// they end in 1 or 2, take the third.
    /// </summary>
    [Theory]
    [InlineData(1, "1 файл")]
    [InlineData(2, "2 файла")]
    [InlineData(5, "5 файлов")]
    [InlineData(11, "11 файлов")]
    [InlineData(12, "12 файлов")]
    [InlineData(21, "21 файл")]
    [InlineData(111, "111 файлов")]
    public void ToQuantityPicksTheRussianPluralForm(int number, string expected)
        => Assert.Equal(expected, number.ToQuantity("файл", "файла", "файлов"));

    [Fact]
    public void FormattedQuantityAndGuid()
    {
        // The format string pads the number, and then the plural form for 7 is appended.
        Assert.Equal("007 файлов", 7.ToFormattedQuantity("D3", "файл", "файла", "файлов"));
        // With only one form given, the expected text for 5 is the padded number alone.
        Assert.Equal("05", 5.ToFormattedQuantity("D2", "файл"));
        // The first four bytes of the Guid hold the int.
        Assert.Equal(258, BitConverter.ToInt32(258.ToGuid().ToByteArray()));
    }

    [Fact]
    public void ToHoursMinutesStringFoldsDaysAndHonoursFlags()
    {
        // One day and three hours fold into 27 hours; minutes are padded to two digits.
        Assert.Equal("27 часов 05 минут", new TimeSpan(1, 3, 5, 0).ToHoursMinutesString());
        // With addZeroHours false, a zero hour part is left out.
        Assert.Equal("05 минут", TimeSpan.FromMinutes(5).ToHoursMinutesString(addZeroHours: false));
        // With addZeroMinutes false, a zero minute part is left out, while hours keep their
        // two-digit padding.
        Assert.Equal("01 час", TimeSpan.FromHours(1).ToHoursMinutesString(addZeroMinutes: false));
    }

    [Fact]
    public void ListEqualsAndDeconstruct()
    {
        IList<int> list = [1, 2, 3, 4, 5];

        Assert.True(list.ListEquals([1, 2, 3, 4, 5]));
        Assert.False(list.ListEquals([1, 2, 3, 4, 6]));

        // Each deconstruction takes leading elements and puts the remainder in a list: rests of 4,
        // 3 and 2 items, and then just 5.
        var (a1, rest1) = list;
        var (_, b2, rest2) = list;
        var (_, _, c3, rest3) = list;
        var (_, _, _, d4, rest4) = list;
        Assert.Equal((1, 2, 3, 4), (a1, b2, c3, d4));
        Assert.Equal((4, 3, 2), (rest1.Count, rest2.Count, rest3.Count));
        Assert.Equal(new[] { 5 }, rest4);

        // An empty list deconstructs to a default head and an empty rest.
        var (none, empty) = new List<string>();
        Assert.Null(none);
        Assert.Empty(empty);
    }

    [Fact]
    public void LoggerWritesScopesItemCountsAndPrincipals()
    {
        var logger = new ListLogger<DemandsTests>();
        string[] items = ["a", "b"];

        // The key and value become a dictionary scope, which is read back below.
        logger.BeginScope("user", 42);
        logger.LogInformation(items, "Loaded");
        logger.LogWarning(items, "Loaded {Kind}.", "files");
        // A null message falls back to a fixed text, with the item count appended.
        logger.LogError(items, null!);
        logger.Log(LogLevel.Debug, items, "Seen");

        Assert.Equal(42, ((IDictionary<string, object>)logger.Scopes[0])["user"]);
        Assert.Equal(
            new[] { "Information: Loaded count: 2", "Warning: Loaded files. Count: 2", "Error: Detected items count: 2", "Debug: Seen count: 2" },
            logger.Messages);

        var claim = new Claim("role", "admin");
        claim.Properties["a"] = "1";
        claim.Properties["b"] = "2";
        // Each claim is written with its value, its type and its properties in key-value form.
        logger.LogInformation(new ClaimsPrincipal(new ClaimsIdentity([claim], "test")));

        Assert.Contains(logger.Messages, x => x.StartsWith("Information: value: admin, type: role") && x.EndsWith("props: Key:a Value:1, Key:b Value:2"));
    }

    [Fact]
    public async Task QueueStreamAndUri()
    {
        var queue = new Queue<int>([7]);
        Assert.Equal(7, queue.DequeueOrDefault());
        // An empty queue gives the default value instead of throwing.
        Assert.Equal(0, queue.DequeueOrDefault());

        Assert.Equal(new byte[] { 1, 2, 3 }, new MemoryStream([1, 2, 3]).ReadFully());
        Assert.Equal(new byte[] { 1, 2, 3 }, await new MemoryStream([1, 2, 3]).ReadFullyAsync(CancellationToken.None));

        // The base ends in a slash, so api/ is kept and the relative path is added after it.
        Assert.Equal("http://host/api/items/1", new Uri("http://host/api/").Append("items/1").ToString());
    }

    [Fact]
    public void ServiceCollectionRemovesAndReplaces()
    {
        var services = new ServiceCollection();
        Type?[] Implementations() => services.Select(x => x.ImplementationType).ToArray();

        services.AddScoped<IService, ServiceA>();
        // Replacing drops the scoped registration and leaves one singleton.
        services.ReplaceSingleton<IService, ServiceB>();
        Assert.Equal(ServiceLifetime.Singleton, Assert.Single(services).Lifetime);
        services.ReplaceScoped<IService, ServiceA>();
        services.ReplaceTransient<IService, ServiceC>();
        // Successive replacements leave only the last implementation, ServiceC.
        Assert.Equal(new[] { typeof(ServiceC) }, Implementations());
        services.RemoveTransient<IService, ServiceC>();
        Assert.Empty(services);

        services.AddSingleton<IService, ServiceA>();
        services.AddSingleton<IService, ServiceB>();
        // Only the ServiceA registration is replaced; ServiceC is added after the untouched
        // ServiceB.
        services.ReplaceSingleton<IService, ServiceA, ServiceC>();
        Assert.Equal(new[] { typeof(ServiceB), typeof(ServiceC) }, Implementations());
        services.RemoveSingleton<IService, ServiceB>();
        // The lifetime does not match the singleton ServiceC, so nothing is removed.
        services.Remove<IService, ServiceC>(ServiceLifetime.Scoped);
        Assert.Equal(new[] { typeof(ServiceC) }, Implementations());
        // Removes every singleton registered for IService, whatever its implementation.
        services.Remove<IService>(ServiceLifetime.Singleton);
        Assert.Empty(services);

        // Registers each IService implementation found in the assembly; the test sorts the results
        // because their order is not asserted.
        services.AddSingleton<IService>(typeof(IService).Assembly);
        Assert.Equal(new[] { typeof(ServiceA), typeof(ServiceB), typeof(ServiceC) }, Implementations().OrderBy(x => x!.Name));
    }
}
