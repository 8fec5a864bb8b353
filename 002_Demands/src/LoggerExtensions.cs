/*
 * ILogger helpers: a scope with a single key, an information dump of a ClaimsPrincipal's
 * identities and claims, and level-specific methods that log a message with a collection's count
 * while its first items travel in the scope.
 */
namespace Demands;
using Microsoft.Extensions.Logging;
using System.Security.Claims;

public static class LoggerExtensions
{
	public static IDisposable BeginScope(this ILogger self, string key, object value) =>
		self.BeginScope(new Dictionary<string, object> { [key] = value });

	public static void LogInformation(this ILogger self, ClaimsPrincipal? principal)
	{
		// Each line here is a separate information entry: the principal and identity type names,
		// each identity's name, then one entry per claim with its properties joined.
		self.LogInformation(principal?.GetType().Name);
		self.LogInformation(principal?.Identity?.GetType().Name);
		self.LogInformation(principal?.Identity?.Name);

		foreach (var id in principal?.Identities ?? [])
		{
			self.LogInformation(id.GetType().Name);
			self.LogInformation(id.Name);
		}

		var claims = principal?.Claims ?? [];
		foreach (var claim in claims)
		{
			self.LogInformation($"value: {claim.Value}, type: {claim.Type}, issuer: {claim.Issuer}, ValueType: {claim.ValueType}, origIssuer: {claim.OriginalIssuer}, props: {claim.Properties.Select(x => "Key:" + x.Key + " Value:" + x.Value).ToCommaSeparatedString()}");
		}
	}

	public static void LogInformation<T>(this ILogger self, IReadOnlyCollection<T> items, string message, params object?[] args) =>
		self.Log(LogLevel.Information, items, message, args);

	public static void LogWarning<T>(this ILogger self, IReadOnlyCollection<T> items, string message, params object?[] args) =>
		self.Log(LogLevel.Warning, items, message, args);

	public static void LogError<T>(this ILogger self, IReadOnlyCollection<T> items, string message, params object?[] args) =>
		self.Log(LogLevel.Error, items, message, args);

	public static void Log<T>(this ILogger self, LogLevel logLevel, IReadOnlyCollection<T> items, string message, params object?[] args)
	{
		// Only the first 20 items are attached to the scope, whatever the collection's size.
		using (self.BeginScope(new Dictionary<string, object?> { ["Items"] = items.Take(20), }))
		{
			// The suffix follows the message's end: "Found rows." becomes "Found rows. Count:
			// {Count}", while "Found rows" becomes "Found rows count: {Count}".
			var msg = message is null
						  ? "Detected items count: {Count}"
						  : message.Last() == '.'
							  ? message + " Count: {Count}"
							  : message + " count: {Count}";

			// The count is appended after the caller's arguments so that it fills {Count}, the
			// last placeholder in the template.
			var myargs = args.Append(items.Count()).ToArray();
			self.Log(logLevel, msg, myargs);
		}
	}
}
