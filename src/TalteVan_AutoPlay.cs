/*
 * Finds a dial that breaks a planned route and steers the cursor onto it.
 * autoplay_FindDialToChange returns the first such dial index, and autoplay_MoveToDial, called
 * again each time with it, moves the cursor one cell per call and rotates only on arrival.
 */
using System.Resources;


namespace TalteVan
{
	public partial class TalteVan
	{
		public void autoplay_Init()
		{
			autoPlayMoveTimer = 0;
		}
		
		public int autoplay_FindDialToChange(bool flipTestOrder)
		{
			int neighbour = -1;
			int direction = -1;

			// Each path dial looks for a partner on the path in neighbour slot 0, then 1, then 5
			// (5, 1, 0 when flipTestOrder is set); a type 3 dial without one is skipped, any other
			// ends the search with -1.
			for(int i = 5;i < 30; i++)
			{
				if(g_dialArray[i].isInPossiblePath)
				{
					direction = 0;
					if(flipTestOrder)
					{
						direction = 5;
					}
					neighbour = g_dialCloseTo[i*6+direction];
					if(neighbour == -1 || (g_dialArray[neighbour].isInPossiblePath==false))
					{
						neighbour = g_dialCloseTo[i*6+1];
						direction = 1;
						if(neighbour == -1 || (g_dialArray[neighbour].isInPossiblePath==false))
						{
							direction = 5;
							if(flipTestOrder)
							{
								direction = 0;
							}
							neighbour = g_dialCloseTo[i*6+direction];
							if(neighbour == -1 || (g_dialArray[neighbour].isInPossiblePath==false))
							{
								if(g_dialArray[i].type == 3)
								{
									continue;
								}
								debug_text("Problem with found possible path");
								return -1;
							}
						}
					}

					// The dial itself is returned if its own side is invalid, otherwise the
					// partner if its side Wrap(direction+3) is invalid.
					if(dial_IsValidPath(i, direction) == false)
					{
						debug_text("dial " + i + " not valid pointing up direction " + direction);
						return (i);
					}
					if(dial_IsValidPath(neighbour, Wrap(direction+3)) == false)
					{
						debug_text("dial " + i + " not valid pointing down direction " + Wrap(direction+3));
						return (neighbour);
					}
				}
			}
			return -1;
		}
		
		public void autoplay_MoveToDial(int dialId)
		{
			// X is aligned before Y, one step per call, so several calls are needed before the
			// rotation happens.
			if(g_cursorX < g_dialArray[dialId].column)
			{
				g_cursorX++;
				debug_text("moved");
				return;
			}
			if(g_cursorX > g_dialArray[dialId].column)
			{
				g_cursorX--;
				debug_text("moved");
				return;
			}
			if(g_cursorY < g_dialArray[dialId].row)
			{
				g_cursorY++;
				debug_text("moved");
				return;
			}
			if(g_cursorY > g_dialArray[dialId].row)
			{
				g_cursorY--;
				debug_text("moved");
				return;
			}
			debug_text("dialId = " + dialId);
			debug_text("pm = " + g_dialArray[dialId].pathMade);
			RotateDialUnderCursor(g_cursorX+2, g_cursorY+2, 1);
		}
	}
}
