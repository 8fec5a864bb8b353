/*
 * Edits an IServiceCollection in place and returns it for chaining. It can remove a registration
 * picked by service type, lifetime and optionally implementation, or swap a service's sole
 * registration for a new implementation and lifetime. It can also register every concrete type in
 * an assembly that implements a given interface as a singleton.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Demands
{
    public static partial class ServiceCollectionExtensions
    {
        public static IServiceCollection Remove<TService, TImplementation>(this IServiceCollection services, ServiceLifetime lifetime)
            where TService : class
            where TImplementation : class, TService
        {
            // A descriptor matches by its implementation type or by the runtime type of a
            // registered instance, so factory registrations never match. If two descriptors pass
            // all filters, SingleOrDefault throws.
            var descriptor = services
                .Where(x =>
                    x.ImplementationType == typeof(TImplementation) ||
                    (x.ImplementationInstance?.GetType() == typeof(TImplementation)))
                .Where(x => x.Lifetime == lifetime)
                .SingleOrDefault(d => d.ServiceType == typeof(TService));
            services.Remove(descriptor);
            return services;
        }

        public static IServiceCollection Remove<TService>(this IServiceCollection services, ServiceLifetime lifetime)
            where TService : class
        {
            // Any implementation of TService with this lifetime matches, so a second registration
            // of that kind makes SingleOrDefault throw.
            var descriptor = services
                .Where(x => x.Lifetime == lifetime)
                .SingleOrDefault(d => d.ServiceType == typeof(TService));
            services.Remove(descriptor);
            return services;
        }

        public static IServiceCollection Replace<TService, TImplementation>(this IServiceCollection services,
            ServiceLifetime lifetime)
            where TService : class
            where TImplementation : class, TService
        {
            // The lookup ignores lifetime, and the new lifetime comes only from the argument, so a
            // singleton replaced with Scoped becomes scoped.
            var descriptor = services.SingleOrDefault(d => d.ServiceType == typeof(TService));
            services.Remove(descriptor);
            descriptor = new ServiceDescriptor(typeof(TService), typeof(TImplementation), lifetime);
            services.Add(descriptor);
            return services;
        }

        public static IServiceCollection AddSingleton<TService>(this IServiceCollection self,
            System.Reflection.Assembly assembly)
        {
            var contractType = typeof(TService);
            // GetInterfaces includes inherited interfaces, so TService must be an interface and
            // indirect implementers count. Abstract types, and so the interface itself, are
            // skipped, and each match becomes a separate descriptor.
            assembly
                .GetTypes()
                .Where(x => x.GetInterfaces().Contains(contractType))
                .Where(x => !x.IsAbstract)
                .ForEach(x =>
                {
                    self.Add(new ServiceDescriptor(
                        contractType,
                        x,
                        ServiceLifetime.Singleton));
                });

            return self;
        }
    }
}
