/*
 * Dequeues the front item, or returns default instead of throwing when the queue is empty.
 */
namespace Demands;
public static class QueueExtensions
{
	public static T? DequeueOrDefault<T>(this Queue<T> source) =>
		source.Count > 0 ? source.Dequeue() : default;
}
