/*
 * Hashes either a stream's remaining bytes or a string's UTF-8 bytes with SHA-256, returning the
 * 32-byte digest.
 */
using System.IO;
using System.Security.Cryptography;

namespace Demands.Common.Extensions;

public static class SHA256Extensions
{
    public static byte[] ComputeSHA256(this Stream self)
    {
        using (var alg = SHA256.Create())
        {
            // Reads from the stream's current position to its end and leaves the stream open.
            return alg.ComputeHash(self);
        }
    }

    public static byte[] ComputeToSHA256(this string self)
    {
        using (var alg = SHA256.Create())
        {
            return alg.ComputeHash(System.Text.Encoding.UTF8.GetBytes(self));
        }
    }
}
