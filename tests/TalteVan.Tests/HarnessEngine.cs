using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalteVan.Tests
{
	public partial class Harness
	{
		// Presses at (x, y0), moves to (x, y1) over the given frames and lets go, as a finger does.
		public void Drag(int x, int y0, int y1, int steps = 6)
		{
			game.mrp_multitouch_create(1, game.p_xna_getCurrentMS(), x, y0);
			Frame();
			for(int i = 1; i <= steps; i++)
			{
				game.mrp_multitouch_move(1, game.p_xna_getCurrentMS(), x, y0 + (y1 - y0) * i / steps);
				Frame();
			}
			game.mrp_multitouch_release(1, game.p_xna_getCurrentMS());
			Frames(2);
		}

		// Taps the middle of a GUI element by its handle.
		public void TapHandle(int handle)
		{
			foreach(TalteVan.GuiElement el in game.p_eg_elementContainer)
			{
				if(el != null && !el.removed && el.handle == handle)
				{
					Tap(game.eg_getElementScreenX(handle) + el.w / 2, game.eg_getElementScreenY(handle) + el.h / 2);
					return;
				}
			}
			Xunit.Assert.Fail("no element " + handle);
		}

		// Runs paint (the game's own drawing) the way Game1.Draw sets the device up, into a
		// 480x800 target cleared to transparent, and returns its pixels row by row.
		public Color[] Paint(Action paint)
		{
			GraphicsDevice gd = host.GraphicsDevice;
			using(RenderTarget2D target = new RenderTarget2D(gd, 480, 800))
			{
				gd.SetRenderTarget(target);
				gd.Clear(Color.Transparent);
				gd.BlendState = BlendState.AlphaBlend;
				gd.SamplerStates[0] = SamplerState.LinearClamp;
				gd.RasterizerState = host.rasterizerState;
				gd.DepthStencilState = DepthStencilState.None;
				host.clipRectangle = new Rectangle(0, 0, 480, 800);
				gd.ScissorRectangle = host.clipRectangle;
				gd.Textures[0] = host.tex;
				host.basicEffect.CurrentTechnique.Passes[0].Apply();
				paint();
				gd.SetRenderTarget(null);
				Color[] pixels = new Color[480 * 800];
				target.GetData(pixels);
				return pixels;
			}
		}
	}
}
