/*
 * Unit tests for the chain runner, configuration binding with ISO date checking, dictionary
 * helpers, the per-key lock and StateHolder. The pipeline step classes form one dependency graph:
 * Start comes first, Early and Late both follow Start with Order choosing between them, and
 * AfterEarly follows Early. AddChains discovers them, and the tests check the resulting run order.
 * The binding tests build their configuration from key-value pairs through the Configuration
 * helper.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Solo.Toolbox.Chains;
using Solo.Toolbox.Common;
using Solo.Toolbox.Configurations;
using Solo.Toolbox.Extensions;
using Solo.Toolbox.StateHolders;
using Xunit;

namespace Tests;

public class SoloToolboxTests
{
    interface IPipelineStep : IChainStep;

    class Start : IPipelineStep
    {
        /// <summary>
        /// No dependency, so this step is the root of the chain.
        /// </summary>
        public bool IsDependentOn(IChainStep step) => false;
    }

    class Late : IPipelineStep
    {
        public bool IsDependentOn(IChainStep step) => step is Start;
        public int Order => 2;
    }

    class Early : IPipelineStep
    {
        public bool IsDependentOn(IChainStep step) => step is Start;
        /// <summary>
        /// A lower Order than Late, so Early runs before it although both depend only on Start.
        /// </summary>
        public int Order => 1;
    }

    class AfterEarly : IPipelineStep
    {
        /// <summary>
        /// Runs directly after Early and before Late, which gives the order Start, Early,
        /// AfterEarly, Late.
        /// </summary>
        public bool IsDependentOn(IChainStep step) => step is Early;
    }

    class PipelineRunner(IEnumerable<IPipelineStep> steps) : ChainRunner<IPipelineStep>(steps);

    [Configuration("Db")]
    class DbSettings : ICustomConfiguration
    {
        public string? Host { get; set; }
    }

    /// <summary>
    /// Has no attribute; the test shows it binds the Mail section, named from the type name.
    /// </summary>
    class MailConfiguration : ICustomConfiguration
    {
        public string? Host { get; set; }
    }

    class Window
    {
        public DateTime From { get; set; }
    }

    [Configuration]
    class Schedule : ICustomConfiguration
    {
        public string? Host { get; set; }
        public DateOnly Day { get; set; }
        public DateTime At { get; set; }
        public DateTimeOffset Until { get; set; }
        /// <summary>
        /// Absent from the configuration; the validator test checks that it is not reported.
        /// </summary>
        public DateTime? Missing { get; set; }
        public Window? Nested { get; set; }
        public List<Window> Windows { get; set; } = [];
    }

    class Counter(int initial) : StateHolder<int>(initial);

    static IConfiguration Configuration(params (string Key, string Value)[] values)
        => new ConfigurationBuilder().AddInMemoryCollection(values.Select(x => KeyValuePair.Create(x.Key, (string?)x.Value))).Build();

    [Fact]
    public void AddChainsResolvesARunnerThatRunsStepsInChainOrder()
    {
        var services = new ServiceCollection();
        services.AddChains(typeof(SoloToolboxTests).Assembly);
        var count = services.Count;
        services.AddChains(typeof(SoloToolboxTests).Assembly);
        // A second scan of the same assembly adds no registrations.
        Assert.Equal(count, services.Count);

        var names = new List<string>();
        services.BuildServiceProvider().GetRequiredService<IChainRunner<IPipelineStep>>().RunAllSteps(x => names.Add(x.GetType().Name));

        Assert.Equal(new[] { "Start", "Early", "AfterEarly", "Late" }, names);
    }

    [Fact]
    public async Task AsyncRunAwaitsEachStepBeforeTheNext()
    {
        var running = 0;
        var names = new List<string>();

        // Steps are passed out of order; the running counter shows that each callback finishes
        // before the next one starts.
        await new PipelineRunner([new Late(), new Start(), new Early()]).RunAllSteps(async x =>
        {
            Assert.Equal(1, ++running);
            await Task.Delay(10);
            names.Add(x.GetType().Name);
            running--;
        });

        Assert.Equal(new[] { "Start", "Early", "Late" }, names);
    }

    [Fact]
    public void WrongChainsAreRefused()
    {
        var early = new Early();

        // Two Start instances are refused with InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new PipelineRunner([new Start(), new Start()]));
        // The same step instance given twice is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => new PipelineRunner([new Start(), early, early]));
    }

    [Fact]
    public void AddConfigurationBindsTheSectionNamedByAttributeOrTypeName()
    {
        var services = new ServiceCollection();
        var configuration = Configuration(("Db:Host", "db"), ("Mail:Host", "mail"));

        Assert.Equal("db", services.AddConfiguration<DbSettings>(configuration).Host);
        // Mail:Host is bound because the section name comes from MailConfiguration.
        Assert.Equal("mail", services.AddConfiguration<MailConfiguration>(configuration).Host);

        var provider = services.BuildServiceProvider();
        Assert.Equal("db", provider.GetRequiredService<IOptions<DbSettings>>().Value.Host);
        // The bound type is resolvable directly, not only through IOptions.
        Assert.Equal("mail", provider.GetRequiredService<MailConfiguration>().Host);
    }

    [Fact]
    public void IsoDateValidatorLogsEveryBadDateOfTheRootSection()
    {
        // Only Windows:0, in round-trip ISO form, is a valid date; the other date values use
        // slashes, a space, or a missing zero, and should be reported.
        var configuration = Configuration(
            ("Host", "root"),
            ("Day", "2024-1-5"),
            ("At", "2024-01-05 10:00"),
            ("Until", "01/05/2024 10:00 +03:00"),
            ("Nested:From", "2024/01/05"),
            ("Windows:0:From", "2024-01-05T10:00:00.0000000Z"),
            ("Windows:1:From", "5 Jan 2024"));
        var logger = new ListLogger<IsoDateOptionsValidator<Schedule>>();
        var services = new ServiceCollection();
        services.AddSingleton(configuration);
        services.AddSingleton<ILogger<IsoDateOptionsValidator<Schedule>>>(logger);

        Assert.Equal("root", services.AddConfiguration<Schedule, IsoDateOptionsValidator<Schedule>>(configuration).Host);
        Assert.Equal("root", services.BuildServiceProvider().GetRequiredService<IOptions<Schedule>>().Value.Host);

        // All bad dates go into one message, each path prefixed with the type name and list
        // indexes written as Windows[1].
        var message = Assert.Single(logger.Messages);
        foreach (var path in new[] { "Day", "At", "Until", "Nested:From", "Windows[1]:From" })
            Assert.Contains($"[Schedule:{path}]", message);
        Assert.DoesNotContain("Windows[0]", message);
        Assert.DoesNotContain("Missing", message);
    }

    [Fact]
    public void DictionaryReadsAddsAndMerges()
    {
        var guid = Guid.NewGuid();
        var values = new Dictionary<string, string> { ["at"] = "2024-01-05", ["bad"] = "no", ["id"] = guid.ToString() };

        Assert.Equal("no", values.GetString("bad"));
        Assert.Null(values.GetString("none"));
        Assert.Equal(new DateTime(2024, 1, 5), values.GetDateTime("at"));
        // A value that cannot be parsed throws instead of giving a default.
        Assert.Throws<FormatException>(() => values.GetDateTime("bad"));
        Assert.Equal(guid, values.GetGuidOrDefault("id"));
        // An unparsable Guid gives null instead of throwing.
        Assert.Null(values.GetGuidOrDefault("bad"));

        var calls = 0;
        string Make(string key)
        {
            calls++;
            return key + "!";
        }
        Assert.Equal("new!", values.GetOrAdd("new", Make));
        Assert.Equal("new!", values.GetOrAdd("new", Make));
        // The factory runs only on the first call for a key.
        Assert.Equal(1, calls);
        Assert.Equal("new!", values.GetOrDefault("new"));

        var counts = new Dictionary<string, int> { ["a"] = 1 };
        counts.MergeAdd(new Dictionary<string, int> { ["a"] = 2, ["b"] = 3 });
        // Shared keys are summed (1+2=3), and new keys are copied.
        Assert.Equal(new Dictionary<string, int> { ["a"] = 3, ["b"] = 3 }, counts);

        var spans = new Dictionary<string, TimeSpan>();
        spans.SetOrAdd("k", TimeSpan.FromSeconds(5));
        spans.SetOrAdd("k", TimeSpan.FromSeconds(3));
        // The existing TimeSpan is added to: 5 s + 3 s = 8 s.
        Assert.Equal(TimeSpan.FromSeconds(8), spans["k"]);
    }

    [Fact]
    public async Task KeyLockSerialisesPerKey()
    {
        var keyLock = new KeyLock<string>();
        await keyLock.EnterLock("a");

        var sameKey = keyLock.EnterLock("a");
        // A different key is not blocked by the held "a".
        Assert.True(keyLock.EnterLock("b").IsCompleted);
        Assert.False(sameKey.IsCompleted);

        // Releasing "a" lets the waiting EnterLock for "a" complete; it then holds the lock, so
        // the next line releases it again.
        keyLock.ExitLock("a");
        await sameKey.WaitAsync(TimeSpan.FromSeconds(5));
        keyLock.ExitLock("a");
        keyLock.ExitLock("b");

        // After each enter is matched by an exit, "a" can be entered at once.
        Assert.True(keyLock.EnterLock("a").IsCompleted);
    }

    [Fact]
    public async Task StateHolderGetsSetsAndObserves()
    {
        var holder = new Counter(1);
        // Observe completes only on the next Set, with the new value.
        var next = holder.Observe();
        Assert.False(next.IsCompleted);

        holder.Set(2);
        Assert.Equal(2, await next);
        Assert.Equal(2, holder.Get());
        // Already completed, since the value is already 2.
        Assert.True(holder.ObserveBefore(2).IsCompleted);

        var before = holder.ObserveBefore(4);
        // Completes once the value is set to 4.
        Assert.False(before.IsCompleted);
        holder.Set(4);
        await before.WaitAsync(TimeSpan.FromSeconds(5));
    }
}
