/*
 * Draws the board's per-frame HUD and backdrop: the score or stage progress bar, pause button,
 * ball pool (narrow and wide layouts), themed sky with rainbow and drifting clouds, turn and
 * fast-forward/hint buttons, and the character's face. It also maps g_theme to image IDs and
 * colours and loads or unloads the matching graphics group. The dial routines allocate the dial
 * array and weight table, reset and place dials by row and column, pick weighted random types, and
 * draw each dial with rotate and scale transforms. Most routines branch on shared globals
 * (g_gameMode, g_widescreen, g_theme, gameData) and write the positions they draw at back into
 * globals such as g_pauseX, g_poolX, g_rotateX and FastForwardX. dial_DoAllocs has to run before
 * any dial routine, since they all index g_dialArray, dialWeights and g_dialCloseTo.
 */
using System;
using Microsoft.Xna.Framework;

namespace TalteVan {
	public partial class TalteVan {
		/// <summary>
		/// Draws the dial-count box, an extra score box in mode 207, and a progress bar that fills
		/// toward a target percentage by one point per call.
		/// </summary>
		public void board_DrawScore()
		{
			// Mode 213 draws none of the score area.
			if (g_gameMode == 213)
			{
				return;
			}

			/* draw dial count box */
			int WIDTH_DCOUNTBOX = 216;
			int DCOUNTBOX_WIDE_OFFSET = 0;
			int DCOUNTBOX_X = 240;
			int DCOUNTBOX_Y = 28;
			
			// Widescreen narrows the box from 216 to 176 and moves it right. Its left edge goes
			// from 240 to 280 + 16 = 296.
			if (g_widescreen) {
				DCOUNTBOX_WIDE_OFFSET = 16;
				WIDTH_DCOUNTBOX = 176;
				DCOUNTBOX_X = 240 + 40;
				/* WIDESCREEN */
			}
			// The gradient sits 18 px below the box top and is 4 px narrower than the box.
			gfx_paintImageBox(DCOUNTBOX_X + DCOUNTBOX_WIDE_OFFSET, DCOUNTBOX_Y, WIDTH_DCOUNTBOX, 112, 1);
			horizGradient(DCOUNTBOX_X + DCOUNTBOX_WIDE_OFFSET, DCOUNTBOX_Y + 18, WIDTH_DCOUNTBOX - 4, 76, 12982784, 16089600, 16);
			
			if (!g_widescreen)
			{
				// In mode 207 the extra box sits left of the dial-count box (x = 240 - 70 = 170)
				// in the narrow layout. In widescreen it sits below it at y 140 and is 105 wide.
				if (g_gameMode == 207) {
					int WIDTH_SCOREBOX = 70;
					gfx_paintImageBox(DCOUNTBOX_X + DCOUNTBOX_WIDE_OFFSET - WIDTH_SCOREBOX, DCOUNTBOX_Y, WIDTH_SCOREBOX, 56, 1);
					horizGradient(DCOUNTBOX_X + DCOUNTBOX_WIDE_OFFSET - WIDTH_SCOREBOX, DCOUNTBOX_Y + 18, WIDTH_SCOREBOX - 4, 20, 12982784, 16089600, 16);
				}
			}else{
				if (g_gameMode == 207) {
					int WIDTH_SCOREBOX = 105;
					gfx_paintImageBox(DCOUNTBOX_X + DCOUNTBOX_WIDE_OFFSET, 140, WIDTH_SCOREBOX, 56, 1);
					horizGradient(DCOUNTBOX_X + DCOUNTBOX_WIDE_OFFSET, 140 + 18, WIDTH_SCOREBOX - 4, 20, 12982784, 16089600, 16);
				}
			}
			
				
			{/* DRAW THE SCORE AND THINGS !!! */
					
				int SCOREBAR_YOFF = 9;
				// The bar is 30 px narrower than the box: 186 in the narrow layout, 146 in
				// widescreen.
				int SCOREBAR_MAX_WIDTH = WIDTH_DCOUNTBOX - 30;
				
				int scoreTextHeight = gfx_getFontHeight(7);
				
				gameData.scoreX = DCOUNTBOX_X + 15 + DCOUNTBOX_WIDE_OFFSET;
				gameData.scoreY = 84;
				gameData.multiX = DCOUNTBOX_X + 15 + DCOUNTBOX_WIDE_OFFSET;
				gameData.multiY = 89;
				
				// If the score font is taller than scoreY (84), both baselines move down by the
				// same amount so the text top stays at y 1 or lower on screen. For example, a
				// height of 90 gives off = 7, which moves scoreY to 91 and multiY to 96.
				if((gameData.scoreY - scoreTextHeight) <= 0) {
					int off = -(gameData.scoreY - scoreTextHeight) + 1;
					gameData.scoreY += off;
					gameData.multiY += off;
				}
				
				int BAR_H = SCOREBAR_YOFF;
				// The 9 px bar sits directly above the score baseline.
				int BAR_Y = gameData.scoreY - SCOREBAR_YOFF;
				
				gfx_setColor(0xBA0001);
				gfx_fillRect(gameData.scoreX, BAR_Y, SCOREBAR_MAX_WIDTH, BAR_H);
				
				// numPix (9 >> 2 = 2) is an inner margin. maxBarWidth removes it from both sides,
				// so a full fill starting at scoreX + numPix ends numPix short of the frame's
				// right edge.
				int numPix = BAR_H >> 2;
				int currentBarWidth = 0;
				int scorePercentage = 0;
				int maxBarWidth = SCOREBAR_MAX_WIDTH - (numPix << 1);
				
				// Mode 203 measures progress within the current story stage against the stage
				// threshold table rather than against a best score.
				if (g_gameMode == 203) {
					
    			    int thresholds = 0;
    			    int lastThresholds = 0;
    			    int denominator;
    			    // Stage 40 is treated as complete without reading g_stageThresholds.
    			    if (gameData.storyDialStage == 40)
    			    {
			        	scorePercentage = 100;
			        }
			        else
			        {
			            thresholds = g_stageThresholds[gameData.storyDialStage];
			            // For stage 0 the lower bound stays 0, because there is no earlier
			            // threshold.
			            if (gameData.storyDialStage > 0)
			            {
			                lastThresholds = g_stageThresholds[gameData.storyDialStage - 1];
			            }
			            
			            
			            if (gameData.score > thresholds)
			            {
			                scorePercentage = 100;
			            }
			            else
			            {
			                // Progress is the share of the gap between the previous and current
			                // thresholds. With thresholds 600 and 1000 and a score of 800, it is
			                // 200 * 100 / 400 = 50. A zero gap is replaced by 1 so the division
			                // cannot fault.
			                denominator = thresholds - lastThresholds;
    			            if (denominator == 0)
    			            {
        			           denominator = 1;
        			        }
			                scorePercentage = ((gameData.score - lastThresholds) * 100) / denominator ;
			                if (scorePercentage > 100)
			                {
			                    scorePercentage = 100;
			                }
			            }
			        }
			   
				} else {
					/* if total score is HIGHER than the previous best score then just draw 100% */
					if(gameData.score > gameData.previousBestScore) {
					 	scorePercentage = 100;
					}else if(gameData.previousBestScore == 0) {
					 	scorePercentage = 100;
					}else {
						// For example, a score of 300 against a best of 1200 gives 25.
						scorePercentage = (((gameData.score) * 100) / gameData.previousBestScore);
						if (scorePercentage > 100) {
							scorePercentage = 100;
						}
					}
				}
				// g_highscoreBarPercentage is the displayed value. It climbs by at most one point
				// per call toward scorePercentage, and only while outside the tutorial. This
				// method never lowers it.
				if (scorePercentage > g_highscoreBarPercentage && !(g_inTutorial)) {
				    g_highscoreBarPercentage++;
				}
                // For example, with maxBarWidth 182 and 50 % displayed, the fill is 91 px wide.
                currentBarWidth = (maxBarWidth * g_highscoreBarPercentage) / 100;
				gfx_setColor(0xFF9900);
				gfx_fillRect(gameData.scoreX + (numPix),
								BAR_Y + (numPix), 
								currentBarWidth, 
								BAR_H - (numPix * 2));
						
				// A circle BAR_H across is drawn at the fill's leading edge to mark the current
				// progress.
				gfx_setColor(0xFEFFFF);
				gfx_fillArc(gameData.scoreX + (numPix) + currentBarWidth, 
							BAR_Y, 
							BAR_H, BAR_H, 0, 360);
			}
		}
		
	    /// <summary>
	    /// Draws the pause button and records where it was drawn in g_pauseX and g_pauseY.
	    /// </summary>
	    public void board_DrawPause()
	    {
	        int PAUSE_X = 464;
	        int PAUSE_Y = 147;
	        // Only mode 213 moves the button vertically: to y 270 in widescreen or y 78 in the
	        // narrow layout.
	        if (g_gameMode == 213)
	        {
		        if (g_widescreen)
		        {
			        PAUSE_Y = 270;
		        }else{
			        PAUSE_Y = 78;
		        }
	        }
	        
	        g_pauseX = PAUSE_X;
	        g_pauseY = PAUSE_Y;
				
	        // The widescreen x of 480 is applied after the copy, so PAUSE_X takes effect only in
	        // the narrow layout.
	        if (g_widescreen)
	        {
		        g_pauseX = 480;
	        }
	        
	        gfx_drawImage(49, g_pauseX, g_pauseY, 40, 0);
	    }
	        
        /// <summary>
        /// Draws the narrow-layout ball pool. Balls are placed alternately right and left of
        /// BALL_X, and a ball slides in or out before the shown count changes.
        /// </summary>
        public void board_DrawBallPool()
        {
            if (g_gameMode == 213)
            {
                return;
            }
            int BALL_X = 240;
            int BALL_Y = 154;
            
            // With BALL_Y at 154 this test is false (183 <= 272), so the row stays at y 154.
            if ((BALL_Y + 29) > 272)
            {
               BALL_Y = 243;
            }

            // ballPoolFrame is a slide offset in 13-bit fixed point, ranging from 0 to 29 << 13
            // (one 29 px ball width). At 512 per timedelta unit, a full slide takes 237568 / 512 =
            // 464 units. Only when the slide completes does ballsShownInPool step toward
            // ballsInPool.
            if (gameData.ballsShownInPool > gameData.ballsInPool)
            {
                gameData.ballPoolFrame -= timedelta * 512;
                if (gameData.ballPoolFrame <= 0)
                {
                    // After a removal completes, the frame is reset to full width so the remaining
                    // balls sit at their rest positions.
                    gameData.ballPoolFrame = 29 << 13;
                    gameData.ballsShownInPool--;
                }
            }
            else if (gameData.ballsShownInPool < gameData.ballsInPool)
            {
                gameData.ballPoolFrame += timedelta * 512;
                if (gameData.ballPoolFrame >= (29 << 13))
                {
                    gameData.ballPoolFrame = 29 << 13;
                    gameData.ballsShownInPool++;
                }
            }
            

            g_poolX = BALL_X;
            g_poolY = BALL_Y;
            
            // g_poolTapped counts down by timedelta. While it stays positive, the balls bounce and
            // switch images.
            if (g_poolTapped > 0)
            {
                g_poolTapped -= timedelta;
            }
            // The starting offset centres the row. An even count starts at 0 and then goes 0, -29,
            // 29, -58, 58 and so on. An odd count starts at -15 and goes -15, 15, -44, 44. Each
            // new ball lands one ball width further out on alternating sides.
            int offsetIndent = 0;
            if ((gameData.ballsShownInPool & 1) == 0) {
                offsetIndent = 0;
            } else {
                offsetIndent = -15;
            }

            for (int i = 0; i < gameData.ballsShownInPool; i++) {
                BALL_Y = g_poolY;
                
                if (gameData.storyStageMessage > 0)
                {
                    // The bob height comes from the sine table with a phase step of 50 per ball.
                    // It is scaled by storyStageMessage * 7 / 4000.
                    BALL_Y -= (abs(sinTbl[(i * 50 + smoothtime)% 512]) >> 13) * gameData.storyStageMessage * 7 / 4000;
                }
                
                int offset = BALL_X + offsetIndent - 14;
                // Balls on the right shift right by half the slide offset. Balls on the left shift
                // left by the same amount, plus 29 to sit beside the centre.
                if (offsetIndent >= 0) {
                    offset += gameData.ballPoolFrame >> 13 >> 1;
                } else {
                    offset -= gameData.ballPoolFrame >> 13 >> 1;
                    offset += 29;
                }
                
                // While a ball is being removed, ball 0 is left undrawn.
                if (i != 0 || gameData.ballsShownInPool <= gameData.ballsInPool)
                {
                    if (g_poolTapped > 0)
                    {
                        BALL_Y = g_poolY;
                        BALL_Y -= (abs(sinTbl[(i * 50 + smoothtime)% 512]) >> 13) * g_poolTapped * 7 / 1000;
                        // >> binds tighter than &, so this tests i against g_poolTapped >> 8.
                        // Those bits, and the bits of g_poolTapped >> 6 for even balls, decide
                        // which image each bouncing ball gets as the tap timer runs down.
                        if(( i & g_poolTapped >> 8) != 0)
                        {
                            gfx_drawImage(38, offset, BALL_Y, 20, 0);
                        }else if(( i & g_poolTapped >> 6) != 0 && ( i & 1) == 0)
                        {
                            gfx_drawImage(39, offset, BALL_Y, 20, 0);
                        }else{
                            gfx_drawImage(39, offset, BALL_Y, 20, 4);
                        }
                    }
                    else
                    {
                        BALL_Y = g_poolY;
                        if (gameData.storyStageMessage > 0)
                        {
                            BALL_Y -= (abs(sinTbl[(i * 50 + smoothtime)% 512]) >> 13) * gameData.storyStageMessage * 7 / 4000;
                        }
                        
                        gfx_drawImage(36, offset, BALL_Y, 20, 0);
                    }
                }

                if (i < gameData.ballsShownInPool) {
                    if (offsetIndent >= 0) {
                        offsetIndent = -(offsetIndent + 29);
                    } else {
                        offsetIndent = -offsetIndent;
                    }
                }
            }
        }
        /// <summary>
        /// Widescreen ball pool. It has 14 fixed slots, 29 px apart, filled from the last slot
        /// backward. The shown count steps by one per call with no slide, and a removed ball bursts
        /// into particles.
        /// </summary>
        public void board_DrawBallPoolWide()
        {
            if (g_gameMode == 213)
            {
                return;
            }
            int BALL_X = 279;
            int BALL_Y = 600;
            bool ballRemoved = false;
            int phyX = 0;
            int phyY = 0;

            // Only one ball is added or removed per call, so a large change in ballsInPool shows
            // up over several frames.
            if (gameData.ballsShownInPool > gameData.ballsInPool)
            {
                gameData.ballsShownInPool--;
                ballRemoved = true;
            }
            else if (gameData.ballsShownInPool < gameData.ballsInPool)
            {
                gameData.ballsShownInPool++;
            }

            g_poolX = BALL_X;
            g_poolY = BALL_Y;
            
            if (g_poolTapped > 0)
            {
                g_poolTapped -= timedelta;
            }
            
            for (int i = 0; i < 14; i++) {
                // Slot i holds a ball when i >= 14 - ballsShownInPool. With 5 balls shown, slots 9
                // to 13 are drawn.
                if (i >= (14 - gameData.ballsShownInPool))
                {
                    if (g_poolTapped > 0)
                    {
                      
                        BALL_Y = g_poolY;
                        BALL_Y -= (abs(sinTbl[(i * 50 + smoothtime)% 512]) >> 13) * g_poolTapped * 7 / 1000;
                        if(( i & g_poolTapped >> 8) != 0)
                        {
                            gfx_drawImage(38, BALL_X, BALL_Y, 20, 0);
                        }else if(( i & g_poolTapped >> 6) != 0 && ( i & 1) == 0)
                        {
                            gfx_drawImage(39, BALL_X, BALL_Y, 20, 0);
                        }else{
                            gfx_drawImage(39, BALL_X, BALL_Y, 20, 4);
                        }
                    }
                    else
                    {
                        BALL_Y = g_poolY;
                        if (gameData.storyStageMessage > 0)
                        {
                            BALL_Y -= (abs(sinTbl[(i * 50 + smoothtime)% 512]) >> 13) * gameData.storyStageMessage * 7 / 4000;
                        }
                        
                        gfx_drawImage(36, BALL_X, BALL_Y, 20, 0);
                    }
                }

                // phyX and phyY track slot 0 and then every empty slot, so they end on the last
                // empty slot. After a removal, that is the slot the removed ball was in. The pixel
                // centre is converted to a 13-bit fraction of the 480 by 800 layout.
                if (i == 0 || i < (14 - gameData.ballsShownInPool))
                {
                    phyX = ((BALL_X + 14) << 13) / 480;
                    phyY = ((g_poolY + 14) << 13) / 800;
                }
                
                BALL_X += 29;
                
                // In widescreen, seven slots make a row. After slot 6 the next row starts 29 px
                // lower, which leaves g_poolY at 629 when the loop ends.
                if(g_widescreen && i == 6)
                {
                    BALL_X = 279;
                    g_poolY += 29;
                }
            }
            
            if (ballRemoved)
            {
                // Seven passes each start one type-7 particle at the removed ball's position, in
                // the first of the 500 slots whose life is 0 or less. A pass that finds no such
                // slot starts nothing.
                for (int j = 0; j < 7; j++)
                {
                    for (int p = 0; p < 500; p++)
                    {
                        if (g_particleArray[p].life <= 0)
                        {
                            particle_Start(p, 7, phyX, phyY);
                            break;
                        }
                    }
                }
            }
        }	        
        /// <summary>
        /// Each themed getter maps g_theme to an image ID, and 0, -1 and any unknown value fall to
        /// the default. Themes 3, 1, 5, 4 and 2 use blocks of eight IDs starting at 1132, 1140,
        /// 1148, 1156 and 1164. Within a block the order is border, half border, top edge, rainbow,
        /// grass, cloud3, cloud2, cloud1. Theme 0 uses 1124 to 1131 in a different order.
        /// </summary>
        public int board_GetThemedBorder()
	    {
	        switch (g_theme)
	        {
		        case 3:
		    	    return 1132;
		        case 1:
		    	    return 1140;
		        case 5:
		    	    return 1148;
		        case 4:
		    	    return 1156;
		        case 2:
		    	    return 1164;
		        case 0:
		        default:
		    	    return 1124;
		    }
	    }

	    public int board_GetThemedHalfBorder()
	    {
	        switch (g_theme)
	        {
		        case 3:
		    	    return 1133;
		        case 1:
		    	    return 1141;
		        case 5:
		    	    return 1149;
		        case 4:
		    	    return 1157;
		        case 2:
		    	    return 1165;
		        case 0:
		        default:
		    	    // The theme-0 half border, 1125, follows its border, 1124, as in the other
		    	    // blocks.
		    	    return 1125;
	        }
	    }

	    public int board_GetThemedGrass()
	    {
	        switch (g_theme)
	        {
		        case 3:
		    	    return 1136;
		        case 1:
		    	    return 1144;
		        case 5:
		    	    return 1152;
		        case 4:
		    	    return 1160;
		        case 2:
		    	    return 1168;
		        case 0:
		        default:
		    	    // Theme 0 puts grass last in its block (1131), unlike the other themes, which
		    	    // put it at block start + 4.
		    	    return 1131;
		    }
	    }
	    public int board_GetThemedRainbow()
	    {
	        switch (g_theme)
	        {
		        case 3:
		    	    return 1135;
		        case 1:
		    	    return 1143;
		        case 5:
		    	    return 1151;
		        case 4:
		    	    return 1159;
		        case 2:
		    	    return 1167;
		        case 0:
		        default:
		    	    // Theme 0's rainbow, 1127, is the ID board_DrawSky special-cases for its fixed
		    	    // placement.
		    	    return 1127;
		    }
	    }

	    public int board_GetThemedTopEdge()
	    {
	        switch (g_theme)
	        {
		        case 3:
		    	    return 1134;
		        case 1:
		    	    return 1142;
		        case 5:
		    	    return 1150;
		        case 4:
		    	    return 1158;
		        case 2:
		    	    return 1166;
		        case 0:
		        default:
		    	    // Theme 0's top edge, 1126, follows its half border.
		    	    return 1126;
		    }
	    }
	    public int board_GetThemedCloud3()
	    {
	        switch (g_theme)
	        {
		        case 3:
		    	    return 1137;
		        case 1:
		    	    return 1145;
		        case 5:
		    	    return 1153;
		        case 4:
		    	    return 1161;
		        case 2:
		    	    return 1169;
		        case 0:
		        default:
		    	    // Theme 0 orders its clouds in reverse, so cloud3 is 1130, cloud2 is 1129 and
		    	    // cloud1 is 1128.
		    	    return 1130;
		    }
	    }

	    public int board_GetThemedCloud2()
	    {
	        switch (g_theme)
	        {
		        case 3:
		    	    return 1138;
		        case 1:
		    	    return 1146;
		        case 5:
		    	    return 1154;
		        case 4:
		    	    return 1162;
		        case 2:
		    	    return 1170;
		        case 0:
		        default:
		    	    return 1129;
		    }
	    }
	    public int board_GetThemedCloud1()
	    {
	        switch (g_theme)
	        {
		        case 3:
		    	    return 1139;
		        case 1:
		    	    return 1147;
		        case 5:
		    	    return 1155;
		        case 4:
		    	    return 1163;
		        case 2:
		    	    return 1171;
		        case 0:
		        default:
		    	    return 1128;
		    }
	    }
	    /// <summary>
	    /// Themes 5 and 0 return the same colour value, and unknown themes get theme 0's.
	    /// </summary>
	    public int board_GetThemedColour()
	    {
	        switch (g_theme)
	        {
		        case 3:
		    		return 16576033;
		        case 1:
		    		return 29116;
		        case 5:
		    		return 43776;
		        case 4:
		    		return 37445;
		        case 2:
		    		return 6305811;
		        case 0:
		        default:
		    		return 43776;
		    }
	    }
	    /// <summary>
	    /// Every theme except 0 and unknown values shares one bright colour.
	    /// </summary>
	    public int board_GetThemedBrightColour()
	    {
	        switch (g_theme)
	        {
		        case 1:
		        case 4:
		        case 2:
		        case 3:
		        case 5:
		    	    return 16777215;
		        case 0:
		        default:
		    	    return 65280;
		    }
	    }
	    /// <summary>
	    /// Themes 3 and 5 share the same dull colour.
	    /// </summary>
	    public int board_GetThemedDullColour()
	    {
	        switch (g_theme)
	        {
		        case 3:
		    	    return 16777215;
		        case 1:
		    	    return 46005;
		        case 5:
		    	    return 16777215;
		        case 4:
		    	    return 4043850;
		        case 2:
		    	    return 43776;
		        case 0:
		        default:
		    	    return 54528;
		    }
	    }
	    /// <summary>
	    /// Themes 2, 3 and 5 share the sky-top colour.
	    /// </summary>
	    public int board_GetThemedSkyTopColour()
	    {
	        switch (g_theme)
	        {
		        case 1:
		    	    return 255;
		        case 4:
		    	    return 2301728;
		        case 2:
		        case 3:
		        case 5:
		    	    return 65535;
		        case 0:
		        default:
		    	    return 29629;
		    }
	    }
	    /// <summary>
	    /// Themes 1, 2, 3 and 5 share the sky-bottom colour, and theme 4 returns theme 1's theme
	    /// colour value.
	    /// </summary>
	    public int board_GetThemedSkyBotColour()
	    {
	        switch (g_theme)
	        {
		        case 1:
		    	    return 65535;
		        case 4:
		    	    return 29116;
		        case 2:
		        case 3:
		        case 5:
		    	    return 65535;
		        case 0:
		        default:
		    	    return 60652;
		    }
	    }

	    /// <summary>
	    /// Switching to the theme already active does nothing, so repeated calls don't reload
	    /// graphics.
	    /// </summary>
	    public void board_SetTheme(int theme)
	    {
	        if (theme == g_theme)
	        {
		        return;
	        }
	        
	        debug_text("\n\n\n\n--entering set theme with current theme " + g_theme + " and new theme " + theme);
	        debug_text("\n\n\n\n");
	        
	        // The unload must come first, because it sets g_theme to -1. The new value is assigned
	        // afterwards.
	        board_unloadCurrentTheme();
	        g_theme = theme;
	        // The mapping from theme to graphics group is 0 to 3, 3 to 4, 1 to 5, 5 to 6, 4 to 7
	        // and 2 to 8. An unknown theme value is kept in g_theme but loads group 3.
	        switch (g_theme)
	        {
		        
		        case 3:
    			    debug_text("--attempting to load DES theme group " + theme);
        	        gfx_loadGroup(4);
		    	    break;
		        case 1:
    			    debug_text("--attempting to load ICE theme group " + theme);
        	        gfx_loadGroup(5);
		    	    break;
		        case 5:
    			    debug_text("--attempting to load RET theme group " + theme);
        	        gfx_loadGroup(6);
		    	    break;
		        case 4:
    			    debug_text("--attempting to load UFO theme group " + theme);
        	        gfx_loadGroup(7);
		    	    break;
		        case 2:
    			    debug_text("--attempting to load WOR theme group " + theme);
        	        gfx_loadGroup(8);
		    	    break;
		        case 0:
		        default:
    			    debug_text("--attempting to load NOR theme group " + theme);
        	        gfx_loadGroup(3);
		    	    break;
		    }
	    	debug_text("done");
	    }
	   
	    /// <summary>
	    /// -1 marks that no theme is loaded. Otherwise all six theme groups are unloaded, whichever
	    /// one was loaded.
	    /// </summary>
	    public void board_unloadCurrentTheme()
	    {
	        if (g_theme == -1)
	        {
		        return;
	        }
	        gfx_unloadGroup(4);
            gfx_unloadGroup(5);
            gfx_unloadGroup(6);
            gfx_unloadGroup(7);
            gfx_unloadGroup(8);
            gfx_unloadGroup(3);
	        g_theme = -1;
	    }
	    
	    /// <summary>
	    /// Draws the themed rainbow or tiled backdrop, then the four clouds, which it also moves.
	    /// Themes 5 and 2 draw their rainbow after the clouds so it appears on top.
	    /// </summary>
	    public void board_DrawSky() {
	        int imageY = 57;
	        // imageX is a 13-bit fraction of the 480 px width. The default 6042 draws at 6042 *
	        // 480 >> 13 = 354 px, and the widescreen 8000 draws at 468 px.
	        int imageX = 6042;
	        
	        
	        int rainbowImage = board_GetThemedRainbow();
	        
	        if (g_widescreen)
	        {
		        imageX = 8000;
	            
	            // In widescreen the rainbow's y depends on the theme. Theme 0 (1127) goes to 157,
	            // theme 1 (1143) to 457, and every other rainbow sits on the bottom of the 800 px
	            // height.
	            if (rainbowImage == 1127)
	            {
	                imageY += 100;
	            }
	            else if (rainbowImage == 1143)
	            {
	                imageY += 400;
	            }
	            else
	            {
	                imageY = 800 - gfx_getImageHeight(rainbowImage);
	            }
	            if (rainbowImage == 1167)
	            {
	                // 579 px is converted to the fraction form (579 << 13) / 480 = 9881, which
	                // draws back at about 578 px.
	                imageX = 579;
	                imageX = ((imageX << 13) / 480);
	            }
	        }
	        else
	        {
	            // In the narrow layout, theme 2's rainbow has a fixed spot. Theme 0 keeps y 57,
	            // and the rest sit on the 272 px bottom edge.
	            if (rainbowImage == 1167)
	            {
					imageX = 439;
					imageX = ((imageX << 13) / 480);
					imageY = 117;
	            }
	            else if (rainbowImage != 1127)
	            {
	                imageY = 272 - gfx_getImageHeight(rainbowImage);
	                
	            }
	        }
	        int x = 0;
	        int y = 0;
    		int screenHeight;
	        // Theme 4's image (1159) is tiled rather than placed. Columns are at x 0 and 466, and
	        // each row is 116 px below the last. That gives 3 rows (0, 116, 232) for 272 and 7
	        // rows for 800.
	        if (rainbowImage == 1159)
	        {

				screenHeight = 800;
				if (!g_widescreen) screenHeight = 272;

		        imageX = 0;
		        imageY = 0;

		        while (true) {

			        gfx_drawImage(rainbowImage, imageX, imageY, 20, 0);

			        imageX += 466;
			        if (imageX >= 480)
			        {
				        imageX = 0;

				        imageY += 116;
				        if (imageY >= screenHeight)
				        {
					        break;
				        }
			        }
		        }
	        }
	        else if (g_theme == 5 || g_theme == 2)
	        {
				x = imageX;
				y = imageY;
	        }
	        else
	        {
				gfx_drawImage(rainbowImage, imageX * 480 >> 13, imageY, 24, 0);
	        }
	        // The cloud slots are refilled only when slot 3 no longer matches the theme's cloud3,
	        // that is, after a theme change. Slots 1 and 2 both use cloud2.
	        if (g_cloudTextures[3] != board_GetThemedCloud3())
	        {
	            g_cloudTextures[0] = board_GetThemedCloud1();
	            g_cloudTextures[1] = board_GetThemedCloud2();
	            g_cloudTextures[2] = board_GetThemedCloud2();
	            g_cloudTextures[3] = board_GetThemedCloud3();
	        }
	        
	        int i;
	        // g_cloudX uses 1 << 15 per screen width, so spacing (1 << 13) is a quarter of the
	        // width.
	        int spacing = 1 << 13;
	        for (i = 0; i < 4; i++)
	        {
	            imageX = g_cloudX[i];
				// For example, a g_cloudX of 16384 draws at 16384 * 480 >> 15 = 240 px.
				imageX = imageX * 480 >> 15;
	            
	            if (g_widescreen)
	            {
	                // Images 1145 and 1137 ignore g_cloudY and are centred half their height above
	                // the bottom edge. Other clouds take y from g_cloudY, in the range 0 to 255.
	                // In widescreen that maps to 0 to 796. In the narrow layout it maps to 200 to
	                // 224.
	                if (g_cloudTextures[i] == 1145 ||
	                    g_cloudTextures[i] == 1137)
	                {
	                    imageY = 800 - (gfx_getImageHeight(g_cloudTextures[i]) >> 1);
	                }
	                else
	                {
		                imageY = ((g_cloudY[i] * 800) >> 8);
	                }	                    
	            }
	            else
	            {
		            if (g_cloudTextures[i] == 1145 ||
						g_cloudTextures[i] == 1137)
		            {
						imageY = 272 - (gfx_getImageHeight(g_cloudTextures[i]) >> 1);
		            }
		            else
		            {
		                imageY = 200;
	                    imageY += (g_cloudY[i] * 800) >> 13;
		            }
	            }
	            
	            // Image 1137 is rotated about its own position by an angle that follows
	            // smoothtime, kept within 360 << 16. The transform is reset right after the draw
	            // so it does not affect later draws.
	            if (g_cloudTextures[i] == 1137) {
					egfx_rotateAbout((-smoothtime * 10) % (360 << 16), imageX, imageY);
	            }
                gfx_drawImage(g_cloudTextures[i], imageX, imageY, 3, 0);

	            if (g_cloudTextures[i] == 1137) {
					egfx_reset();
	            }
	            // Clouds stop moving only when a popup is shown during the tutorial.
	            if (!g_popup_show || !g_inTutorial)
	            {
	                g_cloudX[i] -= timedelta * g_cloudSpeeds[i];
				
		            // Once a cloud passes four spacings left of the origin (-480 px), it reappears
		            // five spacings right (600 px) at a new random height.
		            if (g_cloudX[i] < -(spacing << 2))
		            {
			            g_cloudX[i] = (spacing << 2) + spacing;
			            g_cloudY[i] = rand() & 255;
		            }
	            }
	        }

			if (g_theme == 5 || g_theme == 2)
			{
		        /* THIS TIME DRAW THE RAINBOW OVER THE CLOUDS */
				gfx_drawImage(rainbowImage, x * 480 >> 13, y, 24, 0);
			}
	        
	    }
	    
        
	    /// <summary>
	    /// Draws the turn-direction button and the fast-forward/hint button, storing their
	    /// positions in g_rotateX/Y and FastForwardX/Y. The first time the hint button appears, it
	    /// opens the hint info screen.
	    /// </summary>
	    public void board_DrawDirectionFF()
	    {
	        int rotateImageID = 47;
	        
	    	// Image 48 is used when turnDirection is 1, and 47 otherwise.
	    	if(gameData.turnDirection == 1)
	    	{
		    	rotateImageID = 48;
	    	}
	    	
	    	int BORDER_HEIGHT = 272;
			if (g_widescreen) {
				g_rotateX = 280 + 174;
				g_rotateY = 3;
				if (g_rotateY < 0) {
					g_rotateY = 0;
				}
			}else{
				g_rotateX = 427;
				g_rotateY = (BORDER_HEIGHT - 15);
			}
			gfx_drawImage(rotateImageID, g_rotateX, g_rotateY, 17, 0);
			
	    	/* FF AND HINT STUFF */
	    	int image = 44;
	    	
	    	// Fast-forward (43) takes priority. Next, once any path is made outside the tutorial,
	    	// image 42 is shown. Otherwise image 44 is shown.
	    	if(gameData.fastForward)
	    	{
				image = 43;
	    	}else if(gameData.numPathsMadeInRound > 0 && !g_inTutorial) {
		    	
				image = 42;
			}
			
	    	// The idle image turns into the hint button (45, or 46 while a hint is pressed) only
	    	// when nothing is dropping, the mode is not 210 and single-dropper mode is off.
	    	if(image == 44 && gameData.dropping <= 0 && g_gameMode != 210 && !(g_inSingleDropperMode))
	    	{
				if(gameData.hintPressed > 0)
				{
					image = 46;
				}else{
					image = 45;
				}
				
				/* DRAW THE HINT POP UP HELP SCREEN */
				if(p_options[5] == 0 && !g_popup_show)
				{
					game_OpenHintInfoScreen();
					p_options[5] = 1;
					cyrerio_saveOptions();
				}
			}
			if (g_widescreen) {
				FastForwardX = 26;
				FastForwardY = 3;
				if (FastForwardY < 0) {
					FastForwardY = 0;
				}
			}else{
				FastForwardX = 53;
	        	FastForwardY = (BORDER_HEIGHT - 15);
			}
	        
	        gfx_drawImage(image, FastForwardX, FastForwardY, 17, 0);
	        
	        gfx_setColorExt(-1, 18);
	    }

	    /// <summary>
	    /// Picks the character's expression from round progress, requests a sound when the
	    /// expression changes, then draws the head, mouth, eyes and pupils with blink timing.
	    /// </summary>
	    public void board_DrawCharacter()
	    {
	        /* Make a different character expression depending on game stats. */
	        int characterExpressionIndex = 1; //default
	        // The priority order is full-house message (4), more than three paths (3), then any
	        // path (2). g_playCharacterSound is set only on the frame the index differs from
	        // g_lastCharacterIndex, so each change requests one sound.
	        if(gameData.fullHouseMessage > 0) {
				characterExpressionIndex = 4;
				if(g_lastCharacterIndex != characterExpressionIndex)
				{
					g_playCharacterSound = 20;
				}
	        }else if(gameData.numPathsMadeInRound > 3) {
				characterExpressionIndex = 3;
				if(g_lastCharacterIndex != characterExpressionIndex)
				{
					g_playCharacterSound = 19;
				}
	        }else if(gameData.numPathsMadeInRound > 0){
				characterExpressionIndex = 2;
				if(g_lastCharacterIndex != characterExpressionIndex)
				{
					g_playCharacterSound = 18;
				}
	        }
	        
	        /* Save the new expression for next time. */
	        g_lastCharacterIndex = characterExpressionIndex;
	        
	        /* Draw facial expression. */
	        gfx_drawImage(28, g_characterPosX, g_characterPosY, 3, 0);
	        
	        sbyte eyeState = 1;
			sbyte pupilStyle = 3;
			
	        // During a story stage message, the expression setters are called and the pupils
	        // switch to style 4.
	        if (gameData.storyStageMessage > 0)
	        {
		        board_SetExpressionEyes(5);
		        board_SetExpressionCharacter(1);
		        board_SetExpressionMouth(2);
		        pupilStyle = 4;
	        }
	        
	        // While g_blinkTimer is below 150 the eyes are closed, unless eye behaviour 3 is
	        // active. g_doubleBlink is re-rolled on each such frame, and the roll from the last
	        // closed frame decides whether the eyes close again between 250 and 400.
	        if (g_blinkTimer < 150 && g_eyeBehaviour != 3)
	        {
		        eyeState = 2;
		        pupilStyle = 0;
		        if ((rand() & 1) == 0)
		        {
			        g_doubleBlink = true;
		        }
		        else
		        {
			        g_doubleBlink = false;
		        }
	        }
	        
	        if (g_doubleBlink && g_blinkTimer > 250 && g_blinkTimer < 400)
	        {
		        eyeState = 2;
		        pupilStyle = 0;
	        }
	        
	        // The mouth depends on g_mouthBehaviour, and other values draw no mouth. g_deadShift
	        // >> 13 moves the mouth up, while the same amount moves the eyes down.
	        switch(g_mouthBehaviour)
	        {
		        case 1:
		    	    gfx_drawImage(31, g_characterPosX, g_characterPosY + g_characterYOffSmall - (g_deadShift >> 13), 17, 0);
		    	    break;
		        case 2:
		    	    gfx_drawImage(995, g_characterPosX, g_characterPosY - (g_deadShift >> 13), 17, 0);
					gfx_drawImage(997, g_characterPosX, g_characterPosY - (g_deadShift >> 13), 3, 0);
					break;
		        case 3:
		    	    gfx_drawImage(996, g_characterPosX, g_characterPosY - (g_deadShift >> 13), 17, 0);
		    	    break;
	        }
	        
	        // Open eyes use image 29, and eye behaviour 3 swaps in 993. Closed eyes always use
	        // 993. The left eye is drawn 25 px left of centre and the right eye 25 px right, with
	        // flag 4.
	        if (eyeState == 1)
	        {
				if (g_eyeBehaviour == 3)
				{
					gfx_drawImage(993, g_characterPosX - 25, (g_deadShift >> 13) + g_characterPosY - 25, 3, 0);
				}
				else
				{
					gfx_drawImage(29, g_characterPosX - 25, (g_deadShift >> 13) + g_characterPosY - 25, 3, 0);
				}
				
				if (g_eyeBehaviour == 3)
				{
					gfx_drawImage(993, g_characterPosX + 25, (g_deadShift >> 13) + g_characterPosY - 25, 3, 4);
				}
				else
				{
					gfx_drawImage(29, g_characterPosX + 25, (g_deadShift >> 13) + g_characterPosY - 25, 3, 4);
				}
	        }
	        else
	        {
				gfx_drawImage(993, g_characterPosX - 25, (g_deadShift >> 13) + g_characterPosY - 25, 3, 0);
				gfx_drawImage(993, g_characterPosX + 25, (g_deadShift >> 13) + g_characterPosY - 25, 3, 4);
	        }
	        // Pupils are offset from each eye by g_eye1X/Y and g_eye2X/Y, shifted down by 13 bits
	        // into pixels. A style of 0, set while blinking, draws no pupils.
	        if (pupilStyle == 3)
	        {
				if (g_eyeBehaviour != 3)
				{
					gfx_drawImage(30, g_characterPosX - 25 + (g_eye1X >> 13), (g_deadShift >> 13) + g_characterPosY - 25 + (g_eye1Y >> 13), 3, 0);
				}
				if (g_eyeBehaviour != 3)
				{
					gfx_drawImage(30, g_characterPosX + 25 + (g_eye2X >> 13), (g_deadShift >> 13) + g_characterPosY - 25 + (g_eye2Y >> 13), 3, 0);
				}
	        }
	        else if (pupilStyle == 4)
	        {
		        if (g_eyeBehaviour != 3)
		        {
			        gfx_drawImage(994, g_characterPosX - 25 + (g_eye1X >> 13), (g_deadShift >> 13) + g_characterPosY - 25 + (g_eye1Y >> 13), 3, 0);
		        }
		        gfx_drawImage(994, g_characterPosX + 25 + (g_eye2X >> 13), (g_deadShift >> 13) + g_characterPosY - 25 + (g_eye2Y >> 13), 3, 0);
	        }
	    }

	    /// <summary>
	    /// Fixed dial footprint: 84 wide by 101 tall.
	    /// </summary>
	    public int dro_getDialSizeX()
	    {
	        return 84;
	    }

	    public int dro_getDialSizeY()
	    {
	        return 101;
	    }
    	
        /// <summary>
        /// Tutorial chain dials take their type and direction from g_tutorialChainMap. Each column
        /// has 20 (type, direction) pairs, 40 ints in all, so column 2, entry 0 is at indexes 80
        /// and 81. The first entry whose type is not -1 is applied and then marked -1, so repeated
        /// calls for a column use its entries in order. A column with no entries left leaves the
        /// dial unchanged.
        /// </summary>
        public void dial_AdjustForChainTutorial(int dialID, int column)
        {
	        int i;
	        // After tutorial stage 36, tutorial dial overrides stop applying.
	        if (g_tutorialStage > 36)
	        {
		        return;
	        }
	        for (i = 0; i < 20; i++)
	        {
		        int type = g_tutorialChainMap[column*20*2+i*2+0];
		        if (type != -1)
		        {
			        int direction = g_tutorialChainMap[column*20*2+i*2+1];
			        g_dialArray[dialID].type      = (sbyte)type;
			        g_dialArray[dialID].direction = direction;
			        // Rotation uses 1024 units per direction step, so direction 2 rests at
			        // rotation 2048.
			        g_dialArray[dialID].rotation  = g_dialArray[dialID].direction << 10;
			        g_tutorialChainMap[column*20*2+i*2+0] = -1;
			        return;
		        }
	        }
        }
        /// <summary>
        /// Forces a dial's type, direction and tutorial highlight, and sets its rotation to the
        /// rest angle for that direction.
        /// </summary>
        public void dial_AdjustForTutorial(int dialID, sbyte type, int direction, bool highlight)
        {
	        if( g_tutorialStage > 36)
	        {
		        return;
	        }
	        g_dialArray[dialID].type      = type;
	        g_dialArray[dialID].direction = direction;
	        g_dialArray[dialID].highlightForTutorial = highlight;
	        g_dialArray[dialID].rotation  = g_dialArray[dialID].direction << 10;
        }
        /// <summary>
        /// Releases the dial arrays and tables. g_dialArray must be allocated, because its Length
        /// is read before it is cleared. dial_DoAllocs rebuilds everything.
        /// </summary>
        public void dial_DestroyDials()
        {
	        for (int i = 0; i < g_dialArray.Length; i++) {
		        g_dialArray[i]= null;
	        }
	        g_dialArray 	= null;
	        dialWeights 	= null;
	        g_dialCloseTo	= null;
	        g_dialPaths 	= null;
	        dialDescription  = null;
        }
        public void dial_DoAllocs()
        {
	        int i;
	        // There are 30 dials. g_dialCloseTo and g_dialPaths hold 6 entries per dial (30 * 6 =
	        // 180), all starting at -1 for none. dial_Setup reads entry dialID * 6 + 0 as the dial
	        // above.
	        g_dialArray = new DialObject[30];
	        for (i = 0; i < g_dialArray.Length; i++) {
		        g_dialArray[i] = new DialObject();
	        }
	        // The weights sum to 1024, matching rand() & 1023 in GetRandomDialType, so a type is
	        // always chosen.
	        dialWeights = new int[5];
	        // Type 0 takes 142 of 1024, type 1 takes 239, type 2 takes 286, type 3 takes 95 and
	        // type 4 takes 262.
	        dialWeights[0] = 142;
	        dialWeights[1] = 239;
	        dialWeights[2] = 286;
	        dialWeights[3] = 95;
	        dialWeights[4] = 262;
	        g_dialCloseTo = new int[180];
	        g_dialPaths = new int[180];
	        for (i = 0; i < g_dialCloseTo.Length; i++) {
		        g_dialCloseTo[i] = -1;
		        g_dialPaths[i] = -1;
	        }
	        dialDescription = p_getFile_int(0, 236, 288, null);
	        // Starting the toggle at 1 means the first dropper set up gets half the drop delay.
	        g_dropperToggle = 1;
	        g_tutorialHighlightDial1 = -1;
	        g_tutorialHighlightDial2 = -1;
	        // 65536 is a scale of 1.0 in 16-bit fixed point, as used by the scale pulse in
	        // DrawDialEGFX.
	        g_selectedDialScale = 65536;
        }
        /// <summary>
        /// Returns a dial to its unused state. -1 marks direction, position and drop values as not
        /// yet set.
        /// </summary>
        public void dial_Init(int dialID)
        {
	        g_dialArray[dialID].row             = 0;
	        g_dialArray[dialID].column          = 0;
	        g_dialArray[dialID].used            = false;
	        g_dialArray[dialID].makePlink       = false;
	        g_dialArray[dialID].pathMade        = false;
	        g_dialArray[dialID].dropZone        = false;
	        g_dialArray[dialID].dropBall        = false;
	        g_dialArray[dialID].canRemove       = false;
	        g_dialArray[dialID].turningCCW      = false;
	        g_dialArray[dialID].isKeyDial       = false;
	        g_dialArray[dialID].locked          = false;
	        g_dialArray[dialID].isInPossiblePath = false;
	        g_dialArray[dialID].highlightForTutorial = false;
	        g_dialArray[dialID].pathCount       = 0;
	        g_dialArray[dialID].timer           = 0;
	        g_dialArray[dialID].dropPauseDelay  = 0;
	        g_dialArray[dialID].dropBall        = false;
	        g_dialArray[dialID].bonusBallsDropped = 0;
	        g_dialArray[dialID].bonusBallsPassed  = 0;
	        g_dialArray[dialID].type            = 0;
	        g_dialArray[dialID].direction       = -1;
	        g_dialArray[dialID].dropVelocity    = -1;
	        g_dialArray[dialID].dropAmount      = -1;
	        g_dialArray[dialID].x               = -1;
	        g_dialArray[dialID].y               = -1;
	        g_dialArray[dialID].rotation        = 0;
        }
        /// <summary>
        /// Marks a dial as used at a grid position and starts its drop-in. Row -2 and row 3 get
        /// fixed types by column parity, and every other row gets a weighted random type and
        /// direction.
        /// </summary>
        public void dial_Setup(int dialID, sbyte column, sbyte row)
        {
	        g_dialArray[dialID].used            = true;
	        g_dialArray[dialID].row             = row;
	        g_dialArray[dialID].column          = column;
	        g_dialArray[dialID].dropVelocity    = -2048;
	        // + binds before <<, so this is (8192 + column * 512) << 10. Column 2 gives 9216 << 10
	        // = 9437184, so dials further right start higher.
	        g_dialArray[dialID].dropAmount      = 8192 + (column * 512) << 10;
	        g_dialArray[dialID].dropZone        = false;
	        g_dialArray[dialID].pathCount       = 0;
	        g_dialArray[dialID].timer           = 0;
	        g_dialArray[dialID].dropPauseDelay  = 0;
	        g_dialArray[dialID].dropBall        = false;
	        g_dialArray[dialID].pathMade        = false;
	        g_dialArray[dialID].direction       = 0;
	        g_dialArray[dialID].canRemove       = false;
	        g_dialArray[dialID].bonusBallsDropped = 0;
	        g_dialArray[dialID].makePlink       = false;
	        g_dialArray[dialID].isInPossiblePath = false;
	        g_dialArray[dialID].highlightForTutorial = false;
	        g_dialArray[dialID].locked          = false;
	        g_dialArray[dialID].isKeyDial       = false;
	        g_dialArray[dialID].rotation        = 0;

	        if (row == -2) {
		        // In row -2, odd columns are type 8 with no drop motion. Their first timer is
		        // dropDelay >> g_dropperToggle, and the toggle alternates 1, 0, 1, so successive
		        // ones get half, then the full, delay.
		        if ((column & 1) == 1) {
			        g_dialArray[dialID].type      = 8;
			        g_dialArray[dialID].timer     = gameData.dropDelay >> g_dropperToggle;
			        g_dropperToggle++;
			        g_dropperToggle &= 1;
			        g_dialArray[dialID].dropVelocity = 0;
			        g_dialArray[dialID].dropAmount   = 0;
		        } else {
			        g_dialArray[dialID].type   = 6;
		        }
	        } else if (row == 3) {
		        if ((column & 1) == 1) {
			        g_dialArray[dialID].type = 6;
		        } else {
			        g_dialArray[dialID].type = 7;
		        }
	        } else {
		        g_dialArray[dialID].type      = GetRandomDialType();
		        g_dialArray[dialID].direction = rand() % 6;
		        // If the neighbour stored as above is type 8, the dial is forced to direction 0.
		        // The type read is whatever that neighbour holds at this moment, so setup order
		        // affects the result.
		        int dialAbove = g_dialCloseTo[dialID * 6 + 0];
		        if (dialAbove != -1 && g_dialArray[dialAbove].type == 8) {
			        g_dialArray[dialID].direction = 0;
		        }
		        g_dialArray[dialID].rotation = g_dialArray[dialID].direction << 10;
	        }
        }
        /// <summary>
        /// Walks the cumulative weights. For r = 500: 500 - 142 = 358, then 358 - 239 = 119, and
        /// 119 &lt; 286 gives type 2. Only types 0 to 4 can come out.
        /// </summary>
        public sbyte GetRandomDialType() {
	        int r = rand() & 1023;
	        sbyte type = 0;
	        for (sbyte i = 0; i < 5; i++) {
		        if (r < dialWeights[i]) {
			        type = i;
			        break;
		        }
		        r -= dialWeights[i];
	        }
	        return type;
        }
        /// <summary>
        /// Draws a dial's background, optional highlight and then its face rotated by angle. During
        /// a ripple, matching dials show only a flash image.
        /// </summary>
        public void DrawDialBodyEGFX(int i, int x, int y, int direction, int rotation, int angle) {
	        bool isDone = false;
	        int  numColours = 7;
            // The ripple lights dials by the diagonal column + row. For column 1, row 0: (128 - 5)
            // % 7 = 4, so the dial flashes while rippleTimer / 128 % 7 is 4, for example at
            // rippleTimer 512 to 639. It returns early, so no face is drawn that frame.
            if (gameData.rippleTimer > 0 && (gameData.rippleTimer / 128 % numColours == (128 - (g_dialArray[i].column + 2 + (g_dialArray[i].row + 2))) % numColours)) {
                gfx_drawImage(1002, x, y, 3, 0);
                return;
            } else {
                // A dial on a made path gets the done background and face images only when it is
                // at rest at its direction and no dials are moving. Key dials use their own
                // backgrounds either way.
                if (g_dialArray[i].pathMade && rotation == direction << 10 && !gameData.areDialsMoving) {
                    if (g_dialArray[i].isKeyDial) {
                        gfx_drawImage(1003, x, y, 3, 0);
                    } else {
                        gfx_drawImage(999, x, y, 3, 0);
                    }
                    isDone = true;
                } else {
                    if (g_dialArray[i].isKeyDial) {
                        gfx_drawImage(1002, x, y, 3, 0);
                    } else {
                        gfx_drawImage(998, x, y, 3, 0);
                    }
                }
                if (!g_dialArray[i].isKeyDial) {
                    // In the tutorial, the highlight shows only on the two chosen highlight dials
                    // while nothing is dropping. Otherwise it needs a hint source: mode 210,
                    // single-dropper, a cheat hint or a pressed hint. The dial must also be in a
                    // possible path, the hint delay must have run out, dials must be still, and no
                    // path can be made yet.
                    if (g_inTutorial) {
                        if (g_dialArray[i].highlightForTutorial && !gameData.droppingNewDials && gameData.dropping <= 0) {
                            if(i == g_tutorialHighlightDial1 || i == g_tutorialHighlightDial2){
                            	gfx_drawImage(1001, x, y, 3, 0);
                            }
                        }
                    } else {
                        if (g_gameMode == 210 || g_inSingleDropperMode || gameData.haveCheatPathHint || gameData.hintPressed > 0) {
                            if (gameData.delayUntilHint <= 0 && g_dialArray[i].isInPossiblePath && !gameData.areDialsMoving && gameData.numPathsMadeInRound == 0) {
                                gfx_drawImage(1001, x, y, 3, 0);
                            }
                        }
                    }
                }
            }
	
	        egfx_rotateAbout(angle, x, y);
	        int imageID = 0;
	        // Faces are numbered by type from 1004 (normal) or 1009 (done). Type 8 uses its own
	        // images, 1007 and 1012.
	        if (isDone) {
		        if (g_dialArray[i].type == 8) {
			        imageID = 1012;
		        } else {
			        imageID = 1009 + g_dialArray[i].type;
		        }
	        } else {
			    if (g_dialArray[i].type == 8) {
			        imageID = 1007;
		        } else {
			        imageID = 1004 + g_dialArray[i].type;
		        }
	        }
	        gfx_drawImage(imageID, x, y, 3, 0);
	        // The rotation is reset to 0 so later draws are not turned.
	        egfx_rotateAbout(0, x, y);
        }
		/// <summary>
		/// Sets up the dial's transform and draws it. Type 8 dials spin with their drop timer, and
		/// any turning dial swells while rotating. In the tutorial, dials that are not highlighted
		/// draw only a placeholder image.
		/// </summary>
		public void DrawDialEGFX(int i, int x, int y) {
			int  direction = g_dialArray[i].direction;
			int rotation = g_dialArray[i].rotation;
			if (g_dialArray[i].type == 8) {
				// A type-8 dial turns six direction steps (6 * 1024) over one dropDelay. For
				// example, timer = dropDelay / 2 gives 3072, plus the fixed 3 * 1024 offset, for
				// 6144. Short delays (2000 or less), pauses and made paths hold it at 3 * 1024.
				int rot = (g_dialArray[i].timer * 6 * 0x400) / gameData.dropDelay;
				if (gameData.dropDelay <= 2000 || g_dialArray[i].dropPauseDelay > 0) {
					rot = 0;
				}
				rot += 3 * 0x400;
				if (g_dialArray[i].pathMade) {
					rot = 3 * 0x400;
				}
				direction = 3;
				rotation  = rot;
			}
			// Clears any scale or rotation left from the previous dial.
			egfx_reset();
			// For example, one direction step of 1024 gives 60 * 183 = 10980.
			int angle = (rotation * 60 * 183) >> 10;
			// The scale pulse uses the dial's stored rotation, not the type-8 spin. The offset
			// from rest is clamped to one step, then folded so it peaks at the half step. A 256
			// offset gives 512 - |256 - 512| = 256, so the scale is 65536 + 8192 = 73728. The peak
			// is 65536 + 16384 = 81920.
			if (g_dialArray[i].rotation != g_dialArray[i].direction << 10) {
				int absoluteRot = Math.Abs(g_dialArray[i].rotation - (g_dialArray[i].direction << 10));
				if (absoluteRot > (1 << 10)) {
					absoluteRot = 1 << 10;
				}
				absoluteRot -= (1 << 9);
				absoluteRot = (1 << 9) - Math.Abs(absoluteRot);
				g_selectedDialScale = (1 << 16) + (absoluteRot << 5);
				egfx_scaleAbout(g_selectedDialScale, x, y);
			}
			if (g_inTutorial) {
				if (g_dialArray[i].highlightForTutorial && !gameData.droppingNewDials && gameData.dropping <= 0) {
						int alpha = 255; 
						gfx_setColorExt((alpha << 24) | 0xFFFFFF, 18);
						DrawDialBodyEGFX(i, x, y, direction, rotation, angle);
				} else {
					gfx_drawImage(1000, x, y, 3, 0);
				}
			} else {
				DrawDialBodyEGFX(i, x, y, direction, rotation, angle);
			}
			// Restores the colour state after the dial so later draws are unaffected.
			gfx_setColorExt(0xFFFFFF, 0);
		}
	}
}
