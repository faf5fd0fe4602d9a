using Xunit;

namespace TalteVan.Tests
{
	/// <summary>
	/// The saved game ("rsav") through the game's own paths: Quit saves it, Continue after a
	/// restart brings it back, game over erases it. Continue is offered only in the full game.
	/// </summary>
	public class SaveGameTests
	{
		[Fact]
		public void QuitThenContinueAfterARestartRestoresTheGame()
		{
			string saved;
			using(Harness h = new Harness(true, false))
			{
				h.ToMainMenu();
				h.Open(2, 1);
				h.TapMenuItem(37);
				h.Back();
				Assert.True(h.RunUntil(() => h.AtMenu(0), 100));
				Assert.Equal(-1, h.MenuButton(0));
				h.StartMode(41);
				// The first game shows the hint help once, as soon as the hint button is drawn.
				Assert.True(h.RunUntil(() => h.PopupShows(231), 300), "the hint help did not show");
				Assert.Equal(1, h.SavedOptions()[5]);
				h.ClosePopups();
				Assert.True(h.MakePath());
				h.Play(60);
				h.ClosePopups();
				h.TapPause();
				Assert.True(h.RunUntil(() => h.AtMenu(2), 100));
				saved = h.GameState();
				h.TapMenuItem(11);
				h.Frames(10);
				h.TapKind(4);
				Assert.True(h.RunUntil(() => h.AtMenu(0), 1000));
			}
			using(Harness h = new Harness(false, false))
			{
				h.ToMainMenu();
				h.TapMenuItem(0);
				Assert.True(h.RunUntil(() => h.game.p_inGame && h.game.p_gameDisplay && h.game.gameData != null, 1000));
				Assert.Equal(saved, h.GameState());
				Assert.True(h.RunUntil(() => h.PopupShows(270), 100), "no welcome-back screen");
				h.ClosePopups();
				// The hint help was shown in the first run and stays away now.
				Assert.False(h.RunUntil(() => h.game.g_popup_show, 150));
			}
		}
	}
}
