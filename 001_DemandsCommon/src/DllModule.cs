/*
 * Base for service-registering modules; its constructor takes configuration but neither stores nor
 * uses it.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Demands.Common;

public abstract class DllModule : IModule
{
    protected DllModule(IConfiguration configuration)
    {
    }
    public abstract void RegisterServices(
        IServiceCollection services);
}
