/*
 * Wraps a Game so code can reach it through IGameService or by implicit conversion to Game.
 */
using Microsoft.Xna.Framework;

namespace AvatarRun
{
    public class GameService : IGameService
    {
        private Game game;

        public GameService(Game g)
        {
            game = g;
        }

        public Game Game
        {
            get { return game; }
        }

        // syntactic sugar: not really needed:
        public static implicit operator Game(GameService gs)
        {
            // A null GameService throws NullReferenceException here instead of converting to null.
            return gs.Game;
        }
    }
}
