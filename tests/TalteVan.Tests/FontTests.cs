/*
 * Checks the font tables against the text code: a menu caption plus one non-ASCII character is
 * mapped to glyphs by searching the character list, and the summed advances must equal
 * gfx_stringWidth. The same string is then painted centred, and each column must be lit exactly
 * where a non-space glyph image falls.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace TalteVan.Tests
{
	public class FontTests
	{
		[Fact]
		public void AMenuLabelIsMeasuredAndDrawnGlyphByGlyphFromTheFontTables()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				TalteVan g = h.game;
				// The Options button's own caption, drawn in font 5 and centred as the menu does,
				// with a character outside ASCII, which the fonts find by searching the table.
				TalteVan.CyrerioString label = null;
				foreach(TalteVan.GuiElement el in g.p_eg_elementContainer)
					if(el != null && !el.removed && el.h == 73 && g.eg_getUser(el.handle, 1) == 2)
						label = g.eg_getCaption(el.handle);
				Assert.NotNull(label);
				string text = label.toString() + "\u00f1";
				int font = 5;
				// n is the glyph count per font; the characters are listed from index 36 of this
				// table.
				int n = g.p_indexTable2[30];
				int firstImage = g.p_indexTable2[31 + font - 3];
				int width = 0;
				int[] glyphs = new int[text.Length];
				for(int i = 0; i < text.Length; i++)
				{
					glyphs[i] = -1;
					for(int k = 0; k < n; k++)
						if((char)g.p_indexTable2[36 + k] == text[i])
							glyphs[i] = k;
					Assert.True(glyphs[i] >= 0, "no glyph for " + text[i]);
					// Each glyph has three values in table1 (advance, x offset, y offset), with
					// the fonts in blocks of n glyphs.
					width += g.p_indexTable1[(n * (font - 3) + glyphs[i]) * 3];
				}
				// Dropping the appended glyph's advance gives the caption's own width, so one sum
				// checks both calls.
				int withoutLast = width - g.p_indexTable1[(n * (font - 3) + glyphs[text.Length - 1]) * 3];
				Assert.Equal(withoutLast, g.gfx_stringWidth(font, label));
				Assert.Equal(width, g.gfx_stringWidth(font, new TalteVan.CyrerioString(text)));

				Color[] px = h.Paint(() => g.gfx_drawString(font, new TalteVan.CyrerioString(text), 240, 300, 17));
				bool[] expected = new bool[480];
				// For a width of 100, the first glyph starts at x 190.
				int x = 240 - (width >> 1);
				int top = 800, bottom = 0;
				for(int i = 0; i < text.Length; i++)
				{
					int b = (n * (font - 3) + glyphs[i]) * 3;
					// Spaces advance x but add no expected columns.
					if(text[i] != ' ')
					{
						int gx = x + g.p_indexTable1[b + 1];
						int gy = 300 + g.p_indexTable1[b + 2];
						for(int c = gx; c < gx + g.gfx_getImageWidth(firstImage + glyphs[i]); c++)
							expected[c] = true;
						top = System.Math.Min(top, gy);
						bottom = System.Math.Max(bottom, gy + g.gfx_getImageHeight(firstImage + glyphs[i]));
					}
					x += g.p_indexTable1[b];
				}
				for(int c = 0; c < 480; c++)
				{
					bool lit = false;
					for(int r = 0; r < 800; r++)
					{
						bool on = px[r * 480 + c].A != 0;
						lit |= on;
						Assert.False(on && (r < top || r >= bottom), "pixel outside the glyph rows at " + c + "," + r);
					}
					Assert.True(expected[c] == lit, "column " + c + (lit ? " drawn" : " left empty"));
				}
			}
		}
	}
}
