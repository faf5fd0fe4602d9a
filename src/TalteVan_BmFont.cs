using System;

namespace TalteVan
{
	public partial class TalteVan
	{
		public void p_bmfont_init() {}
		public void p_bmfont_free() {}
		public int p_bmfont_stringWidth(int font, CyrerioString s) { return 0; }
		public void p_bmfont_drawString(int font, CyrerioString s, int x, int y) {}
	}
}
