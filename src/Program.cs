/*
 * Starts the game host and runs its loop until it exits.
 */
namespace TalteVan
{
	public static class Program
	{
		public static void Main()
		{
			using(Game1 game = new Game1())
				game.Run();
		}
	}
}
