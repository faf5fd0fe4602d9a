using Xunit;

namespace TalteVan.Tests
{
	/// <summary>
	/// The phone services as the game uses them: trophies and leaderboards in the full game (trial
	/// set off by the test), and the trial's end of the story. The story is brought to stage 5
	/// through the saved stage that Continue Story reads (option 4) and to the stage's score
	/// threshold, so that the next path raises the key dial; the stage is then passed by play.
	/// </summary>
	public class ServiceTests
	{
		// Plays paths until the stage's key dial has been destroyed (the stage is passed).
		static void PassStage(Harness h)
		{
			int stage = h.game.gameData.storyStage;
			h.game.gameData.score = h.game.g_stageThresholds[h.game.gameData.storyDialStage];
			for(int i = 0; i < 40 && h.game.gameData.storyStage == stage && h.game.gameData.gameOverDelay <= 0 && h.game.gameData.demoOverDelay <= 0; i++)
			{
				// Balls enough to reach the key dial, however the board falls.
				h.game.gameData.ballsInPool = 14;
				h.MakePath();
			}
			Assert.True(h.game.gameData.storyStage > stage, "the stage was not passed");
		}

		[Fact]
		public void AStoryGameEarnsATrophyAndPostsItsScore()
		{
			using(Harness h = new Harness(true, false))
			{
				h.ToMainMenu();
				h.game.p_options[4] = 5;
				h.game.p_options[16] = 1;
				h.game.cyrerio_saveOptions();
			}
			using(Harness h = new Harness(false, false))
			{
				h.ToMainMenu();
				h.StartMode(47);
				Assert.Equal(5, h.game.gameData.storyStage);
				h.ClosePopups();
				PassStage(h);
				h.ClosePopups();
				Assert.True(h.game.xbla_achievement_isCompleted("Level_5_Passed"));
				int score = h.game.gameData.score;
				// No more paths: the balls run out, the game ends and shows the story's highscores.
				Assert.True(h.RunUntil(() => { h.Play(30, 64); if(h.game.g_popup_show) h.ClosePopups(); score = h.game.gameData != null ? h.game.gameData.score : score; return h.AtMenu(28); }, 600), "the game did not end");
				for(int i = 0; i < 4 && !h.AtMenu(0); i++)
				{
					h.Back();
					h.RunUntil(() => h.AtMenu(0), 60);
				}
				// Game over erased the saved game: Continue is gone.
				Assert.True(h.AtMenu(0));
				Assert.Equal(-1, h.MenuButton(0));
				h.Open(1, 22);
				h.Open(43, 20);
				h.Open(59, 28);
				Assert.Equal(3, h.game.hs_currentTable);
				Assert.Equal(score, h.game.xbla_leaderboard_getScore(3, 0));
				Assert.Equal(h.game.xbla_getPlayerId().toString(), h.game.xbla_leaderboard_getAlias(3, 0).toString());
				// The player's row is found by equals, which holds for two empty names as well.
				Assert.True(new TalteVan.CyrerioString("").equals(new TalteVan.CyrerioString("")));
				h.Back();
				h.Back();
				h.Back();
				Assert.True(h.RunUntil(() => h.AtMenu(0), 100));
				h.Open(24, 21);
				int page = System.Array.IndexOf(h.game.g_trophyIds, 43);
				Assert.True(page >= 0, "no trophy page for Level 5 Passed");
				for(int i = 0; i < page; i++)
				{
					h.TapKind(1014);
					h.RunUntil(() => h.game.sweeper_currentPage() == i + 1, 100);
				}
				Assert.Equal(page, h.game.sweeper_currentPage());
				Assert.Equal(h.Text(91 + 42), h.game.p_tb_text.toString());
				// The plate's image is the bronze trophy (86), not the locked one (90).
				Assert.Equal(86, h.game.getTrophyType(43));
			}
		}
	
		[Fact]
		public void TheTrialStoryEndsAtTheDemoOverScreenAfterStage5()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				h.StartMode(44);
				Assert.True(h.game.gameData.inDemoMode);
				h.ClosePopups();
				// Stage 5, as Continue Story sets it up from a saved stage of 5 (game_InitGameData),
				// which the trial's menu does not offer.
				h.game.gameData.storyStage = 5;
				h.game.gameData.storyDialStage = 4;
				h.game.g_inSingleDropperMode = false;
				PassStage(h);
				Assert.True(h.RunUntil(() => { h.Play(8); return h.PopupShows(228); }, 300), "no demo-over screen");
				// The trial keeps no stage past 5 to continue from.
				Assert.Equal(0, h.SavedOptions()[4]);
				h.ClosePopups();
				Assert.True(h.RunUntil(() => { h.Play(8); if(h.game.g_popup_show) h.ClosePopups(); return h.AtMenu(0) || h.AtMenu(28); }, 600), "the game did not end");
			}
		}
	}
}
