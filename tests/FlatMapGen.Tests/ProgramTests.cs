using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using Xunit;

namespace FlatMapGen.Tests
{
    /// <summary>
    /// Runs Main as the program runs it, answering its questions, and reads back the files that it
    /// writes. Console is shared by the whole process, so every test of Main stays in this class.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private readonly string folder = Directory.CreateTempSubdirectory("flatmapgen").FullName;

        private string World
        {
            get { return Path.Combine(folder, "world"); }
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void BuildsTheFlatWorldThatWasAskedFor()
        {
            string output = Run(World, "1", "10", "stone", "creative");

            Assert.Equal(5, output.Split("Built Chunk").Length);
            Assert.Contains("Genration complete!", output);
            byte[] level = Level();
            ReadOnlySpan<byte> name = Tag(level, "LevelName");
            Assert.Equal(World, Encoding.UTF8.GetString(name.Slice(2, BinaryPrimitives.ReadUInt16BigEndian(name))));
            Assert.Equal(1, Int(level, "GameType"));
            Assert.Equal(10, Int(level, "SpawnY"));
            byte[] chunk = Chunk();
            Assert.Equal(new byte[] { 7, 7, 1, 1, 1, 1, 1, 1, 1, 1, 0 }, Tag(chunk, "Blocks").Slice(4, 11).ToArray());
            // The sky light of y 9 is the high half of byte 4, that of y 10 the low half of byte 5.
            ReadOnlySpan<byte> sky = Tag(chunk, "SkyLight").Slice(4);
            Assert.Equal(0, sky[4] >> 4);
            Assert.Equal(15, sky[5] & 15);
        }

        [Fact]
        public void FloorTypesGameModesAndLowFloors()
        {
            // Below height 7 the material overwrites the bedrock.
            Run(World, "1", "5", "dirt", "survival");
            Assert.Equal(0, Int(Level(), "GameType"));
            Assert.Equal(new byte[] { 3, 3, 3, 3, 3, 0 }, Tag(Chunk(), "Blocks").Slice(4, 6).ToArray());

            Directory.Delete(World, true);
            Run(World, "1", "10", "sand", "creative");
            Assert.Equal(12, Tag(Chunk(), "Blocks")[4 + 9]);

            // No layer is written below y 0: height 3 is all material, height 0 bedrock alone.
            Directory.Delete(World, true);
            Run(World, "1", "3", "stone", "survival");
            Assert.Equal(new byte[] { 1, 1, 1, 0 }, Tag(Chunk(), "Blocks").Slice(4, 4).ToArray());
            Directory.Delete(World, true);
            Run(World, "1", "0", "stone", "survival");
            Assert.Equal(new byte[] { 7, 7, 0 }, Tag(Chunk(), "Blocks").Slice(4, 3).ToArray());
        }

        [Theory]
        [InlineData("", "1", "10", "stone", "creative", "enter a valid name")]
        [InlineData("world", "abc", "10", "stone", "creative", "enter a valid world size")]
        [InlineData("world", "1", "x", "stone", "creative", "enter a valid height")]
        [InlineData("world", "1", "10", "Stone", "creative", "enter a valid floor type")]
        [InlineData("world", "1", "10", "stone", "peaceful", "enter a valid game mode")]
        public void BadAnswersShowTheirMessageAndWriteNothing(string name, string size, string height, string floor, string mode, string message)
        {
            string output = Run(name == "world" ? World : name, size, height, floor, mode);

            Assert.Contains(message, output);
            Assert.False(Directory.Exists(World));
        }

        [Fact]
        public void AnExistingFolderIsLeftAsItWas()
        {
            Directory.CreateDirectory(World);
            File.WriteAllText(Path.Combine(World, "keep.txt"), "mine");

            string output = Run(World, "1", "10", "stone", "creative");

            Assert.Contains("with the name '" + World + "' doesn't already exist", output);
            Assert.Equal(new[] { Path.Combine(World, "keep.txt") }, Directory.GetFileSystemEntries(World));
            Assert.Equal("mine", File.ReadAllText(Path.Combine(World, "keep.txt")));
        }

        /// <summary>
        /// Types the answers into Main, one a line, and returns what it printed.
        /// </summary>
        private static string Run(params string[] answers)
        {
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader(string.Join("\n", answers) + "\n\n"));
            Console.SetOut(output);
            Assembly.Load("FlatMapGen").GetType("FlatMapGen.Program")
                .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { new string[0] });
            return output.ToString();
        }

        private byte[] Level()
        {
            return Unpack(new GZipStream(File.OpenRead(Path.Combine(World, "level.dat")), CompressionMode.Decompress));
        }

        /// <summary>
        /// The NBT of chunk (0, 0), whose header entry is the first of r.0.0.mcr.
        /// </summary>
        private byte[] Chunk()
        {
            byte[] region = File.ReadAllBytes(Path.Combine(World, "region", "r.0.0.mcr"));
            int start = (BinaryPrimitives.ReadInt32BigEndian(region) >> 8) * 4096;
            int length = BinaryPrimitives.ReadInt32BigEndian(region.AsSpan(start));
            Assert.Equal(2, region[start + 4]);
            return Unpack(new ZLibStream(new MemoryStream(region, start + 5, length - 1), CompressionMode.Decompress));
        }

        private static byte[] Unpack(Stream compressed)
        {
            using (compressed)
            {
                MemoryStream data = new MemoryStream();
                compressed.CopyTo(data);
                return data.ToArray();
            }
        }

        /// <summary>
        /// The bytes that follow the name of the first NBT tag called name (shorter than 128 bytes).
        /// </summary>
        private static ReadOnlySpan<byte> Tag(byte[] nbt, string name)
        {
            byte[] key = Encoding.UTF8.GetBytes("\0" + (char)name.Length + name);
            int at = nbt.AsSpan().IndexOf(key);
            Assert.True(at >= 0, name + " is missing");
            return nbt.AsSpan(at + key.Length);
        }

        private static int Int(byte[] nbt, string name)
        {
            return BinaryPrimitives.ReadInt32BigEndian(Tag(nbt, name));
        }
    }
}
