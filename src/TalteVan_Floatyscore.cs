/*
 * Keeps a pool of ten floating score labels. floatyscore_Add fills the first slot whose life is
 * spent, giving it 600 units of life. floatyscore_Update counts that down by timedelta while
 * lowering posY by 3 per unit, moving the label up the screen. floatyscore_Paint draws live labels
 * in pixels.
 */
using System.Resources;
	
namespace TalteVan
{
	public partial class TalteVan
	{
		public void floatyscore_DoAllocs()
		{
			g_floatyScoreArray = new FloatyScoreObject[10];
			
			for(int i = 0; i < g_floatyScoreArray.Length; i++)
			{
				g_floatyScoreArray[i] = new FloatyScoreObject();
			}
		}
		
		public void floatyscore_DestroyFloatyScores()
		{
			for(int i = 0; i < g_floatyScoreArray.Length; i++)
			{
				g_floatyScoreArray[i] = null;
			}
			g_floatyScoreArray = null;
		}
		
		public void floatyscore_Init(int scoreID)
		{
			g_floatyScoreArray[scoreID].life = 0;
			g_floatyScoreArray[scoreID].posX = -1;
			g_floatyScoreArray[scoreID].posY = -1;
			g_floatyScoreArray[scoreID].value = 0;
		}
		
		public void floatyscore_Update(int scoreID)
		{
			if(g_floatyScoreArray[scoreID].life > 0)
			{
				g_floatyScoreArray[scoreID].life -= timedelta;
				g_floatyScoreArray[scoreID].posY -= (3*timedelta);
			}
		}
		
		public void floatyscore_Add(int x, int y, int value, bool bonusScore)
		{
			int screenX = x;
			screenX *= 480;
			screenX >>= 13;
			
			for(int i = 0; i < g_floatyScoreArray.Length; i++)
			{
				// If every slot is still live, the score is not shown.
				if(g_floatyScoreArray[i].life <= 0)
				{
					g_floatyScoreArray[i].posX = x;
					g_floatyScoreArray[i].posY = y;
					g_floatyScoreArray[i].life = 600;
					g_floatyScoreArray[i].value = value;
					break;
				}
			}
		}
		
		public void floatyscore_Paint()
		{
			int screenX, screenY;
			for(int i = 0; i < g_floatyScoreArray.Length ; i++)
			{
				// An open popup zeroes every label's life, so none outlast it.
				if(g_popup_show)
				{
					g_floatyScoreArray[i].life = 0;
				}
				if(g_floatyScoreArray[i].life > 0)
				{
					// Positions are fixed point with 8192 per screen width or height, so posY 4096
					// draws at y 400.
					screenX = g_floatyScoreArray[i].posX;
					screenX *= 480;
					screenX >>= 13;
					
					screenY = g_floatyScoreArray[i].posY;
					screenY *= 800;
					screenY >>= 13;
					
					CyrerioString word = g_floatyScoreArray[i].value.ToString();
					dro_drawString(7, word, screenX, screenY, 33, 16777215);
				}
			}
		}
	}
}
