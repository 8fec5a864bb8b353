/*
 * Contract for units that register their services for dependency injection.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Demands.Common;

public interface IModule
{
    void RegisterServices(IServiceCollection services);
}
