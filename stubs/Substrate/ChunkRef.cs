// A small replacement for the Substrate library, written for FlatMapGen: a chunk of 16 by 128 by
// 16 blocks, its light, and the blocks that the generator places.
using System;
using System.IO;
using System.IO.Compression;

namespace Substrate
{
    /// <summary>
    /// One chunk of a world, at chunk coordinates X and Z.
    /// </summary>
    public class ChunkRef
    {
        private readonly BetaChunkManager manager;
        private bool isTerrainPopulated;

        internal ChunkRef(BetaChunkManager manager, int x, int z)
        {
            this.manager = manager;
            X = x;
            Z = z;
            Blocks = new ChunkBlocks(this);
            MarkChanged();
        }

        public int X { get; }

        public int Z { get; }

        public ChunkBlocks Blocks { get; }

        public bool IsTerrainPopulated
        {
            get { return isTerrainPopulated; }
            set
            {
                isTerrainPopulated = value;
                MarkChanged();
            }
        }

        /// <summary>
        /// True from a change until the manager has saved the chunk.
        /// </summary>
        internal bool Changed { get; set; }

        /// <summary>
        /// Puts the chunk on the manager's list for its next Save, once.
        /// </summary>
        internal void MarkChanged()
        {
            if (!Changed)
            {
                Changed = true;
                manager.Changed.Add(this);
            }
        }

        /// <summary>
        /// The chunk's NBT, zlib-compressed as the region file holds it.
        /// </summary>
        internal byte[] Compress()
        {
            MemoryStream data = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(data, CompressionLevel.Optimal))
            {
                NbtWriter nbt = new NbtWriter(zlib);
                nbt.BeginCompound("");
                nbt.BeginCompound("Level");
                nbt.Int("xPos", X);
                nbt.Int("zPos", Z);
                nbt.Byte("TerrainPopulated", (byte)(IsTerrainPopulated ? 1 : 0));
                nbt.Long("LastUpdate", 0);
                Blocks.Write(nbt);
                nbt.EmptyList("Entities");
                nbt.EmptyList("TileEntities");
                nbt.EndCompound();
                nbt.EndCompound();
            }
            return data.ToArray();
        }
    }

    /// <summary>
    /// The block ids and light of one chunk. A block's index is y + z * 128 + x * 2048.
    /// </summary>
    public class ChunkBlocks
    {
        private readonly ChunkRef chunk;
        private readonly byte[] ids = new byte[32768];
        private readonly byte[] data = new byte[16384];
        private readonly byte[] skyLight = new byte[16384];
        private readonly byte[] blockLight = new byte[16384];
        private readonly byte[] heightMap = new byte[256];

        internal ChunkBlocks(ChunkRef chunk)
        {
            this.chunk = chunk;
        }

        /// <summary>
        /// While true, each SetID rebuilds the chunk's light; while false, SetID leaves it alone.
        /// </summary>
        public bool AutoLight { get; set; } = true;

        public void SetID(int x, int y, int z, int id)
        {
            if (x < 0 || x > 15 || y < 0 || y > 127 || z < 0 || z > 15)
            {
                throw new ArgumentOutOfRangeException(null, "The block at (" + x + ", " + y + ", " + z + ") is outside the chunk: x and z run from 0 to 15, y from 0 to 127");
            }
            ids[y + z * 128 + x * 2048] = (byte)id;
            chunk.MarkChanged();
            if (AutoLight)
            {
                RebuildBlockLight();
                RebuildSkyLight();
            }
        }

        /// <summary>
        /// Block light comes from light-giving blocks. None of the blocks that this replacement
        /// knows gives light, so it is 0 everywhere.
        /// </summary>
        public void RebuildBlockLight()
        {
            Array.Clear(blockLight);
            chunk.MarkChanged();
        }

        /// <summary>
        /// In each column, sky light is 15 above the highest block that is not air and 0 from that
        /// block down. HeightMap holds that block's y + 1, or 0 for an empty column.
        /// </summary>
        public void RebuildSkyLight()
        {
            for (int x = 0; x < 16; x++)
            {
                for (int z = 0; z < 16; z++)
                {
                    int column = z * 128 + x * 2048;
                    int height = 128;
                    while (height > 0 && ids[column + height - 1] == 0)
                    {
                        height--;
                    }
                    heightMap[z * 16 + x] = (byte)height;
                    for (int y = 0; y < 128; y++)
                    {
                        SetNibble(skyLight, column + y, y < height ? 0 : 15);
                    }
                }
            }
            chunk.MarkChanged();
        }

        internal void Write(NbtWriter nbt)
        {
            nbt.Bytes("Blocks", ids);
            nbt.Bytes("Data", data);
            nbt.Bytes("SkyLight", skyLight);
            nbt.Bytes("BlockLight", blockLight);
            nbt.Bytes("HeightMap", heightMap);
        }

        /// <summary>
        /// Sets the four bits of index i: the low half of byte i / 2 for an even i, else the high.
        /// </summary>
        private static void SetNibble(byte[] nibbles, int i, int value)
        {
            int shift = (i & 1) * 4;
            nibbles[i / 2] = (byte)((nibbles[i / 2] & ~(0xF << shift)) | (value << shift));
        }
    }

    /// <summary>
    /// The blocks that the generator places, by id.
    /// </summary>
    public class BlockInfo
    {
        public static readonly BlockInfo Stone = new BlockInfo(1);
        public static readonly BlockInfo Dirt = new BlockInfo(3);
        public static readonly BlockInfo Bedrock = new BlockInfo(7);
        public static readonly BlockInfo Sand = new BlockInfo(12);

        private BlockInfo(int id)
        {
            ID = id;
        }

        public int ID { get; }
    }
}
