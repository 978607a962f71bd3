// A small replacement for the Substrate library, written for FlatMapGen: the writer of the
// big-endian NBT tags that level.dat and the chunks in the region files are made of.
using System.IO;
using System.Text;

namespace Substrate
{
    /// <summary>
    /// Writes named NBT tags to a stream. A compound is closed with EndCompound.
    /// </summary>
    internal sealed class NbtWriter
    {
        private readonly Stream stream;

        internal NbtWriter(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Writes the lowest size bytes of value, the most significant first.
        /// </summary>
        internal static void WriteBigEndian(Stream stream, long value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
            {
                stream.WriteByte((byte)(value >> (8 * i)));
            }
        }

        internal void BeginCompound(string name)
        {
            Name(10, name);
        }

        internal void EndCompound()
        {
            stream.WriteByte(0);
        }

        internal void Byte(string name, byte value)
        {
            Name(1, name);
            stream.WriteByte(value);
        }

        internal void Int(string name, int value)
        {
            Name(3, name);
            WriteBigEndian(stream, value, 4);
        }

        internal void Long(string name, long value)
        {
            Name(4, name);
            WriteBigEndian(stream, value, 8);
        }

        internal void Bytes(string name, byte[] value)
        {
            Name(7, name);
            WriteBigEndian(stream, value.Length, 4);
            stream.Write(value);
        }

        internal void String(string name, string value)
        {
            Name(8, name);
            Text(value);
        }

        /// <summary>
        /// Writes a list of compounds that holds no element.
        /// </summary>
        internal void EmptyList(string name)
        {
            Name(9, name);
            stream.WriteByte(10);
            WriteBigEndian(stream, 0, 4);
        }

        private void Name(byte type, string name)
        {
            stream.WriteByte(type);
            Text(name);
        }

        private void Text(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteBigEndian(stream, bytes.Length, 2);
            stream.Write(bytes);
        }
    }
}
