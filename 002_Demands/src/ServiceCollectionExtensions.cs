namespace Demands;

public static partial class ServiceCollectionExtensions
{
}
