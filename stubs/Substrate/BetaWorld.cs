// A small replacement for the Substrate library, written for FlatMapGen: a world in the Beta save
// format, its level.dat and the spawn point and game type that it records.
using System;
using System.IO;
using System.IO.Compression;

namespace Substrate
{
    /// <summary>
    /// A world in one folder: level.dat, and the chunks in region/.
    /// </summary>
    public class BetaWorld
    {
        private readonly string path;
        private readonly BetaChunkManager chunkManager;

        private BetaWorld(string path)
        {
            this.path = path;
            Level = new Level();
            chunkManager = new BetaChunkManager(Path.Combine(path, "region"));
        }

        public Level Level { get; }

        /// <summary>
        /// A new world in the folder path. Nothing is written before Save.
        /// </summary>
        public static BetaWorld Create(string path)
        {
            return new BetaWorld(path);
        }

        public BetaChunkManager GetChunkManager()
        {
            return chunkManager;
        }

        /// <summary>
        /// Writes level.dat, a gzip of the level's NBT.
        /// </summary>
        public void Save()
        {
            using (FileStream file = File.Create(Path.Combine(path, "level.dat")))
            using (GZipStream gzip = new GZipStream(file, CompressionLevel.Optimal))
            {
                NbtWriter nbt = new NbtWriter(gzip);
                nbt.BeginCompound("");
                nbt.BeginCompound("Data");
                nbt.String("LevelName", Level.LevelName);
                nbt.Int("SpawnX", Level.Spawn.X);
                nbt.Int("SpawnY", Level.Spawn.Y);
                nbt.Int("SpawnZ", Level.Spawn.Z);
                nbt.Int("GameType", (int)Level.GameType);
                nbt.Int("version", 19132);
                nbt.Long("LastPlayed", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
                nbt.EndCompound();
                nbt.EndCompound();
            }
        }
    }

    /// <summary>
    /// What level.dat records of a world.
    /// </summary>
    public class Level
    {
        internal Level()
        {
        }

        public string LevelName { get; set; }

        public SpawnPoint Spawn { get; set; }

        public GameType GameType { get; set; }
    }

    /// <summary>
    /// The block where a player starts; y is the height.
    /// </summary>
    public class SpawnPoint
    {
        internal readonly int X;
        internal readonly int Y;
        internal readonly int Z;

        public SpawnPoint(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public enum GameType
    {
        SURVIVAL = 0,
        CREATIVE = 1
    }
}
