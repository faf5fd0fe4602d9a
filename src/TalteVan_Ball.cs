/*
 * Moves balls from dial to dial and draws them, holding positions in fixed point where 8192 spans
 * the screen, 480 pixels across and 800 down. ball_Update runs per ball: while ball_Move reports
 * it still travelling it only checks that the target stays reachable. On arrival it ends the ball
 * at a type 3 or 7 dial, or picks outgoing directions through ball_OkToTestDirection and aims at
 * the next dial with ball_SetNewTarget, starting extra balls through ball_Drop where paths split.
 * ball_MoveToNewLocation arms, and ball_SnapToTarget applies, a recompute of targets after a
 * widescreen change.
 */
using System.Resources;

namespace TalteVan
{
	public partial class TalteVan
	{
		
		
		/// <summary>
		/// Neighbours sit six per dial in g_dialCloseTo, -1 meaning none. Any valid path suits a
		/// non-bonus ball; a bonus ball also needs pathMade on the next dial and, on pass 0,
		/// pathCount minus bonusBallsPassed above zero, so 2 and 2 fail pass 0 but succeed on pass
		/// 1.
		/// </summary>
		public bool ball_OkToTestDirection(int ballID, int fromDialID, int direction, bool bonus, int pass)
		{
			int nextDial = g_dialCloseTo[fromDialID*6+direction];
			
			int fromCol = g_dialArray[fromDialID].column;
			
			// In single dropper mode a column 0 dial never sends a ball out through direction 1 or
			// 2.
			if(fromCol == 0 && g_inSingleDropperMode)
			{
				if(direction == 1 || direction == 2)
				{
					return false;
				}
			}
			
			if(nextDial == -1)
			{
				//no dial here;
				return false;
			}
			
			if(dial_IsValidPath(fromDialID, direction))
			{
				if(!g_ballArray[ballID].isBonus || 
					(g_dialArray[nextDial].pathMade && 
						(pass == 1 || (g_dialArray[nextDial].pathCount - g_dialArray[nextDial].bonusBallsPassed)>0)))
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// fromDial takes the old target first in every case; with no neighbour the method returns
		/// false and leaves targetDial at -1.
		/// </summary>
		public bool ball_SetNewTarget(int ballID, int fromDial, int direction)
		{
			bool found = false;
			int rowsDown = 0;
			int offset = 0;
			int temp = 0;
			int nextDial = g_dialCloseTo[fromDial*6+direction];
			
			g_ballArray[ballID].fromDial = g_ballArray[ballID].targetDial;
			g_ballArray[ballID].targetDial = nextDial;
			
			if(g_ballArray[ballID].targetDial != -1)
			{
				g_ballArray[ballID].direction = direction;
				// Pixel target: x is column times dial width plus g_boardCenX and g_screenBounceX;
				// y is (row+1) times dial height plus 50, or 100 in even columns, plus g_boardMinY
				// and g_screenBounceY. Each is scaled by (p<<13)/480 or /800, so an x of 240 gives
				// 4096.
				temp = g_dialArray[g_ballArray[ballID].targetDial].column * dro_getDialSizeX();

				rowsDown = g_dialArray[g_ballArray[ballID].targetDial].row+1;
				offset = 50;
				if((g_dialArray[g_ballArray[ballID].targetDial].column & 1) == 0)
				{
					offset += 50;
				}

				temp += g_boardCenX + g_screenBounceX;
				temp = (temp<<13) / 480;
				g_ballArray[ballID].targetX = temp;
				temp = ((rowsDown*dro_getDialSizeY()) + offset);

				temp += g_boardMinY + g_screenBounceY;
				
				
				temp = (temp<<13) / 800;
				g_ballArray[ballID].targetY = temp;
				found = true;

				// This count uses up the quota that ball_OkToTestDirection checks on pass 0.
				if(g_ballArray[ballID].isBonus)
				{
					g_dialArray[g_ballArray[ballID].targetDial].bonusBallsPassed++;
				}
				if(g_inTutorial)
				{
					if(g_tutorialStage == 6 && fromDial == 12)
					{
						tutorial_NextStage();
					}
					if(g_tutorialStage == 12 && fromDial == 11)
					{
						tutorial_NextStage();
					}
					if(g_tutorialStage == 17 && fromDial == 15)
					{
						tutorial_NextStage();
					}
					if(g_tutorialStage == 27 && fromDial == 18)
					{
						tutorial_NextStage();
					}
				}
			}


			
			return found;
		}

		public void ball_Update(int ballID)
		{
			
			// Balls freeze in demo mode past story stage 5 and once the game-over message shows.
			if((gameData.inDemoMode && gameData.storyStage > 5) || g_gameOverMessageShown)
			{
				return;
			}
			
			//check if the ball is at it's target position yet, if it is find next target.
			//else, keep moving towards target.
			bool moveOn = false;
			int currD = 0;
			
			// Arrival snaps the ball onto its target; a bonus ball marks each dial it reaches as
			// canRemove.
			if(ball_Move(ballID))
			{ 
				g_ballArray[ballID].posX = g_ballArray[ballID].targetX;
				g_ballArray[ballID].posY = g_ballArray[ballID].targetY;
				currD = g_ballArray[ballID].targetDial;
				if(g_ballArray[ballID].isBonus)
				{
					g_dialArray[currD].canRemove = true;
				}
				// Type 3 and 7 dials collect the ball, scoring 2 for a bonus ball and 1 otherwise
				// and returning it through ball_AddToBallPool. Particles are triggered before
				// inUse is cleared because particles_TriggerFromBall ignores balls not in use.
				switch(g_dialArray[currD].type)
				{
					case 7:
					case 3:
						p_playSound(16, 128, 1);
						if(g_ballArray[ballID].isBonus)
						{
							if(g_ballArray[ballID].inUse)
							{
								if(!g_popup_show)
								{
									p_playSound(25, 128, 1);
								}
								particles_TriggerFromBall(ballID, 10);
								//increasing stat and score
								gameData.statDroplitz++;
								
								gameData.roundScore += 2;
								floatyscore_Add(g_ballArray[ballID].posX, g_ballArray[ballID].posY, 2, true);

								
								particles_TriggerFromBall(ballID, 1);
								
								
								g_ballArray[ballID].inUse = false;
								ball_AddToBallPool();
								if(g_tutorialStage == 22)
								{
									tutorial_NextStage();
								}
							}
						}
						else
						{
							if(g_ballArray[ballID].inUse)
							{
								//increasing stat and score
								gameData.statDroplitz++;
								gameData.roundScore++;
								floatyscore_Add(g_ballArray[ballID].posX, g_ballArray[ballID].posY, 1, false);
								particles_TriggerFromBall(ballID, 1);

								g_ballArray[ballID].inUse = false;
								ball_AddToBallPool();
							}
						}
						return;
					default:
						break;
				}
				int currPass = 0;
				// Directions are tried as 3, 2, 4: the first accepted one retargets this ball and
				// each later one starts another ball with ball_Drop. A second pass runs only when
				// the first accepted none, letting a bonus ball past a spent quota.
				do
				{
					if(ball_OkToTestDirection(ballID, currD, 3, g_ballArray[ballID].isBonus, currPass))
					{
						moveOn = ball_SetNewTarget(ballID, currD, 3);
					}
					
					if(ball_OkToTestDirection(ballID, currD, 2, g_ballArray[ballID].isBonus, currPass))
					{
						if(moveOn == false)
						{
							moveOn = ball_SetNewTarget(ballID, currD, 2);
						}
						else
						{
							//this ball has to split, search for a new ball to start.
							//if none is found, ignore the path.
							particles_TriggerFromBall(ballID, 0);
							ball_Drop(currD, 2, g_ballArray[ballID].isBonus, g_ballArray[ballID].droppedFrom);
							g_ballArray[ballID].fromDropper = false;
						}
					}
					
					if(ball_OkToTestDirection(ballID, currD, 4, g_ballArray[ballID].isBonus, currPass))
					{
						if(moveOn == false)
						{
							moveOn = ball_SetNewTarget(ballID, currD, 4);
						}
						else
						{
							//this ball has to split, search for a new ball to start.
							//if none is found, ignore the path.
							particles_TriggerFromBall(ballID, 0);
							ball_Drop(currD, 4, g_ballArray[ballID].isBonus, g_ballArray[ballID].droppedFrom);
							g_ballArray[ballID].fromDropper = false;
						}
					}
					currPass++;
				}while(!moveOn && currPass == 1);

				// With no valid path in directions 3, 4 or 2 the ball ends here; only bonus balls
				// go back through ball_AddToBallPool on this branch.
				if(!dial_IsValidPath(currD, 3) && !dial_IsValidPath(currD, 4) && !dial_IsValidPath(currD, 2))
				{
					p_playSound(13, 128, 1);
					particles_TriggerFromBall(ballID, 2);
					g_ballArray[ballID].inUse = false;
					if(g_ballArray[ballID].isBonus)
					{
						ball_AddToBallPool();
					}
				}
			}
			else
			{
				// isScared is rebuilt each frame. The target is blocked when it is -1 or its side
				// Wrap(direction+3) is invalid: with checkTransition the ball ends, otherwise it
				// is only flagged isScared.
				g_ballArray[ballID].isScared = false;
				
				if(g_ballArray[ballID].targetDial == -1 || !dial_IsValidPath(g_ballArray[ballID].targetDial, Wrap(g_ballArray[ballID].direction+3)))
				{
						if(g_ballArray[ballID].inUse)
						{
							if(g_ballArray[ballID].checkTransition)
							{
								p_playSound(13, 128, 1);
								particles_TriggerFromBall(ballID, 2);
								g_ballArray[ballID].inUse = false;
								if(g_ballArray[ballID].isBonus)
								{
									ball_AddToBallPool();
								}
							}
							else
							{
								g_ballArray[ballID].isScared = true;
							}
						}
				}
			}
		}

		/// <summary>
		/// Runs only when g_widescreen differs from the value ball_MoveToNewLocation saved; targets
		/// are recomputed as in ball_SetNewTarget, and a ball whose target moved is put straight
		/// onto it.
		/// </summary>
		public void ball_SnapToTarget()
		{
			int targetX = 0, rowsDown = 0, offset = 0;
			int targetY = 0;
			
			if(g_snapBallsWasWidescreen != g_widescreen)
			{
				debug_text("ball_SnapToTarget");
				for(int i = 0; i < g_ballArray.Length; i++)
				{
					if(g_ballArray[i].inUse)
					{
						targetX = g_dialArray[g_ballArray[i].targetDial].column * dro_getDialSizeX();
						
						rowsDown = g_dialArray[g_ballArray[i].targetDial].row+1;
						offset = 50;
						if((g_dialArray[g_ballArray[i].targetDial].column & 1) == 0)
						{
							offset += 50;
						}

						targetX += g_boardCenX + g_screenBounceX;
						targetX = (targetX<<13) / 480;
						targetY = ((rowsDown*dro_getDialSizeY()) + offset);

						targetY += g_boardMinY + g_screenBounceY;
						
						
						targetY = (targetY<<13) / 800;
						// The drop is moved when either coordinate of its target has changed.
						if(g_ballArray[i].targetX != targetX || g_ballArray[i].targetY != targetY)
						{
							g_ballArray[i].posX = targetX;
							g_ballArray[i].posY = targetY;
							g_ballArray[i].targetX = targetX;
							g_ballArray[i].targetY = targetY;
						}
					}
				}
				g_snapBallsToTarget = false;
			}
		}

		public void ball_MoveToNewLocation()
		{
			// Arming happens only at g_droplitzStage 7.
			if(g_droplitzStage == 7)
			{
				g_snapBallsToTarget = true;
				g_snapBallsWasWidescreen = g_widescreen;
			}
		}
		public void ball_Paint()
		{
			int screenX = 0, screenY = 0;
			for( int ball = 0; ball < g_ballArray.Length; ++ball)
			{
				if(g_ballArray[ball].inUse)
				{
					if(gameData.skipDraw)
					{
						continue;
					}
					// Scaled back to pixels, so posX 4096 draws at x 240.
					screenX = g_ballArray[ball].posX;
					screenY = g_ballArray[ball].posY;
					//scale them down
					screenX *= 480;
					screenX >>= 13;

					screenY *= 800;
					screenY >>= 13;
					
					// Direction 4 reuses direction 2's images with last argument 4; other
					// directions use their own images, and bonus wins over scared.
					if(g_ballArray[ball].direction == 4)
					{	
						if(g_ballArray[ball].isBonus)
						{
							gfx_drawImage(41, screenX, screenY, 3, 4);
						}
						else if(g_ballArray[ball].isScared)
						{
							gfx_drawImage(39, screenX, screenY, 3, 4);
						}
						else
						{
							gfx_drawImage(37, screenX, screenY, 3, 4);
						}
					}
					else if(g_ballArray[ball].direction == 2)
					{
						if(g_ballArray[ball].isBonus)
						{
							gfx_drawImage(41, screenX, screenY, 3, 0);
						}
						else if(g_ballArray[ball].isScared)
						{
							gfx_drawImage(39, screenX, screenY, 3, 0);
						}
						else
						{
							gfx_drawImage(37, screenX, screenY, 3, 0);
						}
					}
					else 
					{
						if(g_ballArray[ball].isBonus)
						{
							gfx_drawImage(40, screenX, screenY, 3, 0);
						}
						else if(g_ballArray[ball].isScared)
						{
							gfx_drawImage(38, screenX, screenY, 3, 0);
						}
						else
						{
							gfx_drawImage(36, screenX, screenY, 3, 0);
						}
					}
				}
			}
		}
	}
}
