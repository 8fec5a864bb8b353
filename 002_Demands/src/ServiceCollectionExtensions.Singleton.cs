/*
 * Shortcuts that fix the lifetime for the Replace and Remove helpers, plus a targeted singleton
 * swap that drops one specific implementation before adding another.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Demands
{
    public static partial class ServiceCollectionExtensions
    {
        public static IServiceCollection ReplaceSingleton<TService, TImplementation>(this IServiceCollection services)
            where TService : class
            where TImplementation : class, TService
            => services.Replace<TService, TImplementation>(ServiceLifetime.Singleton);

        /// <summary>
        /// Unlike the two-argument form, only the singleton whose implementation is
        /// TImplementationToRemove is dropped. Other registrations of TService stay, and the new
        /// one is appended after them.
        /// </summary>
        public static IServiceCollection ReplaceSingleton<TService, TImplementationToRemove, TImplementationToAdd>(
            this IServiceCollection services)
            where TService : class
            where TImplementationToRemove : class, TService
            where TImplementationToAdd : class, TService
        {
            services.Remove<TService, TImplementationToRemove>(ServiceLifetime.Singleton);

            // Added even when nothing was removed, so a second call leaves two
            // TImplementationToAdd singletons.
            var descriptor = new ServiceDescriptor(typeof(TService), typeof(TImplementationToAdd),
                ServiceLifetime.Singleton);
            services.Add(descriptor);

            return services;
        }

        /// <summary>
        /// Removes only a singleton whose registered type, or instance type, is exactly
        /// TImplementation.
        /// </summary>
        public static IServiceCollection RemoveSingleton<TService, TImplementation>(this IServiceCollection services)
            where TService : class
            where TImplementation : class, TService
            => services.Remove<TService, TImplementation>(ServiceLifetime.Singleton);

        public static IServiceCollection RemoveTransient<TService, TImplementation>(this IServiceCollection services)
            where TService : class
            where TImplementation : class, TService
            => services.Remove<TService, TImplementation>(ServiceLifetime.Transient);

        /// <summary>
        /// Replaces whatever single registration TService has, whatever its lifetime, with a scoped
        /// one.
        /// </summary>
        public static IServiceCollection ReplaceScoped<TService, TImplementation>(this IServiceCollection services)
            where TService : class
            where TImplementation : class, TService
            => services.Replace<TService, TImplementation>(ServiceLifetime.Scoped);

        public static IServiceCollection ReplaceTransient<TService, TImplementation>(this IServiceCollection services)
            where TService : class
            where TImplementation : class, TService
            => services.Replace<TService, TImplementation>(ServiceLifetime.Transient);
    }
}
