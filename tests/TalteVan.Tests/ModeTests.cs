using Xunit;

namespace TalteVan.Tests
{
	/// <summary>
	/// Each game mode started from its element in the play menus (22, and 24 for the classic
	/// modes) as a player does, checked for the rule that makes it that mode, and ended.
	/// Where playing out would take minutes (an empty pool, the 60 s clock, a stage's
	/// threshold) the test sets that one gameData value itself and says so.
	/// </summary>
	public class ModeTests
	{
		// Whether the path hint is drawn now (the condition in DrawDialBodyEGFX).
		static bool HintShown(Harness h)
		{
			TalteVan g = h.game;
			if(!(g.g_gameMode == 210 || g.g_inSingleDropperMode || g.gameData.hintPressed > 0) || g.gameData.delayUntilHint > 0 || g.gameData.numPathsMadeInRound > 0)
				return false;
			for(int d = 5; d < 25; d++)
			{
				if(g.g_dialArray[d].isInPossiblePath)
					return true;
			}
			return false;
		}

		[Theory]
		[InlineData(40, 210, 10000, 25, 0)]
		[InlineData(41, 211, 8000, 26, 1)]
		[InlineData(42, 212, 6000, 27, 2)]
		public void AClassicModeDropsAtItsPaceHintsAndEndsInItsTable(int element, int mode, int dropDelay, int scoreMenu, int table)
		{
			using(Harness h = new Harness(true, false))
			{
				h.SkipIntro();
				h.StartMode(element);
				Assert.Equal(mode, h.game.g_gameMode);
				Assert.False(h.game.g_inSingleDropperMode);
				Assert.Equal(dropDelay, h.game.gameData.dropDelay);
				h.ToPlay();
				h.Settle();
				// Once the round of the start is over and the board waited two seconds for a move.
				for(int i = 0; i < 2; i++)
				{
					Assert.True(h.PlayUntil(() => h.game.gameData.delayUntilHint <= 0 && h.game.gameData.numPathsMadeInRound == 0 && h.game.gameData.dropping <= 0 && !h.game.g_popup_show, 600));
					h.PlayFrames(2);
				}
				// Beginner shows the path by itself; the others only after the hint button,
				// which beginner has not (and whose help popup the others open once).
				Assert.Equal(mode == 210, HintShown(h));
				Assert.Equal(mode != 210, h.popups.Contains(h.Text(231)));
				h.TapButton(h.game.FastForwardX, h.game.FastForwardY + 35);
				Assert.Equal(mode != 210, h.game.gameData.hintPressed > 0);
				Assert.True(HintShown(h));
				// The pool runs empty (the test empties it; 14 drops take minutes): the game ends
				// once no ball is left in play, and the score goes to this mode's table.
				string gameOver = h.Text(226);
				int best = Harness.NewBest();
				h.game.gameData.score = best;
				h.game.gameData.ballsInPool = 0;
				Assert.True(h.PlayUntil(() => h.game.gameData.gameOverDelay > 0, 900), "no game over with an empty pool");
				h.ToMenuAfterGame(scoreMenu);
				Assert.Contains(gameOver, h.popups);
				Assert.Equal(best, h.PlayerBest(table));
			}
		}

		[Fact]
		public void TimedRunsASixtySecondClockThatPopupsHoldAndCountsThePoolAtTimeOver()
		{
			using(Harness h = new Harness(true, false))
			{
				h.SkipIntro();
				h.StartMode(50);
				Assert.Equal(207, h.game.g_gameMode);
				h.ToPlay();
				Assert.Equal(60000, h.game.gameData.timedModeTimer);
				h.PlayFrames(30);
				int timer = h.game.gameData.timedModeTimer;
				Assert.InRange(timer, 50000, 59500);
				// The hint help popup, as it opens the first time (option 5 not yet set), holds
				// the clock until it is tapped away.
				h.game.p_options[5] = 0;
				string hintHelp = h.Text(231);
				Assert.True(h.PlayUntil(() => h.game.g_popup_show && h.game.g_popup_lastText.toString() == hintHelp, 600));
				timer = h.game.gameData.timedModeTimer;
				h.Frames(30);
				Assert.Equal(timer, h.game.gameData.timedModeTimer);
				h.ClosePopup();
				h.Frames(10);
				Assert.True(h.game.gameData.timedModeTimer < timer);
				// The rest of the minute is cut short by the test. At zero each pooled ball adds 25.
				string timeOver = h.Text(236);
				h.game.gameData.timedModeTimer = 100;
				int score = h.game.gameData.score;
				Assert.True(h.PlayUntil(() => h.game.gameData.gameOverDelay > 0, 10));
				int pool = h.game.gameData.ballsShownInPool;
				Assert.True(pool > 0);
				Assert.Equal(score + pool * 25, h.game.gameData.score);
				score = h.game.gameData.score;
				h.ToMenuAfterGame(29);
				Assert.Contains(h.popups, text => text.StartsWith(timeOver));
				Assert.True(h.PlayerBest(4) >= score);
			}
		}

		[Fact]
		public void StoryPassesAThresholdToAKeyDialWhoseClearingAdvancesAndSavesTheStage()
		{
			using(Harness h = new Harness(true, false))
			{
				h.SkipIntro();
				h.StartMode(44);
				Assert.Equal(203, h.game.g_gameMode);
				Assert.True(h.game.g_inSingleDropperMode);
				Assert.Equal(1, h.game.gameData.storyStage);
				h.ToPlay();
				string keyIntro = h.Text(229);
				string gameOver = h.Text(227).Replace("%1", "2");
				// The first threshold is reached by the test; the next refill brings the key dial.
				h.game.gameData.score = h.game.g_stageThresholds[0];
				Assert.True(h.PlayPathsUntil(() => KeyDial(h) != -1 || h.game.gameData.storyStage == 2, 5), "no key dial came");
				Assert.Contains(keyIntro, h.popups);
				Assert.True(h.PlayPathsUntil(() => h.game.gameData.storyStage == 2, 14, true), "the key dial was not cleared: stage " + h.game.gameData.storyStage + " key " + KeyDial(h) + " owed " + h.game.gameData.triggerKeyDial);
				Assert.Equal(2, h.game.p_options[4]);
				Assert.Equal(2, h.SavedOptions()[4]);
				Assert.True(h.game.gameData.storyStageMessage > 0);
				h.game.gameData.ballsInPool = 0;
				int score = h.game.gameData.score;
				Assert.True(h.PlayUntil(() => h.game.gameData.gameOverDelay > 0, 900));
				h.ToMenuAfterGame(28);
				Assert.Contains(gameOver, h.popups);
				Assert.True(h.PlayerBest(3) >= score);
			}
		}

		static int KeyDial(Harness h)
		{
			for(int d = 0; d < 30; d++)
			{
				if(h.game.g_dialArray[d].isKeyDial && h.game.g_dialArray[d].type < 5)
					return d;
			}
			return -1;
		}

		[Fact]
		public void ContinueStoryStartsAtTheSavedStageAndTheNextStageChangesTheTheme()
		{
			using(Harness h = new Harness(true, false))
			{
				// An earlier session reached stage 5.
				h.SkipIntro(() => { h.game.p_options[4] = 5; h.game.cyrerio_saveOptions(); });
				Assert.Equal(-1, h.MenuButton(44));
				h.StartMode(47);
				Assert.Equal(203, h.game.g_gameMode);
				Assert.Equal(5, h.game.gameData.storyStage);
				Assert.Equal(h.game.g_stageThresholds[3], h.game.gameData.score);
				Assert.False(h.game.g_inSingleDropperMode);
				Assert.Equal(0, h.game.g_theme);
				string cont = h.Text(274).Replace("%1", "5");
				h.ToPlay();
				Assert.Equal(cont, h.popups[0]);
				h.game.gameData.score = h.game.g_stageThresholds[4];
				Assert.True(h.PlayPathsUntil(() => h.game.gameData.storyStage == 6, 10, true), "the key dial was not cleared: stage " + h.game.gameData.storyStage + " key " + KeyDial(h) + " owed " + h.game.gameData.triggerKeyDial);
				Assert.Equal(6, h.SavedOptions()[4]);
				h.Frames(2);
				Assert.Equal(1, h.game.g_theme);
			}
		}

		[Fact]
		public void NewStoryForgetsTheSavedStage()
		{
			using(Harness h = new Harness(true, false))
			{
				h.SkipIntro(() => { h.game.p_options[4] = 3; h.game.cyrerio_saveOptions(); });
				h.StartMode(46);
				Assert.Equal(203, h.game.g_gameMode);
				Assert.Equal(1, h.game.gameData.storyStage);
				Assert.Equal(0, h.SavedOptions()[4]);
				Assert.True(h.game.g_inSingleDropperMode);
			}
		}

		[Fact]
		public void SingleDropperPlaysTheLeftColumnsOnly()
		{
			using(Harness h = new Harness(true, false))
			{
				h.SkipIntro();
				h.StartMode(52);
				Assert.Equal(209, h.game.g_gameMode);
				Assert.True(h.game.g_inSingleDropperMode);
				Assert.Equal(10000, h.game.gameData.dropDelay);
				h.ToPlay();
				h.Settle();
				int left = h.game.g_dialArray[12].direction;
				h.TapDrawnDial(12);
				Assert.NotEqual(left, h.game.g_dialArray[12].direction);
				// Only the left dropper (dial 1) drops.
				Assert.True(h.PlayUntil(() => h.BallsInPlay(false) > 0, 300));
				foreach(TalteVan.BallObject ball in h.game.g_ballArray)
				{
					if(ball.inUse)
						Assert.Equal(1, ball.droppedFrom);
				}
				int best = Harness.NewBest();
				h.game.gameData.score = best;
				h.game.gameData.ballsInPool = 0;
				Assert.True(h.PlayUntil(() => h.game.gameData.gameOverDelay > 0, 900));
				h.ToMenuAfterGame(25);
				Assert.Equal(best, h.PlayerBest(0));
			}
		}

		[Fact]
		public void RelaxHasNoScorePanelNoPoolAndNoLeaderboard()
		{
			using(Harness h = new Harness(true, false))
			{
				h.SkipIntro();
				h.StartMode(54);
				Assert.Equal(213, h.game.g_gameMode);
				h.ToPlay();
				// Without the score panel the pause button moves up (board_DrawPause).
				Assert.Equal(78, h.game.g_pauseY);
				Assert.True(h.PlayUntil(() => h.BallsInPlay(false) > 0, 300));
				Assert.Equal(14, h.game.gameData.ballsInPool);
				int best = Harness.NewBest();
				h.game.gameData.score = best;
				h.Quit();
				Assert.True(h.RunUntil(() => h.AtMenu(0), 300));
				for(int table = 0; table < 5; table++)
					Assert.True(h.PlayerBest(table) < best);
			}
		}

		[Fact]
		public void TheFirstStartOfAModeRunsTheTutorialWhoseSkipStartsTheMode()
		{
			using(Harness h = new Harness(true, false))
			{
				h.SkipIntro();
				h.StartMode(41, false);
				Assert.True(h.game.g_inTutorial);
				Assert.Equal(210, h.game.g_gameMode);
				Assert.Equal(211, h.game.g_modeAfterTutorial);
				string first = h.Text(242);
				h.ToPlay();
				Assert.Equal(first, h.popups[0]);
				Assert.True(h.game.g_inTutorial);
				h.PlayFrames(5);
				h.Tap(h.game.g_skipTutorialX, h.game.g_skipTutorialY);
				Assert.False(h.game.g_inTutorial);
				Assert.Equal(211, h.game.g_gameMode);
				Assert.Equal(1, h.SavedOptions()[16]);
				Assert.True(h.game.gameData.tutorialOverMessage > 0);
			}
		}

		[Fact]
		public void TheTutorialRunsFromItsElementStepByStep()
		{
			using(Harness h = new Harness(true, false))
			{
				h.SkipIntro();
				h.StartMode(51);
				Assert.True(h.game.g_inTutorial);
				string[] texts = { h.Text(242), h.Text(243), h.Text(244), h.Text(245) };
				h.ToPlay();
				h.PlayFrames(10);
				Assert.Equal(texts, h.popups.ToArray());
				Assert.True(h.game.g_inTutorial);
			}
		}

		[Fact]
		public void TheTutorialAfterASingleDropperGamePlaysItsTwoPathStepWithBothDroppers()
		{
			using(Harness h = new Harness())
			{
				h.SkipIntro();
				h.StartMode(52);
				h.ToPlay();
				h.Quit();
				Assert.True(h.RunUntil(() => h.AtMenu(0), 300));
				h.StartMode(51);
				Assert.Equal(210, h.game.g_gameMode);
				Assert.False(h.game.g_inSingleDropperMode);
				h.ToPlay();
				// The player taps the glowing dials of each step; text 248 follows the two paths.
				string afterTwoPaths = h.Text(248);
				for(int i = 0; i < 3000 && !h.popups.Contains(afterTwoPaths); i++)
				{
					h.PlayFrames(1);
					int d = h.game.g_tutorialHighlightDial1 != -1 ? h.game.g_tutorialHighlightDial1 : h.game.g_tutorialHighlightDial2;
					if(d != -1 && !h.game.g_popup_show && !h.game.gameData.areDialsMoving)
						h.TapDrawnDial(d);
				}
				Assert.Contains(afterTwoPaths, h.popups);
				Assert.False(h.game.g_inSingleDropperMode);
			}
		}
	}
}
