using System;
using Xunit;

namespace TalteVan.Tests
{
	public partial class Harness
	{
		// True while play runs: in the game, on the board, no popup up.
		public bool InPlay
		{
			get { return game.p_inGame && game.p_gameDisplay && game.gameData != null && !game.g_popup_show; }
		}

		// Runs n frames of play, painting only every paintEvery-th (a power of 2): painting takes
		// most of a frame's time here, and play itself (balls, dials, scores) runs in the update.
		int playFrames;

		public void Play(int n, int paintEvery = 8)
		{
			for(int i = 0; i < n && !game.p_exitrunko; i++)
			{
				if((++playFrames & (paintEvery - 1)) != 0)
					host.SuppressDraw();
				Frame();
			}
		}

		// A tap during play, as Tap, with the frames run by Play.
		public void TapInPlay(int x, int y)
		{
			game.mrp_multitouch_create(1, game.p_xna_getCurrentMS(), x, y);
			Play(2);
			game.mrp_multitouch_release(1, game.p_xna_getCurrentMS());
			Play(2);
		}

		// Taps each popup away (a tap closes one once its input delay is over) until play runs.
		public void ClosePopups(int maxFrames = 300)
		{
			for(int i = 0; i < maxFrames && game.g_popup_show; i += 10)
			{
				TapInPlay(240, 400);
				Play(6);
			}
			Assert.False(game.g_popup_show, "a popup stayed open");
		}

		// Taps the middle of dial d where game_UpdateControlsPressed/RotateDialUnderPoint look
		// for it (the board's layout: column * 84 across, 101 a row, even columns 50 lower).
		public void TapDial(int d)
		{
			TalteVan.DialObject dial = game.g_dialArray[d];
			int x = game.g_boardCenX + dial.column * 84;
			int y = game.g_boardMinY + (dial.row + 1) * 101 + 50 + ((dial.column & 1) == 0 ? 50 : 0);
			TapInPlay(x, y);
		}

		// Plays as a player who follows the board: once the dials have settled, it turns the dial
		// the game's own solver (the path hint's isInPossiblePath marks) says is still wrong, until
		// a path is made, then lets the balls run. Returns false when no path came.
		public bool MakePath(int maxFrames = 1500)
		{
			int paths = game.gameData.statPathsMade;
			for(int i = 0; i < maxFrames; i += 4)
			{
				if(game.gameData.statPathsMade > paths || game.gameData.gameOverDelay > 0)
					return game.gameData.statPathsMade > paths;
				if(game.g_popup_show)
					ClosePopups();
				if(game.gameData.dropping <= 0 && !game.gameData.areDialsMoving && !game.gameData.pathComplete)
				{
					int d = game.autoplay_FindDialToChange(false);
					if(d != -1)
					{
						TapDial(d);
						continue;
					}
				}
				Play(4);
			}
			return false;
		}

		// Starts a game from the play menu's element (menu 22, or menu 24 for 40..42) as a player
		// does, and waits until its board is up.
		public void StartGame(int element)
		{
			if(!AtMenu(22))
				Open(1, 22);
			if(element >= 40 && element <= 42)
				Open(48, 24);
			TapMenuItem(element);
			Assert.True(RunUntil(() => game.p_inGame && game.p_gameDisplay && game.gameData != null, 1000), "the game did not start");
		}

		// Pause, Quit in the in-game menu, yes to the question, back to the main menu.
		public void QuitGame()
		{
			TapPause();
			Assert.True(RunUntil(() => AtMenu(2), 100), "the in-game menu did not open");
			TapMenuItem(11);
			Frames(10);
			TapKind(4);
			Assert.True(RunUntil(() => AtMenu(0), 1000), "quitting did not reach the main menu");
		}

		// What a saved game must bring back: the mode, the progress and every dial.
		public string GameState()
		{
			TalteVan.GameDataObject d = game.gameData;
			string s = game.g_gameMode + " " + game.g_inSingleDropperMode + " " + d.score + " " + d.multi + " " + d.ballsInPool + " " + d.storyStage + " " + d.turnDirection
				+ " " + d.statPathsMade + " " + d.statHighestMulti + " " + d.statDialsDestroyed + " " + d.statDroplitz + " " + d.statClears + " |";
			for(int i = 0; i < 30; i++)
			{
				TalteVan.DialObject dial = game.g_dialArray[i];
				s += " " + dial.type + "/" + dial.direction + (dial.locked ? "L" : "") + (dial.isKeyDial ? "K" : "");
			}
			return s;
		}

		public bool PopupShows(int text)
		{
			return game.g_popup_show && game.p_tb_text.toString().Contains(Text(text));
		}
	}
}
