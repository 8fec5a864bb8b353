namespace Solo.Toolbox.Configurations;

/// <summary>
/// Marks a caller's configuration class that AddConfiguration can bind.
/// </summary>
public interface ICustomConfiguration
{
}
