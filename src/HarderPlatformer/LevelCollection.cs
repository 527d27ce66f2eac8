/*
 * Holds a serializable list of levels and computes a size figure from how many blocks, spikes and
 * lava entries each level has.
 */
using System;
using System.Collections.Generic;

namespace HarderPlatformer
{
    [Serializable]
    public class LevelCollection
    {
        public List<LevelData> levels;

        public LevelCollection()
        {
            levels = new List<LevelData>();
        }

        /// <summary>
        /// Each level adds 8 per block, spike and lava entry plus a fixed 24, so 3 blocks and 1
        /// lava give 56. An empty list returns 0.
        /// </summary>
        public int Size()
        {
            int size = 0;
            for (int i = 0; i < levels.Count; i++)
            {
                size += levels[i].blocks.Count * 4 * 2;
                size += levels[i].spikes.Count * 4 * 2;
                size += levels[i].lava.Count * 4 * 2;
                size += 6 * 4;
            }
            return size;
        }
    }
}
