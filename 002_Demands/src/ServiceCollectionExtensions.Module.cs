/*
 * Lets a module register its own services by handing it the collection in one call.
 */
using Demands.Common;
using Microsoft.Extensions.DependencyInjection;

namespace Demands
{
    public static partial class ServiceCollectionExtensions
    {
        public static void AddModule(this IServiceCollection self, IModule module)
        {
            module
                .RegisterServices(self);
        }
    }
}
