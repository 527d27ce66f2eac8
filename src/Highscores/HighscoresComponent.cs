#region using statements

using System.Xml.Serialization;
using Microsoft.Xna.Framework;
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
}
