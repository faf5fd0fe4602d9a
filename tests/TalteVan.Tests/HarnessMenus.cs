using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace TalteVan.Tests
{
	/// <summary>
	/// Driving the menus as a player does: menu buttons, the yes/no and page arrows by their kind,
	/// the pause button; and reading what a player hears (the game's sound instances).
	/// </summary>
	public partial class Harness
	{
		// Handle of the live element of the given kind (user slot 0: 4 yes, 3 no, 1013/1014 page
		// left/right, 1010/1011 page up/down, 1016 menu scroll down), or -1.
		public int FindKind(int kind)
		{
			foreach(TalteVan.GuiElement el in game.p_eg_elementContainer)
			{
				if(el != null && !el.removed && game.eg_getUser(el.handle, 0) == kind)
					return el.handle;
			}
			return -1;
		}

		public void TapKind(int kind)
		{
			int handle = FindKind(kind);
			Assert.True(handle != -1, "no element of kind " + kind + " in menu " + TopMenu);
			Tap(game.eg_getElementScreenX(handle) + game.eg_getElementWidth(handle) / 2, game.eg_getElementScreenY(handle) + game.eg_getElementHeight(handle) / 2);
		}

		// The menu button of element elementId, or -1 when the menu shows none.
		public int MenuButton(int elementId)
		{
			foreach(TalteVan.GuiElement el in game.p_eg_elementContainer)
			{
				if(el != null && !el.removed && game.eg_getUser(el.handle, 0) == 2 && game.eg_getUser(el.handle, 1) == elementId)
					return el.handle;
			}
			return -1;
		}

		// Taps a menu button as a player reaches it: one below the menu frame is first scrolled up
		// with the down arrow, and the tap lands left of the arrows, which sit over the buttons.
		public void TapMenuItem(int elementId)
		{
			TapMenuItemUntil(elementId, () => false);
			Frames(2);
		}

		// The same tap, stopping at the frame where done() turns true (at most 2 frames after the
		// release), before the next frame tidies away the sounds that have finished.
		public void TapMenuItemUntil(int elementId, Func<bool> done)
		{
			int button = MenuButton(elementId);
			Assert.True(button != -1, "no button for element " + elementId + " in menu " + TopMenu);
			int frame = game.g_menuFrame;
			for(int i = 0; i < 10 && game.eg_getElementScreenY(button) + 73 > game.eg_getElementScreenY(frame) + game.eg_getElementHeight(frame); i++)
			{
				TapKind(1016);
				Frames(15);
			}
			game.mrp_multitouch_create(1, game.p_xna_getCurrentMS(), game.eg_getElementScreenX(button) + 40, game.eg_getElementScreenY(button) + 36);
			Frames(2);
			game.mrp_multitouch_release(1, game.p_xna_getCurrentMS());
			RunUntil(done, 2);
		}

		public string Text(int n)
		{
			return game.p_allTexts[n].toString();
		}

		// The options as saved in the record "ropt".
		public sbyte[] SavedOptions()
		{
			return game.cyrerio_loadData("ropt");
		}

		public void Open(int elementId, int menuId)
		{
			TapMenuItem(elementId);
			Assert.True(RunUntil(() => AtMenu(menuId), 100), "element " + elementId + " did not open menu " + menuId + " but " + TopMenu);
		}

		public void TapPause()
		{
			Tap(game.g_pauseX - 35, game.g_pauseY - 35);
		}

		// MonoGame shuts OpenAL down when a Game is disposed but still counts its sound system as
		// started, so in each later Game of the test process every sound fails to play (Sound.Play
		// swallows the error). This starts it again; call it before a Harness whose test listens.
		public static void ReopenAudio()
		{
			FieldInfo state = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
			state.SetValue(null, Enum.Parse(state.FieldType, "NotInitialized"));
			SoundEffect.Initialize();
		}

		// How many instances of sound n were started and are not yet tidied away (p_sfx_logic drops
		// finished ones once a frame), or, with playing, how many are playing now.
		public int Started(int n, bool playing = false)
		{
			BindingFlags own = BindingFlags.NonPublic | BindingFlags.Instance;
			TalteVan.Sound sound = ((TalteVan.Sound[])typeof(TalteVan).GetField("p_soundEffects", own).GetValue(game))[game.p_indexTable2[2542 + n]];
			if(sound == null)
				return 0;
			int count = 0;
			foreach(SoundEffectInstance clip in (List<SoundEffectInstance>)typeof(TalteVan.Sound).GetField("clips", own).GetValue(sound))
			{
				if(!clip.IsDisposed && (!playing || clip.State == SoundState.Playing))
					count++;
			}
			return count;
		}
	}
}
