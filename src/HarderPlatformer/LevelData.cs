using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace HarderPlatformer
{
    [Serializable]
    public class LevelData
    {
        public List<Point> blocks = new List<Point>();
        public List<Point> lava = new List<Point>();
        public List<Point> spikes = new List<Point>();
        public Point start, end, spawn;
        public int width, height;

        public LevelData()
        {
        }

        /// <summary>
        /// One pixel per cell. Points outside width by height throw or land in the wrong row. Later
        /// writes overwrite earlier ones, and markers are drawn last.
        /// </summary>
        public Texture2D toTexture()
        {
            Texture2D temp = new Texture2D(Game1.game.GraphicsDevice, width, height);
            Color[] textureData = new Color[width * height];
            for (int i = 0; i < textureData.Length; i++)
                textureData[i] = Color.White;

            for (int i = 0; i < blocks.Count; i++)
                textureData[blocks[i].X + blocks[i].Y * width] = Color.Black;

            for (int i = 0; i < lava.Count; i++)
                textureData[lava[i].X + lava[i].Y * width] = new Color(255,128,0);

            for (int i = 0; i < spikes.Count; i++)
                textureData[spikes[i].X + spikes[i].Y * width] = Color.Red;

            textureData[start.X + start.Y * width] = new Color(0, 255, 0);
            textureData[end.X + end.Y * width] = new Color(0, 0, 255);
            textureData[spawn.X + spawn.Y * width] = new Color(128, 128, 128);
            temp.SetData<Color>(textureData);
            return temp;
        }

        //encode the data so this is easier to save / load
        public string pack()
        {
            // Format: "b", then block X Y pairs, then "l" and lava pairs, then "s" and spike
            // pairs, then the length of everything before the final space.
            string res = "b";
            for(int i = 0; i < blocks.Count; i++)
                res += " " + blocks[i].X + " " + blocks[i].Y;

            res += " l";
            for (int i = 0; i < lava.Count; i++)
                res += " " + lava[i].X + " " + lava[i].Y;

            res += " s";
            for (int i = 0; i < spikes.Count; i++)
                res += " " + spikes[i].X + " " + spikes[i].Y;
            
            //data length stamp at the end
            res += " " + res.Length;

            return res;
        }

        public void unpack(string s)
        {
            // Only the length stamp is checked; the lists are not read and a mismatch is just
            // logged.
            int last = s.LastIndexOf(' ');
            int total = int.Parse(s.Substring(last));

            if (total != last)
                Console.WriteLine("BAD - level string did not match our length checksum");
        }
    }
}
