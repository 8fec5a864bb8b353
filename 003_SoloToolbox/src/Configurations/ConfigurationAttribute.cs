namespace Solo.Toolbox.Configurations;

/// <summary>
/// Names the configuration section to bind; without a key the configuration root is bound.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ConfigurationAttribute(string? key = null) : Attribute
{
    public string? Key { get; } = key;
}
