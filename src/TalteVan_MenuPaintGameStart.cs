/*
 * Picks menu titles and screen text by menu id, paints the menu and intro screens, routes menu and
 * in-game key presses, and runs the game session from setup to teardown. Many methods read the
 * current menu with the same expression: the top of p_em_menuStack, or 0 until the menu system is
 * initialised or while the stack is empty. Positions are mostly fixed-point values in which 8192
 * units (1 << 13) span the 480x800 layout, and they are converted to pixels when drawn. A session
 * runs game_preinit, then game_start, then game_logic and game_paint each frame, then game_unload
 * and game_exit, while game_free releases the arrays. intro_InitIntro must run before the cloud
 * and intro drawing, which checks the marker it sets.
 */
namespace TalteVan
{
    public partial class TalteVan
    {
         /// <summary>
         /// Maps a menu id to its title in p_allTexts. Some cases return at once and others set
         /// title and break, with the same result. Ids 15 to 18 share one text. For example, menuId
         /// 9 gives p_allTexts[48]. Any unlisted id uses p_em_currentMenuTopic as the text index
         /// instead, and gives an empty string when that is -1.
         /// </summary>
         public CyrerioString menu_GetMenuTitle(int menuId)
        {
            CyrerioString title = "";

            switch (menuId)
            {
                case 20:
					 return p_allTexts[202];
				case 1:
					title = p_allTexts[13];
					break;
                case 7:
                    return p_allTexts[62];
                case 8:
					title = p_allTexts[47];
					break;
				case 9:
					title = p_allTexts[48];
					break;
                case 10:
                    title = p_allTexts[49];
                    break;
                case 11:
                    title = p_allTexts[50];
                    break;
                case 12:
                    title = p_allTexts[51];
                    break;
                case 13:
                    title = p_allTexts[52];
                    break;
                case 14:
                    title = p_allTexts[53];
                    break;
                case 15:
                case 16:
                case 17:
                case 18:
                    return p_allTexts[216];
                    
                case 22:
                    title = p_allTexts[215];
                    break;               
                default:
                    {
						int title_txt_id = p_em_currentMenuTopic;
						if (title_txt_id == -1) return "";
							
						return p_allTexts[title_txt_id];
                    }
            }
			return title;
        }

        /// <summary>
        /// Draws one menu frame in layers: gradient background, a decoration chosen by the current
        /// top-of-stack menu, a popup for menu types 1 and 4, the element group, and the
        /// confirmation text box last. The decoration switch reads the stack top, not menuId.
        /// menuId only selects the popup check and the extra title drawn for menu 5.
        /// </summary>
        public void emi_paint(int menuId)
        {
            // Clearing this on every paint means handleConfirmKeyPress stops ignoring keys from
            // the first frame painted after the flag was set.
            g_dontConfirmYet = (false);

            gfx_setColorExt(-1, 18);
            // The gradient fills the whole 480x800 area and is drawn first, so everything after it
            // is layered on top.
            horizGradient(0, 0, 480, 800, 29629, 65535, 0x40);

            // Menu 5 gets an uppercase title at the top centre, but the title comes from the
            // current stack-top menu.
            if (menuId == 5)
            {
                gfx_setColor(0xffffff);
                dro_drawString(0, menu_GetMenuTitle(p_game_menuInited && p_em_stackPos >= 0 ? p_em_menuStack[p_em_stackPos] : 0).toUpperCase(), 240, 0, 17, 0xffffff);
            }


            // h is the height of font 5. The stage menus use it to put a second line directly
            // under their title.
            int h = gfx_getFontHeight(5);


            // No decoration is drawn until g_menuInitialised is set. game_preinit clears it.
            if (g_menuInitialised)
            {
                switch (p_game_menuInited && p_em_stackPos >= 0 ? p_em_menuStack[p_em_stackPos] : 0)
                {
                    case 0:
                    case 2:
                        // Bouncing logo: while gravity is nonzero, velocity and position advance
                        // by timedelta. Past 12 the position is clamped and the velocity reverses,
                        // keeping 70%. For example, hitting at 20 leaves -14, and hitting at 6
                        // leaves -4. Below 5 the gravity is zeroed, so this block stops moving the
                        // logo.
                        if (g_menuGravity != 0)
                        {
                            g_menuVel += g_menuGravity * timedelta;
                            g_menuYPosition += g_menuVel * timedelta;
                        }
                        if (g_menuYPosition > 12)
                        {
                            g_menuYPosition = 12;
                            g_menuVel = -g_menuVel * 70 / 100;
                            if (abs(g_menuVel) < 5)
                            { g_menuGravity = 0; }
                        }

                        // The position uses 81920 units per 800 pixels, ten times the usual 8192
                        // scale. For example, -40960 gives -400 px. Multiplying first keeps
                        // precision. At rest, 12 gives 9600 / 81920 = 0.
                        int y = g_menuYPosition;

                        y *= 800;
                        y /= 81920;
                        // Image 73 and the character go down before image 72, so the logo is
                        // layered over them.
                        gfx_drawImage(73, 360, 100, 24, 0);
                        menu_DrawCharacter();

                        gfx_drawImage(72, 240, y, 17, 0);


                        break;
                    // These menus draw the stack-top menu's title in uppercase at y 128. Menus 22
                    // and 24 also get the scrolling ticker.
                    case 1:
                    case 3:
                    case 4:
                    case 6:
                    case 7:
                    case 15:
                    case 16:
                    case 17:
                    case 18:
                    case 19:
                    case 20:
                    case 21:
                    case 22:
                    case 23:
                    case 24:
                        gfx_drawImage(73, 360, 100, 24, 0);
                        menu_DrawCharacter();
                        dro_drawString(5, menu_GetMenuTitle(p_game_menuInited && p_em_stackPos >= 0 ? p_em_menuStack[p_em_stackPos] : 0).toUpperCase(), 240, 128, 33, 0xffffff);
                        if ((p_game_menuInited && p_em_stackPos >= 0 ? p_em_menuStack[p_em_stackPos] : 0) == 24 || (p_game_menuInited && p_em_stackPos >= 0 ? p_em_menuStack[p_em_stackPos] : 0) == 22)
                            menu_DrawTicker(p_game_menuInited && p_em_stackPos >= 0 ? p_em_menuStack[p_em_stackPos] : 0);
                        break;
                        
					// Menus 8 to 14 draw g_menuTitle, which emi_getTextBoxText sets for these same
					// ids, instead of looking the title up again.
					case 8:
					case 9:
					case 10:
					case 11:
					case 12:
					case 13:
					case 14:
						gfx_drawImage(73, 360, 100, 24, 0);
                        menu_DrawCharacter();
						dro_drawString(5, g_menuTitle, 240, 128, 33, 0xffffff);
						break;
                    
                    // Menus 25 to 29 also draw the g_menuTitle that emi_getTextBoxText stored for
                    // them, with p_allTexts[41] one font-5 line below.
                    case 25:
                    case 26:    
                    case 27:
                    case 28:
                    case 29:
                        gfx_drawImage(73, 360, 100, 24, 0);
                        menu_DrawCharacter();
                        //paint title as stage
                        dro_drawString(5, g_menuTitle, 240, 128, 33, 0xffffff);
                        

                        dro_drawString(5, p_allTexts[41], 240, 128 + h, 33, 0xffffff);
                        break;
                }
            }

            // A popup is drawn only for menu types 1 and 4, only when the menu does not use the
            // sweeper, and only while g_popup_show is set.
            if (em_getMenuType(menuId) == 1 || em_getMenuType(menuId) == 4)
            {


                gfx_setColor(0xffffff);
                if ((!useSweeper(menuId)) && g_popup_show == true)
                {
                    popup_draw();
                }


            }

            eg_paint();

            // While confirming, the text box is drawn last so it sits on top. Its scroll argument
            // is p_tb_scroll shifted right by 10, which is the same as dividing by 1024.
            if (p_em_confirming)
            {
                int txtH = gfx_getFontHeight(5);

                gfx_setColor(0xffffff);
                
                tb_drawEx(p_tbFont, p_tbTextX, p_tbTextY, p_tb_scroll >> 10);
            }
        }


        /// <summary>
        /// Scrolls g_tickerString right to left along a bar near the bottom. The x position is kept
        /// in 8192-per-480-px units. After drawing, the text is rebuilt from "unset". Unless
        /// something else sets it first, the next frame therefore shows the full label list for
        /// menu 24 or 22, or an empty string for any other menu.
        /// </summary>
        public void menu_DrawTicker(int menuId)
        {
            // The string is compared with equals(null) rather than checked for null directly, so
            // this return is reached only for whatever value CyrerioString.equals treats as equal to
            // null.
            if (g_tickerString.equals(null))
            {

                return;
            }

            // w is the pixel width of the text. h is the font-3 height, which also sets the bar
            // height.
            int w = gfx_stringWidth(3, g_tickerString);
            int h = gfx_getFontHeight(3);

            //initialise the ticker?
            if (!g_tickerString.equals(g_lastTickerString))
            {
                //this will reset the text offscreen
                g_tickerXPosition = 320;
                // This converts 320 px into ticker units: (320 << 13) / 480 = 5461. A new string
                // therefore starts two thirds of the way across the screen.
                g_tickerXPosition = g_tickerXPosition << 13;
                g_tickerXPosition /= 480;
                g_lastTickerString = g_tickerString;
            }

            g_tickerXPosition -= 3 * timedelta;

            // The text wraps once it is w pixels past the left edge. For example, with w 240 the
            // limit is -4096 and the jump adds ((240 + 480) << 13) / 480 = 12288. A position of
            // -4100 becomes 8188, just short of the right edge at 8192.
            if (g_tickerXPosition < (-w << 13) / 480)
            {
                g_tickerXPosition += ((w + 480) << 13) / 480;
            }

            // The bar uses its own colour, and the colour is reset to -1 after the text is drawn
            // so later drawing is unaffected.
            gfx_setColorExt(0x550037ff, 0x12);
            int barY = 35;
            
        
                // The bar spans the full 480 px width. Its top sits 35 px above y 772, at 737.
                gfx_fillRect(0, 772 - barY, 480, h);

                // x is converted back to pixels with * 480 >> 13. The text is drawn one pixel
                // below the top of the bar.
                dro_drawStringNoOffset(3, g_tickerString, (g_tickerXPosition * 480) >> 13, 772 - barY+1, 0x14, 0xffffff);
          
            gfx_setColorExt(-1, 0x12);
            menu_SetTickerText("unset");
        }

        /// <summary>
        /// Builds the ticker text as "label:  value" pairs, but only for menus 24 and 22. If txt
        /// equals one of that menu's labels, only that pair is used. Any other txt, such as
        /// "unset", gives every pair, each followed by five spaces. For all other menus the buffer
        /// stays empty, so the ticker text becomes an empty string.
        /// </summary>
        public void menu_SetTickerText(CyrerioString txt)
        {
            StringBuffer sb = new StringBuffer();

           

            if ((p_game_menuInited && p_em_stackPos >= 0 ? p_em_menuStack[p_em_stackPos] : 0) == 24)
            {
                // Matching uses equals against the p_allTexts entries, so txt must hold exactly
                // one of these label texts to pick a single pair.
                if (txt.equals(p_allTexts[210]))
                {
                    sb.append(p_allTexts[210]);
                    sb.append(":  ");
                    sb.append(p_allTexts[73]);

                }
                   else if (txt.equals(p_allTexts[211]))
                {
                    sb.append(p_allTexts[211]);
                    sb.append(":  ");
                    sb.append(p_allTexts[74]);

                } else if (txt.equals(p_allTexts[212]))
                {
                    sb.append(p_allTexts[212]);
                    sb.append(":  ");
                    sb.append(p_allTexts[75]);

                }
                else
                {
                    sb.append(p_allTexts[210]);
                    sb.append(":  ");
                    sb.append(p_allTexts[73]);
                    sb.append("     ");
                    sb.append(p_allTexts[211]);
                    sb.append(":  ");
                    sb.append(p_allTexts[74]);
                    sb.append("     ");
                    sb.append(p_allTexts[212]);
                    sb.append(":  ");
                    sb.append(p_allTexts[75]);
                    sb.append("     ");
                }
            }

            else if ((p_game_menuInited && p_em_stackPos >= 0 ? p_em_menuStack[p_em_stackPos] : 0) == 22)
            {

                if (txt.equals(p_allTexts[206]))
                {
                    sb.append(p_allTexts[206]);
                    sb.append(":  ");
                    sb.append(p_allTexts[72]);

                }
                else if (txt.equals(p_allTexts[203]))
                {
                    sb.append(p_allTexts[203]);
                    sb.append(":  ");
                    sb.append(p_allTexts[71]);

                }
                else if (txt.equals(p_allTexts[213]))
                {
                    sb.append(p_allTexts[213]);
                    sb.append(":  ");
                    sb.append(p_allTexts[76]);

                }
                else if (txt.equals(p_allTexts[207]))
                {
                    sb.append(p_allTexts[207]);
                    sb.append(":  ");
                    sb.append(p_allTexts[77]);

                }
                else
                {
                    // The full list here runs 207, 203, 206, 213, which is not the order the
                    // labels are checked above.
                    sb.append(p_allTexts[207]);
                    sb.append(":  ");
                    sb.append(p_allTexts[77]);
                    sb.append("     ");
                    sb.append(p_allTexts[203]);
                    sb.append(":  ");
                    sb.append(p_allTexts[71]);
                    sb.append("     ");
                    sb.append(p_allTexts[206]);
                    sb.append(":  ");
                    sb.append(p_allTexts[72]);
                    sb.append("     ");
                    sb.append(p_allTexts[213]);
                    sb.append(":  ");
                    sb.append(p_allTexts[76]);
                    sb.append("     ");
                }
               
            }
            // Replacing g_tickerString with a different value makes menu_DrawTicker restart the
            // scroll from its start position on the next draw.
            g_tickerString = sb.toString();

            sb = null;
        }


        /// <summary>
        /// Per-frame menu logic. It checks high-score updates, performs one music restart after
        /// game_unload requests it, and moves off the leaderboard menu when the leaderboard or
        /// network is unavailable.
        /// </summary>
        public void emi_logic(int menuId)
        {
            highscore_checkUpdateXBLAscores();
			

            // The restart waits until the main groups are loaded. The flag is cleared first, so
            // the restart runs only once per request.
            if (g_restartMusic && p_mainGroupsLoaded)
            {
                debug_text("-=-=-=-restarting music-=-=-=-");
                g_restartMusic = false;

                sfx_stopAll();
                
                // Both branches stop sounds 4 and 5. Sound 4 is started again only when
                // p_options[14] is 1. intro_InitIntro uses the same pattern with sound 5.
                if (p_options[14] == 1)
                {
                    sfx_stop(4);
                    sfx_stop(5);
                    p_playSound(4, 200, 0);
                }
                else
                {
                    sfx_stop(4);
                    sfx_stop(5);
                }
            }

            //fix for not being able to exit leaderboard during gamerservicesnotconnected error
            if (menuId == 4 && !p_inGame)
            {
                
                // Popping and then pushing 19 swaps the top menu, so the stack depth stays the
                // same. This applies only outside a game.
                if (!xbla_leaderboard_isReady(0) || !cyrerio_isNetworkAvailable())
                {
                    em_popMenu();
                    em_pushMenu(19);
                }
            }


        }

      

        /// <summary>
        /// While confirming, either of the first two key ids triggers action 13, and either of the
        /// other two triggers action 14. Other keys are ignored. Every key is ignored while
        /// g_dontConfirmYet is set, and emi_paint clears that flag.
        /// </summary>
        public void handleConfirmKeyPress(int keyCode)
        {
            if (g_dontConfirmYet)
            {
                return;
            }

            if ((cyrerio_isKey(keyCode, 196616)    || cyrerio_isKey(keyCode, 262162)) )
            {
                em_doAction(13, 1);
                return;
            }
            else if ((cyrerio_isKey(keyCode, 196623)

                || cyrerio_isKey(keyCode, 262166)))		//cancel
            {
                em_doAction(14, 1);
                return;
            }
        }


        public void emi_keyPressed(int menuId, int keyCode)
        {
            debug_text("emi_keyPressed " + keyCode);
			
			// Only key 10 is handled, and only after the menu system is initialised. During a
			// confirmation it sends action 14, the same action as the cancel keys in
			// handleConfirmKeyPress.
			if (p_game_menuInited)
            {
                if (cyrerio_isKey(keyCode, 10))
                {
                    if (p_em_confirming)
                    {
                        em_doAction(14, 1);
                    }
                    else
                    {
                        // Leaving menu 1 saves the options before going back.
                        if ((p_game_menuInited && p_em_stackPos >= 0 ? p_em_menuStack[p_em_stackPos] : 0) == 1)
                        {
                            debug_text("exiting options screen - saving");
                            cyrerio_saveOptions();
                        }

                        // This runs before em_back, while the menu being left is still on top of
                        // the stack.
                        menu_SetComingBackTo();
                        em_back();
                    }
                }

            }
        }

        public void emi_keyReleased(int menuId, int keyCode)
        {
            debug_text("emi_keyUnPressed " + keyCode);
            // Key releases go to the sweeper only for menus that use it. Otherwise they are
            // ignored.
            if (useSweeper(menuId))
            {
                sweeper_keyReleased(keyCode);
            }
        }
        

        /// <summary>
        /// Draws one menu item. The incoming x and w are overwritten, so every item is 320 px wide
        /// and starts at x 80, centred on the 480 px screen. The height grows by one sixteenth: 64
        /// becomes 68. A focused item uses box style 10, any other item style 1.
        /// </summary>
        public void menu_DrawItem(int id, int x, int y, int w, int h, CyrerioString txt, int lastEvent, int lastEventTime, bool focused)
        {
            int txtH = gfx_getFontHeight(3);
             w = 320;
             x = (480 - w) / 2;

             h += h >> 4;

			
            if (focused)
            {
                gfx_paintImageBox(x, y, w, h, 10);
            }
            else
            {
                gfx_paintImageBox(x, y, w, h, 1);
            }

            // The text is centred both ways. For example, with h 68 and a font height of 20 it is
            // drawn 24 px below y.
            dro_drawString(3, txt, x + (w >> 1), y + ((h - txtH) >> 1), 0x11, 0xffffff);
        }

        /// <summary>
        /// Formatting is done by txt_addThousandSeparator_s. The separator comes from
        /// p_allTexts[42], unless that entry holds the placeholder checked below.
        /// </summary>
        public CyrerioString DRO_addThousandSeparator(int number)
        {
            CyrerioString s; 

            if (p_allTexts[42].equals("X"))//if separator not set in language pack, use space
            {
                s = txt_addThousandSeparator_s(number, " ");
            }
            else
            {
                s = txt_addThousandSeparator_s(number, p_allTexts[42]);
            }

            return s;
        }


		/// <summary>
		/// Returns the body text for a text-box id. For most ids it also stores the uppercase title
		/// in g_menuTitle, which emi_paint draws for menus 8 to 14 and 25 to 29. The painted title
		/// is therefore whatever the latest call stored. Ids 15 to 18 and unknown ids leave
		/// g_menuTitle unchanged.
		/// </summary>
		public CyrerioString emi_getTextBoxText(int id)
		{
            switch (id)
			{
                // For ids 25 to 29 the body text comes from highscore_getTextBoxText, and only the
                // title is chosen here.
                case 25:

                    g_menuTitle = p_allTexts[210].toUpperCase();
                    debug_text("g_menuTitle " + g_menuTitle);
                    return highscore_getTextBoxText(id);

                case 26:

                    g_menuTitle = p_allTexts[211].toUpperCase();
                    debug_text("g_menuTitle " + g_menuTitle);
                    return highscore_getTextBoxText(id);

                case 27:

                    g_menuTitle = p_allTexts[212].toUpperCase();
                    debug_text("g_menuTitle " + g_menuTitle);
                    return highscore_getTextBoxText(id);


                case 28:

                    g_menuTitle = p_allTexts[203].toUpperCase();
                    debug_text("g_menuTitle " + g_menuTitle);
                    return highscore_getTextBoxText(id);

                case 29:

                    g_menuTitle = p_allTexts[207].toUpperCase();
                    debug_text("g_menuTitle " + g_menuTitle);
                    return highscore_getTextBoxText(id);

                    case 19:
                    g_menuTitle = p_allTexts[84].toUpperCase();
                    return p_allTexts[85];

                // The titles for ids 8 to 14 use the same texts, 47 to 53, that menu_GetMenuTitle
                // returns. The bodies use 54 to 60.
                case 8:

                    g_menuTitle = p_allTexts[47].toUpperCase();
                    return p_allTexts[54];

                case 9:
                    g_menuTitle = p_allTexts[48].toUpperCase();
                    return p_allTexts[55];

                case 10:
                    g_menuTitle = p_allTexts[49].toUpperCase();
                    return p_allTexts[56];
                case 11:
                    g_menuTitle = p_allTexts[50].toUpperCase();
                    return p_allTexts[57];

                case 12:
                    g_menuTitle = p_allTexts[51].toUpperCase();
                    return p_allTexts[58];

                case 13:
                    g_menuTitle = p_allTexts[52].toUpperCase();
                    return p_allTexts[59];

                case 14:
                    g_menuTitle = p_allTexts[53].toUpperCase();
                    return p_allTexts[60];
                case 15:
                    return p_allTexts[61];

                case 16:
                    return p_allTexts[61];

                    case 17:
                    return p_allTexts[61];

                    case 18:
                    return p_allTexts[61];

                default:
					return "";
			}
		}

		/// <summary>
		/// Paints the same gradient and image 73 that emi_paint starts with, without the logo,
		/// character or titles.
		/// </summary>
		public void emi_paintBackground()
        {
            horizGradient(0, 0, 480, 800, 29629, 65535, 0x40);

            gfx_drawImage(73, 360, 100, 24, 0);
        }

        /// <summary>
        /// Only elements 30 and 46 have confirmation text, and only while p_em_confirming is set.
        /// Any other case returns null.
        /// </summary>
        public CyrerioString emi_getConfirmationText(int elementId)
		{
          

			if (elementId == 30 || elementId == 46)
			{
				if (p_em_confirming)
				{
					return p_allTexts[32];
				}
			}
			
				return null;
            
		}

        /// <summary>
        /// The positive soft key sits at (445, 765), 35 px in from the right and bottom edges of
        /// the 480x800 layout.
        /// </summary>
        public int GetPositiveSoftKeyX()
        {
            int barX = 35;

            return 480 - barX;
        }

        public int GetPositiveSoftKeyY()
        {
            int barY = 35;
            return 800 - barY;
        }
        
        /// <summary>
        /// The negative soft key sits at (35, 765), 35 px in from the left and bottom edges.
        /// </summary>
        public int GetNegativeSoftKeyX()
        {
            int barX = 35;

            return  barX ;
        }

        public int GetNegativeSoftKeyY()
        {

            int barY = 35;
            return 800 - barY;
        }

        /// <summary>
        /// Draws the drifting character over the intro clouds, which are drawn first so they sit
        /// behind it. The position is in 8192-per-screen units. Each call adds the velocities
        /// scaled by timedelta, plus a constant downward drift of 2 per timedelta.
        /// </summary>
        public void menu_DrawCharacter()
        {
            intro_DrawClouds();
            g_menuCharacterX += g_menuCharacterDX * timedelta;
            g_menuCharacterY += g_menuCharacterDY * timedelta;
            g_menuCharacterY += 2*timedelta;

            // The limit is 10581 units, which is 10581 * 480 >> 13 = 619 px, about 140 px past the
            // right edge. Reversing here moves the character down 128 units. It also picks a new
            // vertical speed of 4 to 7 in the same direction.
            if (g_menuCharacterX > 10581 && g_menuCharacterDX > 0)
            {
                g_menuCharacterDX = -g_menuCharacterDX;
                g_menuCharacterY += 128;
                if (g_menuCharacterDY>0)
                {
                    g_menuCharacterDY = (rand()%4)+4;
                }
                else
                {
                    g_menuCharacterDY = -((rand()%4)+4);
                }
            }
            // The left limit is -2389, about -140 px. The test on the direction of travel lets the
            // character reverse once, not on every frame while it is beyond the limit.
            if (g_menuCharacterX < -2389 && g_menuCharacterDX < 0)
            {
                g_menuCharacterDX = -g_menuCharacterDX;
                g_menuCharacterY += 128;

                if (g_menuCharacterDY>0)
                {
                    g_menuCharacterDY = (rand()%4)+4;
                }
                else
                {
                    g_menuCharacterDY = -((rand()%4)+4);
                }
            }
            // Vertically the character bounces between -1433 and 9625 units, about -140 px and 939
            // px.
            if (g_menuCharacterY > 9625 && g_menuCharacterDY > 0)
            {
                g_menuCharacterDY = -g_menuCharacterDY;
            }
            if (g_menuCharacterY < -1433 && g_menuCharacterDY < 0)
            {
                g_menuCharacterDY = -g_menuCharacterDY;
            }

            // X scales by 480 and Y by 800, so the same unit grid stretches to each axis of the
            // screen.
            int screenX = g_menuCharacterX * 480 >> 13;
            int screenY = g_menuCharacterY * 800 >> 13;
            gfx_drawImage(28, screenX, screenY, 3, 0);

            // Images 29 and 30 are placed 25 px up and to each side of the body, and image 31 12
            // px below it. The second image-29 copy passes 4 as its last argument.
            gfx_drawImage(29, screenX - 25, screenY - 25, 3, 0);
            gfx_drawImage(29, screenX + 25, screenY - 25, 3, 4);
                gfx_drawImage(30, screenX - 25, screenY - 25, 3, 0);
            gfx_drawImage(30, screenX + 25, screenY - 25, 3, 0);
            
            gfx_drawImage(31, screenX, screenY +12, 17, 0);
        }

        /// <summary>
        /// Resets the session flags before any game starts. It builds the sin/cos table used by
        /// intro_DrawIntro and creates the 2 * 10 = 20-entry high-score array.
        /// </summary>
        public void game_preinit()
        {
            g_allowHardExit = true;    
            g_dontConfirmYet = false;
            g_restartMusic = false;
            g_exitGame = false;
            g_menuInitialised = false;

            sinTbl = allocSinCosTable(14, false);
            g_emergeIsScrolling = false;

            g_highscores = new int[2 * 10];
        }

        /// <summary>
        /// Releases the high-score data, the tables, the intro cloud arrays and g_imageIdx, so the
        /// fields become null.
        /// </summary>
        public void game_free()
        {
            debug_text("------------------DROPLITZ:game_free() start");

            hs_unload();
            
            if (g_defaultHighscores != null)
            {
                g_defaultHighscores = null;
            }
            if (g_highscores != null)
            {
                g_highscores = null;
            }


            sinTbl = null;

            if (g_trophyIds != null)
            {
                g_trophyIds = null;
            }
           
                intro_FreeIntro();

                g_imageIdx = null;
              
                debug_text("------------------DROPLITZ:game_free() end");
              

        }

        /// <summary>
        /// Order matters here. The text, graphics and sound groups load first. game_AllocGameData
        /// creates gameData, which game_InitGameData then fills, and board_Alloc runs before
        /// board_Init.
        /// </summary>
        public void game_start()
        {
            eg_reset();

            txt_loadGroup(3);
            // Setting the theme to -1 before game_SetTheme is done the same way at the start of
            // every game.
            g_theme = -1;   
            game_SetTheme();
            gfx_loadGroup(2);
            sfx_loadGroup(1);

            g_exitGame = false;
            // This makes the first game frame a full repaint. game_paint clears the flag once a
            // frame is drawn.
            repaintAll = true;
            
            board_Alloc();
            game_AllocGameData();
            board_Init();

            tutorial_Init();


            controls_Init();


            autoplay_Init();
            

            game_InitGameData();

            tmp_efCounter = 0;
            debug_text("the DRO_INGAME flag is set to: " + 1); 
            // p_options[15] is saved as 1 while a game runs. game_exit sets it back to 0 and saves
            // again.
            p_options[15] = 1;
            cyrerio_saveOptions();
        }


        /// <summary>
        /// Frees the game objects and unloads the same text, graphics and sound groups that
        /// game_start loaded. It then sets g_restartMusic, so emi_logic restarts the menu music.
        /// </summary>
        public void game_unload()
        {
            debug_text("\n\n\n\n\nexiting...");
            game_DecideContinueAfterExit();

            game_DestroyGameObjects();
            sfx_stopAll();
            board_unloadCurrentTheme();
            txt_unloadGroup(3);
            gfx_unloadGroup(2);
            sfx_unloadGroup(1);
            sfx_stopAll();
            g_restartMusic = true;
            g_previousMenuElement = -1;


            // When stage 8 was reached in any mode except 213, the menus open on a stage menu
            // chosen by mode: 209 or 210 give 25, 211 gives 26, 203 gives 28, 207 gives 29, and
            // any other mode gives 27. These ids are the ones emi_getTextBoxText fills from the
            // high scores.
            if ((g_gameMode != 213) && (g_droplitzStage == 8))
            {

                if ((g_gameMode == 210) || (g_gameMode == 209))
                {
                    em_setSpecialStartMenu(25);
                }
                else if (g_gameMode == 211)
                {
                    em_setSpecialStartMenu(26);
                }
                else if (g_gameMode == 203)
                {
                    em_setSpecialStartMenu(28);
                }
				else if (g_gameMode == 207)
				{
					em_setSpecialStartMenu(29);
				}
                else
                {
                    em_setSpecialStartMenu(27);
                }
            }
        }

        /// <summary>
        /// Clears the saved in-game option and sets g_exitGame. From then on, game_logic returns
        /// false at once.
        /// </summary>
        public void game_exit()
        {
            debug_text("the DRO_INGAME flag is set to: "); 
            p_options[15] = 0;
            cyrerio_saveOptions();
        
            debug_text("\n\n\n\n\nexiting2...");
            game_Exit();
            g_exitGame = true;
        }

        public void game_keyPressed(int keyCode)
        {
            // Key 262170 skips the tutorial while in it. Outside the tutorial, key 10 closes an
            // open popup, and otherwise key 262170 requests the in-game menu. Every key still goes
            // to game_UpdateControlsPressed at the end.
            if (g_inTutorial)
            {
                if (cyrerio_isKey(keyCode, 262170))
                {
					tutorial_Skip();
					if (g_popup_show == true)
					{
						popup_close();
					}
                }
            }
			else if (g_popup_show && cyrerio_isKey(keyCode, 10))
			{
				popup_close();
			}
            else if (cyrerio_isKey(keyCode, 262170))
            {
                cyrerio_requestIngameMenu();
            }

            debug_text("keycode = " + keyCode);
            // Pressing key 57 clears the scroll flag. game_logic can then set it again if the
            // touch drags before release.
            if (cyrerio_isKey(keyCode, 57))
            {
            
                g_emergeIsScrolling =false;
            }
            game_UpdateControlsPressed(keyCode);
        }

        /// <summary>
        /// When key 57 is released without a drag, an open popup closes. A drag leaves the popup
        /// open. The flag is cleared on every release of key 57.
        /// </summary>
        public void game_keyReleased(int keyCode)
        {
            game_UpdateControlsReleased(keyCode);
            if (cyrerio_isKey(keyCode, 57))
            {
                if (g_emergeIsScrolling == false)
                {
                    if( g_popup_show == true )
                    {
                        popup_close();
                    }
                }
                g_emergeIsScrolling = false;
            }
            
        }

        /// <summary>
        /// Returns false once g_exitGame is set, and otherwise returns the result of
        /// game_UpdateGameLoop. Every frame asks for a repaint.
        /// </summary>
        public bool game_logic()
        {
            if (g_exitGame == true)
            {
                return false;
            }


            

            repaintScreen = true;



			// While the last touch has state 1, a vertical gap of more than 5 px between dny and
			// upy counts as scrolling. For example, 100 and 93 give 7, so the touch is scrolling.
			if (p_touchdata[p_mt_last].state == 1)
			{
				int dragY = p_touchdata[p_mt_last].dny - p_touchdata[p_mt_last].upy;

				if (dragY < 0)
				{
					dragY = -dragY;
				}

				if (dragY > 5)
				{
                    g_emergeIsScrolling = true;
				}
                else
                {
                    g_emergeIsScrolling = false;
                }
			}
			
			return game_UpdateGameLoop();
        }

        /// <summary>
        /// Paints a game frame in layers: background, board, dials, the moving pieces, the board
        /// overlay, game_Paint, and then the front layers. The cursor, particles, balls and
        /// floating scores are hidden while a popup is shown.
        /// </summary>
        public void game_paint()
        {
            game_PaintBackground();



            board_DrawBoard();

            dial_Paint();

            if (!g_popup_show)
            {
                game_PaintCursor();
                particle_Paint();

            
                ball_Paint();
              

            }

            board_DrawBoardOnTop();

            game_Paint();


            // Front particles stay visible under a popup once the story is over.
            if (!g_popup_show || g_storyOver == true)
            {
                particle_PaintFront();
            }


            // After the story ends, the popup, soft keys and element group are drawn here, over
            // the board.
            if (g_storyOver)
            {


                if (g_popup_show)
                {
                    popup_draw();
                }

				game_PaintSoftkeys();

                eg_paint();
            }

            if (!g_popup_show)
            {
                floatyscore_Paint();
            }
            //paint skip tut button
            if (g_inTutorial && !g_popup_show)
            {
                board_DrawSkipButton();
            }
            // This clears the full-repaint request that game_start set, so only the first frame
            // after a start has it set.
            repaintAll = false;
        }

        /// <summary>
        /// In a game, the in-game menu is requested when p_gameDisplay is set. Balls are moved to
        /// their new positions. An open popup is rebuilt from its last text, type and button so its
        /// layout fits the new size.
        /// </summary>
        public void game_resolutionChanged()
        {
            debug_text("resolution changed called"); 
            if (p_inGame == true)
            {
                if (p_gameDisplay == true || (p_inGame == false))
                {
                    cyrerio_requestIngameMenu();
                }
            }
            ball_MoveToNewLocation();

            g_widescreen = false;
            if (g_popup_show)
            {
                popup_create(g_popup_lastText, g_popup_lastType, g_popup_okButton);
            }
        }


        /// <summary>
        /// The game counts as a demo whenever customization is not unlocked. game_InitGameData
        /// stores this result in gameData.inDemoMode at the start of each game.
        /// </summary>
        public bool isDemo()
        {
			return (!customization_isUnlocked());
        }


        /// <summary>
        /// Writes fixed values into several p_indexTable2 entries. It then reinitialises the
        /// current menu, so the menu is rebuilt with the new values, and sets g_updateScores.
        /// </summary>
        public void customization_gameUnlocked()
		{
			debug_text("customization_gameUnlocked");
			p_indexTable2[2861] = 0;
			p_indexTable2[2857] = 0;

			p_indexTable2[2877] = 2;
			p_indexTable2[2881] = 2;

            p_indexTable2[2770] = 194;
            

			p_em_initCurrentMenu();

            g_updateScores = true;
		}


        public void dro_drawString(int font, CyrerioString str, int x, int y, int align, int colour)
        {
            // Font 7 is drawn 4 px higher than asked. Every other font is drawn at the given
            // position.
            if (font == 7)
            {
                gfx_drawString(font, str, x, y - 4, align);
            }
            else
            {
                gfx_drawString(font, str, x, y, align);
            }
        }

        /// <summary>
        /// Unlike dro_drawString, font 7 is drawn here without the 4 px lift.
        /// </summary>
        public void dro_drawStringNoOffset(int font, CyrerioString str, int x, int y, int align, int colour)
        {
            gfx_drawString(font, str, x, y, align);
        }



        //simple intro

        public void intro_InitIntro()
        {
			// Sets up 16 clouds that share four texture and speed slots by index i & 3. It places
			// the title and both logos above the screen and adds an optional continue button. The
			// last step sets g_introSetupDone to 1234, the marker the cloud and intro drawing
			// check before using the arrays.
			debug_text("==== init intro"); 
            g_overrideSoftkeyIcon = -1;

            g_inIntro = true;
            eg_reset();

            g_introCloudX = new int[16];
            g_introCloudY = new int[16];
            g_introCloudTextures = new int[4];
            g_introCloudSpeeds = new int[4];

            g_introCloudTextures[0] = 32;
            g_introCloudTextures[1] = 33;
            g_introCloudTextures[2] = 33;
            g_introCloudTextures[3] = 34;

            g_introCloudSpeeds[0] = 1;
            g_introCloudSpeeds[1] = 2;
            g_introCloudSpeeds[2] = 2;
            g_introCloudSpeeds[3] = 3;

            for (int i = 0; i < 16; i++)
            {
                // Cloud x uses 32768 units per screen width, so 0..8191 times 4 can start a cloud
                // anywhere across it. Cloud y uses 8192 units per screen height.
                g_introCloudX[i] = (rand() & ((1 << 13) - 1)) * 4;
                g_introCloudY[i] = (rand() & ((1 << 13) - 1));
            }

            int logoSpacing = 2867;

           
            // The spacing grows to 2867 + 1433 = 4300 units, about 420 px. The title starts at
            // -10648, logo 1 at -6348 and logo 2 at -2048 (-200 px), all above the screen with the
            // title highest.
            logoSpacing += (logoSpacing>>1);

            g_introTitleY = -(2048 + logoSpacing + logoSpacing);

            g_introLogo1Y = -(2048 + logoSpacing);
            g_introLogo2Y = -(2048);
            
            // When a continue hint exists, its button is the text width plus 64 px and sits at the
            // top right. It is bound to key 196616, the same key that confirms in
            // handleConfirmKeyPress.
            if (em_getContinueKeyHint() != -1)
            {
                int width = gfx_stringWidth(3, p_allTexts[em_getContinueKeyHint()]) + 64;
                int btn = eg_addButton(6, 0, p_allTexts[em_getContinueKeyHint()], 480 - width, 0, width, 64);
                eg_setAttribute(btn, 128, false);
                eg_bindKey(btn, 196616, 1);
            }

            sfx_stop(5);
            sfx_stop(4);

            g_previousSoundValue = p_options[0];

            
            // Both branches stop sounds 4 and 5. Sound 5 starts only when p_options[14] is 1.
            if (p_options[14] == 1)
            {
                sfx_stop(4);
                sfx_stop(5);
                p_playSound(5, 200, 0);
            }
            else
            {
                sfx_stop(4);
                sfx_stop(5);
            }
		
            // The cloud and intro drawing do nothing until this marker is set.
            g_introSetupDone= 1234; 
        }

        public void intro_ExitIntro()
        {
            // Only the flag is cleared here. The cloud arrays stay allocated until intro_FreeIntro
            // releases them.
            g_inIntro = false;
        }

        public void intro_FreeIntro()
        {
            g_introCloudX = null;
            g_introCloudY = null;
            g_introCloudTextures = null;
            g_introCloudSpeeds = null;
        }

        /// <summary>
        /// Cloud x is in 32768-per-480-px units and y in 8192-per-800-px units. Each cloud is drawn
        /// before it moves. A cloud that passes -8192 (-120 px) jumps to 40960 (600 px), a quarter
        /// screen past the right edge. Speeds 1, 2, 2 and 3 scale with timedelta.
        /// </summary>
        public void intro_DrawClouds()
        {
            if (g_introSetupDone == 1234)
            {
                int dx,dy;
            int log2UniformScaleFactor = 15;

            for (int i = 0; i < 16; i++)
            {

                dx = (g_introCloudX[i] * 480) >> (log2UniformScaleFactor);
                dy = (g_introCloudY[i] * 800) >> (13);
                gfx_drawImage(g_introCloudTextures[i & 0x03], dx, dy, 3, 0);
                g_introCloudX[i] -= timedelta * g_introCloudSpeeds[i & 3];
                if (g_introCloudX[i] < -((1 << log2UniformScaleFactor) >> 2))
                {

                    g_introCloudX[i] = (1 << log2UniformScaleFactor) + ((1 << log2UniformScaleFactor) >> 2);
                }
            }

            }
           
        }

        /// <summary>
        /// Each frame draws the gradient and the clouds. The title and both logos then fall 2 units
        /// per timedelta, swaying around x 240. The sway takes sinTbl at 3 times the pixel y,
        /// modulo 512, multiplies it by 15 and shifts it right by 14.
        /// </summary>
        public void intro_DrawIntro()
        {
            if (g_introSetupDone == 1234)
            {
                int dx,dy;
            int swayScale = 15;



            horizGradient(0, 0, 480, 800, 29629, 65535, 0x40);


            // clouds
            intro_DrawClouds();


            //TITLE

            dy = ((g_introTitleY) * 800) >> 13;
            dx = (240 + ((sinTbl[abs((dy * 3)) % 512] * (swayScale)) >> 14));
            gfx_drawImage(83, dx, dy, 3, 0);
            g_introTitleY += timedelta * 2;

            // Once the title's pixel y passes 1080, below the 800 px screen, a key press is sent
            // through mrp_keyPressed. It is sent again on every frame while the title stays past
            // that point.
            if (dy > 1080)
            {
                mrp_keyPressed(p_indexTable2[18] - 10);		
            }


            //LOGO 1

            dy = ((g_introLogo1Y) * 800) >> 13;
            dx = (240 + ((sinTbl[abs((dy * 3)) % 512] * (swayScale)) >> 14));
            gfx_drawImage(84, dx, dy, 3, 0);

            g_introLogo1Y += timedelta * 2;


            //LOGO 2

            dy = ((g_introLogo2Y) * 800) >> 13;
            dx = (240 + ((sinTbl[abs((dy * 3)) % 512] * (swayScale)) >> 14));
            gfx_drawImage(85, dx, dy, 3, 0);
            g_introLogo2Y += timedelta * 2;
            
            eg_paint();


            }
            

        }

		      /// <summary>
		      /// Loads the tutorial map and the stage thresholds from file 0, and creates gameData
		      /// and the dial, ball, particle and floating-score pools. It must run before
		      /// game_InitGameData, which fills gameData and reads g_stageThresholds.
		      /// </summary>
		      public void game_AllocGameData()
        {
            g_tutorialMap = p_getFile_int(0, 131 << 2, 61 << 2, null);

            gameData = new GameDataObject();

            dial_DoAllocs();
            ball_DoAllocs();
            particle_DoAllocs();
            floatyscore_DoAllocs();

            g_stageThresholds = p_getFile_int(0, 196 << 3, 20 << 3, null);
           
        }

        /// <summary>
        /// Resets fixed counts of pooled objects: 30 dials, 50 balls, 10 floating scores, and 500
        /// particles. Each particle is marked free by setting its life to 0.
        /// </summary>
        public void game_InitGameObjects()
        {

            for (int i = 0; i < 30; i++)
            {
                dial_Init(i);
            }
            for (int i = 0; i < 50; i++)
            {
                ball_Init(i);
            }
            for (int i = 0; i < 500; i++)
            {
                g_particleArray[i].life = 0;
            }
            for (int i = 0; i < 10; i++)
            {
                floatyscore_Init(i);
            }

        }

        /// <summary>
        /// Resets every per-game value to its starting state, resolves a continued story mode,
        /// picks the drop delay by mode, and then either loads a saved game or enables the start
        /// bonus.
        /// </summary>
        public void game_InitGameData()
        {
            g_columns = 5;
            g_limitedTimedelta = 0;

            g_droplitzStage = 0;
            g_checkForStartBonus = false;
            g_popup_show = false;
            g_highscoreInputScreenMade = false;

            //reset story 
            g_storyOverTimer = 0;
            g_storyOver = false;


			g_restartMusic = false;

            gameData.dropDelay = 0;
            gameData.inDemoMode = isDemo();
            gameData.ballsInPool = 14;
            gameData.ballsShownInPool = 14;
            gameData.ballPoolFrame = 0;
            gameData.skipDraw = true;
            gameData.intro321Time = 1000;
            gameData.pathComplete = false;
            gameData.droppingNewDials = false;
            gameData.gameOverDelay = 0;
            gameData.demoOverDelay = 0;
            gameData.multi = 0;

            gameData.numPathsMadeInRound = 0;
            gameData.fastForward = false;
            gameData.roundScore = 0;
            gameData.score = 0;
            gameData.dropping = 0;
            gameData.bonusBalls = 0;
            gameData.tilesToRemove = 0;
            gameData.areDialsMoving = false;
            gameData.flipTestRoot = false;
            gameData.delayUntilHint = 2000;
            gameData.turnDirection = -1;
            gameData.sessionNumber = 0;
            
            gameData.previousBestScore = highscore_getTopPlayerScore();
            gameData.beatenPreviousScore = false;
            //stats values
            gameData.statPathsMade = 0;
            gameData.statHighestMulti = 0;
            gameData.statDialsDestroyed = 0;
            gameData.statDroplitz = 0;
            gameData.statClears = 0;


            gameData.statPathsMadeInStage = 0;
            //story elements
            gameData.storyDialStage = 0;
			gameData.storyStage = 1;



            gameData.okToTestChainReaction = false;

            gameData.chainReactionsInARow = 0;

            gameData.wantToSaveGame = false;

            gameData.triggerKeyDial = 0;
            gameData.iskeyDialIntroDone = false;

            gameData.testForImpossibleBoard = true;
            gameData.haveCheatNeverEnd = false;
			gameData.haveCheatPathHint = false;
            gameData.haveCheatAutoPlay = false;
            gameData.hintPressed = 0;

            gameData.noSolutionMessage = 0;
            gameData.highscoreBeatenMessage = 0;
            gameData.fullHouseMessage = 0;
            gameData.chainReactionMessage = 0;
            gameData.goodStartMessage = 0;
            gameData.tutorialOverMessage = 0;
            gameData.storyStageMessage = 0;


			gameData.messageBoxText = 0;
            gameData.rippleTimer = 0;
            gameData.messageBoxPosX = (1 << 13);
            gameData.messageBoxPosY = 0;
            gameData.triggerBannerParticles = false;

            gameData.scoreX = 0;
            gameData.scoreY = 0;
            gameData.multiX = 0;
            gameData.multiY = 0;

            g_popup_blendx2 = 0;
           


            g_fpGradientTopR = 0;
            g_fpGradientTopG = 0;
            g_fpGradientTopB = 0;
            g_fpGradientMidR = 0;
            g_fpGradientMidG = 0;
            g_fpGradientMidB = 0;
            g_fpGradientBotR = 0;
            g_fpGradientBotG = 0;
            g_fpGradientBotB = 0;
            
            gameData.timedModeTimer = 1000 * 60;

            // Mode 205 becomes mode 203, starting at the saved stage p_options[4]. The score
            // starts at the threshold of the previous stage. For example, stage 4 gives dial stage
            // 3 and a score of g_stageThresholds[2]. Stage 1 keeps a score of 0 because of the
            // bounds check.
            if (g_gameMode == 205)
            {
                g_gameMode = 203;
                gameData.storyStage = p_options[4];
                gameData.storyDialStage = (sbyte)(gameData.storyStage - 1);
                if (gameData.storyDialStage > 0 && gameData.storyDialStage < g_stageThresholds.Length)
                {
                    gameData.score = g_stageThresholds[gameData.storyDialStage - 1];
                }
                // Single-dropper mode applies only to stages below 5, or below 3 in a demo. Stage
                // 4 is single-dropper in the full game, but not in a demo.
                if (gameData.storyStage >= 5 || (gameData.inDemoMode && gameData.storyStage >= 3))
                {
                    g_inSingleDropperMode = false;
                }
                else
                {
                    g_inSingleDropperMode = true;
                }
                game_OpenContinueStoryScreen();
            }

            // Mode 205 has already become 203 at this point, so it takes the 10000 delay.
            switch (g_gameMode)
            {
                case 209:
                case 210:
                    gameData.dropDelay = 10000;
                    break;
                case 203:
					gameData.dropDelay = 10000;
                    break;
                case 212:
                    gameData.dropDelay = 6000;
                    break;
                case 213:
                    gameData.dropDelay = 6000;
                    break;
                case 207:
                    gameData.dropDelay = 7900;
                    break;

                default:
                    gameData.dropDelay = 8000;
                    break;
            }

            g_displayOffsetX = 0;
            g_displayOffsetY = 0;


            gameData.showEdgeDials = true;


            // Objects are reset and the dials set up before the load below, so a loaded game
            // starts from fresh objects.
            game_InitGameObjects();
            game_SetupAllDials();

            // A continued game loads its saved state, and mode 209 forces single-dropper mode. The
            // flag is then cleared, so the next game starts new unless it is set again.
            if (g_continueGame == true)
            {
                debug_text("===loading"); 
                game_LoadGame();
                switch (g_gameMode)
                {
                    case 209:
                        g_inSingleDropperMode = true;
                        break;
                }


                game_OpenAutoContinueScreen();

                g_continueGame = false;
            }
            else
            {
                g_checkForStartBonus = true;

                debug_text("===not loading"); 
            }

            sfx_stopAll();
            g_gameOverMessageShown = false;
            g_statsHasBeenShown = false;
            g_demooverHasBeenShown = false;
            g_timeOutHasBeenShown = false;
            g_makeLowTimeParticle = false;
        }
    }

}
