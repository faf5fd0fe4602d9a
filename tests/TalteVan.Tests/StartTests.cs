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
			}
		}
	}
}
