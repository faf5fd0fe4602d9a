using System;

static class Utils
{
	public static int Abs(int a)
	{
		return a < 0 ? -a : a;
	}
}

namespace TalteVan
{
	public partial class TalteVan
	{
		public int rand()
		{
			if(rand_randomi == null)
			{
				rand_randomi = new Random();
			}
			return rand_randomi.Next() & 0x7FFFFFFF;
		}

		public int abs(int a)
		{
			return a < 0 ? -a : a;
		}

		// Callers pass 16.16 values, so the squares are taken in double.
		public int dist(int dx, int dy)
		{
			return (int)Math.Sqrt((double)dx * dx + (double)dy * dy);
		}

		/**
		 * Fills (x,y,w,h) with steps horizontal bands, from topColour at the top to bottomColour
		 * at the bottom (both 0xRRGGBB).
		 */
		public void horizGradient(int x, int y, int w, int h, int topColour, int bottomColour, int steps)
		{
			for(int i = 0; i < steps; i++)
			{
				int y1 = y + h * i / steps;
				int y2 = y + h * (i + 1) / steps;
				if(y2 <= y1)
					continue;
				int colour = 0;
				for(int shift = 0; shift < 24; shift += 8)
				{
					int top = (topColour >> shift) & 0xFF;
					int bottom = (bottomColour >> shift) & 0xFF;
					colour |= (top + (bottom - top) * i / Math.Max(steps - 1, 1)) << shift;
				}
				gfx_setColor(colour);
				gfx_fillRect(x, y1, w, y2 - y1);
			}
		}

		/**
		 * A 512-step turn scaled by 1 << bits. Entry i is the cosine of i/512 of a turn, so
		 * entry i + 128 is the negated sine: entry 256 is -(1 << bits).
		 */
		public short[] allocSinCosTable(int bits, bool unused)
		{
			short[] table = new short[512];
			for(int i = 0; i < 512; i++)
			{
				table[i] = (short)Math.Round(Math.Cos(i * Math.PI / 256) * (1 << bits));
			}
			return table;
		}
	}
}
