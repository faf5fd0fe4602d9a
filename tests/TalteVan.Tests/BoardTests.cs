using Xunit;

namespace TalteVan.Tests
{
	/// <summary>
	/// The board as a player meets it: taps turn the dial drawn under them, the buttons answer
	/// where they are drawn, a completed path scores and drops a bonus ball, and a game runs by
	/// taps from its start to game over.
	/// </summary>
	public class BoardTests
	{
		[Fact]
		public void TapsTurnTheDialUnderThemAndTheButtonsAnswerWhereTheyAreDrawn()
		{
			using(Harness h = new Harness(true, false))
			{
				h.SkipIntro();
				h.StartMode(41);
				h.ToPlay();
				h.Settle();
				// One dial of each column, odd and even (even columns sit half a dial lower).
				foreach(int d in new int[] { 10, 11, 12, 13, 14 })
				{
					// Between rounds, so that no path clears dials meanwhile.
					Assert.True(h.PlayUntil(() => !h.game.gameData.pathComplete && h.BallsInPlay(true) == 0, 600));
					h.Settle();
					int[] before = new int[30];
					for(int i = 0; i < 30; i++)
						before[i] = h.game.g_dialArray[i].direction;
					h.TapDrawnDial(d);
					for(int i = 0; i < 30; i++)
						Assert.Equal(i == d ? h.game.Wrap(before[i] + 1) : before[i], h.game.g_dialArray[i].direction);
				}
				// The direction button reverses the turn.
				h.TapButton(h.game.g_rotateX, h.game.g_rotateY + 35);
				Assert.Equal(1, h.game.gameData.turnDirection);
				Assert.True(h.PlayUntil(() => !h.game.gameData.pathComplete && h.BallsInPlay(true) == 0, 600));
				h.Settle();
				int back = h.game.g_dialArray[12].direction;
				h.TapDrawnDial(12);
				Assert.Equal(h.game.Wrap(back - 1), h.game.g_dialArray[12].direction);
				// The pause button opens the in-game menu; Back returns to the same game.
				h.TapButton(h.game.g_pauseX - 35, h.game.g_pauseY - 35);
				Assert.True(h.RunUntil(() => h.AtMenu(2), 100));
				h.Back();
				Assert.True(h.RunUntil(() => h.game.p_gameDisplay && h.game.p_inGame, 100));
				Assert.Equal(7, h.game.g_droplitzStage);
			}
		}

		[Fact]
		public void ACompletedPathScoresAndDropsABonusBallThatFastForwardSpeeds()
		{
			using(Harness h = new Harness(true, false))
			{
				h.SkipIntro();
				h.StartMode(40);
				h.ToPlay();
				Assert.True(h.PlayPath());
				Assert.True(h.game.gameData.roundScore > 0);
				Assert.True(h.BallsInPlay(true) > 0);
				Assert.Equal(1, h.game.gameData.multi);
				Assert.Equal(1, h.game.gameData.statPathsMade);
				// The fast-forward button now stands where the hint button stood.
				h.TapButton(h.game.FastForwardX, h.game.FastForwardY + 35);
				Assert.True(h.game.gameData.fastForward);
				// The bonus ball runs out, the path's dials go and the round is banked.
				Assert.True(h.PlayUntil(() => h.game.gameData.score > 0, 600));
				Assert.Equal(0, h.game.gameData.roundScore);
				Assert.False(h.game.gameData.fastForward);
			}
		}

		[Fact]
		public void AGameRunsByTapsFromItsStartToGameOver()
		{
			using(Harness h = new Harness(true, false))
			{
				h.SkipIntro();
				h.StartMode(41);
				h.ToPlay();
				Assert.True(h.PlayPathsUntil(() => h.game.gameData.statPathsMade >= 2, 4));
				int score = h.game.gameData.score;
				Assert.True(score > 0);
				// The last ball of the pool (the test takes the rest; dropping 14 takes minutes).
				h.game.gameData.ballsInPool = 1;
				Assert.True(h.PlayUntil(() => h.game.gameData.gameOverDelay > 0, 900), "no game over");
				Assert.Equal(0, h.game.gameData.ballsInPool);
				score = h.game.gameData.score;
				h.ToMenuAfterGame(26);
				Assert.True(h.PlayerBest(1) >= score);
			}
		}
	}
}
