/*
 * Holds serializable save state: recorded times, death count, highest level, per-theme lock flags
 * and per-level completion flags. The constructor unlocks only the first of six themes and marks
 * all 26 levels unbeaten.
 */
using System;
using System.Collections.Generic;

namespace HarderPlatformer
{
    [Serializable]
    public class GameData
    {
        public List<float> times;
        public int deathCount;
        public int highestLevel;
        public List<bool> themeLocked = new List<bool>();
        public List<bool> levelBeat = new List<bool>();
        public bool unlockAllThemes;
        public GameData()
        {
            themeLocked.Add(false);
            themeLocked.Add(true);
            themeLocked.Add(true);
            themeLocked.Add(true);
            themeLocked.Add(true);
            themeLocked.Add(true);
            times = new List<float>();
            deathCount = 0;
            highestLevel = 0;
            for(int i = 0; i < 26; i++)
            {
                levelBeat.Add(false);
            }
        }

        /// <summary>
        /// Counts 4 per stored time plus 4, so three times gives 16; the other fields add nothing.
        /// </summary>
        public int Size()
        {
            return 4*times.Count + 4;
        }
    }
}
