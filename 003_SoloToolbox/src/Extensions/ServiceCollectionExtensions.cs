/*
 * Registers the chain steps and runners found in an assembly as transient services. It also binds
 * configuration sections into options, an injectable configuration object and an instance that can
 * be used at once.
 */
using System.Reflection;
using Solo.Toolbox.Chains;
using Solo.Toolbox.Configurations;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Solo.Toolbox.Extensions;

public static class ServiceCollectionExtensions
{
    public static void AddChains(this IServiceCollection self, Assembly assembly)
    {
        self.AddChainSteps(assembly);
        self.AddChainRunners(assembly);
    }

    public static TConfig AddConfiguration<TConfig, TValidation>(this IServiceCollection self, IConfiguration configuration)
        where TConfig : class, ICustomConfiguration, new()
        where TValidation : class, IValidateOptions<TConfig>
    {
        // The returned instance is bound directly and never passes through TValidation, which
        // applies only to options resolved from the container.
        var config = self.AddConfiguration<TConfig>(configuration);

        self.AddSingleton<IValidateOptions<TConfig>, TValidation>();

        return config;
    }

    public static TConfig AddConfiguration<TConfig>(this IServiceCollection self, IConfiguration configuration)
        where TConfig : class, ICustomConfiguration, new()
    {
        var key = GetKey(typeof(TConfig));
        // A null key binds the whole configuration root instead of a section.
        var section = key is null ? configuration : configuration.GetSection(key);
        self.AddOptions<TConfig>().Bind(section);
        // Lets consumers inject TConfig directly. It resolves through IOptions, so registered
        // validators run when it is first resolved.
        self.AddSingleton(x => x.GetRequiredService<IOptions<TConfig>>().Value);

        // A separate instance is bound now, so it can be used during startup before the container
        // exists.
        var config = new TConfig();

        section.Bind(config);

        return config;
    }

    private static void AddChainSteps(this IServiceCollection self, Assembly assembly)
    {
        var contractType = typeof(IChainStep);

        // Concrete non-generic classes are registered under every interface that derives from
        // IChainStep, but not under IChainStep itself. A class Foo implementing IFooStep :
        // IChainStep is registered as IFooStep to Foo.
        assembly.GetTypes()
            .Where(x => x is { IsClass: true, IsAbstract: false, IsGenericType: false })
            .SelectMany(
                implType =>
                    implType.GetInterfaces()
                        .Where(iface => contractType.IsAssignableFrom(iface) && iface != contractType)
                        .Select(iface => new { iface, implType })
            )
            .ForEach(x =>
            {
                // Skipping pairs that are already present keeps repeated AddChains calls from
                // adding duplicates.
                if (!self.Any(sd => sd.ServiceType == x.iface && sd.ImplementationType == x.implType))
                {
                    self.Add(new ServiceDescriptor(x.iface, x.implType, ServiceLifetime.Transient));
                }
            });
    }

    private static void AddChainRunners(this IServiceCollection self, Assembly assembly)
    {
        var contractType = typeof(IChainRunner<>);

        assembly.GetTypes()
            .Where(x => x is { IsClass: true, IsAbstract: false, IsGenericType: false })
            .Select(
                x => new
                {
                    Implementation = x,
                    Interface = x.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == contractType)
                }
            )
            .Where(x => x.Interface != default)
            .ForEach(
                x =>
                {
                    if (!self.Any(sd => sd.ServiceType == x.Interface && sd.ImplementationType == x.Implementation))
                    {
                        self.Add(new ServiceDescriptor(x.Interface, x.Implementation, ServiceLifetime.Transient));
                    }
                }
            );
    }

    private static string? GetKey(Type configType)
    {
        var configAttr = configType.GetCustomAttributes(typeof(ConfigurationAttribute), true);

        if (configAttr.Length == 0)
        {
            // Without the attribute, the key is the type name with every "Configuration" removed,
            // so DatabaseConfiguration gives "Database".
            return configType.Name.Replace("Configuration", "");
        }

        // An attribute whose Key is null leads to binding the whole configuration.
        return (configAttr.First() as ConfigurationAttribute)?.Key;
    }
}
