/*
 * Reads a stream from its current position to its end into a new byte array, either synchronously
 * or asynchronously, without disposing the input.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Demands;

public static class StreamExtensions
{
    public static byte[] ReadFully(this Stream input)
    {
        using (var ms = new MemoryStream())
        {
            input.CopyTo(ms);
            return ms.ToArray();
        }
    }

    public static async Task<byte[]> ReadFullyAsync(this Stream input, CancellationToken ct)
    {
        using (var ms = new MemoryStream())
        {
            // If ct cancels the copy, the partial buffer is discarded along with the MemoryStream.
            await input.CopyToAsync(ms, ct);
            return ms.ToArray();
        }
    }
}
