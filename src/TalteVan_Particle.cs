/*
 * Runs a pool of 500 particles used for ball and dial effects. A slot is free when its life is
 * zero or below; the trigger functions claim free slots as they find them and skip a spawn when
 * none is left. particle_Start sets type-specific life, spin, speed and colour, and
 * particle_Update moves each particle in fixed point with per-type gravity and drag, letting type
 * 10 particles lay trails and end in a burst. particle_Paint draws every live particle except type
 * 0, which particle_PaintFront draws, and both fade each particle by its remaining life.
 */
using System;
using System.Resources;


namespace TalteVan
{
	public partial class TalteVan
	{
		
		public void particle_DoAllocs()
		{
			// The pool size caps how many particles can be live at once.
			g_particleArray = new ParticleObject[500];
			
			for(int i = 0; i < g_particleArray.Length; i++)
			{
				g_particleArray[i] = new ParticleObject();
			}
		}
		
		public void particle_DestroyParticles()
		{
			for(int i = 0; i < g_particleArray.Length; i++)
			{
				g_particleArray[i] = null;
			}
			g_particleArray = null;
		}
		
		public void particle_Update(int particleID)
		{
			// While the story is not over, particles freeze in demo mode past stage 5 once
			// demoOverDelay is below zero, and while the game-over message shows.
			if(!g_storyOver)
			{
				if((gameData.inDemoMode && gameData.storyStage > 5 && gameData.demoOverDelay < 0) || g_gameOverMessageShown)
				{
					return;
				}
			}
			//add gravity
			//update life
			//remove particle when life == 0;
			
			int drag = 61 * timedelta;
			// Gravity is negative and subtracted, so velY grows by 1024 per unit of timedelta; the
			// cases below use double, half or minus half of it.
			int gravity = -1024 * timedelta;
			
			int dragDivisor = 62 * timedelta;
			if(dragDivisor == 0)
				dragDivisor = 1;

			if(g_particleArray[particleID].life > 0)
			{
				g_particleArray[particleID].life -= timedelta;
				
				// Velocities carry 13 fraction bits from particle_Start and are divided by 16 per
				// unit of timedelta before shifting back. Particles with zero velocity skip the
				// switch and only age and scale.
				if(g_particleArray[particleID].velX != 0 || g_particleArray[particleID].velY != 0)
				{
					g_particleArray[particleID].posX += (((g_particleArray[particleID].velX*timedelta)/16)>>13);
					g_particleArray[particleID].posY += (((g_particleArray[particleID].velY*timedelta)/16)>>13);

					switch(g_particleArray[particleID].type)
					{
					
						// Type 3 keeps its velocity unchanged.
						case 3:
							break;
						
						case 2:
							// Type 2 gains 2048 per unit of timedelta in velY.
							g_particleArray[particleID].velY -= (gravity<<1);
							g_particleArray[particleID].velX *= drag;
							g_particleArray[particleID].velY *= drag;

							g_particleArray[particleID].velX /= dragDivisor;
							g_particleArray[particleID].velY /= dragDivisor;
							break;
						
						case 11:
							// Type 11 keeps 58/62 of its speed per update and gains half gravity.
							drag = 58*timedelta;
							g_particleArray[particleID].velY -= (gravity>>1);
							g_particleArray[particleID].velX *= drag;
							g_particleArray[particleID].velY *= drag;

							g_particleArray[particleID].velX /= dragDivisor;
							g_particleArray[particleID].velY /= dragDivisor;
							break;
						
						case 10:
							g_particleArray[particleID].velY -= (gravity>>1);
							// When a type 10 particle's life runs out it starts one type 12
							// particle and a burst of type 11 sparks at its position.
							if(g_particleArray[particleID].life <= 0)
							{
								if(!g_popup_show)
								{							
									p_playSound(26, 128, 1);
								}
								int j;
								for(j = 0; j < g_particleArray.Length; j++)
								{
									// The dying particle's own slot is skipped: its life is
									// already spent, so it would look free, and reusing it would
									// overwrite the position the remaining spawns use.
									if(particleID != j)
									{
										if(g_particleArray[j].life <= 0)
										{
											particle_Start(j, 12, g_particleArray[particleID].posX, g_particleArray[particleID].posY);
											j = g_particleArray.Length;
											break;
										}
									}
								}
								int sparkCount;
								// 30 sparks while any message shows or after the story, otherwise
								// twice the multiplier capped at 30, e.g. multi 7 gives 14.
								if((gameData.highscoreBeatenMessage > 0) || (gameData.fullHouseMessage > 0) || 
								   (gameData.chainReactionMessage > 0) || (gameData.storyStageMessage > 0) || g_storyOver)
								{
									sparkCount = 30;
								}
								else
								{
									sparkCount = gameData.multi * 2;
									if(sparkCount > 30)
									{
										sparkCount = 30;
									}
								}
								for(int i = 0; i < sparkCount; i++)
								{
									for(j = 0; j < g_particleArray.Length; j++)
									{
										if(particleID != j)
										{
											if(g_particleArray[j].life <= 0)
											{
												particle_Start(j, 11, g_particleArray[particleID].posX, g_particleArray[particleID].posY);
												j = g_particleArray.Length;
												break;
											}
										}
									}
								}
							}
							else
							{
								// While alive, each update lays two type 2 trail particles whose
								// life is 1000 during a message, otherwise 400 plus 30 per
								// multiplier capped at 1000, e.g. multi 5 gives 550.
								for(int k = 0; k < 2; k++)
								{
									for(int j = 0; j < g_particleArray.Length; j++)
									{
										if(particleID != j)
										{
											if(g_particleArray[j].life <= 0)
											{
												particle_Start(j, 2, g_particleArray[particleID].posX, g_particleArray[particleID].posY);
												int trailLife = 400;
												if((gameData.highscoreBeatenMessage > 0) || (gameData.fullHouseMessage > 0) || 
												   (gameData.chainReactionMessage > 0) || (gameData.storyStageMessage > 0))
												{
													trailLife = 1000;
												}
												else
												{
													trailLife += gameData.multi*30;
													if(trailLife > 1000)
													{
														trailLife = 1000;
													}
												}
												g_particleArray[j].life = trailLife;
												j = g_particleArray.Length;
												break;
											}
										}
									}
								}
							}
							break;
						
						case 9:
							// Type 9 adds half gravity, so its velY falls by 512 per unit of
							// timedelta.
							g_particleArray[particleID].velY +=(gravity>>1);
							g_particleArray[particleID].velX *= drag;
							g_particleArray[particleID].velY *= drag;

							g_particleArray[particleID].velX /= dragDivisor;
							g_particleArray[particleID].velY /= dragDivisor;
							break;
						
						case 7:
							// Types 7 and 1 get a steady upward drift of 7 or 6 per 16 units of
							// timedelta on top of their velocity, with no drag or gravity.
							g_particleArray[particleID].posY += ((-7)*timedelta)/16;
							break;
						case 1:
							g_particleArray[particleID].posY += ((-6)*timedelta)/16;
							break;

						case 4:
						case 12:
							// Types 4 and 12 get drag only.
							g_particleArray[particleID].velX *= drag;
							g_particleArray[particleID].velY *= drag;

							g_particleArray[particleID].velX /= dragDivisor;
							g_particleArray[particleID].velY /= dragDivisor;
							break;

						default:
							// Other types get full gravity plus drag.
							g_particleArray[particleID].velY -= gravity;

							g_particleArray[particleID].velX *= drag;
							g_particleArray[particleID].velY *= drag;

							g_particleArray[particleID].velX /= dragDivisor;
							g_particleArray[particleID].velY /= dragDivisor;
							break;
					}
				}
				// fpScale starts at 65536 from particle_Start and changes by velS times timedelta.
				g_particleArray[particleID].fpScale += (g_particleArray[particleID].velS*timedelta);
			}
		}
		
		public void particle_Start(int particleID, int type, int x, int y)
		{
			int vel = rand() & (1024-1);
			int velX = 0;
			int velY = 0;
			g_particleArray[particleID].type = type;
			g_particleArray[particleID].posX = x;
			g_particleArray[particleID].posY = y;
			
			// Spin starts at 64 to 127; types 7 and unlisted types keep it, types 0 and 8 take 16
			// to 31, the rest use 0, and a coin flip below may negate it.
			g_particleArray[particleID].spin = 64 + Math.Abs(rand() & 63);
			
			// The base speed is 32; the ranges below assume rand() is non-negative.
			vel = 32;
			int life = 400;
			
			// Speeds: types 2 and 9 get 32 to 63, 11 gets 64 to 191, 4 gets 64 to 127, 10 gets 96
			// to 127 when y is past 6144 (the lowest quarter of the screen) or 64 to 95 otherwise,
			// 7 gets 8, and 5, 6, 8, 0, 3 and 12 get 0.
			switch(type)
			{
				case 2:
					vel += (rand()%vel);
					g_particleArray[particleID].life = 800;
					g_particleArray[particleID].spin = 0;
					break;
				
				case 11:
					vel = (vel*2) + (rand()%(vel<<2));
					g_particleArray[particleID].life = 800;
					g_particleArray[particleID].spin = 0;
					break;

				case 4:
					vel = (vel<<1);
					vel += (rand()%vel);
					g_particleArray[particleID].life = 400;
					g_particleArray[particleID].spin = 0;
					break;

				case 9:
					vel += (rand()%vel);
					
					// Type 9 life is 1000 while any message shows, otherwise 400 plus 30 per
					// multiplier capped at 1000.
					if((gameData.highscoreBeatenMessage > 0) || (gameData.fullHouseMessage > 0) || 
					   (gameData.chainReactionMessage > 0) || (gameData.storyStageMessage > 0))
					{
						life = 1000;
					}
					else
					{
						life += gameData.multi*30;
						if(life > 1000)
						{
							life = 1000;
						}
					}
					
					g_particleArray[particleID].life = life;
					g_particleArray[particleID].spin = 0;
					break;

				case 10:
					if(y > 6144)
					{
						vel = (vel*3) + (rand()%vel);
					}
					else
					{
						vel = (vel*2) + (rand()%vel);
					}

					g_particleArray[particleID].life = 1600;
					g_particleArray[particleID].spin = 0;
					break;

				case 7:
					vel >>= 2;
					g_particleArray[particleID].life = 800;
					break;

				case 5:
					vel = 0;
					g_particleArray[particleID].life = 1000;
					g_particleArray[particleID].spin = 0;
					break;

				case 6:
					vel = 0;
					g_particleArray[particleID].life = 2000;
					g_particleArray[particleID].spin = 0;
					break;

				case 8:
					vel = 0;
					g_particleArray[particleID].life = 500;
					g_particleArray[particleID].spin = 16 + Math.Abs(rand() & 15);
					break;

				case 0:
					vel = 0;
					g_particleArray[particleID].life = 500;
					g_particleArray[particleID].spin = 16 + Math.Abs(rand() & 15);
					break;

				case 3:
				case 12:
					vel = 0;
					g_particleArray[particleID].life = 500;
					g_particleArray[particleID].spin = 0;
					break;

				default:
					g_particleArray[particleID].life = 400;
					break;
			}
			if((rand() & 1) == 1)
			{
				g_particleArray[particleID].spin = -g_particleArray[particleID].spin;
			}

			// maxLife keeps the starting life so painting can fade by life over maxLife.
			g_particleArray[particleID].maxLife = g_particleArray[particleID].life;

			//spin the spins and velocitys.
			if(vel != 0)
			{
				// sinTbl indexes are masked to 0..511, and the second lookup adds 128, a quarter
				// of the table, to get the other component from the same angle.
				int angle = rand() & (512-1);
				// Type 10 takes its angle from which side of x 4096 it starts on: 128 to 159 to
				// the right, 97 to 128 to the left, 96 to 159 exactly at it.
				if(type == 10)
				{
					if(x > 4096)
					{
						angle = 128 + (rand() & 31);
					}
					else if(x < 4096)
					{
						angle = 128 - (rand() & 31);
					}
					else
					{
						angle = 96 + (rand() & 63);
					}

				}
				
				velX = ((sinTbl[angle]*vel)>>14);
				velY = ((sinTbl[((angle+128)&511)]*vel)>>14);
				// A type 9 particle never starts with positive velY: a positive value is negated
				// and doubled, e.g. 10 becomes -20.
				if(type == 9 && velY > 0)
				{
					velY = -(velY<<1);
				}
			}
			
			g_particleArray[particleID].fpScale = 65536;
			g_particleArray[particleID].velS = 0;
			// Every type sets the same channel values; Alpha is -1 for the listed types, -86 for
			// type 8 and -128 otherwise.
			switch(g_particleArray[particleID].type)
			{
				case 7:
					g_particleArray[particleID].Alpha = -1;
					g_particleArray[particleID].Red = 16711680;
					g_particleArray[particleID].Green = 65280;
					g_particleArray[particleID].Blue = 255;
					break;

				case 1:
					g_particleArray[particleID].Alpha = -1;
					g_particleArray[particleID].Red = 16711680;
					g_particleArray[particleID].Green = 65280;
					g_particleArray[particleID].Blue = 255;
					break;

				case 9:
				case 10:
				case 11:
					g_particleArray[particleID].Alpha = -1;
					g_particleArray[particleID].Red = 16711680;
					g_particleArray[particleID].Green = 65280;
					g_particleArray[particleID].Blue = 255;
					break;

				case 0:
					g_particleArray[particleID].Alpha = -1;
					g_particleArray[particleID].Red = 16711680;
					g_particleArray[particleID].Green = 65280;
					g_particleArray[particleID].Blue = 255;
					break;

				case 2:
					g_particleArray[particleID].Alpha = -1;
					g_particleArray[particleID].Red = 16711680;
					g_particleArray[particleID].Green = 65280;
					g_particleArray[particleID].Blue = 255;
					break;

				case 3:
				case 12:
					g_particleArray[particleID].Alpha = -1;
					g_particleArray[particleID].Red = 16711680;
					g_particleArray[particleID].Green = 65280;
					g_particleArray[particleID].Blue = 255;
					break;

				case 4:
					g_particleArray[particleID].Alpha = -1;
					g_particleArray[particleID].Red = 16711680;
					g_particleArray[particleID].Green = 65280;
					g_particleArray[particleID].Blue = 255;
					break;

				case 8:
					g_particleArray[particleID].Alpha = -86;
					g_particleArray[particleID].Red = 16711680;
					g_particleArray[particleID].Green = 65280;
					g_particleArray[particleID].Blue = 255;
					g_particleArray[particleID].velS = 0;
					break;

				default:
					g_particleArray[particleID].Alpha = -128;
					g_particleArray[particleID].Red = 16711680;
					g_particleArray[particleID].Green = 65280;
					g_particleArray[particleID].Blue = 255;
					g_particleArray[particleID].velS = 0;
					break;
			}
			
			
			// Velocities gain 13 fraction bits here, matching the shift back in particle_Update.
			g_particleArray[particleID].velX = ((velX << 13));
			g_particleArray[particleID].velY = ((velY << 13));
		}

		public void particles_TriggerFromDial(int dial, int type)
		{
			// In single dropper mode only dials in column 0 emit.
			if(g_inSingleDropperMode)
			{
				if(g_dialArray[dial].column > 0)
				{
					return;
				}
			}
			// Types 3 and 8 spawn one particle, type 9 three and others six; in widescreen, type 9
			// starts at y 8192, the bottom edge.
			switch(type)
			{
				case 3:
				case 8:
					for(int i = 0; i < g_particleArray.Length; i++)
					{

						if(g_particleArray[i].life <= 0)
						{
							particle_Start(i ,type, g_dialArray[dial].x, g_dialArray[dial].y);
							i = g_particleArray.Length;
							break;
						}
					}
					break;

				case 9:
					for(int k = 0; k < 3; k++)
					{
						for(int i = 0; i < g_particleArray.Length; i++)
						{
			
							if(g_particleArray[i].life <= 0)
							{
								if((type == 9) && g_widescreen)
								{
									particle_Start(i ,type, g_dialArray[dial].x, 8192);
								}
								else
								{
									particle_Start(i ,type, g_dialArray[dial].x, g_dialArray[dial].y);
								}
								i = g_particleArray.Length;
								break;
							}
						}
					}
					break;

				default:
					for(int k = 0; k < 6; k++)
					{
						for(int i = 0; i < g_particleArray.Length; i++)
						{
			
							if(g_particleArray[i].life <= 0)
							{
								particle_Start(i ,type, g_dialArray[dial].x, g_dialArray[dial].y);
								i = g_particleArray.Length;
								break;
							}
						}
					}
					break;
			}
		}
		
		public void particles_TriggerFromBall(int ballID, int type)
		{
			// Balls not in use emit nothing, so callers must trigger before clearing inUse.
			if(!g_ballArray[ballID].inUse)
			{
				return;
			}

			// Types 0, 5 and 6 spawn one particle, type 7 three and others fifteen.
			switch(type)
			{
				case 0:
				case 5:
				case 6:
					for(int i = 0; i < g_particleArray.Length; i++)
					{

						if(g_particleArray[i].life <= 0)
						{
							particle_Start(i ,type, g_ballArray[ballID].posX, g_ballArray[ballID].posY);
							i = g_particleArray.Length;
							break;
						}
					}
					break;

				case 10:
					// Type 10 takes the highest free slot, searching from the end of the pool.
					for(int i = (g_particleArray.Length-1); i >= 0; i--)
					{
						if(g_particleArray[i].life <= 0)
						{
							particle_Start(i, type, g_ballArray[ballID].posX, g_ballArray[ballID].posY);
							i = -1;
							break;
						}
					}
					break;

				case 7:
					for(int k = 0; k < 3; k++)
					{
						for(int i = 0; i < g_particleArray.Length; i++)
						{
			
							if(g_particleArray[i].life <= 0)
							{
								particle_Start(i ,type, g_ballArray[ballID].posX, g_ballArray[ballID].posY);
								i = g_particleArray.Length;
								break;
							}
						}
					}
					break;

				default:
					for(int k = 0; k < 15; k++)
					{
						for(int i = 0; i < g_particleArray.Length; i++)
						{
			
							if(g_particleArray[i].life <= 0)
							{
								particle_Start(i ,type, g_ballArray[ballID].posX, g_ballArray[ballID].posY);
								i = g_particleArray.Length;
								break;
							}
						}
					}
					break;
			}
		}
		

		
		public void particle_Paint()
		{
			int screenX = 0, screenY = 0;
			int alpha = 0;
			int red = 0;
			int green = 0;
			int blue = 0;
			int frame = 0;
			
			int drawnCount = 0;
			for(int i = 0; i < g_particleArray.Length; i++)
			{
				// Type 0 is left to particle_PaintFront.
				if(g_particleArray[i].type != 0)
				{
					if(g_particleArray[i].life > 0)
					{
						drawnCount++;
						screenX = g_particleArray[i].posX;
						screenY = g_particleArray[i].posY;
						
						screenX *= 480;
						screenX >>= 13;
						
						screenY *= 800;
						screenY >>= 13;
						
						// Rotation is life times spin masked to 16 bits, so a particle turns as
						// its life runs down, and spin 0 keeps it still.
						egfx_rotateAbout((g_particleArray[i].life * g_particleArray[i].spin) & 0xFFFF, screenX, screenY);
						
						egfx_scaleAbout(g_particleArray[i].fpScale, screenX, screenY);
						// Alpha is life scaled to 512 at full life, clamped to the particle's
						// Alpha field, then moved into the top byte and ORed with the channel
						// fields; type 10 uses its Alpha field as is.
						alpha = (g_particleArray[i].life * 512) / g_particleArray[i].maxLife;
						if(alpha > g_particleArray[i].Alpha)
						{
							alpha = g_particleArray[i].Alpha;
						}

						if(g_particleArray[i].type == 10)
						{
							alpha = g_particleArray[i].Alpha;
						}
						
						
						alpha <<= 24;
						red = g_particleArray[i].Red;
						green = g_particleArray[i].Green;
						blue = g_particleArray[i].Blue;
						gfx_setColorExt(alpha | red | green | blue, 18);
						frame = 0;
						switch(g_particleArray[i].type)
						{
							case 5:
								gfx_drawImage(1084, screenX, screenY, 3, 0);
								break;

							case 6:
								gfx_drawImage(1085, screenX, screenY, 3, 0);
								break;
							
							case 8:
								gfx_drawImage(1087, screenX, screenY, 3, 0);
								break;

							case 0:
								gfx_drawImage(1080, screenX, screenY, 3, 0);
								break;

							case 1:
								gfx_drawImage(1081, screenX, screenY, 3, 0);
								break;

							case 10:
								gfx_drawImage(1091, screenX, screenY, 3, 0);
								break;

							case 11:
								// Type 11 picks one of four images from its slot index, so a burst
								// mixes all four.
								switch(i & 3)
								{
									case 0:
										gfx_drawImage(1090, screenX, screenY, 3, 0);
										break;
									
									case 1:
										gfx_drawImage(1088, screenX, screenY, 3, 0);
										break;
									
									case 2:
										gfx_drawImage(1094, screenX, screenY, 3, 0);
										break;
									
									default:
										gfx_drawImage(1092, screenX, screenY, 3, 0);
										break;
								}
								break;
							
							case 9:
								// Types 9 and 2 cycle through four frames, changing every 64 units
								// of life.
								frame = (g_particleArray[i].life>>6)&3;
								gfx_drawImage(1105+frame, screenX, screenY, 3, 0);
								break;
							
							case 2:
								frame = (g_particleArray[i].life>>6)&3;
								gfx_drawImage(1101+frame, screenX, screenY, 3, 0);
								break;
							
							case 12:
								// Type 12 steps from frame 0 at its starting life of 500 to frame
								// 6 near the end, e.g. life 250 gives 3; type 3 below does the
								// same over frames 0 to 3.
								frame = 6-((g_particleArray[i].life*6)/500);
								gfx_drawImage(1117+frame, screenX, screenY, 3, 0);
								break;
							
							case 3:
								frame = 3-((g_particleArray[i].life*3)/500);
								gfx_drawImage(1097+frame, screenX, screenY, 3, 0);
								break;
							
							case 4:
								gfx_drawImage(1088, screenX, screenY, 3, 0);
								break;
							
							case 7:
								gfx_drawImage(1086, screenX, screenY, 3, 0);
								break;
							
							default:
								gfx_drawImage(1076, screenX, screenY, 3, 0);
								break;
						}
						// Colour and transform are reset after each draw so they do not carry into
						// the next particle or later drawing.
						gfx_setColorExt(-1, 18);
						egfx_reset();
					}
				}
			}
		}


		/// <summary>
		/// Draws only live type 0 particles, with the same rotation, fade and scale as
		/// particle_Paint, though the scale is applied after the colour is set.
		/// </summary>
		public void particle_PaintFront()
		{
			int screenX = 0, screenY = 0;
			int alpha = 0;
			int red = 0;
			int green = 0;
			int blue = 0;
			
			for(int i = 0; i < g_particleArray.Length ; i++)
			{
				if(g_particleArray[i].life > 0 && g_particleArray[i].type == 0)
				{
					screenX = g_particleArray[i].posX;
					screenY = g_particleArray[i].posY;
						
					screenX *= 480;
					screenX >>= 13;
					
					screenY *= 800;
					screenY >>= 13;

					egfx_rotateAbout((g_particleArray[i].life * g_particleArray[i].spin) & 0xFFFF, screenX, screenY);

					alpha = (g_particleArray[i].life * 512) / g_particleArray[i].maxLife;
					if(alpha > g_particleArray[i].Alpha)
					{
						alpha = g_particleArray[i].Alpha;
					}
					alpha <<= 24;
					red = g_particleArray[i].Red;
					green = g_particleArray[i].Green;
					blue = g_particleArray[i].Blue;

					gfx_setColorExt(alpha | red | green | blue, 18);
					egfx_scaleAbout(g_particleArray[i].fpScale, screenX, screenY);
					
					switch(g_particleArray[i].type)
					{
						
						case 0:
							gfx_drawImage(1080, screenX, screenY, 3, 0);
							break;
						
						default:
							gfx_drawImage(1076, screenX, screenY, 3, 0);
							break;
					}
					gfx_setColorExt(-1, 18);
					egfx_reset();
					
				}
			}
		}


	}
}
