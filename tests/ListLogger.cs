using Microsoft.Extensions.Logging;

namespace Tests;

/// <summary>
/// Keeps every formatted entry and scope so a test can read what was logged.
/// </summary>
public class ListLogger<T> : ILogger<T>
{
    public List<string> Messages { get; } = [];
    public List<object> Scopes { get; } = [];

    public IDisposable? BeginScope<TState>(TState state) where TState : notnull
    {
        Scopes.Add(state);
        return null;
    }

    public bool IsEnabled(LogLevel logLevel) => true;

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        => Messages.Add($"{logLevel}: {formatter(state, exception)}");
}
