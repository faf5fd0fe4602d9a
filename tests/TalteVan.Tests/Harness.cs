using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalteVan.Tests
{
	/// <summary>
	/// Runs the real host, Game1, one frame at a time, with a clean save store, and drives it as the
	/// window does: taps through mrp_multitouch_*, Back through mrp_keyPressed(0).
	/// </summary>
	public partial class Harness : IDisposable
	{
		public Game1 host;
		public TalteVan game;

		static Harness()
		{
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "talte-tests-" + Environment.ProcessId));
		}

		public static void EraseStore()
		{
			string store = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "IsolatedStorage");
			if(Directory.Exists(store))
				Directory.Delete(store, true);
		}

		public Harness(bool freshStore = true, bool trial = true)
		{
			if(freshStore)
				EraseStore();
			Guide.SimulateTrialMode = trial;
			host = new Game1();
			host.IsFixedTimeStep = false;
			game = host.game;
			// The same boards every run.
			typeof(TalteVan).GetField("rand_randomi", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(game, new Random(1));
		}

		// Each frame moves the game's clock on by one frame at 30 a second, without waiting for it.
		public void Frame()
		{
			game.p_startTimeTicks -= 333333;
			host.RunOneFrame();
		}

		public void Frames(int n)
		{
			for(int i = 0; i < n && !game.p_exitrunko; i++)
				Frame();
		}

		public bool RunUntil(Func<bool> done, int maxFrames = 3000)
		{
			for(int i = 0; i < maxFrames; i++)
			{
				if(done())
					return true;
				Frame();
			}
			return done();
		}

		public int TopMenu
		{
			get { return game.p_em_stackPos >= 0 ? game.p_em_menuStack[game.p_em_stackPos] : -1; }
		}

		public bool AtMenu(int menuId)
		{
			return game.p_game_menuInited && !game.p_gameDisplay && TopMenu == menuId;
		}

		public void Tap(int x, int y)
		{
			long ms = game.p_xna_getCurrentMS();
			game.mrp_multitouch_create(1, ms, x, y);
			Frames(2);
			game.mrp_multitouch_release(1, game.p_xna_getCurrentMS());
			Frames(2);
		}

		// Taps the middle of the menu button that stands for menu element elementId.
		public void TapElement(int elementId)
		{
			foreach(TalteVan.GuiElement el in game.p_eg_elementContainer)
			{
				if(el != null && !el.removed && el.h == 73 && game.eg_getUser(el.handle, 1) == elementId)
				{
					Tap(game.eg_getElementScreenX(el.handle) + el.w / 2, game.eg_getElementScreenY(el.handle) + el.h / 2);
					return;
				}
			}
			Assert.Fail("no button for element " + elementId + " in menu " + TopMenu);
		}

		public void Back()
		{
			game.mrp_keyPressed(0);
			Frames(1);
			game.mrp_keyReleased(0);
			Frames(2);
		}

		public void ToMainMenu()
		{
			Assert.True(RunUntil(() => AtMenu(0), 4000), "the main menu never came up");
		}

		public void Dispose()
		{
			host.Dispose();
		}
	}
}
