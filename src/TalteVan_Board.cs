using System;

namespace TalteVan
{
	public partial class TalteVan
	{
		public void board_Alloc()
		{
			g_cloudX = new int[4];
			g_cloudY = new int[4];
			g_cloudTextures = new int[4];
			g_cloudSpeeds = new int[4];
		}

		/// <summary>
		/// Layout on the 480 x 800 screen: the top 272 px hold the sky, the character, the score
		/// panel (board_DrawScore), the pool row at y 154 and the buttons at y 257; the board fills
		/// 272..800 below them (the glow of game_PaintBackground). Dial centres are g_boardCenX +
		/// column * 84 and g_boardMinY + (row + 1) * 101 + 50 (+ 50 in even columns), so with
		/// g_boardMinY 310 the droppers (row -2) sit on the board's top edge at y 259 and the four
		/// playing rows span 310..763.
		/// </summary>
		public void board_Init()
		{
			g_boardCenX = 240;
			if (g_inSingleDropperMode)
			{
				g_boardCenX += dro_getDialSizeX();
			}
			g_boardMinY = 310;

			// Clouds start spread over the screen (32768 is 480 px) at random heights and speeds;
			// texture -1 makes board_DrawSky pick the theme's clouds.
			for (int i = 0; i < 4; i++)
			{
				g_cloudX[i] = i * 10240;
				g_cloudY[i] = rand() & 255;
				g_cloudSpeeds[i] = 1 + (rand() % 3);
				g_cloudTextures[i] = -1;
			}

			g_characterPosX = 90;
			g_characterPosY = 84;
			// The mouth sits 12 px below the centre, as on the menu character (menu_DrawCharacter).
			g_characterYOffSmall = 12;
			g_eyeBehaviour = 0;
			g_mouthBehaviour = 1;
			g_characterBehaviour = 0;
			g_expressionTimer = 0;
			g_blinkTimer = 1000;
			g_doubleBlink = false;
			g_eye1X = 0;
			g_eye1Y = 0;
			g_eye2X = 0;
			g_eye2Y = 0;
			g_deadShift = 0;
			g_lastCharacterIndex = 1;
			g_playCharacterSound = -1;

			// 512 is a finished shake (dial_UpdateDropping restarts it from 0 when a dial lands hard).
			g_bounceValue = 512;
			g_screenBounceX = 0;
			g_screenBounceY = 0;

			g_highscoreBarPercentage = 0;
			g_multiplierHighlight = 0;
			g_poolTapped = 0;
		}

		public void board_Destroy()
		{
			g_cloudX = null;
			g_cloudY = null;
			g_cloudTextures = null;
			g_cloudSpeeds = null;
		}

		public void board_Update()
		{
			// With a single dropper only columns -2..0 are shown (dial_Paint), so the board moves
			// one column right to keep its dropper (column -1) in the middle of the 360 px board
			// that game_PaintBackground leaves between its side fills. Story mode can switch.
			g_boardCenX = 240;
			if (g_inSingleDropperMode)
			{
				g_boardCenX += dro_getDialSizeX();
			}

			// An expression holds until its timer runs out, then the face returns to rest. After
			// game over the dead face stays.
			if (g_expressionTimer > 0)
			{
				g_expressionTimer -= timedelta;
				if (g_expressionTimer <= 0 && g_deadShift == 0)
				{
					g_eyeBehaviour = 0;
					g_mouthBehaviour = 1;
					g_characterBehaviour = 0;
				}
			}

			// The blink timer counts up: closed below 150, a second blink at 250..400 if chosen
			// (board_DrawCharacter). After 2.5 s each frame has a 1 in 32 chance to blink again.
			g_blinkTimer += timedelta;
			if (g_blinkTimer > 2500 && (rand() & 31) == 0)
			{
				g_blinkTimer = 0;
			}

			// The character hops (1) or wiggles (2) while its expression lasts.
			g_characterPosX = 90;
			g_characterPosY = 84;
			int phase = ((2000 - g_expressionTimer) >> 1) & 511;
			if (g_characterBehaviour == 1)
			{
				g_characterPosY -= (abs(sinTbl[(phase + 384) & 511]) * 10) >> 14;
			}
			else if (g_characterBehaviour == 2)
			{
				g_characterPosX += (sinTbl[((phase << 2) + 384) & 511] * 6) >> 14;
			}

			board_UpdateEyes();

			// At game over the eyes sink and the mouth rises by up to 10 px.
			if ((gameData.gameOverDelay > 0 || g_droplitzStage == 8) && !g_storyOver)
			{
				g_deadShift += timedelta << 6;
				if (g_deadShift > (10 << 13))
				{
					g_deadShift = 10 << 13;
				}
			}

			// The shake runs for 512 ms and fades out: up to 4 px up and down, 2 px sideways.
			if (g_bounceValue < 512)
			{
				g_bounceValue += timedelta;
				if (g_bounceValue > 512)
				{
					g_bounceValue = 512;
				}
			}
			int amplitude = 512 - g_bounceValue;
			g_screenBounceY = (sinTbl[((g_bounceValue << 2) + 384) & 511] * amplitude) >> 21;
			g_screenBounceX = (sinTbl[((g_bounceValue << 1) + 384) & 511] * amplitude) >> 22;
		}

		/// <summary>
		/// Moves the pupils (offsets in pixels &lt;&lt; 13, up to 6 px) a quarter of the way to
		/// where the eye behaviour wants them each frame.
		/// </summary>
		public void board_UpdateEyes()
		{
			int EYE_R = 6;
			int angle = (smoothtime >> 1) & 511;
			int look1X;
			int look1Y;
			int look2X;
			int look2Y;
			switch (g_eyeBehaviour)
			{
				case 2:
					// Rolling eyes: both pupils circle together.
					look1X = (sinTbl[angle] * EYE_R) >> 1;
					look1Y = (sinTbl[(angle + 128) & 511] * EYE_R) >> 1;
					look2X = look1X;
					look2Y = look1Y;
					break;
				case 4:
					// Dizzy: the pupils circle in opposite directions.
					angle = (angle << 1) & 511;
					look1X = (sinTbl[angle] * EYE_R) >> 1;
					look1Y = (sinTbl[(angle + 128) & 511] * EYE_R) >> 1;
					look2X = -look1X;
					look2Y = look1Y;
					break;
				case 5:
					// Excited: looking up, shivering.
					look1X = sinTbl[(smoothtime << 2) & 511] << 1;
					look1Y = -(EYE_R << 13);
					look2X = look1X;
					look2Y = look1Y;
					break;
				case 6:
					// Worried: glancing left and right down at the pool.
					look1X = (sinTbl[(smoothtime >> 2) & 511] * EYE_R) >> 1;
					look1Y = EYE_R << 13;
					look2X = look1X;
					look2Y = look1Y;
					break;
				default:
					{
						// Watching the first ball in play, or else the last touch.
						int tx = (g_pointerX * 480) >> 13;
						int ty = (g_pointerY * 800) >> 13;
						for (int i = 0; i < 50; i++)
						{
							if (g_ballArray[i].inUse)
							{
								tx = (g_ballArray[i].posX * 480) >> 13;
								ty = (g_ballArray[i].posY * 800) >> 13;
								break;
							}
						}
						int dx = tx - g_characterPosX;
						int dy = ty - (g_characterPosY - 25);
						int distance = dist(dx << 16, dy << 16) >> 16;
						look1X = 0;
						look1Y = 0;
						if (distance > 0)
						{
							look1X = (dx * (EYE_R << 13)) / distance;
							look1Y = (dy * (EYE_R << 13)) / distance;
						}
						look2X = look1X;
						look2Y = look1Y;
					}
					break;
			}
			g_eye1X += (look1X - g_eye1X) >> 2;
			g_eye1Y += (look1Y - g_eye1Y) >> 2;
			g_eye2X += (look2X - g_eye2X) >> 2;
			g_eye2Y += (look2Y - g_eye2Y) >> 2;
		}

		/// <summary>
		/// Drawn before the dials: the theme's grass on the horizon, the border down both sides of
		/// the board and its top edge (the droppers sit on it), the character and the score panel.
		/// </summary>
		public void board_DrawBoard()
		{
			int BOARD_TOP = 272;
			int BOARD_HALF_WIDTH = 262;
			if (g_inSingleDropperMode)
			{
				BOARD_HALF_WIDTH = 180;
			}
			int image = board_GetThemedGrass();
			int size = gfx_getImageWidth(image);
			for (int x = 0; x < 480; x += size)
			{
				gfx_drawImage(image, x, BOARD_TOP, 36, 0);
			}

			image = board_GetThemedBorder();
			size = gfx_getImageHeight(image);
			for (int y = BOARD_TOP; y < 800; y += size)
			{
				gfx_drawImage(image, 240 - BOARD_HALF_WIDTH, y + g_screenBounceY, 17, 0);
				gfx_drawImage(image, 240 + BOARD_HALF_WIDTH, y + g_screenBounceY, 17, 4);
			}

			image = board_GetThemedTopEdge();
			size = gfx_getImageWidth(image);
			for (int x = 240 - BOARD_HALF_WIDTH; x < 240 + BOARD_HALF_WIDTH; x += size)
			{
				gfx_drawImage(image, x, BOARD_TOP + g_screenBounceY, 20, 0);
			}

			board_DrawCharacter();
			board_DrawScore();
		}

		/// <summary>
		/// Drawn over the balls: the bottom edge of the board (balls leave through the bottom row
		/// under it), the pool (balls leave it from under the pool, ball_Drop), the
		/// direction, fast-forward and hint buttons, and the message banner. The pause button is
		/// drawn by game_Paint.
		/// </summary>
		public void board_DrawBoardOnTop()
		{
			int BOARD_HALF_WIDTH = 262;
			if (g_inSingleDropperMode)
			{
				BOARD_HALF_WIDTH = 180;
			}
			int image = board_GetThemedHalfBorder();
			int size = gfx_getImageWidth(image);
			for (int x = 240 - BOARD_HALF_WIDTH; x < 240 + BOARD_HALF_WIDTH; x += size)
			{
				gfx_drawImage(image, x, 800, 36, 0);
			}

			if (g_widescreen)
			{
				board_DrawBallPoolWide();
			}
			else
			{
				board_DrawBallPool();
			}
			board_DrawDirectionFF();

			// The banner slides out once no message timer is running any more.
			bool clearMessage = gameData.noSolutionMessage <= 0 && gameData.highscoreBeatenMessage <= 0 &&
				gameData.fullHouseMessage <= 0 && gameData.chainReactionMessage <= 0 &&
				gameData.storyStageMessage <= 0 && gameData.goodStartMessage <= 0;
			game_drawMessageBanner(600, clearMessage);
		}

		/// <summary>
		/// The skip button of the tutorial, where game_PaintSoftkeys puts it and
		/// controls_CheckForSkipTutorial tests it, drawn over everything else.
		/// </summary>
		public void board_DrawSkipButton()
		{
			g_skipTutorialX = 35;
			g_skipTutorialY = 765;
			gfx_drawImage(70, g_skipTutorialX, g_skipTutorialY, 3, 0);
			gfx_drawImage(71, g_skipTutorialX, g_skipTutorialY, 3, 0);
		}

		/// <summary>
		/// Eyes: 0 watch the play, 2 roll, 3 closed, 4 dizzy, 5 excited, 6 worried. Mouth: 1
		/// smile, 2 open, 3 grin. Character: 0 still, 1 hop, 2 wiggle. Each holds for 2 s
		/// (board_Update), which is what game_PaintBackground waits for before it sets the worried
		/// eyes again.
		/// </summary>
		public void board_SetExpressionEyes(int eyes)
		{
			g_eyeBehaviour = eyes;
			g_expressionTimer = 2000;
		}

		public void board_SetExpressionMouth(int mouth)
		{
			g_mouthBehaviour = mouth;
			g_expressionTimer = 2000;
		}

		public void board_SetExpressionCharacter(int character)
		{
			g_characterBehaviour = character;
			g_expressionTimer = 2000;
		}
	}
}
