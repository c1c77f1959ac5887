/*
 * Copies the stream from its current position to its end into memory and returns the bytes,
 * leaving the input stream open for its owner.
 */
using System.IO;

namespace Sysabex.WorkBox.Activities
{
    public sealed partial class WBAddItemActivity
    {
        /// <summary>Reads a stream to its end.</summary>
        private static byte[] ReadFully(Stream input)
        {
            using (var buffer = new MemoryStream())
            {
                input.CopyTo(buffer);
                return buffer.ToArray();
            }
        }
    }
}
