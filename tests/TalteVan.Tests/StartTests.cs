/*
 * Starts the game to the main menu, opens the menu behind element 2, then backs out twice until
 * p_exitrunko is set.
 */
using Xunit;

namespace TalteVan.Tests
{
	public class StartTests
	{
		[Fact]
		public void TheStartReachesTheMainMenu()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				Assert.Equal(1, h.game.runko_state);
				h.TapElement(2);
				Assert.True(h.RunUntil(() => h.AtMenu(1), 100));
				h.Back();
				Assert.True(h.RunUntil(() => h.AtMenu(0), 100));
				// Back on the main menu leaves the game.
				h.Back();
				Assert.True(h.RunUntil(() => h.game.p_exitrunko, 300));
			}
		}
	}
}
