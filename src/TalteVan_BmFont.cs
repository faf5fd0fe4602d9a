using System;

namespace TalteVan
{
	public partial class TalteVan
	{
		/// <summary>
		/// Bitmap fonts 3..7, read from regions of the index tables that nothing else reads.
		/// All fonts share one character set of N glyphs:
		///   T2[30]                    N
		///   T2[31 + font - 3]         logical image of glyph 0 of the font; glyph g is that id + g
		///   T2[36 + g]                character code of glyph g
		///   T1[(N * (font - 3) + g) * 3 + 0, 1, 2]   advance, x offset, y offset of glyph g
		/// The font height is T1[3870 + font - 3] (gfx_getFontHeight). p_bmfont_charindextbl maps
		/// codes 0..127 to their glyph (-1 when the font has none); other codes are searched for in
		/// T2[36..]. data/make_data.py writes the same layout.
		/// </summary>
		public void p_bmfont_init()
		{
			p_bmfont_charindextbl = new int[128];
			for (int i = 0; i < 128; i++)
			{
				p_bmfont_charindextbl[i] = -1;
			}
			for (int g = 0; g < p_indexTable2[30]; g++)
			{
				if ((char)p_indexTable2[36 + g] < 128)
				{
					p_bmfont_charindextbl[(char)p_indexTable2[36 + g]] = g;
				}
			}
		}

		public void p_bmfont_free()
		{
			p_bmfont_charindextbl = null;
		}

		/// <summary>
		/// Glyph index of a character, or -1 when the fonts have none (it is then skipped).
		/// </summary>
		public int p_bmfont_getGlyph(char c)
		{
			if (c < 128)
			{
				return p_bmfont_charindextbl[c];
			}
			for (int g = 0; g < p_indexTable2[30]; g++)
			{
				if ((char)p_indexTable2[36 + g] == c)
				{
					return g;
				}
			}
			return -1;
		}

		public int p_bmfont_stringWidth(int font, CyrerioString s)
		{
			int width = 0;
			int first = p_indexTable2[30] * (font - 3);
			for (int i = 0; i < s.length(); i++)
			{
				int g = p_bmfont_getGlyph(s.charAt(i));
				if (g != -1)
				{
					width += p_indexTable1[(first + g) * 3];
				}
			}
			return width;
		}

		/// <summary>
		/// Draws from the top-left corner (x, y); gfx_drawString has already applied the alignment.
		/// </summary>
		public void p_bmfont_drawString(int font, CyrerioString s, int x, int y)
		{
			int first = p_indexTable2[30] * (font - 3);
			int image = p_indexTable2[31 + font - 3];
			for (int i = 0; i < s.length(); i++)
			{
				int g = p_bmfont_getGlyph(s.charAt(i));
				if (g != -1)
				{
					gfx_drawImage(image + g, x + p_indexTable1[(first + g) * 3 + 1], y + p_indexTable1[(first + g) * 3 + 2], 20, 0);
					x += p_indexTable1[(first + g) * 3];
				}
			}
		}
	}
}
