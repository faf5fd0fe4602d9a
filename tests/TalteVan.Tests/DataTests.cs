using Microsoft.Xna.Framework;
using Xunit;

namespace TalteVan.Tests
{
	public class DataTests
	{
		// What the start-up readers took from the built files: the start-up texts, the images
		// drawn outside the game, the menu sounds through both decoders, and the b0 tables.
		[Fact]
		public void TheStartReadsTextsImagesSoundsAndTablesFromTheBuiltFiles()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				TalteVan g = h.game;
				short[] t2 = g.p_indexTable2;
				for(int i = t2[1351]; i < t2[1352]; i++)
					Assert.True(g.p_allTexts[i] != null && g.p_allTexts[i].length() > 0, "text " + i + " not loaded");
				Assert.Equal("Exit", g.p_allTexts[9].toString());
				Assert.Null(g.p_allTexts[t2[1354]]);
				for(int id = 1; id <= 85; id++)
					if(id != 9 && id != 18 && id != 27)
						Assert.True(g.gfx_getImageWidth(id) > 0 && g.gfx_getImageHeight(id) > 0, "image " + id);
				for(int f = 0; f < 5; f++)
					Assert.True(g.gfx_getImageHeight(t2[31 + f] + t2[30] - 1) > 0, "last glyph of font " + (f + 3));
				for(int i = 0; i < 19; i++)
					Assert.True(g.gfx_getImageWidth(g.g_imageIdx[i]) > 0, "inline image " + (i + 1));
				// A pixel stored with 4 bytes (palette 255, RGBA) keeps its channels in the texture.
				Assert.Equal(new Color(200, 16, 32, 255), new Color(g.p_getImage(new sbyte[] { -56, 16, 32, -1 }, 1, 1, 255).data[0]));
				for(int i = 0; i < 15; i++)
					Assert.InRange(g.g_trophyIds[i], 1, 50);
				Assert.True(g.g_defaultHighscores[0] > g.g_defaultHighscores[7]);
				// 4 the menu music (RIFF/WAVE), 3 a menu sound (IMA ADPCM).
				Assert.InRange(g.sfx_getPlayLength(4), 400, 600);
				Assert.True(g.sfx_getPlayLength(3) > 0);
				Assert.Equal(0, g.sfx_getPlayLength(9));
			}
		}

		// The menu records the menus and jobs rest on: Play opens the play modes, whose buttons
		// start modes by their texts; every menu the code opens has a record whose texts are loaded.
		[Fact]
		public void EveryMenuTheCodeOpensHasARecordAndPlayLeadsToTheModes()
		{
			using(Harness h = new Harness())
			{
				h.ToMainMenu();
				TalteVan g = h.game;
				short[] t2 = g.p_indexTable2;
				int[] actionTexts = { 19, 23, 194, 200, 44, 203, 204, 205, 207, 208, 209, 210, 211, 212, 213 };
				for(int menu = 0; menu < 30; menu++)
				{
					int r = 2569 + t2[2733 + menu];
					int type = t2[r] & ~32768;
					Assert.True(t2[r + 1] == -1 || g.p_allTexts[t2[r + 1]] != null, "title of menu " + menu);
					if(type == 1)
					{
						Assert.InRange(t2[r + 2], 1, 3);
						Assert.True(t2[r + 2] != 1 || g.p_allTexts[t2[r + 3]] != null, "text of menu " + menu);
						continue;
					}
					Assert.Equal(0, type);
					for(int i = 0; i < t2[r + 2]; i++)
					{
						int e = t2[r + 3 + i];
						if(e == -1)
							continue;
						int er = 2763 + 4 * e;
						Assert.InRange(t2[er], 1, 6);
						Assert.True(g.p_allTexts[t2[er + 3]] != null, "text of element " + e + " in menu " + menu);
						if(t2[er] == 1)
							Assert.InRange(t2[er + 1], 0, 29);
						if(t2[er] == 3 && e != 11)
							Assert.Contains(t2[er + 3], actionTexts);
					}
				}

				h.TapElement(1);
				Assert.True(h.RunUntil(() => h.AtMenu(22), 100));
				int modes = 0;
				foreach(TalteVan.GuiElement el in g.p_eg_elementContainer)
				{
					if(el == null || el.removed || el.h != 73)
						continue;
					int e = g.eg_getUser(el.handle, 1);
					Assert.Equal(g.p_allTexts[t2[2763 + 4 * e + 3]].toString(), g.eg_getCaption(el.handle).toString());
					if(t2[2763 + 4 * e] == 3)
					{
						Assert.InRange(t2[2763 + 4 * e + 3], 203, 213);
						modes++;
					}
				}
				Assert.True(modes >= 3);
			}
		}
	}
}
