using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO.IsolatedStorage;


namespace AvatarRun
{
    public class Award
    {
        public string Name;
        public int id;
        public bool unlocked;
    }

    public class AwardPopup
    {
        public float timer;
        public int awardID;
    }

    /// <summary>
    /// The list index of an award is used as its id, and icons are expected to follow the same
    /// order.
    /// </summary>
    public class AwardSystem
    {

        List<Award> awards = new List<Award>();
        //this should correspond to the ids 
        List<Texture2D> awardIcons = new List<Texture2D>();
        List<AwardPopup> popups = new List<AwardPopup>();

        Texture2D lockedAward;
        Texture2D popupBG;

        SpriteFont font;

        public AwardSystem()
        {
        }

        public void LoadAchievements()
        {
            
        }

        public void SaveAchievements()
        {
            
        }

        public void UnlockAward(int id)
        {
            // Ids past the end are ignored; a negative id is not checked and would throw.
            if (id >= awards.Count)
                return;

            // An award unlocks only once, so a repeated unlock shows no second popup.
            if (awards[id].unlocked) return;

            AwardPopup temp = new AwardPopup();
            temp.awardID = id;
            // The popup lasts 5, in whatever units Update counts the timer down.
            temp.timer = 5;

            popups.Add(temp);
            awards[id].unlocked = true;
        }

        public void Update(GameTime gameTime)
        {
            
        }

        public void Draw()
        {
           
        }
    }
}
