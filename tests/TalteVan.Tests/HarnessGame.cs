using System;
using Xunit;

namespace TalteVan.Tests
{
	public partial class Harness
	{
		// Ends the intro with a tap, as a player may (any key ends it, menu_keyPressed), and waits
		// for the main menu. beforeMenu runs once the options are loaded, before the menus read
		// them (to stand for what an earlier session saved).
		public void SkipIntro(Action beforeMenu = null)
		{
			Assert.True(RunUntil(() => game.p_em_introMode && game.p_gameIntroInited, 2000), "the intro never started");
			if(beforeMenu != null)
				beforeMenu();
			Tap(240, 400);
			ToMainMenu();
		}

		// From the main menu, opens play (and classic for beginner 40, normal 41 and insane 42),
		// taps the mode's element and waits for the board. tutorialDone stands for option 16 as a
		// player who has seen the tutorial has it.
		public void StartMode(int element, bool tutorialDone = true)
		{
			if(tutorialDone)
				game.p_options[16] = 1;
			if(MenuButton(1) == -1)
			{
				// After a quit game, play is element 30, which asks first; the player says yes.
				TapMenuItem(30);
				TapKind(4);
				Assert.True(RunUntil(() => AtMenu(22), 100), "element 30 did not open menu 22 but " + TopMenu);
			}
			else
				Open(1, 22);
			if(element >= 40 && element <= 42)
				Open(48, 24);
			TapMenuItem(element);
			// New story asks first; the player says yes.
			if(game.p_em_confirming)
				TapKind(4);
			Assert.True(RunUntil(() => game.p_inGame && game.p_gameDisplay && game.gameData != null && game.g_droplitzStage >= 2, 1000), "the game did not start");
		}

		// Taps an open popup closed once it takes input again (popup_close waits 1000 ms).
		public void ClosePopup()
		{
			Assert.True(game.g_popup_show, "no popup to close");
			Assert.True(RunUntil(() => game.g_popup_inputDelay <= 0, 100));
			int opened = game.g_popup_startTime;
			Tap(240, 400);
			// A tutorial popup's close opens the next step's popup at once.
			Assert.True(!game.g_popup_show || game.g_popup_startTime != opened, "the popup did not close");
		}

		// Runs the start of a game to play (stage 7), closing the popups that come up on the way
		// with taps.
		public void ToPlay(int maxFrames = 300)
		{
			for(int i = 0; i < maxFrames && game.g_droplitzStage != 7; i++)
				PlayFrames(1);
			Assert.Equal(7, game.g_droplitzStage);
		}

		// Where dial d is drawn on the screen (its centre; dial_Paint keeps it in board units).
		public int DialX(int d)
		{
			return game.g_dialArray[d].x * 480 >> 13;
		}

		public int DialY(int d)
		{
			return game.g_dialArray[d].y * 800 >> 13;
		}

		public void TapDrawnDial(int d)
		{
			TapButton(DialX(d), DialY(d));
		}

		// Waits until nothing drops or turns and the game has tested the board for a path.
		// Popups that come up meanwhile are closed with a tap.
		public void Settle()
		{
			for(int i = 0; i < 600; i++)
			{
				if(!game.g_popup_show && game.gameData.dropping <= 0 && !game.gameData.areDialsMoving && !game.gameData.droppingNewDials && !game.gameData.testForImpossibleBoard && Turned())
					return;
				PlayFrames(1);
			}
			Assert.Fail("the board did not settle");
		}

		bool Turned()
		{
			for(int d = 0; d < 30; d++)
			{
				if(game.g_dialArray[d].rotation != game.g_dialArray[d].direction << 10)
					return false;
			}
			return true;
		}

		// Plays one path as a player following the hint does: taps the dial the game's own search
		// (autoplay_FindDialToChange over the possible path of game_TestForImpossibleBoard) names
		// until the path is made. Returns false when no path came within the given taps.
		// With viaKeyDial the player plans a path through the story's key dial instead (where none
		// goes through it, any path, which changes the board) and turns the dials of that path
		// until each opens to its planned neighbours.
		public bool PlayPath(int maxTaps = 40, bool viaKeyDial = false)
		{
			for(int i = 0; i < maxTaps; i++)
			{
				Settle();
				if(game.gameData.pathComplete)
					return true;
				bool planned = viaKeyDial && (PlanPath(true) || PlanPath(false));
				if(viaKeyDial && !planned)
				{
					// No path at all: the game's own marks, tested anew.
					game.gameData.testForImpossibleBoard = true;
					Frame();
					Settle();
				}
				int d = planned ? Unjoined() : game.autoplay_FindDialToChange(false);
				if(planned && d == -1)
				{
					// The planned path is joined; the game finds it once it tests the board.
					Frames(2);
					continue;
				}
				if(d == -1)
					d = game.autoplay_FindDialToChange(true);
				if(d == -1 && (i & 1) == 0)
				{
					// The board changed under the search (a refill); test it again.
					game.gameData.testForImpossibleBoard = true;
					Frame();
					continue;
				}
				// Where the search names no dial (a path between one-sided dials), the player
				// turns some dial of the board to see what comes.
				for(int k = 0; d == -1 && k < 20; k++)
				{
					int t = 5 + (i * 7 + k) % 20;
					if(game.g_dialArray[t].type < 5 && !game.g_dialArray[t].pathMade && (!game.g_inSingleDropperMode || game.g_dialArray[t].column <= 0))
						d = t;
				}
				TapDrawnDial(d);
				Frames(2);
				if(game.gameData.pathComplete)
					return true;
			}
			return game.gameData.pathComplete;
		}

		public int BallsInPlay(bool bonus)
		{
			int n = 0;
			foreach(TalteVan.BallObject ball in game.g_ballArray)
			{
				if(ball.inUse && ball.isBonus == bonus)
					n++;
			}
			return n;
		}

		// The texts of the popups ToPlay and ToMenuAfterGame closed, in order.
		public System.Collections.Generic.List<string> popups = new System.Collections.Generic.List<string>();

		// Runs n frames of a game, closing with a tap each popup that comes up.
		public void PlayFrames(int n)
		{
			for(int i = 0; i < n; i++)
			{
				if(game.g_popup_show && game.gameData != null)
				{
					popups.Add(game.g_popup_lastText.toString());
					ClosePopup();
				}
				Frame();
			}
		}

		// Plans a path from a dropper (throughKey: through the key dial) down to a way out,
		// searched as game_CanThisDialDoThis searches.
		public bool PlanPath(bool throughKey)
		{
			for(int d = 0; d < 30; d++)
				planIn[d] = planOut[d] = -1;
			return Plan(1, 3, !throughKey) || (!game.g_inSingleDropperMode && Plan(3, 3, !throughKey));
		}

		// The sides each dial of the planned path is entered and left by (-1 none).
		int[] planIn = new int[30], planOut = new int[30];

		// The first turning dial of the planned path that does not open to a planned neighbour.
		int Unjoined()
		{
			for(int d = 5; d < 30; d++)
			{
				if((planIn[d] != -1 && !game.dial_IsValidPath(d, planIn[d])) || (planOut[d] != -1 && !game.dial_IsValidPath(d, planOut[d])))
					return d;
			}
			return -1;
		}

		bool Plan(int dial, int direction, bool viaKey)
		{
			int next = game.g_dialCloseTo[dial * 6 + direction];
			if(next == -1 || direction == 0 || direction == 1 || direction == 5)
				return false;
			if(game.g_inSingleDropperMode && (game.g_dialArray[next].column > 0 || game.g_dialArray[dial].column > 0))
				return false;
			viaKey |= game.g_dialArray[next].isKeyDial;
			bool found = false;
			switch(game.g_dialArray[next].type)
			{
			case 3:
				// A one-sided dial ends a path but is not cleared by it when it is the key itself.
				found = viaKey && !game.g_dialArray[next].isKeyDial;
				break;
			case 7:
				found = viaKey && direction == 3;
				break;
			case 0:
				found = Plan(next, direction, viaKey);
				break;
			case 2:
			case 4:
				found = Plan(next, game.Wrap(direction + 1), viaKey) || Plan(next, game.Wrap(direction - 1), viaKey);
				break;
			case 1:
				found = Plan(next, direction, viaKey) || Plan(next, game.Wrap(direction + 1), viaKey) || Plan(next, game.Wrap(direction - 1), viaKey) || Plan(next, game.Wrap(direction + 2), viaKey) || Plan(next, game.Wrap(direction - 2), viaKey);
				break;
			}
			if(found)
			{
				planOut[dial] = direction;
				planIn[next] = game.Wrap(direction + 3);
			}
			return found;
		}

		// Plays paths until done() holds; false when it did not within the given paths.
		public bool PlayPathsUntil(Func<bool> done, int maxPaths = 12, bool viaKeyDial = false)
		{
			for(int i = 0; i < maxPaths && !done(); i++)
			{
				// Where no path goes through the key dial, any path changes the board.
				if(!PlayPath(40, viaKeyDial) && !PlayPath())
					return done();
				RunUntil(() => done() || (!game.gameData.pathComplete && game.gameData.dropping <= 0 && BallsInPlay(true) == 0 && !game.g_popup_show), 600);
				PlayFrames(1);
			}
			return done();
		}

		// Opens the in-game menu with the pause button where it is drawn, quits and says yes.
		public void Quit()
		{
			TapButton(game.g_pauseX - 35, game.g_pauseY - 35);
			Assert.True(RunUntil(() => AtMenu(2), 100), "the pause button did not open the in-game menu");
			TapMenuItem(11);
			TapKind(4);
		}

		// Plays on (popups tapped away) until done() holds.
		public bool PlayUntil(Func<bool> done, int maxFrames)
		{
			for(int i = 0; i < maxFrames && !done(); i++)
				PlayFrames(1);
			return done();
		}

		// Taps a button of the board once no popup covers it.
		public void TapButton(int x, int y)
		{
			Assert.True(PlayUntil(() => !game.g_popup_show, 200));
			Tap(x, y);
		}

		// The player's entry in leaderboard table, or 0 (read back through the game's own loader).
		// The stand-in keeps the entries of the whole test run, and a player keeps only his best.
		public int PlayerBest(int table)
		{
			game.hs_load(table);
			Assert.True(RunUntil(() => game.xbla_leaderboard_isReady(table), 100));
			for(int i = 0; i < 20; i++)
			{
				if(game.xbla_leaderboard_getScore(table, i) > 0 && game.xbla_leaderboard_getAlias(table, i).equals(game.xbla_getPlayerId()))
					return (int)game.xbla_leaderboard_getScore(table, i);
			}
			return 0;
		}

		// A score above every score an earlier test of this run has set.
		static int setScore = 100000;

		public static int NewBest()
		{
			return setScore += 1000;
		}

		// Runs a game that is ending on to the menu it returns to, closing each popup with a tap.
		public void ToMenuAfterGame(int menuId, int maxFrames = 600)
		{
			for(int i = 0; i < maxFrames && !AtMenu(menuId); i++)
			{
				if(game.p_inGame && game.g_popup_show && game.gameData != null)
				{
					popups.Add(game.g_popup_lastText.toString());
					ClosePopup();
				}
				Frame();
			}
			Assert.True(AtMenu(menuId), "the game did not end in menu " + menuId + " but " + TopMenu);
		}
	}
}
