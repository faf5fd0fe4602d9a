using Microsoft.Xna.Framework;
using Xunit;

namespace TalteVan.Tests
{
	public class TextBoxTests
	{
		// The About page opens as a popup whose text box centres each line (char 22 in front).
		[Fact]
		public void TheAboutPageWrapsItsTextIntoCentredLinesInsideTheBox()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				h.TapElement(27);
				Assert.True(h.RunUntil(() => h.AtMenu(7) && h.game.g_popup_show, 100));
				TalteVan g = h.game;
				string text = g.p_tb_text.toString();
				int w = g.p_tbBorderWidth;
				int lineH = g.gfx_getFontHeight(3);
				Assert.True(g.p_tb_stuffCount > 0);
				Assert.True(g.p_tbMaxLineWidth <= w);
				int newlines = 0, wraps = 0;
				for(int k = 0; k < g.p_tb_stuffCount; k++)
				{
					int s = k * 6;
					Assert.Equal(0, g.p_tb_stuff[s]);
					TalteVan.CyrerioString item = g.p_tb_text.substring(g.p_tb_stuff[s + 1], g.p_tb_stuff[s + 2]);
					int iw = g.gfx_stringWidth(3, item);
					Assert.Equal((w - iw) >> 1, g.p_tb_stuff[s + 3]);
					Assert.True(iw <= w, "\"" + item.toString() + "\" is wider than the box");
					if(k == 0)
						continue;
					// Between two items there is only white space and codes: a newline starts a line;
					// without one, a new line means the next word did not fit on the last.
					string gap = text.Substring(g.p_tb_stuff[s - 4], g.p_tb_stuff[s + 1] - g.p_tb_stuff[s - 4]);
					Assert.True(gap.Trim(' ', '\n', '\u0016') == "", "text lost between items: \"" + gap + "\"");
					int lines = gap.Split('\n').Length - 1;
					int dy = g.p_tb_stuff[s + 4] - g.p_tb_stuff[s - 2];
					if(lines > 0)
						Assert.Equal(lines * lineH, dy);
					else if(dy != 0)
					{
						Assert.Equal(lineH, dy);
						string before = text.Substring(g.p_tb_stuff[s - 5], g.p_tb_stuff[s - 4] - g.p_tb_stuff[s - 5]);
						string word = item.toString().Split(' ')[0];
						Assert.True(g.gfx_stringWidth(3, new TalteVan.CyrerioString(before + " " + word)) > w, "\"" + word + "\" would have fitted after \"" + before + "\"");
						wraps++;
					}
					newlines += lines;
				}
				Assert.True(wraps > 0, "nothing wrapped");
				Assert.Equal(newlines + 1 + wraps, g.p_tb_realLineCount);
				Assert.Equal(g.p_tb_realLineCount * lineH, g.p_tb_stuffHeight);
			}
		}

		// A highscore page is a text box of twenty inline images (char 25, 100 + row, ':') taller
		// than the box; it scrolls by the arrows, the line keys and dragging, never past an end.
		[Fact]
		public void TheHighscorePageDrawsItsImageRowsAndScrollsBetweenBothEnds()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				h.TapElement(1);
				Assert.True(h.RunUntil(() => h.AtMenu(22), 100));
				h.Drag(240, 700, 300);
				h.Frames(5);
				h.TapElement(43);
				Assert.True(h.RunUntil(() => h.AtMenu(20), 100));
				h.TapElement(59);
				Assert.True(h.RunUntil(() => h.AtMenu(28), 100));
				h.Frames(10);
				TalteVan g = h.game;
				int rowH = g.gfx_getFontHeight(4) * 2;
				Assert.Equal(20, g.p_tb_imageCount);
				for(int k = 0; k < 20; k++)
				{
					Assert.Equal(100 + k, g.p_tb_images[k * 4]);
					Assert.Equal(450, g.p_tb_images[k * 4 + 1]);
					Assert.Equal(rowH, g.p_tb_images[k * 4 + 2]);
					Assert.Equal(1, g.p_tb_stuff[k * 6]);
					Assert.Equal(k * rowH, g.p_tb_stuff[k * 6 + 4]);
				}
				int end = 20 * rowH - g.p_tb_boxSizeHeight;
				Assert.True(end > 0);
				Assert.Equal(end, g.p_tb_lines[g.p_tb_lineCount - 1]);
				AssertRowsDrawn(h, 0);

				h.TapHandle(g.g_popup_down_arrow);
				Assert.True(h.RunUntil(() => !g.p_tb_isScrolling(), 15));
				Assert.Equal(end << 10, g.p_tb_scroll);
				AssertRowsDrawn(h, end);
				// The up key (raw 58) goes back one line stop.
				g.mrp_keyPressed(58);
				g.mrp_keyReleased(58);
				h.Frame();
				Assert.True(h.RunUntil(() => !g.p_tb_isScrolling(), 15));
				Assert.Equal(g.p_tb_lines[g.p_tb_lineCount - 2] << 10, g.p_tb_scroll);
				h.Drag(240, 250, 700, 3);
				Assert.True(h.RunUntil(() => g.p_tb_scrollVelocity == 0, 30));
				Assert.Equal(0, g.p_tb_scroll);

				// A finger on the rows pulls them up with it; let go, they glide on and stop at the end.
				g.mrp_multitouch_create(1, g.p_xna_getCurrentMS(), 240, 600);
				h.Frame();
				for(int y = 590; y >= 500; y -= 10)
				{
					g.mrp_multitouch_move(1, g.p_xna_getCurrentMS(), 240, y);
					h.Frame();
				}
				Assert.Equal(100 << 10, g.p_tb_scroll);
				g.mrp_multitouch_release(1, g.p_xna_getCurrentMS());
				h.Frame();
				Assert.True(g.p_tb_scroll > 100 << 10);
				Assert.True(h.RunUntil(() => g.p_tb_scrollVelocity == 0, 30));
				Assert.True(g.p_tb_scroll <= end << 10);
				h.Drag(240, 700, 250, 3);
				Assert.True(h.RunUntil(() => g.p_tb_scrollVelocity == 0, 30));
				Assert.Equal(end << 10, g.p_tb_scroll);
				Assert.True(h.AtMenu(28));
			}
		}

		// tbi_drawImage writes each row's rank at its left (x + 32); sweeper_paint draws the box at
		// the plate's x + 48. Each row wholly in the box shows it, moved up by the scroll, and the
		// gradient just left of it stays bare.
		static void AssertRowsDrawn(Harness h, int scroll)
		{
			TalteVan g = h.game;
			Color[] px = h.Paint(() => g.p_realPaint());
			int top = g.p_tbTextY;
			int rowH = g.p_tb_images[2];
			int x0 = 48 + g.p_tb_stuff[3] + 32;
			int shown = 0;
			for(int k = 0; k < 20; k++)
			{
				int y = top + k * rowH - scroll;
				if(y < top || y + rowH > top + g.p_tb_boxSizeHeight)
					continue;
				bool lit = false;
				for(int r = y; r < y + rowH; r++)
				{
					for(int c = x0 - 8; c < x0 + 20; c++)
					{
						bool on = px[r * 480 + c] != px[r * 480 + 240];
						Assert.False(on && c < x0, "row " + k + " drawn left of its rank at " + c + "," + r);
						lit |= on;
					}
				}
				Assert.True(lit, "row " + k + " not drawn at " + y);
				shown++;
			}
			Assert.True(shown >= 10);
		}
	}
}
