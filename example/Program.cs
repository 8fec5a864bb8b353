/*
 * Builds an in-memory configuration and a service collection, lets a module register a greeting,
 * binds JobSettings from the configuration root with the ISO date validator, and scans this
 * assembly for chain steps and their runner. Registration must finish before BuildServiceProvider,
 * because everything printed inside the using block is resolved from that provider. The last three
 * lines use stand-alone extension methods and need no container.
 */
using Demands;
using Demands.Common;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Solo.Toolbox.Chains;
using Solo.Toolbox.Configurations;
using Solo.Toolbox.Extensions;

// Start is written without zero padding, the same form the validator test reports as a bad date
// for Day.
var configuration = new ConfigurationBuilder()
    .AddInMemoryCollection(new Dictionary<string, string?> { ["Name"] = "nightly", ["Start"] = "2024-1-5" })
    .Build();

var services = new ServiceCollection();
services.AddSingleton<IConfiguration>(configuration);
// Supplies the ILogger<T> services, such as the one the validator test hands
// IsoDateOptionsValidator explicitly.
services.AddLogging(builder => builder.AddSimpleConsole());
services.AddModule(new GreetingModule(configuration));
// The bound JobSettings instance is returned at once, so settings.Name is readable before any
// provider exists.
var settings = services.AddConfiguration<JobSettings, IsoDateOptionsValidator<JobSettings>>(configuration);
// Finds the IJobStep steps and JobRunner below; the test shows that calling this twice adds
// nothing more.
services.AddChains(typeof(JobSettings).Assembly);

using (var provider = services.BuildServiceProvider())
{
    Console.WriteLine(provider.GetRequiredService<Greeting>().Text);
    // Runs load, transform, save in that order, because each step declares a dependency only on
    // the one before it.
    provider.GetRequiredService<IChainRunner<IJobStep>>().RunAllSteps(step => Console.WriteLine($"Step: {step.Name}"));
    Console.WriteLine($"Settings: {settings.Name}, start {provider.GetRequiredService<IOptions<JobSettings>>().Value.Start:yyyy-MM-dd}");
}

Console.WriteLine(3.ToQuantity("файл", "файла", "файлов"));
Console.WriteLine(new TimeSpan(1, 2, 30, 0).ToHoursMinutesString());
// Range 1..7 cut into batches of three gives 1,2,3 then 4,5,6 then 7.
Console.WriteLine(string.Join(" | ", Enumerable.Range(1, 7).Batch(3).Select(batch => batch.ToCommaSeparatedString())));

record Greeting(string Text);

class GreetingModule(IConfiguration configuration) : DllModule(configuration)
{
    public override void RegisterServices(IServiceCollection services)
        => services.AddSingleton(new Greeting($"Hello from {nameof(GreetingModule)}"));
}

[Configuration]
class JobSettings : ICustomConfiguration
{
    public string? Name { get; set; }
    public DateTime Start { get; set; }
}

interface IJobStep : IChainStep
{
    string Name { get; }
}

class Load : IJobStep
{
    public string Name => "load";
    public bool IsDependentOn(IChainStep step) => false;
}

class Transform : IJobStep
{
    public string Name => "transform";
    public bool IsDependentOn(IChainStep step) => step is Load;
}

class Save : IJobStep
{
    public string Name => "save";
    public bool IsDependentOn(IChainStep step) => step is Transform;
}

class JobRunner(IEnumerable<IJobStep> steps) : ChainRunner<IJobStep>(steps);
