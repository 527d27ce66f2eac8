/*
 * Wraps an XNA Game for IGameService and converts implicitly back to Game wherever one is
 * expected.
 */
namespace HarderPlatformer
{
	public class GameService : IGameService
	{
		Microsoft.Xna.Framework.Game game;
		public GameService(Microsoft.Xna.Framework.Game g)
		{
			game = g;
		}
		public Microsoft.Xna.Framework.Game Game
		{
			get { return game; }
		}
		public static implicit operator Microsoft.Xna.Framework.Game(GameService gs)
		{
			return gs.Game;
		}
	}
}
