/*
 * Builds a new flat world on disk from answers typed at the console, using the Substrate library.
 * Main asks for a name, a size, a height, a floor material and a game mode, and rejects bad
 * answers by throwing an exception. It then creates the world folder, sets the level's name, spawn
 * point and game mode, and builds a square grid of chunks. Each chunk is filled by FlatChunk,
 * relit and saved. Every error, whether from input or from generation, ends in the single catch at
 * the bottom of Main, which shows the message in red and waits for Enter.
 */
using System;
using System.Threading;
using Substrate;
using System.Runtime;
using System.IO;


namespace FlatMapGen
{
    /// <summary>
    /// Main passes the floor string it read straight to FlatChunk, so the names accepted by the
    /// switch in Main and the case labels in FlatChunk must match exactly.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Each invalid answer throws an Exception whose message is meant for the user, so no input
        /// step needs its own error display.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                Console.WriteLine("Starting up...");
                // Waits one second before the screen is cleared.
                Thread.Sleep(1000);
                Console.Title = "rb42's Flat Map Generator";
                Console.Clear();
                Console.ForegroundColor = ConsoleColor.Green;
                Console.WriteLine("Welcome to rb42's Flat Map Generator!");
                Console.ForegroundColor = ConsoleColor.White;
                Console.Write(Environment.NewLine + "Enter world name: ");
                string worldName = Console.ReadLine();
                // Only an exactly empty name is rejected; a name made of spaces gets past this
                // check.
                if (worldName == "")
                {
                    throw new Exception("Please restart the program and enter a valid name");
                }

                Console.Write(Environment.NewLine + "Enter world size: ");
                int startX;
                int endX;
                int startZ;
                int endZ;
                try
                {
                    // The size counts chunks from the origin in each direction, and the loops
                    // below stop one short of endX and endZ. A size of 4 gives chunk coordinates
                    // -4 to 3 on each axis, so 8 × 8 = 64 chunks are built. A negative size makes
                    // start greater than end, so no chunks are built.
                    int mapSize = Convert.ToInt32(Console.ReadLine());
                    startX = -mapSize;
                    endX = mapSize;
                    startZ = -mapSize;
                    endZ = mapSize;
                }
                catch
                {
                    // The bare catch also catches an overflow from too large a number, and the
                    // original exception message is replaced by this one.
                    throw new Exception("Please restart the program and enter a valid world size");
                }

                Console.Write(Environment.NewLine + "Enter map height: ");
                int mapHeight;
                try
                {
                    // The height is not range checked here; FlatChunk's summary describes what
                    // heights of 6 or less produce.
                    mapHeight = Convert.ToInt32(Console.ReadLine());
                }
                catch
                {
                    throw new Exception("Please restart the program and enter a valid height");
                }

                Console.Write(Environment.NewLine + "Enter floor type (stone, dirt, or sand): ");
                string floorInput = Console.ReadLine();
                // The switch only validates and keeps no value. Matching is case-sensitive, so
                // "Stone" is rejected.
                switch (floorInput)
                {
                    case "stone":
                        break;
                    case "dirt":
                        break;
                    case "sand":
                        break;
                    default:
                        throw new Exception("Please restart the program and enter a valid floor type");
                }

                Console.Write(Environment.NewLine + "Enter the game mode (survival or creative): ");
                string gameTypeInput = Console.ReadLine();
                // The default case throws, so isSurvival is always assigned when the code below
                // runs.
                bool isSurvival;
                switch (gameTypeInput)
                {
                    case "survival":
                        isSurvival = true;
                        break;
                    case "creative":
                        isSurvival = false;
                        break;
                    default:
                        throw new Exception("Please restart the program and enter a valid game mode");
                }

                Console.WriteLine(Environment.NewLine + "Starting world generation...");
                Console.WriteLine("Please wait for the 'done' message");

                // Rejecting an existing folder means generation never writes into a folder that is
                // already there.
                if (!Directory.Exists(worldName))
                {
                    Directory.CreateDirectory(worldName);
                }
                else
                {
                    throw new Exception("Please check that a folder with the name '" + worldName + "' doesn't already exist and restart the program");
                }

                // The world name is used both as the folder path, relative to the current
                // directory, and as the level name below.
                BetaWorld newWorld = BetaWorld.Create(worldName);
                BetaChunkManager newChunkManager = newWorld.GetChunkManager();
                newWorld.Level.LevelName = worldName;
                // The second argument, y, is the entered floor height, so the spawn height follows
                // the top layer of the floor.
                newWorld.Level.Spawn = new SpawnPoint(20, mapHeight, 20);

                if (isSurvival == true)
                {
                    newWorld.Level.GameType = GameType.SURVIVAL;
                }
                else
                {
                    newWorld.Level.GameType = GameType.CREATIVE;
                }

                // The x loop is outside and the z loop inside, so chunks are built one x column at
                // a time, and each column runs through every z.
                for (int xVal = startX; xVal < endX; ++xVal)
                {
                    for (int zVal = startZ; zVal < endZ; ++zVal)
                    {
                        ChunkRef newChunk = newChunkManager.CreateChunk(xVal, zVal);
                        // Marking the chunk as already populated keeps the game from adding its
                        // own terrain features to the flat floor when the chunk loads.
                        newChunk.IsTerrainPopulated = true;
                        // Automatic lighting is turned off so that each SetID in FlatChunk does
                        // not trigger a light update. Both light maps are then rebuilt once, after
                        // the chunk is filled.
                        newChunk.Blocks.AutoLight = false;
                        FlatChunk(newChunk, mapHeight, floorInput);
                        newChunk.Blocks.RebuildBlockLight();
                        newChunk.Blocks.RebuildSkyLight();
                        Console.WriteLine("Built Chunk {0},{1}", newChunk.X, newChunk.Z);
                        // Save is called inside the inner loop, so it runs once for every chunk.
                        newChunkManager.Save();
                    }
                }

                // Saves the world object after the loop, which covers the level name, spawn and
                // game mode set before generation.
                newWorld.Save();

                Console.Write(Environment.NewLine + "Genration complete!" + Environment.NewLine);
                Console.WriteLine("Press enter to exit");
                Console.ReadLine();
            }
            catch (Exception e)
            {
                // Clearing the console leaves only the error message on screen, together with the
                // prompt to exit.
                Console.Clear();
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(e.Message + Environment.NewLine);
                Console.ForegroundColor = ConsoleColor.White;
                Console.WriteLine("Press enter to exit");
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Fills one chunk from y = 0 up to height - 1. The two bottom layers are bedrock and every
        /// layer from 2 to height - 1 is the chosen material, so the top surface is at y = height -
        /// 1. For example, height 10 gives bedrock at 0 and 1 and material at 2 through 9. Bedrock
        /// is written first, so when height is below 7 the material loops that start at height - 5
        /// overwrite it. No loop starts below y = 0: with heights 2 to 5, layers 0 to height - 1 are
        /// all material, height 1 leaves bedrock at y = 1 over material at y = 0, and a height of 0
        /// or less leaves the bedrock alone.
        /// </summary>
        static void FlatChunk(ChunkRef chunk, int height, string type)
        {
            // The three cases differ only in the block ID they write. A new material needs a case
            // here and a matching case in Main's switch.
            switch (type)
            {
                case "dirt":
                    for (int y = 0; y < 2; y++)
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            for (int z = 0; z < 16; z++)
                            {
                                chunk.Blocks.SetID(x, y, z, BlockInfo.Bedrock.ID);
                            }
                        }
                    }
                    // This loop writes the four layers just below the top, from height - 5 to
                    // height - 2. With height 10 that is y = 5 to 8. With height 3, Math.Max
                    // clamps the start to 0, so y = 0 and 1 are written and the bedrock is
                    // replaced.
                    for (int y = Math.Max(0, height - 5); y < height - 1; y++)
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            for (int z = 0; z < 16; z++)
                            {
                                chunk.Blocks.SetID(x, y, z, BlockInfo.Dirt.ID);
                            }
                        }
                    }
                    // This loop writes exactly one layer, y = height - 1, the walking surface.
                    // With height 0, Math.Max gives 0, the condition 0 < 0 is false, and nothing
                    // is written.
                    for (int y = Math.Max(0, height - 1); y < height; y++)
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            for (int z = 0; z < 16; z++)
                            {
                                chunk.Blocks.SetID(x, y, z, BlockInfo.Dirt.ID);
                            }
                        }
                    }
                    // This loop fills the gap between the bedrock and the four-layer band, from y
                    // = 2 up to height - 6. With height 7 it runs zero times, because 2 < 2 is
                    // false. With height 8 it writes only y = 2, and the band starts at y = 3, so
                    // no layer is left empty.
                    for (int y = 2; y < height - 5; y++)
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            for (int z = 0; z < 16; z++)
                            {
                                chunk.Blocks.SetID(x, y, z, BlockInfo.Dirt.ID);
                            }
                        }
                    }
                    break;
                case "stone":
                    for (int y = 0; y < 2; y++)
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            for (int z = 0; z < 16; z++)
                            {
                                chunk.Blocks.SetID(x, y, z, BlockInfo.Bedrock.ID);
                            }
                        }
                    }
                    for (int y = Math.Max(0, height - 5); y < height - 1; y++)
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            for (int z = 0; z < 16; z++)
                            {
                                chunk.Blocks.SetID(x, y, z, BlockInfo.Stone.ID);
                            }
                        }
                    }
                    for (int y = Math.Max(0, height - 1); y < height; y++)
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            for (int z = 0; z < 16; z++)
                            {
                                chunk.Blocks.SetID(x, y, z, BlockInfo.Stone.ID);
                            }
                        }
                    }
                    for (int y = 2; y < height - 5; y++)
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            for (int z = 0; z < 16; z++)
                            {
                                chunk.Blocks.SetID(x, y, z, BlockInfo.Stone.ID);
                            }
                        }
                    }
                    break;
                case "sand":
                    for (int y = 0; y < 2; y++)
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            for (int z = 0; z < 16; z++)
                            {
                                chunk.Blocks.SetID(x, y, z, BlockInfo.Bedrock.ID);
                            }
                        }
                    }
                    for (int y = Math.Max(0, height - 5); y < height - 1; y++)
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            for (int z = 0; z < 16; z++)
                            {
                                chunk.Blocks.SetID(x, y, z, BlockInfo.Sand.ID);
                            }
                        }
                    }
                    for (int y = Math.Max(0, height - 1); y < height; y++)
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            for (int z = 0; z < 16; z++)
                            {
                                chunk.Blocks.SetID(x, y, z, BlockInfo.Sand.ID);
                            }
                        }
                    }
                    for (int y = 2; y < height - 5; y++)
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            for (int z = 0; z < 16; z++)
                            {
                                chunk.Blocks.SetID(x, y, z, BlockInfo.Sand.ID);
                            }
                        }
                    }
                    break;
                default:
                    // Main rejects any other floor name before generation starts, so this case is
                    // reached only by a caller that skips that check.
                    throw new Exception("An error occurred while generating blocks: incorrect block type entered by user");
            }
        }
    }
}
