/*
 * Drives several screen-level features that share one text box (the p_tb_* fields) and one element
 * list (the eg_* calls): leaderboard loading and score lookup, the high-score name-entry screen,
 * modal text popups with a bounce and a fading tiled backdrop, and a horizontally paged "sweeper"
 * for trophy, high-score and help pages. Each popup or sweeper is built by a create call, drawn
 * every frame by its draw or paint method, and torn down by popup_close or by a later create.
 * popup_Init and sweeper_Init set every related field to -1, false or null, so they must run
 * before the first create. Because the text box is shared, building a popup, a sweeper page or the
 * name-entry box replaces whatever text the others had loaded. Trophy state is read from bit flags
 * in p_options, and soft-key icons are chosen from the current key hints.
 */
namespace TalteVan
{
	using System;
	using Microsoft.Xna.Framework.Audio;
	using Texture2D = Microsoft.Xna.Framework.Graphics.Texture2D;
	
	public partial class TalteVan
	{
		/// <summary>
		/// Groups digits from the right by taking the n % 3 leading digits first, then every later
		/// block of three. For "1234567": remainder 1 gives "1", then separator + "234" and
		/// separator + "567", which yields "1,234,567". For "123456" the remainder is 0, so the
		/// first substring is empty and the i &gt; 0 test keeps a separator off the front.
		/// </summary>
		public CyrerioString txt_addThousandSeparator_s(TalteVan.CyrerioString text, TalteVan.CyrerioString separator)
		{
			TalteVan.StringBuffer buf = new TalteVan.StringBuffer();
			int i;
			int n = text.length();
			int remainder = n % 3;
			buf.append(text.substring(0, remainder));
			for (i = remainder; i < n; i += 3)
			{
				if (i > 0)
				{
					buf.append(separator);
				}
				buf.append(text.substring(i, i + 3));
			}
			TalteVan.CyrerioString result = buf.toString();
			return result;
		}
		
		/// <summary>
		/// Formats the integer as its decimal string and then groups its digits with the string
		/// overload.
		/// </summary>
		public TalteVan.CyrerioString txt_addThousandSeparator_s(int value, TalteVan.CyrerioString separator)
		{
			return this.txt_addThousandSeparator_s(string.Concat(value), separator);
		}
		
		/// <summary>
		/// Only raises a flag. The loading itself happens later, when
		/// highscore_checkUpdateXBLAscores is polled.
		/// </summary>
		public void  xbla_gameCallback_signedIn()
		{
			g_updateScores = true;
		}
		
		public void  highscore_checkUpdateXBLAscores()
		{
			if (g_updateScores)
			{
				highscore_loadAllXBLAscores();
			}
		}
		
		/// <summary>
		/// The flag is cleared before any table is requested. If one load returns -1, the remaining
		/// tables are skipped and nothing retries until the flag is raised again.
		/// </summary>
		public void  highscore_loadAllXBLAscores()
		{
			g_updateScores = false;
			for (int i = 0; i < 5; i++)
			{
				// Requests tables 0 to 4 in order with the same arguments, one call per table.
				int retval = xbla_leaderboard_load(i, false, 0, 20, 0, 0);
				if (retval == (- 1))
				{
					return ;
				}
			}
		}
		
		/// <summary>
		/// Selects a table through hs_load: id 26 to 29 maps to tables 1 to 4, and 25 or any other
		/// id maps to table 0. It then builds 20 lines, each made of control character 25, the
		/// number 100 + i and ":\n", so row 0 reads 100 and row 19 reads 119.
		/// </summary>
		public TalteVan.CyrerioString highscore_getTextBoxText(int id)
		{
			TalteVan.StringBuffer strBuffer = new TalteVan.StringBuffer();
			TalteVan.CyrerioString result;
			int i;

			switch (id)
			{

				case 28: 
					hs_load(3);
					break;
				
				case 27: 
					hs_load(2);
					break;
				
				case 26: 
					hs_load(1);
					break;
				
				case 29: 
					hs_load(4);
					break;
				
				case 25: 
				default: 
					hs_load(0);
					break;
				
			}
			// xbla_leaderboard_getScore is called once for each of the 20 rows of the selected
			// table while the text is built.
			for (i = 0; i < 20; i++)
			{
				xbla_leaderboard_getScore(hs_currentTable, i);
				strBuffer.append((char) (25));
				strBuffer.append(100 + i);
				strBuffer.append(":\n");
			}
			result = strBuffer.toString();
			strBuffer = null;
			
			debug_text((TalteVan.CyrerioString) "HS STRING:\n" + result);
			return result;
		}
		
		/// <summary>
		/// Returns -1 when the game mode has no table (207, 213), when the network is unavailable,
		/// when the table is not ready, or when the player is not among the first 20 rows.
		/// Otherwise it returns the player's score.
		/// </summary>
		public int highscore_getTopPlayerScore()
		{
			int score = - 1;
			int foundScore = 0;

			// Modes 203, 212 and 211 map to tables 3, 2 and 1. Every other mode falls through to
			// table 0.
			switch (this.g_gameMode)
			{

				case 207: 
				
				case 213: 
					
					return - 1;
				
				case 203: 
					hs_load(3);
					break;
				
				case 212: 
					hs_load(2);
					break;
				
				case 211: 
					hs_load(1);
					break;
				
				case 204: 
				
				case 206: 
				
				case 208: 
				case 210: 
				default: 
					hs_load(0);
					break;
				
			}
			
			// Both of these early returns happen after hs_load, so they leave the function without
			// reaching hs_unload.
			if (!cyrerio_isNetworkAvailable())
			{
				return - 1;
			}
			if (!xbla_leaderboard_isReady(hs_currentTable))
			{
				return - 1;
			}
			TalteVan.CyrerioString myLeaderBoardPlayerId = xbla_getPlayerId();
			// A row counts only if its score is non-zero and its alias equals the signed-in
			// player's id. The first such row wins.
			for (int i = 0; i < 20; i++)
			{
				int leaderBoardScore = (int) xbla_leaderboard_getScore(hs_currentTable, i);
				if (leaderBoardScore != 0)
				{
					TalteVan.CyrerioString leaderBoardPlayerAlias = xbla_leaderboard_getAlias(hs_currentTable, i);
					if (leaderBoardPlayerAlias.equals(myLeaderBoardPlayerId))
					{
						score = leaderBoardScore;
						foundScore = score;
					}
				}
				// foundScore stays 0 until a match is found, so the scan always continues past
				// empty rows.
				if (foundScore != 0)
				{
					break;
				}
			}
			hs_unload();
			debug_text("==previous best score is " + score);
			return score;
		}
		
		/// <summary>
		/// These three defaults ignore their table and index and return 0 or an empty string for
		/// every slot.
		/// </summary>
		public int game_hs_defaultscore(int table, int index)
		{
			return 0;
		}
		
		public int game_hs_defaultextra(int table, int index)
		{
			return 0;
		}
		
		public TalteVan.CyrerioString game_hs_defaultname(int table, int index)
		{
			return "";
		}
		
		/// <summary>
		/// The box is always placed at y 368 with width 450 and height 400, whatever topY is
		/// passed. Setting the flag stops textinput_paint from rebuilding it every frame.
		/// </summary>
		public void  highscore_MakeNameEntryTextbox(int topY)
		{
			TalteVan.StringBuffer strBuffer = new TalteVan.StringBuffer();
			strBuffer.append(this.p_allTexts[40]);
			TalteVan.CyrerioString txt_Msg = strBuffer.toString();
			strBuffer = null;
			
			this.p_tb_makeBordered(3, txt_Msg, 4, 368, 450, 400, 0, 0, 8, true);
			
			g_highscoreInputScreenMade = true;
		}
		
		/// <summary>
		/// Paints the whole name-entry screen each frame. The text box is built on the first paint
		/// after g_highscoreInputScreenMade is cleared, and every frame draws the header, the
		/// framed prompt, the input field and the blinking cursor.
		/// </summary>
		public void  textinput_paint()
		{
			this.eg_reset();
			this.horizGradient(0, 0, 480, 800, 29629, 65535, 64);
			this.gfx_drawImage(73, 360, 100, 24, 0);
			this.gfx_setColor(0xffffff);
			int captionFontHeight = this.gfx_getFontHeight(5);
			int edgeTopHeight = captionFontHeight + 16;
			int edgeBottomHeight = 0;
			int textWidth = this.gfx_stringWidth(3, "WWWWWWWWWW");
			if (!g_highscoreInputScreenMade)
			{
				highscore_MakeNameEntryTextbox(4 + edgeTopHeight);
			}
			this.gfx_paintImageBox(15, 4, 450, edgeTopHeight, 1);
			this.horizGradient(15, 4 + 18, 446, edgeTopHeight - 18 - 18, 12982784, 16089600, 64);
			this.dro_drawString(5, p_textinputCaption, 0 + (240), 4 + 12, 17, 16777215);
			int inputFontHeight = this.gfx_getFontHeight(3);
			// The frame starts 18 pixels above the text box border and gains 36 pixels of height,
			// which leaves an 18-pixel band above and below the border for the gradient inset.
			int framedTextY = p_tbBorderY - 18;
			int framedTextW = p_tbBorderWidth;
			int framedTextH = p_tbBorderHeight + (36) + edgeBottomHeight;
			int framedTextX = 0 + (240) - (framedTextW >> 1);
			framedTextH += inputFontHeight;
			// inputY sits one input-font line below the framed prompt. A second font line is then
			// added, so the frame also encloses the input field.
			int inputY = framedTextY + framedTextH;
			framedTextH += inputFontHeight;
			this.gfx_paintImageBox(framedTextX, framedTextY, framedTextW, framedTextH, 1);
			this.horizGradient(framedTextX, framedTextY + 18, framedTextW - 4, framedTextH - 36, 12982784, 16089600, 64);
			this.tb_drawEx(p_tbFont, p_tbTextX, p_tbTextY, p_tb_scroll >> 10);
			this.gfx_setColor(12189697);
			// The field is as wide as ten 'W' characters, centered on x 240. It is filled from one
			// line above inputY down to inputY, so it sits behind the text that is drawn
			// bottom-anchored at inputY.
			this.gfx_fillRect(0 + (240) - (textWidth >> 1), inputY - inputFontHeight, textWidth, inputFontHeight);
			this.dro_drawStringNoOffset(3, p_textinputString, 0 + (240), inputY, 33, 16777215);
			if (cursorBlink)
			{
				// The text is centered, so its right edge lies at 240 plus half its width, and
				// that is where the underscore cursor goes.
				this.dro_drawString(3, "_", 0 + (240) + this.gfx_stringWidth(3, p_textinputString) / 2, inputY, 36, 16777215);
			}
			
			this.eg_paint();
		}
		
		/// <summary>
		/// Prepends '0' until the string reaches len characters, so (7, 3) gives "007". A value
		/// that is already len characters or longer comes back unchanged.
		/// </summary>
		public TalteVan.CyrerioString leadingZero(int value, int len)
		{
			TalteVan.CyrerioString result = string.Concat(value);
			for (; result.length() < len; result = (TalteVan.CyrerioString) "0" + result)
				;
			return result;
		}
		
		/// <summary>
		/// Stores the current clip in p_savedClip*. gfx_restoreSavedClip and gfx_intersectSavedClip
		/// read that stored rectangle, so this must be called first.
		/// </summary>
		public void  gfx_saveClip()
		{
			p_savedClipX = this.gfx_getClipX();
			p_savedClipY = this.gfx_getClipY();
			p_savedClipW = this.gfx_getClipW();
			p_savedClipH = this.gfx_getClipH();
		}
		
		public void  gfx_restoreSavedClip()
		{
			this.gfx_setClip(p_savedClipX, p_savedClipY, p_savedClipW, p_savedClipH);
		}
		
		/// <summary>
		/// Sets the clip to the overlap of the saved clip and the given rectangle. With a saved
		/// clip of (0,0,100,100) and a rectangle of (50,80,100,100), the clip becomes
		/// (50,80,50,20).
		/// </summary>
		public void  gfx_intersectSavedClip(int x, int y, int w, int h)
		{
			int newx = p_savedClipX >= x?p_savedClipX:x;
			int newy = p_savedClipY >= y?p_savedClipY:y;
			int newr = (p_savedClipX + p_savedClipW <= x + w)?p_savedClipX + p_savedClipW:x + w;
			int newb = (p_savedClipY + p_savedClipH <= y + h)?p_savedClipY + p_savedClipH:y + h;
			// When the two rectangles do not overlap, the right and bottom edges are pulled back
			// to the left and top edges, so the clip gets zero width or height instead of a
			// negative size.
			if (newr < newx)
			{
				newr = newx;
			}
			if (newb < newy)
			{
				newb = newy;
			}
			this.gfx_setClip(newx, newy, newr - newx, newb - newy);
		}
		
		/// <summary>
		/// Draws a 9-slice border from image ids firstImage..firstImage+7: corners 0, 2, 5, 7, top
		/// edge 1, bottom edge 6, left edge 3, right edge 4. Corner sizes are taken from firstImage.
		/// </summary>
		public void  gfx_paintImageBox(int x, int y, int w, int h, int firstImage)
		{
			int edgeWidth = this.gfx_getImageWidth(firstImage);
			int edgeHeight = this.gfx_getImageHeight(firstImage);
			this.gfx_drawImage(firstImage + 0, x, y, 20, 0);
			this.gfx_drawImage(firstImage + 2, x + w, y, 24, 0);
			this.gfx_drawImage(firstImage + 5, x, y + h, 36, 0);
			this.gfx_drawImage(firstImage + 7, x + w, y + h, 40, 0);
			int middleWidth = this.gfx_getImageWidth(firstImage + 1);
			int i;
			// Whole middle tiles are drawn while a full tile still fits before the right corner.
			// The leftover gap, narrower than one tile, is then filled by a clipped sub-image
			// drawn from the last tile position.
			for (i = x + edgeWidth; i < x + w - edgeWidth - middleWidth; i += middleWidth)
			{
				this.gfx_drawImage(firstImage + 1, i, y, 20, 0);
				this.gfx_drawImage(firstImage + 6, i, y + h, 36, 0);
			}
			this.gfx_drawSubImage(firstImage + 1, i, y, 20, x + w - edgeWidth - i, edgeHeight, 0, 0);
			this.gfx_drawSubImage(firstImage + 6, i, y + h, 36, x + w - edgeWidth - i, edgeHeight, 0, 0);
			// The vertical edges are tiled the same way: whole tiles of the right-edge height,
			// then sub-images cut to the remaining height above the bottom corners.
			int middleHeight = this.gfx_getImageHeight(firstImage + 4);
			for (i = y + edgeHeight; i < y + h - edgeHeight - middleHeight; i += middleHeight)
			{
				this.gfx_drawImage(firstImage + 3, x, i, 20, 0);
				this.gfx_drawImage(firstImage + 4, x + w, i, 24, 0);
			}
			this.gfx_drawSubImage(firstImage + 3, x, i, 20, edgeWidth, y + h - edgeHeight - i, 0, 0);
			this.gfx_drawSubImage(firstImage + 4, x + w, i, 24, edgeWidth, y + h - edgeHeight - i, 0, 0);
		}
		
		/// <summary>
		/// Clears all popup state so that no popup shows, there is no last popup, the backdrop fade
		/// and the tutorial delay are unset, and no scroll arrows are linked.
		/// </summary>
		public void  popup_Init()
		{
			g_popup_recreate = false;
			g_popup_interruptedText = null;
			g_popup_interruptedType = - 1;
			g_popup_interruptedOk = false;
			g_popup_show = false;
			g_popup_lastText = null;
			g_popup_lastType = - 1;
			g_popup_type = - 1;
			g_popup_bounce = - 1;
			g_popup_up_arrow = - 1;
			g_popup_down_arrow = - 1;
			g_popup_inputDelay = - 1;
			g_popup_height = - 1;
			g_popup_okButton = false;
			g_popup_startTime = - 1;
			g_popup_blendx2 = - 1;
			g_tutorialClashDelay = - 1;
		}
		
		public void  popup_create(TalteVan.CyrerioString txt, bool okButton)
		{
			this.popup_create(txt, 0, okButton);
		}
		
		public void  popup_create(TalteVan.CyrerioString txt, int type, bool okButton)
		{
			this.popup_create(txt, type, okButton, false);
		}
		
		/// <summary>
		/// Forces the popup box into the in-game layout even when the menu layout would otherwise
		/// apply. It also records the type and text, starts the bounce at 0, and sets a 1000 input
		/// delay that blocks popup_close while it stays positive.
		/// </summary>
		public void  popup_create(TalteVan.CyrerioString txt, int type, bool okButton, bool forceInGame)
		{
			// Tutorial popups (type 1234) are silently dropped outside the tutorial, and no popup
			// state is changed.
			if (!g_inTutorial && type == 1234)
			{
				debug_text("attempting to create a tutorial popup while not in tutorial - this is OK only if skipping tutorial");
				return ;
			}
			debug_text("popup_create: " + type);
			debug_text("widescreen?: " + g_widescreen);
			
			g_popup_startTime = smoothtime;
			g_popup_bounce = 0;
			g_popup_height = 0;
			g_popup_type = type;
			g_popup_inputDelay = 1000;
			g_popup_lastType = type;
			g_popup_lastText = txt;
			g_popup_okButton = okButton;
			this.eg_reset();
			TalteVan.StringBuffer myString = new TalteVan.StringBuffer();
			myString.append((char) (22));
			myString.append(txt);
			int popUpTop = 266;
			int popupBottomFixed = 662;
			int popUpLeft = 56;
			int popUpRight = 408;
			// This test reduces to p_inGame && p_gameDisplay, or forceInGame. The later menu test
			// below is its exact opposite, apart from forceInGame.
			if (g_widescreen && ((p_inGame && (p_gameDisplay || !p_inGame)) || forceInGame))
			{
				popUpTop = 66;
				debug_text("set1");
			}
			else if (g_popup_type == 1234 || g_popup_type == 1235)
			{
				popUpTop = 156;
				debug_text("set2");
			}
			
			debug_text("top = " + popUpTop);
			// The default box is 352 wide (56 to 408). Widescreen caps it at 341, centered on 240:
			// 341 >> 1 is 170, so the box spans 70 to 410.
			int popupWidthMax = 341;
			if (g_widescreen)
			{
				if (popUpRight - popUpLeft > popupWidthMax)
				{
					popUpLeft = 240 - (popupWidthMax >> 1);
					popUpRight = 240 + (popupWidthMax >> 1);
				}
			}
			// Outside the game display, and unless forced, the menu layout replaces the top,
			// bottom and sides set above. Any widescreen narrowing is undone here, leaving the box
			// at 40 to 440.
			if (!p_inGame || (!p_gameDisplay && p_inGame))
			{
				if (!forceInGame)
				{
					popUpTop = 217;
					popupBottomFixed = 780 - 68;
					popUpLeft = 40;
					popUpRight = 480 - 40;
				}
			}
			
			// The text keeps a 16-pixel margin inside each side. It is prefixed with control
			// character 22, and it may grow at most to popupBottomFixed.
			this.p_tb_makeBordered(3, myString.toString(), popUpLeft + 16, popUpTop, popUpRight - popUpLeft - 32, popupBottomFixed - popUpTop, 0, 0, 8, true);
			debug_text("\n\n--tb_makeBordered(), top " + 250 + "--\n\n");
			
			// The border height recorded here sizes the scroll arrows, places the OK button and is
			// used by popup_draw for the frame height.
			g_popup_height = p_tbBorderHeight;
			// The call with -1 is also used at the end of sweeperi_changePage, right after the
			// text box is rebuilt.
			this.p_tb_handleInput(- 1, true);
			
			myString = null;
			
			g_popup_show = true;
			this.eg_reset();
			// The eg_reset above clears the element list, so the arrows and the optional button
			// are added to an empty list.
			this.textbox_createScrollArrows(popUpTop, popUpTop + g_popup_height, !g_popup_okButton);
			if (okButton)
			{
				int buttonWidth = this.gfx_stringWidth(3, this.p_allTexts[82]) + 64;
				debug_text("CREATE OK BUTTON");
				// The button sits 36 pixels below the text box, centered on x 240. It is 64 high
				// and as wide as its label plus 64.
				int okButtonHandle = this.eg_addButton(9, 0, this.p_allTexts[82], 0 + (240) - (buttonWidth >> 1), popUpTop + g_popup_height + 36, buttonWidth, 64);
				this.eg_setDefaultElement(okButtonHandle);
			}
		}
		
		/// <summary>
		/// Runs only in the tutorial or while the game-over message shows, and draws nothing while
		/// the tutorial clash delay is positive. It fades a tiled white overlay in while a popup or
		/// the game-over message is up, and out otherwise.
		/// </summary>
		public void  popup_drawBackground()
		{
			if (g_inTutorial && g_tutorialClashDelay > 0)
				return ;
			if (g_inTutorial || g_gameOverMessageShown)
			{
				int x = 0;
				int y = 0;
				if (g_popup_show || g_gameOverMessageShown)
				{
					// g_popup_blendx2 runs from 0 to 510 and is halved below to an alpha of 0 to
					// 255, so a full fade takes 510 time units. Once the fade-out reaches 0 it
					// stops drawing.
					g_popup_blendx2 += timedelta;
					if (g_popup_blendx2 > 510)
					{
						g_popup_blendx2 = 510;
					}
				}
				else
				{
					g_popup_blendx2 -= timedelta;
					if (g_popup_blendx2 < 0)
					{
						g_popup_blendx2 = 0;
						return ;
					}
				}
				// The alpha sits in the top byte and white (16777215) in the low 24 bits. At
				// blendx2 = 300 the alpha is 150.
				this.gfx_setColorExt((((g_popup_blendx2 >> 1) << 24) | 16777215), 18);
				// Image 35 is tiled on a 70-pixel grid over a 480 by 800 area. The loop ends when
				// y reaches 800 or more.
				for (; ; )
				{
					this.gfx_drawImage(35, x, y, 20, 0);
					x += 70;
					if (x >= 480)
					{
						x = 0;
						y += 70;
						if (y >= 800)
						{
							break;
						}
					}
				}
				// Passing -1 here undoes the tinted colour set before the tiling loop, so later
				// drawing is not blended.
				this.gfx_setColorExt(- 1, 18);
			}
		}
		
		/// <summary>
		/// Paints the popup. While g_tutorialClashDelay is positive in the tutorial, the delay
		/// counts down and nothing is drawn.
		/// </summary>
		public void  popup_draw()
		{
			if (g_inTutorial && g_tutorialClashDelay > 0)
			{
				g_tutorialClashDelay -= timedelta;
				return ;
			}
			// up_down is a damped offset that squeezes the frame inward on every side while
			// g_popup_bounce climbs toward 1000.
			int up_down = 0;
			if (timedelta < 150 && p_inGame)
			{
				if (p_gameDisplay || !p_inGame)
				{
					if (g_popup_bounce < 1000)
					{
						// For example, a table value of 72400 gives 100. If the bounce has then
						// reached 500, damping gives 100 * 500 / 1000 = 50, and * 512 / 362 gives
						// 70.
						up_down = this.sinTbl[g_popup_bounce % this.sinTbl.Length];
						g_popup_bounce += timedelta;
						up_down = up_down / 724;
						up_down = (((1000 - g_popup_bounce) * up_down) / 1000);
						up_down *= 512;
						up_down /= 362;
					}
				}
				else
				{
					g_popup_bounce = 1000;
				}
			}
			else
			{
				// A frame gap of 150 or more, or not being on the game display, jumps the bounce
				// to 1000 and skips the animation.
				g_popup_bounce = 1000;
			}
			int popupLeft = 40 + up_down;
			int popupRight = 480 - 40 - up_down;
			int popupWidthMax = 341;
			if (g_widescreen)
			{
				if (popupRight - popupLeft > popupWidthMax)
				{
					popupLeft = 240 - (popupWidthMax >> 1);
					popupRight = 240 + (popupWidthMax >> 1);
				}
			}
			
			int popupX = popupLeft;
			// Each frame top is 32 pixels above the matching text box top set in popup_create (234
			// vs 266, 34 vs 66, 124 vs 156, 185 vs 217). With the added 64 of height, the frame
			// therefore extends 32 above and 32 below the text.
			int popupY = 234 + up_down;
			int popupWidth = popupRight - popupLeft;
			int popupHeight = 0;
			if (g_widescreen && p_inGame && (p_gameDisplay || !p_inGame))
			{
				popupY = 34 + up_down;
			}
			else if ((g_popup_type == 1234 || g_popup_type == 1235))
			{
				popupY = 124 + up_down;
			}
			
			// The height shrinks by twice up_down while y moves down by up_down, so the box
			// shrinks around its own center.
			popupHeight = (g_popup_height + 64) + (-2 * up_down);
			// In the menu layout the frame is fixed at x 24 and spans 432 pixels, 16 wider on each
			// side than popup_create's 40 to 440 text area, and it does not bounce sideways.
			if (!p_inGame || (!p_gameDisplay && p_inGame))
			{
				popupX = 24;
				popupY = 185;
				popupWidth = 480 - popupX * 2;
			}
			
			this.gfx_paintImageBox(popupX, popupY, popupWidth, popupHeight, 1);
			this.horizGradient(popupX, popupY + 18, popupWidth - 4, popupHeight - 18 - 18, 12982784, 16089600, 64);
			this.gfx_setColor(16777215);
			this.tb_drawEx(p_tbFont, p_tbTextX, p_tbTextY, p_tb_scroll >> 10);
			this.eg_setAttribute(g_popup_up_arrow, 64, p_tb_scroll > 0);
			// p_tb_scroll holds a value 10 bits left-shifted: it is shifted down for drawing, and
			// the last line offset is shifted up to compare. The down arrow shows until the scroll
			// reaches the last line.
			this.eg_setAttribute(g_popup_down_arrow, 64, p_tb_lineCount > 0 && p_tb_scroll < this.p_tb_lines[p_tb_lineCount - 1] << 10);
		}
		
		/// <summary>
		/// Does nothing while the input delay set by popup_create or by this method is still
		/// positive. Otherwise it hides the popup and may start the story-over flow or advance the
		/// tutorial.
		/// </summary>
		public void  popup_close()
		{
			if (this.g_popup_inputDelay > 0)
			{
				debug_text("not closeing because of inputdelay " + this.g_popup_inputDelay);
				return ;
			}
			this.p_tb_handleInput(0, true);
			this.eg_reset();
			this.g_popup_show = false;
			
			// Past story stage 40, outside droplitz stage 8 and with no pending game-over delay,
			// closing a popup ends the story. It erases the save, saves the options and opens the
			// story-over screen.
			if (this.gameData.storyStage > 40 && this.g_droplitzStage != 8
			&& this.gameData.gameOverDelay <= 0)
			{
				debug_text("attempting to open game over screen");
				this.g_popup_inputDelay = 1000;
				this.p_options[4] = 0;
				game_EraseSaveGame();
				this.cyrerio_saveOptions();
				game_OpenStoryOverScreen();
				// A positive gameOverDelay keeps this branch from running again on the next close.
				// The 1000 input delay set above blocks the next close as well.
				this.gameData.gameOverDelay = 2000;
			}
			// Tutorial popups advance the tutorial only on close. Type 1235 does not.
			if (g_popup_type == 1234)
			{
				tutorial_NextStage();
			}
		}
		
		/// <summary>
		/// Sets every sweeper field and the shared top edge to -1. g_widescreenMargin is set to -1
		/// here too, and sweeper_create sets it to 0 only when not widescreen.
		/// </summary>
		public void  sweeper_Init()
		{
			sweeper_frameHandle = - 1;
			sweeper_top = - 1;
			sweeper_bottom = - 1;
			sweeper_left = - 1;
			sweeper_right = - 1;
			sweeper_targetX = - 1;
			sweeper_currentPlate = - 1;
			sweeper_leftArrow = - 1;
			sweeper_rightArrow = - 1;
			sweeper_numPages = - 1;
			g_widescreenMargin = - 1;
			g_sweeperTopEdge = - 1;
		}
		
		/// <summary>
		/// Builds a scrolling frame whose children are plates, one per page and each 480 wide, laid
		/// side by side at x = 0, 480, 960 and so on. It scrolls straight to startPage and loads
		/// that page's text.
		/// </summary>
		public void  sweeper_create(int numPages, int startPage, bool extraTall)
		{
			int titleFontHeight = this.gfx_getFontHeight(5);
			if (extraTall)
			{
				// extraTall raises the top by three quarters of the title font height: with a
				// height of 32, 217 - 32 + 8 = 193.
				g_sweeperTopEdge = 217 - titleFontHeight + (titleFontHeight >> 2);
			}
			else
			{
				g_sweeperTopEdge = 217;
			}
			if (!g_widescreen)
			{
				g_widescreenMargin = 0;
			}
			
			sweeper_numPages = numPages;
			sweeper_top = g_sweeperTopEdge;
			// 880 - 68 - 64 = 748. sweeperi_changePage uses the same bottom edge for its text box.
			sweeper_bottom = 880 - 68 - 64;
			sweeper_left = 0;
			sweeper_right = 480;
			sweeper_currentPlate = 0;
			// The frame reaches 16 pixels above the top and 16 below the bottom, so its height is
			// the visible span plus 32.
			sweeper_frameHandle = this.eg_addFrame(7, 0, sweeper_left, sweeper_top - 16, sweeper_right - sweeper_left, sweeper_bottom - sweeper_top + 32, true);
			this.eg_setCaption(sweeper_frameHandle, "trophyslider");
			this.eg_setEvent(sweeper_frameHandle, 1, true);
			this.eg_setAttribute(sweeper_frameHandle, 128, false);
			int width = 480;
			int height = sweeper_bottom - sweeper_top + 32;
			int x = 0;
			for (int i = 0; i < numPages; i++)
			{
				int curPlate = this.eg_addButton(8, sweeper_frameHandle, this.p_allTexts[this.em_getBackKeyHint()], x, 0, width, height);
				// User slot 1 stores the page index, which sweeper_currentPage reads back.
				this.eg_setUser(curPlate, 1, i);
				x += sweeper_right;
				this.eg_setAttribute(curPlate, 128, false);
				// If startPage is out of range, no plate matches and sweeper_currentPlate keeps
				// its earlier value of 0.
				if (i == startPage)
				{
					sweeper_currentPlate = curPlate;
				}
			}
			
			this.eg_util_setScrollBoundsAuto(sweeper_frameHandle, 1);
			this.eg_enableEvent(sweeper_frameHandle, 896);
			this.eg_setScrollParameter(sweeper_frameHandle, 21, 1);
			this.eg_setScrollParameter(sweeper_frameHandle, 24, 20);
			this.eg_setScrollParameter(sweeper_frameHandle, 25, 0);
			
			int arrowWidth = 99;
			int arrowWidthH = 49;
			// The arrows are 99 square and centered vertically on the page span, 49 above its
			// midpoint. The left one starts 32 pixels off-screen and the right one ends 32 past x
			// 480, both shifted inward by the margin.
			sweeper_leftArrow = this.eg_addButton(1013, 0, "", 0 - (64 >> 1) + (g_widescreenMargin), sweeper_top + (sweeper_bottom - sweeper_top >> 1) - arrowWidthH, arrowWidth, arrowWidth);
			sweeper_rightArrow = this.eg_addButton(1014, 0, "", 480 - arrowWidth + (64 >> 1) - (g_widescreenMargin), sweeper_top + (sweeper_bottom - sweeper_top >> 1) - arrowWidthH, arrowWidth, arrowWidth);
			
			this.eg_setAttribute(sweeper_leftArrow, 128, false);
			this.eg_setAttribute(sweeper_rightArrow, 128, false);
			
			this.textbox_createScrollArrows(sweeper_top, sweeper_bottom, true);
			this.eg_setLayer(sweeper_leftArrow, 1234);
			this.eg_setLayer(sweeper_rightArrow, 1234);
			
			// The scroll X is the negative of the plate's local X, so page 2 scrolls to -960.
			// sweeper_goLeft and sweeper_goRight step from this value.
			eg_scrollToImmediately(sweeper_frameHandle, - this.eg_getElementLocalX(sweeper_currentPlate), 0);
			sweeper_targetX = this.eg_getScrollX(sweeper_frameHandle);
			sweeperi_changePage(sweeper_currentPage());
		}
		
		public int sweeper_currentPage()
		{
			return this.eg_getUser(sweeper_currentPlate, 1);
		}
		
		/// <summary>
		/// When scrolling stops (event 8388608), the snap value is the plate handle that was landed
		/// on. The page text is reloaded only if that plate differs from the current one.
		/// </summary>
		public void  sweeper_handleEvent(int handle, int eventId)
		{
			if (eventId == 8388608)
			{
				int value = eg_getSnapValue(handle);
				debug_text("egi_event: SCROLL_STOPPED " + handle + " snap value: " + value + " page: " + this.eg_getUser(value, 1));
				if (sweeper_currentPlate != value)
				{
					sweeper_currentPlate = value;
					sweeperi_changePage(sweeper_currentPage());
				}
			}
		}
		
		/// <summary>
		/// Handles two element types. For the frame (type 7) it updates arrow visibility: the left
		/// arrow is hidden on page 0 and the right arrow on the last page. A page plate (type 8) is
		/// drawn only while part of it lies between x = -w and 480.
		/// </summary>
		public void  sweeper_paint(int handle, int x, int y, int w, int h)
		{
			int type = this.eg_getUser(handle, 0);
			if (type == 7)
			{
				this.eg_setAttribute(g_popup_up_arrow, 64, p_tb_scroll > 0);
				this.eg_setAttribute(g_popup_down_arrow, 64, p_tb_lineCount > 0 && p_tb_scroll < this.p_tb_lines[p_tb_lineCount - 1] << 10);
				this.eg_setAttribute(sweeper_leftArrow, 64, !(sweeper_currentPage() == 0));
				this.eg_setAttribute(sweeper_rightArrow, 64, !(sweeper_currentPage() == sweeper_numPages - 1));
			}
			if (type == 8 && x < 480 && x > - w)
			{
				// The box is inset by 16 plus the margin on each side, so its width is w - 32 - 2
				// * margin.
				this.gfx_paintImageBox(x + 16 + (g_widescreenMargin), y, w - 32 - (2 * g_widescreenMargin), h, 1);
				this.horizGradient(x + 16 + (g_widescreenMargin), y + 18, w - 4 - 32 - (2 * g_widescreenMargin), h - 18 - 18, 12982784, 16089600, 64);
				y += 16;
				// Menu 21 is the trophy page. When no menu is active, the menu counts as 0.
				int curMenu = (this.p_game_menuInited && this.p_em_stackPos >= 0)?this.p_em_menuStack[this.p_em_stackPos]:0;
				
				if (curMenu == 21)
				{
					int page = this.eg_getUser(handle, 1);
					int trophyId = this.g_trophyIds[page] - 1;
					int trophyType = this.getTrophyType(trophyId + 1);
					int imgCenter = (sweeper_right - sweeper_left) / 2;
					// The first 3 characters of the trophy title text are dropped before drawing.
					TalteVan.CyrerioString trophyTitle = this.p_allTexts[141 + trophyId].substring(3);
					dro_drawString(3, trophyTitle, x + imgCenter, y, 17, 16777215);
					y += this.gfx_getFontHeight(3);
					int trophyHandle = - 1;
					
					{
						// getTrophyType only returns 86 to 90, so every result maps to an image
						// from 74 to 78.
						switch (trophyType)
						{
							
							case 86: 
								trophyHandle = 74;
								break;
							
							case 87: 
								trophyHandle = 75;
								break;
							
							case 88: 
								trophyHandle = 76;
								break;
							
							case 89: 
								trophyHandle = 77;
								break;
							
							case 90: 
								trophyHandle = 78;
								break;
							}
					}
					
					this.gfx_drawImage(trophyHandle, x + imgCenter, y, 17, 0);
					
					// 233 pixels are reserved for the trophy image. sweeperi_changePage lowers the
					// text box by the same 233 plus one font line.
					y += 233;
				}
				
				// Only one text box is loaded, the current page's, so text is drawn only on the
				// current plate.
				if (handle == sweeper_currentPlate)
				{
					gfx_setColor(8947848);
					tb_drawEx(p_tbFont, x + 48 + (g_widescreenMargin), y, p_tb_scroll >> 10);
				}
				
			}
		}
		
		public void  sweeper_keyReleased(int keyCode)
		{
			if (cyrerio_isKey(keyCode, 131076))
			{
				sweeper_goLeft();
			}
			else if (cyrerio_isKey(keyCode, 131078))
			{
				sweeper_goRight();
			}
		}
		
		/// <summary>
		/// Scroll X is the negative of the page offset, so moving one page left adds a page width
		/// (480). On page 0 it does nothing.
		/// </summary>
		public void  sweeper_goLeft()
		{
			if (this.sweeper_currentPage() == 0)
			{
				return ;
			}
			debug_text("\n---goLeft---\n");
			sweeper_targetX = this.eg_getScrollX(sweeper_frameHandle) + (sweeper_right - sweeper_left);
			this.eg_scrollTo(sweeper_frameHandle, sweeper_targetX, 0);
		}
		
		/// <summary>
		/// Subtracts one page width to move right, and does nothing on the last page.
		/// </summary>
		public void  sweeper_goRight()
		{
			if (this.sweeper_currentPage() >= sweeper_numPages - 1)
			{
				return ;
			}
			debug_text("\n---goRight---\n");
			sweeper_targetX = this.eg_getScrollX(sweeper_frameHandle) - (sweeper_right - sweeper_left);
			this.eg_scrollTo(sweeper_frameHandle, sweeper_targetX, 0);
		}
		
		/// <summary>
		/// Returns 86, 87, 88 or 89 when the trophy's bit is set and 90 otherwise. The level
		/// depends on which p_options word holds the bit: words 6 and 7 give 86, 8 and 9 give 87,
		/// 10 and 11 give 88, and 12 and 13 give 89. Trophy numbers not listed, including -1 and 0,
		/// give 90.
		/// </summary>
		public int getTrophyType(int trophyNumber)
		{
			int retVal = 90;
			// Runs before any bit is read, so the flags in p_options[6..13] are read only after
			// this sync.
			this.trophy_SyncWithXBLA();
			
			{
				switch (trophyNumber)
				{
					
					case 1:
						retVal = ((this.p_options[6] & 1) != 0)?86:90;
						break;
					
					case 4:
						retVal = ((this.p_options[6] & 2) != 0)?86:90;
						break;
					
					case 7:
						retVal = ((this.p_options[6] & 4) != 0)?86:90;
						break;
					
					case 8:
						retVal = ((this.p_options[6] & 8) != 0)?86:90;
						break;
					
					case 12:
						retVal = ((this.p_options[6] & 16) != 0)?86:90;
						break;
					
					case 17:
						retVal = ((this.p_options[6] & 32) != 0)?86:90;
						break;
					
					case 34:
						retVal = ((this.p_options[7] & 2) != 0)?86:90;
						break;
					
					case 39:
						retVal = ((this.p_options[7] & 16) != 0)?86:90;
						break;
					
					case 43:
						retVal = ((this.p_options[7] & 4) != 0)?86:90;
						break;
					
					case 44:
						retVal = ((this.p_options[7] & 8) != 0)?86:90;
						break;
					
					case 5:
						retVal = ((this.p_options[8] & 1) != 0)?87:90;
						break;
					
					case 9:
						retVal = ((this.p_options[8] & 2) != 0)?87:90;
						break;
					
					case 13:
						retVal = ((this.p_options[8] & 4) != 0)?87:90;
						break;
					
					case 18:
						retVal = ((this.p_options[8] & 8) != 0)?87:90;
						break;
					
					case 35:
						retVal = ((this.p_options[8] & 64) != 0)?87:90;
						break;
					
					case 40:
						retVal = ((this.p_options[9] & 128) != 0)?87:90;
						break;
					
					case 45:
						retVal = ((this.p_options[9] & 1) != 0)?87:90;
						break;
					
					case 6:
						retVal = ((this.p_options[10] & 1) != 0)?88:90;
						break;
					
					case 10:
						retVal = ((this.p_options[10] & 2) != 0)?88:90;
						break;
					
					case 14:
						retVal = ((this.p_options[10] & 4) != 0)?88:90;
						break;
					
					case 15:
						retVal = ((this.p_options[10] & 8) != 0)?88:90;
						break;
					
					case 19:
						retVal = ((this.p_options[10] & 16) != 0)?88:90;
						break;
					
					case 36:
						retVal = ((this.p_options[10] & 64) != 0)?88:90;
						break;
					
					case 41:
						retVal = ((this.p_options[11] & 1) != 0)?88:90;
						break;
					
					case 46:
						retVal = ((this.p_options[11] & 2) != 0)?88:90;
						break;
					
					case 47:
						retVal = ((this.p_options[11] & 4) != 0)?88:90;
						break;
					
					case 11:
						retVal = ((this.p_options[12] & 1) != 0)?89:90;
						break;
					
					case 16:
						retVal = ((this.p_options[12] & 2) != 0)?89:90;
						break;
					
					case 20:
						retVal = ((this.p_options[12] & 4) != 0)?89:90;
						break;
					
					case 21:
						retVal = ((this.p_options[12] & 8) != 0)?89:90;
						break;
					
					case 48:
						retVal = ((this.p_options[13] & 4) != 0)?89:90;
						break;
					
					case 49:
						retVal = ((this.p_options[13] & 8) != 0)?89:90;
						break;
					
					case 42:
						retVal = ((this.p_options[13] & 2) != 0)?89:90;
						break;
					
					case - 1:
						break;
					
					case 0: 
						break;
					}
				
			}
			return retVal;
		}
		
		/// <summary>
		/// g_trophyIds holds ids counted from 1, which are turned into offsets into the description
		/// texts that start at index 91.
		/// </summary>
		public TalteVan.CyrerioString buildTrophyDescription(int trophyNumber)
		{
			int trophyId = this.g_trophyIds[trophyNumber] - 1;
			TalteVan.StringBuffer strBuffer = new TalteVan.StringBuffer();
			strBuffer.append(this.p_allTexts[91 + trophyId]);
			TalteVan.CyrerioString txt_Msg = strBuffer.toString();
			strBuffer = null;
			return txt_Msg;
		}
		
		/// <summary>
		/// Rebuilds the shared text box for a sweeper page. On the trophy menu it loads the trophy
		/// description. On high-score and help menus it maps the page to a menu id and loads that
		/// menu's text. On any other menu it returns without touching the text box.
		/// </summary>
		public void  sweeperi_changePage(int page)
		{
			TalteVan.CyrerioString scriptToLoad = "";
			int top = g_sweeperTopEdge;
			int bottom = 880 - 68 - 64;
			int left = 15;
			int right = 480 - left;
			int curMenu = (this.p_game_menuInited && this.p_em_stackPos >= 0)?this.p_em_menuStack[this.p_em_stackPos]:0;
			if (curMenu == 21)
			{
				// The page index is reduced modulo 15 before the trophy lookup.
				scriptToLoad = this.buildTrophyDescription(page % 15);
				top += 233 + this.gfx_getFontHeight(3);
			}
			else
			{
				switch (curMenu)
				{
					
					case 25: 
					
					case 26: 
					
					case 27: 
					
					case 28: 
					
					case 29: 
						debug_text("CHANGE HS PAGE " + page);
						
						{
							// High-score pages run in the order 28, 25, 26, 27, 29. A page number
							// not listed leaves curMenu at its current value.
							switch (page)
							{
								
								case 0: 
									curMenu = 28;
									break;
								
								case 1: 
									curMenu = 25;
									break;
								
								case 2: 
									curMenu = 26;
									break;
								
								case 3: 
									curMenu = 27;
									break;
								
								case 4: 
									curMenu = 29;
									break;
								}
						}
						break;
					
					case 8: 
					
					case 9: 
					
					case 10: 
					
					case 11: 
					
					case 12: 
					
					case 13: 
						debug_text("CHANGE HELP PAGE " + page);
						
						{
							// Help pages map directly: page p becomes menu 8 + p, for p from 0 to
							// 5.
							switch (page)
							{
								
								case 0: 
									curMenu = 8;
									break;
								
								case 1: 
									curMenu = 9;
									break;
								
								case 2: 
									curMenu = 10;
									break;
								
								case 3: 
									curMenu = 11;
									break;
								
								case 4: 
									curMenu = 12;
									break;
								
								case 5: 
									curMenu = 13;
									break;
								}
						}
						break;
					
					default: 
						debug_text("NO SWEEPER TEXT!");
						return ;
					
				}
				scriptToLoad = this.emi_getTextBoxText(curMenu);
			}
			// The text box starts 15 in from the left plus the margin. Its width is 450 - 64 - 2 *
			// margin, which is 386 with no margin.
			this.p_tb_makeBordered(3, scriptToLoad, left + (g_widescreenMargin), top, right - left - 64 - (g_widescreenMargin * 2), bottom - top, 0, 0, 8, true);
			this.p_tb_handleInput(- 1, true);
		}
		
		/// <summary>
		/// On parameter request 2, a move whose horizontal part is larger (dx 30, dy -10) returns
		/// the handle itself. Every other case returns Int32.MinValue.
		/// </summary>
		public int egi_paramCallback(int handle, int[] user, int paramRequest, int[] _params)
		{
			if (paramRequest == 2)
			{
				int dx = _params[0];
				int dy = _params[1];
				if (abs(dx) > abs(dy))
				{
					debug_text("prevent menu from browsing with left/right arrows");
					return handle;
				}
			}
			return System.Int32.MinValue;
		}
		
		/// <summary>
		/// id 5 is the back soft key and id 6 the continue soft key. Each draws its backing image
		/// (60 or 61) with an icon on top at the same point, but only when the current hint, or a
		/// set override, maps to an icon.
		/// </summary>
		public void  gui_DrawSoftKeyIcon(int id)
		{
			int imageHandle, imageX, imageY, iconToUse, currentDefault;
			if (id == 5)
			{
				imageHandle = 60;
				imageX = GetNegativeSoftKeyX();
				imageY = GetNegativeSoftKeyY();
				iconToUse = - 1;
				currentDefault = this.em_getBackKeyHint();
				if (g_overrideSoftkeyIcon != - 1)
				{
					currentDefault = g_overrideSoftkeyIcon;
				}
				// A back hint of 9 is treated like -1, so no back icon is drawn.
				if (currentDefault == 9)
				{
					currentDefault = - 1;
				}
				switch (currentDefault)
				{
					
					case - 1: 
						break;
					
					case 4: 
						iconToUse = 69;
						break;
					
					case 7: 
						iconToUse = 65;
						break;
					
					case 37: 
						iconToUse = 66;
						break;
					
					case 192: 
						iconToUse = 71;
						break;
					}
				if (iconToUse != - 1)
				{
					gfx_drawImage(imageHandle, imageX, imageY, 3, 0);
					gfx_drawImage(iconToUse, imageX, imageY, 3, 0);
				}
			}
			else if (id == 6)
			{
				imageHandle = 61;
				imageX = GetPositiveSoftKeyX();
				imageY = GetPositiveSoftKeyY();
				iconToUse = - 1;
				currentDefault = this.em_getContinueKeyHint();
				if (g_overrideSoftkeyIcon != - 1)
				{
					currentDefault = g_overrideSoftkeyIcon;
				}
				switch (currentDefault)
				{
					
					case - 1: 
						break;
					
					case 3: 
					
					case 6: 
						iconToUse = 68;
						break;
					
					case 192: 
						iconToUse = 71;
						break;
					
					// Any other continue hint is used as an index into p_allTexts for logging, and
					// no icon is drawn.
					default: 
						debug_text((TalteVan.CyrerioString) "hint text is = " + this.p_allTexts[currentDefault]);
						break;
					
				}
				if (iconToUse != - 1)
				{
					gfx_drawImage(imageHandle, imageX, imageY, 3, 0);
					gfx_drawImage(iconToUse, imageX, imageY, 3, 0);
				}
			}
		}
	}
}
