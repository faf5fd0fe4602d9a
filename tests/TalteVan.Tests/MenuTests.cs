/*
 * Drives the real game through Harness as a player would and checks what each menu job leaves
 * behind. Each test builds a Harness, fresh save store and trial mode unless told otherwise, and
 * waits for the main menu. It then opens menus by tapping buttons by element id, answers yes/no by
 * kind and uses Back. The asserts read the game's own fields, texts, saved records, painted pixels
 * and sound instances. Tests run one at a time, so a store left by one Harness can be read by the
 * next in the same test.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace TalteVan.Tests
{
	/// <summary>
	/// The jobs the menus offer, driven by taps on the menu buttons and Back as a player does.
	/// Options menu 1 holds sound 7 (option 0), music 9 (option 14), vibration 5 (option 1),
	/// tutorial-at-start 37 (option 16, shown on while it is 0) and reset scores 6.
	/// </summary>
	public class MenuTests
	{
		[Fact]
		public void OptionTogglesFlipTheirOptionAndSaveIt()
		{
			// An earlier test's disposed Game leaves the sound system marked as started, so it
			// must be reopened before this Harness for the test sound at the end to play and be
			// counted.
			Harness.ReopenAudio();
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				h.Open(2, 1);
				// The two arrays pair each options-menu element with the option it flips: element
				// 7 with option 0, 9 with 14, 5 with 1 and 37 with 16.
				int[] elements = { 7, 9, 5, 37 };
				int[] options = { 0, 14, 1, 16 };
				for(int i = 0; i < 4; i++)
				{
					sbyte before = h.game.p_options[options[i]];
					h.TapMenuItem(elements[i]);
					// Options hold 0 or 1, so 1 - before is the flipped value: 1 becomes 0 and 0
					// becomes 1.
					Assert.Equal(1 - before, h.game.p_options[options[i]]);
					// Each tap saves at once: right after it, record "ropt" equals the whole
					// options array.
					Assert.Equal(h.game.p_options, h.SavedOptions());
					Assert.True(h.AtMenu(1));
				}
				// Sound is off now; turning it on plays the test sound (the music stays off).
				h.TapMenuItemUntil(7, () => h.game.p_options[0] == 1);
				Assert.Equal(1, h.game.p_options[0]);
				Assert.Equal(1, h.Started(3));
				// Option 14 was flipped off by the loop, so no instance of sound 4 may be playing.
				Assert.Equal(0, h.Started(4, true));
			}
		}

		[Fact]
		public void ToggledOptionsAreReadBackAtTheNextStart()
		{
			// This first Harness erases the store and saves the four flipped options before it is
			// disposed.
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				h.Open(2, 1);
				foreach(int element in new int[] { 7, 9, 5, 37 })
					h.TapMenuItem(element);
				// Back leaves the options menu for the main menu before the host goes.
				h.Back();
				Assert.True(h.RunUntil(() => h.AtMenu(0), 100));
			}
			// freshStore false keeps the store, so this Game starts from the saved "ropt": the
			// fresh 1, 1, 1, 0 of options 0, 14, 1 and 16 come back as 0, 0, 0, 1.
			using(Harness h = new Harness(false))
			{
				h.ToMainMenu();
				Assert.Equal(0, h.game.p_options[0]);
				Assert.Equal(0, h.game.p_options[14]);
				Assert.Equal(0, h.game.p_options[1]);
				Assert.Equal(1, h.game.p_options[16]);
			}
		}

		[Fact]
		public void HelpPagesOpenWithTheirTitlesAndTextsAndPage()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				h.Open(3, 3);
				h.Open(31, 8);
				// Each help page pairs a title text, shown upper case, with a body text: page 0
				// uses 47 and 54, page 1 uses 48 and 55. The right and left arrows move between
				// them.
				Assert.Equal(h.Text(47).ToUpper(), h.game.g_menuTitle.toString());
				Assert.Equal(h.Text(54), h.game.p_tb_text.toString());
				h.TapKind(1014);
				Assert.True(h.RunUntil(() => h.game.sweeper_currentPage() == 1, 100));
				Assert.Equal(h.Text(48).ToUpper(), h.game.g_menuTitle.toString());
				Assert.Equal(h.Text(55), h.game.p_tb_text.toString());
				h.TapKind(1013);
				Assert.True(h.RunUntil(() => h.game.sweeper_currentPage() == 0, 100));
				Assert.Equal(h.Text(47).ToUpper(), h.game.g_menuTitle.toString());
				Assert.Equal(h.Text(54), h.game.p_tb_text.toString());
				h.Back();
				Assert.True(h.RunUntil(() => h.AtMenu(3), 100));
				// The last help page, menu 14, is painted with its title over the background.
				h.Open(53, 14);
				Assert.Equal(h.Text(53).ToUpper(), h.game.g_menuTitle.toString());
				TalteVan g = h.game;
				// Both paints go into a 480x800 target cleared to transparent. The second draws
				// only the background gradient, so pixels that differ are ones menu 14 drew over
				// it.
				Color[] page = h.Paint(() => g.emi_paint(14));
				Color[] background = h.Paint(() => { g.gfx_setColorExt(-1, 18); g.horizGradient(0, 0, 480, 800, 29629, 65535, 0x40); });
				int drawn = 0;
				// Only the band of rows just above row 128, one font-5 line high, is compared. Row
				// r starts at index r * 480.
				for(int i = (128 - g.gfx_getFontHeight(5)) * 480; i < 128 * 480; i++)
					drawn += page[i] != background[i] ? 1 : 0;
				Assert.True(drawn > 0, "no title on menu 14");
			}
		}

		[Fact]
		public void AboutOpensWithItsTitleAndText()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				h.Open(27, 7);
				Assert.Equal(h.Text(62), h.game.menu_GetMenuTitle(7).toString());
				Assert.True(h.game.g_popup_show);
				// The popup holds character 22, then texts 63 and 64 separated by a blank line.
				Assert.Equal((char)22 + h.Text(63) + "\n\n" + h.Text(64), h.game.p_tb_text.toString());
				h.Back();
				Assert.True(h.RunUntil(() => h.AtMenu(0), 100));
				Assert.False(h.game.g_popup_show);
			}
		}

		[Fact]
		public void TrophiesOpenAndPageInTheFullGame()
		{
			// A fresh store in the full game, since the trial locks trophies, as the next test
			// shows.
			using(Harness h = new Harness(true, false))
			{
				h.ToMainMenu();
				h.Open(24, 21);
				Assert.Equal(h.Text(94), h.game.p_tb_text.toString());
				h.TapKind(1014);
				Assert.True(h.RunUntil(() => h.game.sweeper_currentPage() == 1, 100));
				Assert.Equal(h.Text(95), h.game.p_tb_text.toString());
				h.TapKind(1013);
				Assert.True(h.RunUntil(() => h.game.sweeper_currentPage() == 0, 100));
				Assert.Equal(h.Text(94), h.game.p_tb_text.toString());
			}
		}

		[Fact]
		public void TrophiesAndLeaderboardsAreLockedInTheTrial()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				// In the trial the main menu shows no buttons for elements 23 and 24. Elements 29
				// and 28 still open menus 18 and 17, which show only text 61.
				Assert.Equal(-1, h.MenuButton(23));
				Assert.Equal(-1, h.MenuButton(24));
				h.Open(29, 18);
				Assert.Equal((char)22 + h.Text(61), h.game.p_tb_text.toString());
				h.Back();
				Assert.True(h.RunUntil(() => h.AtMenu(0), 100));
				h.Open(28, 17);
				Assert.Equal((char)22 + h.Text(61), h.game.p_tb_text.toString());
			}
		}

		[Fact]
		public void HighscorePagesOpenAndPage()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				h.Open(1, 22);
				h.Open(43, 20);
				h.Open(59, 28);
				Assert.Equal(h.Text(203).ToUpper(), h.game.g_menuTitle.toString());
				h.TapKind(1014);
				Assert.True(h.RunUntil(() => h.game.sweeper_currentPage() == 1, 100));
				Assert.Equal(h.Text(210).ToUpper(), h.game.g_menuTitle.toString());
				h.TapKind(1013);
				Assert.True(h.RunUntil(() => h.game.sweeper_currentPage() == 0, 100));
				Assert.Equal(h.Text(203).ToUpper(), h.game.g_menuTitle.toString());
			}
		}

		[Fact]
		public void LeaderboardsOpenOrSayTheyAreUnavailable()
		{
			using(Harness h = new Harness(true, false))
			{
				h.ToMainMenu();
				h.TapMenuItem(23);
				// The route depends on the network. Online, menu 4 opens, and element 56 leads to
				// menu 25 titled with text 210. Offline, menu 19 opens, titled with text 84.
				bool online = h.game.cyrerio_isNetworkAvailable();
				Assert.True(h.RunUntil(() => h.AtMenu(online ? 4 : 19), 100));
				if(online)
					h.Open(56, 25);
				Assert.Equal(h.Text(online ? 210 : 84).ToUpper(), h.game.g_menuTitle.toString());
			}
		}

		[Fact]
		public void BuyGoesToTheMarketplaceAndComesBackStillInTrial()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				h.TapMenuItem(22);
				// With the trial still simulated, the marketplace returns without a purchase: the
				// game stays locked and the buy button stays.
				h.Frames(5);
				Assert.True(h.AtMenu(0));
				Assert.False(h.game.p_isUnlocked);
				Assert.NotEqual(-1, h.MenuButton(22));
				Assert.Equal(-1, h.MenuButton(24));
			}
		}

		[Fact]
		public void APurchaseMadeInTheMarketplaceUnlocksTheGame()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				// Clearing the simulated trial before the tap stands for a purchase made there.
				// After it the buy button goes and elements 23 and 24 appear.
				Guide.SimulateTrialMode = false;
				h.TapMenuItem(22);
				h.Frames(5);
				Assert.True(h.AtMenu(0));
				Assert.True(h.game.p_isUnlocked);
				Assert.Equal(-1, h.MenuButton(22));
				Assert.NotEqual(-1, h.MenuButton(24));
				Assert.NotEqual(-1, h.MenuButton(23));
			}
		}

		[Fact]
		public void ResetScoresAsksFirstAndResetsOnlyOnYes()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				h.Open(2, 1);
				h.TapMenuItem(6);
				Assert.True(h.game.p_em_confirming);
				Assert.Equal(h.Text(5).Replace("%1", h.Text(25)), h.game.p_em_confirmText.toString());
				// Kind 3 is no: the menu stays and no scores are touched, so hs_data_int stays
				// null.
				h.TapKind(3);
				Assert.True(h.AtMenu(1));
				Assert.False(h.game.p_em_confirming);
				Assert.Null(h.game.hs_data_int);
				h.TapMenuItem(6);
				h.TapKind(4);
				Assert.True(h.AtMenu(1));
				Assert.False(h.game.p_em_confirming);
				// After yes there are 20 entries: scores 0 in slots 0 to 19, and 1 to 20 in slots
				// 20 to 39.
				for(int i = 0; i < 20; i++)
				{
					Assert.Equal(0, h.game.hs_data_int[i]);
					Assert.Equal(i + 1, h.game.hs_data_int[20 + i]);
				}
			}
		}

		[Fact]
		public void PauseAndBackOpenTheInGameMenuAndResumeReturnsToTheSameGame()
		{
			using(Harness h = new Harness(true, false))
			{
				h.ToMainMenu();
				h.StartMode(40);
				// Kept so Assert.Same can show resuming goes back to this same game object, not a
				// new game.
				TalteVan.GameDataObject game = h.game.gameData;
				h.TapPause();
				Assert.True(h.RunUntil(() => h.AtMenu(2), 100));
				Assert.True(h.game.p_inGame);
				h.TapMenuItem(10);
				Assert.True(h.RunUntil(() => h.game.p_gameDisplay, 100));
				Assert.Same(game, h.game.gameData);
				Assert.Equal(210, h.game.g_gameMode);
				// Back on the board opens the in-game menu, and Back there resumes play.
				h.Back();
				Assert.True(h.RunUntil(() => h.AtMenu(2), 100));
				h.Back();
				Assert.True(h.RunUntil(() => h.game.p_gameDisplay, 100));
				Assert.Same(game, h.game.gameData);
			}
		}

		[Fact]
		public void QuitAsksAndReturnsToTheMainMenuWithTheGameSaved()
		{
			using(Harness h = new Harness(true, false))
			{
				h.ToMainMenu();
				h.StartMode(40);
				h.Back();
				Assert.True(h.RunUntil(() => h.AtMenu(2), 100));
				h.TapMenuItem(11);
				Assert.True(h.game.p_em_confirming);
				// No keeps the in-game menu and the game. Yes quits to the main menu, saved in
				// "rsav".
				h.TapKind(3);
				Assert.True(h.AtMenu(2));
				Assert.True(h.game.p_inGame);
				h.TapMenuItem(11);
				h.TapKind(4);
				Assert.True(h.RunUntil(() => h.AtMenu(0), 300));
				Assert.False(h.game.p_inGame);
				Assert.NotNull(h.game.cyrerio_loadData("rsav"));
				// With a saved game the main menu offers elements 0 and 30 in place of 1.
				Assert.NotEqual(-1, h.MenuButton(0));
				Assert.NotEqual(-1, h.MenuButton(30));
				Assert.Equal(-1, h.MenuButton(1));
			}
		}

		[Fact]
		public void NewGameAsksAndOnlyYesOpensThePlayModes()
		{
			using(Harness h = new Harness(true, false))
			{
				h.ToMainMenu();
				h.StartMode(40);
				h.Back();
				Assert.True(h.RunUntil(() => h.AtMenu(2), 100));
				h.TapMenuItem(11);
				h.TapKind(4);
				Assert.True(h.RunUntil(() => h.AtMenu(0), 300));
				h.TapMenuItem(30);
				Assert.True(h.game.p_em_confirming);
				// Element 30 asks with text 32 first. No leaves the main menu and the saved game
				// as they were, and only yes opens play menu 22.
				Assert.Equal(h.Text(32), h.game.p_em_confirmText.toString());
				h.TapKind(3);
				Assert.True(h.AtMenu(0));
				Assert.False(h.game.p_em_confirming);
				Assert.NotEqual(-1, h.MenuButton(30));
				Assert.NotNull(h.game.cyrerio_loadData("rsav"));
				h.TapMenuItem(30);
				h.TapKind(4);
				Assert.True(h.RunUntil(() => h.AtMenu(22), 100));
			}
		}
	}
}
