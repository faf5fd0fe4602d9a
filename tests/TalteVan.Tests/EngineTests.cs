using Microsoft.Xna.Framework;
using Xunit;

namespace TalteVan.Tests
{
	/// <summary>
	/// The engine's drawing and GUI elements, on the running game: what the menus and the board
	/// rest on.
	/// </summary>
	public class EngineTests
	{
		// Six vertices over two squares side by side are four triangles that fill both squares;
		// two vertices are no triangle and draw nothing.
		[Fact]
		public void ATriangleStripDrawsAllItsTriangles()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				TalteVan g = h.game;
				Color[] px = h.Paint(() => g.gfx_triangleStrip(new int[] { 100, 100, 100, 200, 200, 100, 200, 200, 300, 100, 300, 200 }, null, -1, null));
				foreach(Point p in new Point[] { new Point(110, 190), new Point(190, 110), new Point(210, 110), new Point(290, 190) })
					Assert.True(px[p.Y * 480 + p.X].A != 0, "nothing drawn at " + p);
				px = h.Paint(() => g.gfx_triangleStrip(new int[] { 100, 100, 200, 200 }, null, -1, null));
				Assert.All(px, c => Assert.Equal(0, c.A));
			}
		}

		// A slider snaps along its own axis and keeps its scroll on the other; a checkbox with no
		// option (any negative index) is left alone by every logic tick.
		[Fact]
		public void SlidersAndCheckboxesKeepToTheirAxisAndOption()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				TalteVan g = h.game;
				int slider = g.eg_el_slider_add(900, 0, 0, 10, 0, -1, false, 40, 300, 200, 40);
				g.eg_el_slider_setValue(slider, 5);
				int box = g.eg_el_checkbox_add(901, 0, -2, 40, 400, 40, 40);
				h.Frames(2);
				Assert.Equal(100, g.eg_getScrollX(slider));
				Assert.Equal(0, g.p_eg_getScrollYFromSnapValue(slider, 5));
				Assert.False(g.eg_el_checkbox_getValue(box));
			}
		}
	}
}
