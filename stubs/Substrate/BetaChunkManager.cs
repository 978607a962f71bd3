// A small replacement for the Substrate library, written for FlatMapGen: the chunks of a world and
// the region files (region/r.RX.RZ.mcr, 32 by 32 chunks each) that they are saved in.
using System;
using System.Collections.Generic;
using System.IO;

namespace Substrate
{
    /// <summary>
    /// Creates a world's chunks and saves them into its region files.
    /// </summary>
    public class BetaChunkManager
    {
        private const int SectorSize = 4096;
        private readonly string regionPath;

        internal BetaChunkManager(string regionPath)
        {
            this.regionPath = regionPath;
        }

        /// <summary>
        /// The chunks created or changed since the last Save.
        /// </summary>
        internal List<ChunkRef> Changed { get; } = new List<ChunkRef>();

        /// <summary>
        /// A new chunk of air at chunk coordinates x and z.
        /// </summary>
        public ChunkRef CreateChunk(int x, int z)
        {
            return new ChunkRef(this, x, z);
        }

        /// <summary>
        /// Writes each chunk created or changed since the last Save into its region file.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(regionPath);
            foreach (ChunkRef chunk in Changed)
            {
                Write(chunk);
                chunk.Changed = false;
            }
            Changed.Clear();
        }

        /// <summary>
        /// Adds the chunk at the end of its region file, padded to whole 4 KiB sectors, and points
        /// the header at it. An earlier copy of the same chunk is left as unused sectors.
        /// </summary>
        private void Write(ChunkRef chunk)
        {
            byte[] data = chunk.Compress();
            string path = Path.Combine(regionPath, "r." + (chunk.X >> 5) + "." + (chunk.Z >> 5) + ".mcr");
            using (FileStream file = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                // The header: 1024 sector offsets and counts, then 1024 timestamps.
                if (file.Length < 2 * SectorSize)
                {
                    file.SetLength(2 * SectorSize);
                }
                int sector = (int)(file.Length / SectorSize);
                int sectors = (data.Length + 5 + SectorSize - 1) / SectorSize;
                file.Position = (long)sector * SectorSize;
                NbtWriter.WriteBigEndian(file, data.Length + 1, 4);
                file.WriteByte(2);
                file.Write(data);
                file.SetLength((long)(sector + sectors) * SectorSize);

                int index = (chunk.X & 31) + (chunk.Z & 31) * 32;
                file.Position = index * 4;
                NbtWriter.WriteBigEndian(file, (sector << 8) | sectors, 4);
                file.Position = SectorSize + index * 4;
                NbtWriter.WriteBigEndian(file, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), 4);
            }
        }
    }
}
