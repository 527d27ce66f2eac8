#region using statements

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

#endregion

namespace Highscores
{
    /// <summary>
    /// Event to signify highscores were changed.
    /// </summary>
    /// <param name="sender">Sender of this event.</param>
    /// <param name="highestScore">The new highest score.</param>
    public delegate void HighscoresChanged(HighscoreComponent sender, Highscore highestScore);

    /// <summary>
    /// One entry of the table: who scored and how much.
    /// </summary>
    public class Highscore
    {
        public string Gamer;
        public long Score;
    }

    /// <summary>
    /// Keeps the ten best scores, best first, and saves them as XML in a storage container.
    /// </summary>
    public class HighscoreComponent : GameComponent
    {
        const int maxScores = 10;
        const string fileName = "highscores.xml";

        static HighscoreComponent global;

        /// <summary>
        /// The component made last.
        /// </summary>
        public static HighscoreComponent Global
        {
            get { return global; }
        }

        /// <summary>
        /// Set once the player has asked to go on; the scores are loaded from storage after that.
        /// </summary>
        public bool userWantsToLoad_;

        string containerName;
        List<Highscore> scores = new List<Highscore>();
        IAsyncResult deviceResult;
        StorageDevice device;
        bool loaded;

        /// <param name="game">The game.</param>
        /// <param name="unused">Not used.</param>
        /// <param name="containerName">Name of the storage container the scores are kept in.</param>
        public HighscoreComponent(Game game, object unused, string containerName)
            : base(game)
        {
            this.containerName = containerName;
            global = this;
        }

        public override void Update(GameTime gameTime)
        {
            // Asks for a storage device once the player wants to load, then loads from it.
            if (userWantsToLoad_ && !loaded)
            {
                if (deviceResult == null)
                {
                    if (!Guide.IsVisible)
                    {
                        deviceResult = Guide.BeginShowStorageDeviceSelector(null, null);
                    }
                }
                else if (deviceResult.IsCompleted)
                {
                    device = Guide.EndShowStorageDeviceSelector(deviceResult);
                    Load();
                    loaded = true;
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Records a score for the gamer on the given pad and saves the table.
        /// </summary>
        public void SetNewScore(PlayerIndex pad, long score, string extra)
        {
            Highscore highscore = new Highscore();
            SignedInGamer gamer = SignedInGamer.SignedInGamers[pad];
            if (gamer != null)
            {
                highscore.Gamer = gamer.Gamertag;
            }
            else
            {
                highscore.Gamer = "Player" + ((int)pad + 1).ToString();
            }
            highscore.Score = score;

            Insert(highscore);
            Save();
        }

        /// <summary>
        /// Fills dest with the scores, best first, and returns how many there are.
        /// </summary>
        public int GetHighscores(Highscore[] dest)
        {
            int count = Math.Min(scores.Count, dest.Length);
            for (int i = 0; i < count; i++)
            {
                dest[i] = scores[i];
            }
            return count;
        }

        /// <summary>
        /// Fills dest with the scores made on this machine, best first, and returns how many there
        /// are. With no other machines to share with, these are all the scores.
        /// </summary>
        public int GetLocalHighscores(Highscore[] dest)
        {
            return GetHighscores(dest);
        }

        /// <summary>
        /// Removes every score and saves the empty table.
        /// </summary>
        public void ClearHighscores()
        {
            scores.Clear();
            Save();
        }

        /// <summary>
        /// Puts the score after every score at least as high, keeping at most ten.
        /// </summary>
        void Insert(Highscore highscore)
        {
            int i = 0;
            while (i < scores.Count && scores[i].Score >= highscore.Score)
            {
                i++;
            }
            scores.Insert(i, highscore);
            if (scores.Count > maxScores)
            {
                scores.RemoveRange(maxScores, scores.Count - maxScores);
            }
        }

        void Load()
        {
            if (device == null || !device.IsConnected)
            {
                return;
            }

            StorageContainer container = device.OpenContainer(containerName);
            string path = Path.Combine(container.Path, fileName);
            if (File.Exists(path))
            {
                using (FileStream file = File.OpenRead(path))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<Highscore>));
                    try
                    {
                        foreach (Highscore highscore in (List<Highscore>)serializer.Deserialize(file))
                        {
                            Insert(highscore);
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // A damaged file is ignored; the next save replaces it.
                    }
                }
            }
            container.Dispose();
        }

        void Save()
        {
            if (device == null || !device.IsConnected)
            {
                return;
            }

            StorageContainer container = device.OpenContainer(containerName);
            string path = Path.Combine(container.Path, fileName);
            using (FileStream file = File.Create(path))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<Highscore>));
                serializer.Serialize(file, scores);
            }
            container.Dispose();
        }
    }
}
