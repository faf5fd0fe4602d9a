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

		// Taps each popup away (as PlayFrames does, once its input delay is over) until play runs.
		public void ClosePopups(int maxFrames = 300)
		{
			Assert.True(PlayUntil(() => !game.g_popup_show, maxFrames), "a popup stayed open");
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
						TapDrawnDial(d);
						continue;
					}
				}
				Play(4);
			}
			return false;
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
