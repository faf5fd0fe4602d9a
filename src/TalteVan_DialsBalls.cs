/*
 * Draws and updates the board of six-sided dials and the balls that roll between them. Dial state
 * lives in g_dialArray, each dial's open sides in g_dialPaths (six entries per dial, indexed
 * dialID * 6 + side) and each side's neighbour in g_dialCloseTo (-1 for none), while balls use a
 * fixed pool of 50 slots in g_ballArray. dial_Paint stores every dial's position in board units
 * (the 480x800 screen scaled to 0..8192 on each axis), and the ball code reads those positions.
 * Each dial_Update refreshes the dial's open sides before dial_IsValidPath and
 * dial_IsConnectedToDial read them, then starts balls through ball_Drop; ball_Move steps them
 * toward their target dial.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace TalteVan
{
    public partial class TalteVan
    {
        /// <summary>
        /// Picks the background image for dial i at pixel position x, y. The checks run in priority
        /// order, and only the first that holds draws: ripple frame, completed path, tutorial
        /// highlight, hint for a possible path, then the plain background. Key dials use image 1002
        /// in every branch except the completed-path one.
        /// </summary>
        public void DrawDialBack(int i, int x, int y)
        {
            int animRate = 7;
            // The ripple lights a dial when the timer's 128-unit step, taken mod 7, equals (128 -
            // (column + row + 4)) mod 7, so dials with the same column + row light together and
            // bands sweep across the board. Example: column 0, row 0 gives 124 % 7 = 5, so that
            // dial lights while rippleTimer is in 640..767, and again every 896 units.
            if (gameData.rippleTimer > 0 && // ripple animation 
                (gameData.rippleTimer / 128) % animRate == ((128 - (g_dialArray[i].column + 2 + (g_dialArray[i].row + 2))) % animRate))
            {
                gfx_drawImage(1002, x, y, 3, 0);
            }
            else
                // highlight dials on a completed path
                if (g_dialArray[i].pathMade &&
                    (!gameData.areDialsMoving || g_dialArray[i].type == 8))
                {
                    // Completed-path highlight; while dials are still moving only type 8 dials
                    // keep it.
                    if (g_dialArray[i].isKeyDial)
                    {
                        gfx_drawImage(1003, x, y, 3, 0);
                    }
                    else
                    {
                        gfx_drawImage(999, x, y, 3, 0);
                    }
                }
                else
                    // highlight dials for the tutorial
                    if (i == g_tutorialHighlightDial1 || i == g_tutorialHighlightDial2)
                    {
                        if (g_dialArray[i].isKeyDial)
                        {
                            gfx_drawImage(1002, x, y, 3, 0);
                        }
                        else
                        {
                            gfx_drawImage(1001, x, y, 3, 0);
                        }
                    }
                    else
                        // highlight dials for a possible path
                        if (!g_inTutorial &&
                            (g_gameMode == 210 || g_inSingleDropperMode || gameData.haveCheatPathHint || gameData.hintPressed > 0) &&
                            gameData.delayUntilHint <= 0 &&
                            g_dialArray[i].isInPossiblePath &&
                            !gameData.areDialsMoving &&
                            gameData.numPathsMadeInRound == 0)
                        {
                            // The hint shows only outside the tutorial, after delayUntilHint has
                            // run out, while dials are at rest, and before any path has been made
                            // this round. The mode check, the single-dropper mode, a cheat hint or
                            // a pressed hint can each turn it on.
                            if (g_dialArray[i].isKeyDial)
                            {
                                gfx_drawImage(1002, x, y, 3, 0);
                            }
                            else
                            {
                                gfx_drawImage(1001, x, y, 3, 0);
                            }
                        }
                        else
                        {
                            // Default background, used when no highlight applies.
                            if (g_dialArray[i].isKeyDial)
                            {
                                gfx_drawImage(1002, x, y, 3, 0);
                            }
                            else
                            {
                                gfx_drawImage(998, x, y, 3, 0);
                            }
                        }
        }
        /// <summary>
        /// Draws the dial face. dialDescription holds (image, anchor) pairs, six pairs per type,
        /// one for each direction, so the frame index is the pair number times 2.
        /// </summary>
        public void DrawSimpleDials(int i, int x, int y)
        {
            int frame;

            int image = -1;
            int anchor = 0;

            // Example: type 2 facing direction 3 gives ((12 + 3) * 2) = 30, so the image is
            // dialDescription[30] and the anchor is dialDescription[31].
            frame = ((g_dialArray[i].type * 6) + g_dialArray[i].direction) * 2;

            if (g_dialArray[i].type == 8)
            {
                // Type 8 chooses its frame from how far its drop timer has run. timer * 6 /
                // dropDelay, in 1/1024 units, spans 0..6 frames, and adding 6 << 9 shifts it by
                // three frames.
                int rot = ((g_dialArray[i].timer * 6) << 10) / gameData.dropDelay;
                if (gameData.dropDelay <= 2000 || g_dialArray[i].dropPauseDelay > 0)
                    rot = 0;
                rot += 6 << 9;

                if (g_dialArray[i].pathMade)
                    rot = 6 << 9;

                // Example: with the timer at half of dropDelay, rot is 3072 + 3072 = 6144, so t =
                // 6 % 6 = 0. With the timer at 0, or a short dropDelay, a pause, or a made path,
                // rot is 3072, so t = 3.
                int t = (rot >> 10) % 6;

                // Dropper frames start at pair 18 of dialDescription, whatever the dropper's own
                // direction is.
                frame = (18 + t) * 2;
            }

            image = dialDescription[frame];
            anchor = dialDescription[frame + 1];

            // Dials on a finished path use the image 31 entries further on, but only once the
            // board has stopped moving.
            if (g_dialArray[i].pathMade && !gameData.areDialsMoving)
            {
                image = image + 31;
            }
            // A -1 image entry in dialDescription means nothing is drawn for that frame.
            if (image != -1)
            {
                gfx_drawImage(image, x, y, 3, anchor);
            }
        }

        /// <summary>
        /// Outlines a circle 101 pixels wide centred on x, y; the top-left corner is x - 50, y -
        /// 50.
        /// </summary>
        public void DrawDialDebug(int x, int y)
        {
            int debugRad = 101;
            gfx_setColor(0xFFFFFF);
            gfx_drawArc(x - (debugRad >> 1), y - (debugRad >> 1), debugRad, debugRad, 0, 360);
        }

        /// <summary>
        /// Computes each dial's screen position, stores it in board units, then draws the visible
        /// dials. The stored position is written before any of the skip checks, so hidden dials
        /// still get an up-to-date position for the ball code.
        /// </summary>
        public void dial_Paint()
        {
            int x;
            int y;

            if (gameData.skipDraw == true)
                return;

            for (int i = 0; i < g_dialArray.Length; i++)
            {
                // Dials are laid out as offset columns: each row adds one dial height, every row
                // sits 50 pixels lower, and even columns drop another 50 pixels (half a 101-pixel
                // dial), which staggers neighbouring columns.
                x = (g_dialArray[i].column) * dro_getDialSizeX();
                y = (g_dialArray[i].row + 1) * dro_getDialSizeY();

                y += 50;
                if ((g_dialArray[i].column & 1) == 0)
                {
                    y += 50;
                }

                // dropAmount holds board units times 1024. Shifting by 10 and scaling by 800 /
                // 8192 turns it into pixels, for example 1024 << 10 becomes 100 pixels.
                // Subtracting it draws a falling dial higher up until it lands at 0.
                int dropAmount = (g_dialArray[i].dropAmount >> 10);
                dropAmount *= 800;
                dropAmount /= 8192;

                y = y - dropAmount;

                x = x + g_boardCenX + g_screenBounceX;
                y = y + g_boardMinY + g_screenBounceY;

                // Converts pixels to board units: x * 8192 / 480 and y * 8192 / 800, so a dial at
                // pixel x 240 is stored as 4096. A negative y is clamped to 0.
                g_dialArray[i].x = (x << 13) / 480;
                g_dialArray[i].y = (y << 13) / 800;

                if (g_dialArray[i].y < 0)
                {
                    g_dialArray[i].y = 0;
                }

                // Types below 5 are hidden while the story-stage or tutorial-over message shows.
                // In single-dropper mode only columns 0 and below are drawn. Types 5 and up are
                // never drawn here, except type 8 when showEdgeDials is set and the dial sits more
                // than 50 pixels down.
                if (gameData.storyStageMessage > 0 || gameData.tutorialOverMessage > 0)
                {
                    if (g_dialArray[i].type < 5)
                        continue;
                }
                if (g_inSingleDropperMode && g_dialArray[i].column > 0)
                    continue;

                if (g_dialArray[i].type >= 5 && (!gameData.showEdgeDials || g_dialArray[i].type != 8))
                    continue;
                // too high
                if (g_dialArray[i].type == 8 && y <= 50)
                    continue;

                DrawDialEGFX(i, x, y);
            }

            egfx_reset();
        }
        /// <summary>
        /// Steps one dial's fall-and-bounce. dropAmount is its height above its resting place, and
        /// a negative dropVelocity moves it down. Nothing moves while the story-stage or
        /// tutorial-over message shows.
        /// </summary>
        public void dial_UpdateDropping(int dialID)
        {
            if (gameData.storyStageMessage > 0 || gameData.tutorialOverMessage > 0)
                return;

            // Moves by velocity times the frame time, so a longer frame moves the dial further.
            g_dialArray[dialID].dropAmount += (g_dialArray[dialID].dropVelocity * timedelta);
            if (g_dialArray[dialID].dropAmount <= 0)
            {
                g_dialArray[dialID].dropAmount = 0;

                // What is the direction of the new bounce?
                g_dialArray[dialID].dropVelocity = -g_dialArray[dialID].dropVelocity / 3;
                // On landing, the dial rebounds at a third of its speed, with the sign flipped; C#
                // integer division truncates toward zero. Example: -9000 becomes 3000, which is
                // above 1024, so a plink is queued for dial_CheckForPlinkNoise. A rebound of 1024
                // or less makes no sound.
                if (abs(g_dialArray[dialID].dropVelocity) > 1024)
                {
                    // A frame longer than 150 ends the bounce at once instead of rebounding.
                    if (timedelta > 150)
                        g_dialArray[dialID].dropVelocity = 0;

                    g_dialArray[dialID].makePlink = true;
                    if (g_bounceValue >= 512)
                    {
                        g_bounceValue = 0;
                    }
                }
            }

            if (g_dialArray[dialID].dropVelocity != 0)
            {
                // Gravity scales with frame time: at 16 it removes 640 per update. While the dial
                // moves, gameData.dropping is held at 300, and dial_Update skips path and drop
                // tests until that reaches 0.
                int gravity = 40 * timedelta;
                g_dialArray[dialID].dropVelocity = g_dialArray[dialID].dropVelocity - gravity;
                gameData.dropping = 300;
                // A dial at rest whose speed is within one gravity step stops, so it doesn't
                // jitter at the bottom.
                if (abs(g_dialArray[dialID].dropVelocity) <= gravity)
                {
                    if (g_dialArray[dialID].dropAmount == 0)
                    {
                        g_dialArray[dialID].dropVelocity = 0;
                    }
                }
            }

            // A stopped dial is snapped exactly to its resting place.
            if (g_dialArray[dialID].dropVelocity == 0)
            {
                g_dialArray[dialID].dropAmount = 0;
            }
        }
        /// <summary>
        /// Rebuilds this dial's six open-side flags from its type and direction. dial_IsValidPath
        /// reads them, so this must run before any path test on this dial in the same update. Types
        /// not listed here get no open sides.
        /// </summary>
        public void dial_CalcValidPaths(int dialID)
        {
            for (int i = 0; i < 6; i++)
                g_dialPaths[(dialID * 6) + i] = 0;

            switch (g_dialArray[dialID].type)
            {
                // Type 3 is open only on the side it faces. Type 7 below is the same.
                case 3:
                    g_dialPaths[(dialID * 6) + g_dialArray[dialID].direction] = 1;
                    break;
                // Open on two opposite sides: facing 1 opens 1 and 4.
                case 0:
                    g_dialPaths[(dialID * 6) + g_dialArray[dialID].direction] = 1;
                    g_dialPaths[(dialID * 6) + Wrap(g_dialArray[dialID].direction + 3)] = 1;
                    break;
                // Open on two sides with one side between them: facing 5 opens 5 and Wrap(7) = 1.
                case 2:
                    g_dialPaths[(dialID * 6) + g_dialArray[dialID].direction] = 1;
                    g_dialPaths[(dialID * 6) + Wrap(g_dialArray[dialID].direction + 2)] = 1;
                    break;
                // Open on every other side: facing 1 opens 1, 3 and 5.
                case 4:
                    g_dialPaths[(dialID * 6) + g_dialArray[dialID].direction] = 1;
                    g_dialPaths[(dialID * 6) + Wrap(g_dialArray[dialID].direction + 2)] = 1;
                    g_dialPaths[(dialID * 6) + Wrap(g_dialArray[dialID].direction + 4)] = 1;
                    break;
                // Open on four sides, facing plus 2, 3 and 5: facing 0 opens 0, 2, 3 and 5.
                case 1:
                    g_dialPaths[(dialID * 6) + g_dialArray[dialID].direction] = 1;
                    g_dialPaths[(dialID * 6) + Wrap(g_dialArray[dialID].direction + 2)] = 1;
                    g_dialPaths[(dialID * 6) + Wrap(g_dialArray[dialID].direction + 3)] = 1;
                    g_dialPaths[(dialID * 6) + Wrap(g_dialArray[dialID].direction + 5)] = 1;
                    break;
                // Type 8 is open only on the side opposite its direction, and has no open side at
                // all while a popup, the story-stage message or the tutorial-over message shows.
                // The same branch also runs this dial's drop timer.
                case 8:
                    if (g_popup_show == true || gameData.storyStageMessage > 0)
                    {
                        // don't do anything
                    }
                    else
                        if (gameData.tutorialOverMessage > 0)
                        {
                            // don't do anything
                        }
                        else
                        {
                            g_dialPaths[(dialID * 6) + Wrap(g_dialArray[dialID].direction + 3)] = 1;
                            // The timer runs only in stage 7 outside the tutorial. While
                            // dropPauseDelay is above 0 the pause counts down instead. When the
                            // timer expires it restarts at dropDelay and sets dropBall, which
                            // dial_TestForDroppingBalls turns into a ball.
                            if (g_droplitzStage == 7 && !g_inTutorial)
                            {
                                if (g_dialArray[dialID].dropPauseDelay <= 0)
                                {
                                    g_dialArray[dialID].timer -= timedelta;
                                    if (g_dialArray[dialID].timer <= 0)
                                    {
                                        g_dialArray[dialID].timer = gameData.dropDelay;
                                        // dropZone is cleared on every update where the timer
                                        // hasn't expired, so it only blocks a second dropBall when
                                        // the timer expires on two updates in a row.
                                        if (g_dialArray[dialID].dropZone == false)
                                        {
                                            g_dialArray[dialID].dropBall = true;
                                            g_dialArray[dialID].dropZone = true;
                                        }
                                        // The pause after each drop shrinks as balls get faster.
                                        // Example: g_ballSpeed 8192 (speed 512 at a step of 16)
                                        // gives (4096 - 8) / 6 = 681.
                                        g_dialArray[dialID].dropPauseDelay = ((4096 - (g_ballSpeed >> 10))) / 6;
                                    }
                                    else
                                    {
                                        g_dialArray[dialID].dropZone = false;
                                    }
                                }
                                else
                                {
                                    g_dialArray[dialID].dropPauseDelay -= timedelta;
                                }
                            }
                        }
                    break;
                case 7:
                    g_dialPaths[(dialID * 6) + g_dialArray[dialID].direction] = 1;
                    break;
            }
        }
        /// <summary>
        /// Plays the queued landing sound, but only when there is no dial below (side 3) or that
        /// dial has already landed, so a stack of falling dials doesn't make a sound for each dial.
        /// The flag is cleared either way.
        /// </summary>
        public void dial_CheckForPlinkNoise(int dialID)
        {
            if (g_dialArray[dialID].makePlink == true)
            {
                int dialBelow = g_dialCloseTo[(dialID * 6) + 3];
                if (dialBelow == -1 || g_dialArray[dialBelow].dropAmount == 0)
                    p_playSound(10, 128, 1);

                g_dialArray[dialID].makePlink = false;
                // Message 223 is cleared when a dial lands.
                if (gameData.messageBoxText == 223)
                    gameData.messageBoxText = 0;
            }
        }
        /// <summary>
        /// Starts path searches from dials of type 7 and type 3 and adds what they find to
        /// pathCount. Type 7 searches only through side 0. Type 3 searches through whichever of
        /// sides 0, 1 and 5 are open.
        /// </summary>
        public void dial_TestForPaths(int dialID)
        {
            if (g_dialArray[dialID].type == 7)
            {
                g_dialArray[dialID].pathCount += (sbyte)dial_IsConnectedToDial(dialID, 0);

                int dialAbove = g_dialCloseTo[(dialID * 6) + 0];
                // When a type 7 dial is connected and the dial above it is locked, particles
                // appear on about one update in four ((rand() & 3) == 0).
                if (g_dialArray[dialID].pathCount > 0 && g_dialArray[dialAbove].locked && (rand() & 3) == 0)
                {
                    particles_TriggerFromDial(dialID, 9);
                }
            }

            if (g_dialArray[dialID].type == 3)
            {
                if (dial_IsValidPath(dialID, 0))
                {
                    g_dialArray[dialID].pathCount += (sbyte)dial_IsConnectedToDial(dialID, 0);
                }
                if (dial_IsValidPath(dialID, 1))
                {
                    g_dialArray[dialID].pathCount += (sbyte)dial_IsConnectedToDial(dialID, 1);
                }
                if (dial_IsValidPath(dialID, 5))
                {
                    g_dialArray[dialID].pathCount += (sbyte)dial_IsConnectedToDial(dialID, 5);
                }
            }
        }
        /// <summary>
        /// Turns a pending dropBall into an actual ball. Type 8 always drops through side 3. Type 3
        /// drops through the side it faces, but only when that is side 2, 3 or 4; facing 0, 1 or 5
        /// leaves dropBall set.
        /// </summary>
        public void dial_TestForDroppingBalls(int dialID)
        {
            if (g_dialArray[dialID].type == 8)
            {
                if (g_dialArray[dialID].dropBall == true)
                {
                    g_dialArray[dialID].dropBall = false;
                    ball_Drop(dialID, 3, false, dialID);
                }
            }

            if (g_dialArray[dialID].type == 3)
            {
                if (g_dialArray[dialID].dropBall == true)
                {
                    if (g_dialArray[dialID].direction == 2)
                    {
                        g_dialArray[dialID].dropBall = false;
                        ball_Drop(dialID, 2, false, dialID);
                    }
                    if (g_dialArray[dialID].direction == 3)
                    {
                        g_dialArray[dialID].dropBall = false;
                        ball_Drop(dialID, 3, false, dialID);
                    }
                    if (g_dialArray[dialID].direction == 4)
                    {
                        g_dialArray[dialID].dropBall = false;
                        ball_Drop(dialID, 4, false, dialID);
                    }
                }
            }
        }

        /// <summary>
        /// Per-update work for one dial. It updates the fall, rebuilds the open sides and plays the
        /// landing sound, then (in stage 7, once nothing is dropping) runs path tests, the
        /// chain-reaction check and ball drops, then removes balls and turns the dial's rotation
        /// toward its direction. Nothing happens in demo mode after story stage 5 or once the
        /// game-over message has shown.
        /// </summary>
        public void dial_Update(int dialID)
        {
            if (gameData.inDemoMode && gameData.storyStage > 5)
                return;

            if (g_gameOverMessageShown == true)
                return;

            // areDialsMoving is only ever set here. Any dial still falling or bouncing blocks the
            // hint, the path highlight and ball_Drop.
            if (g_dialArray[dialID].dropAmount != 0 || g_dialArray[dialID].dropVelocity != 0)
            {
                gameData.areDialsMoving = true;
            }

            dial_UpdateDropping(dialID);
            dial_CalcValidPaths(dialID);
            dial_CheckForPlinkNoise(dialID);

            // Path and drop tests wait until gameData.dropping has run out after the last bounce
            // and no new dials are dropping, so paths are judged only on a settled board.
            if (g_droplitzStage == 7 && gameData.dropping <= 0 && !gameData.droppingNewDials)
            {
                dial_TestForPaths(dialID);

                // A path completed while okToTestChainReaction is set (outside the tutorial, with
                // at least one path made this round) counts as a chain reaction. The flag is
                // cleared here, so this fires once until the flag is set again, and
                // RotateDialUnderCursor clears the flag and the streak whenever the player turns a
                // dial.
                if (gameData.okToTestChainReaction == true && g_inTutorial == false &&
                    gameData.numPathsMadeInRound > 0 && gameData.pathComplete == true)
                {
                    gameData.chainReactionsInARow++;
                    if (gameData.storyStageMessage <= 0)
                    {
                        gameData.chainReactionMessage = 3000;
                        gameData.messageBoxText = 224;
                        gameData.messageBoxPosX = 8192;
                    }
                    cyrerio_vibrate(0x64);
                    p_playSound(15, 128, 1);
                    debug_text("/vibrate!/====== cr foun! =========");
                    gameData.okToTestChainReaction = false;
                    board_SetExpressionEyes(4);
                    board_SetExpressionMouth(2);
                }

                // In single-dropper mode only dials in columns below 0 may drop balls.
                if (g_inSingleDropperMode == false || g_dialArray[dialID].column < 0)
                {
                    dial_TestForDroppingBalls(dialID);
                }
            }
            KillBallsInDial(dialID, false);

            // rotation follows direction << 10, so 1024 is one side and 6144 is a full turn. It
            // turns 7 units per unit of frame time, stopping exactly on the target.
            if (g_dialArray[dialID].turningCCW == true)
            {
                // Turning counter-clockwise always counts down, so a target above the current
                // rotation is approached by first adding a full turn. Example: direction 0 to 5
                // gives target 5120 and rotation 0, which becomes 6144 and then runs down to 5120,
                // which is one side, not five.
                if (g_dialArray[dialID].rotation < (g_dialArray[dialID].direction << 10))
                {
                    g_dialArray[dialID].rotation = g_dialArray[dialID].rotation + 6144;
                }
                if (g_dialArray[dialID].rotation > (g_dialArray[dialID].direction << 10))
                {
                    g_dialArray[dialID].rotation = g_dialArray[dialID].rotation - (7 * timedelta);
                    if (g_dialArray[dialID].rotation < (g_dialArray[dialID].direction << 10))
                    {
                        g_dialArray[dialID].rotation = (g_dialArray[dialID].direction << 10);
                    }
                }
            }
            else
            {
                // The clockwise case is the mirror: a target below the current rotation is reached
                // by first taking off a full turn and then counting up.
                if (g_dialArray[dialID].rotation > (g_dialArray[dialID].direction << 10))
                {
                    g_dialArray[dialID].rotation = g_dialArray[dialID].rotation - 6144;
                }
                if (g_dialArray[dialID].rotation < (g_dialArray[dialID].direction << 10))
                {
                    g_dialArray[dialID].rotation = g_dialArray[dialID].rotation + (7 * timedelta);
                    if (g_dialArray[dialID].rotation > (g_dialArray[dialID].direction << 10))
                    {
                        g_dialArray[dialID].rotation = (g_dialArray[dialID].direction << 10);
                    }
                }
            }
        }

        /// <summary>
        /// Removes balls within 512 board units of this dial's stored position, about 30 pixels
        /// across or 50 pixels down. Without force, only balls coming from or heading to a type 9
        /// dial are tested. Dials above index 4 that are already on a finished path keep their
        /// balls.
        /// </summary>
        public void KillBallsInDial(int dial, bool force)
        {
            if (dial > 4 && g_dialArray[dial].pathMade == true)
            {
                return;
            }
            for (int ball = 0; ball < 50; ball++)
            {
                if (g_ballArray[ball].inUse == true)
                {
                    bool kill = false;
                    if (g_dialArray[g_ballArray[ball].fromDial].type == 9 ||
                        g_dialArray[g_ballArray[ball].targetDial].type == 9 || force == true)
                    {
                        int xdist = g_dialArray[dial].x - (g_ballArray[ball].posX);
                        int ydist = g_dialArray[dial].y - g_ballArray[ball].posY;

                        xdist <<= 16;
                        ydist <<= 16;

                        // The offsets are scaled up by 2^16 for dist and the result scaled back
                        // down, so the comparison is in board units.
                        int distToPos = dist(xdist, ydist) >> 16;
                        int radiusToDial = 512;
                        if (distToPos < radiusToDial)
                        {
                            kill = true;
                        }
                    }
                    // A removed ball frees its slot; a bonus ball also returns one ball to the
                    // pool (ball_AddToBallPool).
                    if (kill == true)
                    {
                        p_playSound(13, 128, 1);
                        particles_TriggerFromBall(ball, 2);
                        g_ballArray[ball].inUse = false;
                        if (g_ballArray[ball].isBonus == true)
                        {
                            ball_AddToBallPool();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// True when this dial's side is open and allowed. In single-dropper mode columns above 0
        /// allow no side and column 0 allows neither 1 nor 2. Column -2 never allows 4 or 5, and
        /// column 2 never allows 1 or 2, so paths can't leave the board's outer columns.
        /// </summary>
        public bool dial_IsValidPath(int dialID, int direction)
        {
            int column = g_dialArray[dialID].column;
            if (column > 0 && g_inSingleDropperMode == true)
                return false;

            if (column == 0 && g_inSingleDropperMode == true)
            {
                if (direction == 1 || direction == 2)
                    return false;
            }

            if (g_dialArray[dialID].column == -2)
            {
                if (direction == 5 || direction == 4)
                    return false;
            }

            if (g_dialArray[dialID].column == 2)
            {
                if (direction == 2 || direction == 1)
                    return false;
            }

            // Reads the flags from dial_CalcValidPaths; stale flags would report the old
            // orientation.
            if (g_dialPaths[(dialID * 6) + direction] == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Turns a dial one side, unless it is in row -2 or row 3 or already on a made path. A
        /// direction of 1 is the only value that marks the turn counter-clockwise for the animation
        /// in dial_Update.
        /// </summary>
        public void dial_RotateInDirection(int dialID, int direction)
        {
            if (g_dialArray[dialID].row == -2 || g_dialArray[dialID].row == 3)
                return;

            // no rotation if the path has already been made
            if (g_dialArray[dialID].pathMade == true)
                return;

            p_playSound(9, 128, 1);

            // Example: direction 0 turned with 1 becomes Wrap(-1) = 5; with -1 it becomes 1.
            g_dialArray[dialID].direction -= direction;
            g_dialArray[dialID].direction = Wrap(g_dialArray[dialID].direction);

            if (direction == 1)
                g_dialArray[dialID].turningCCW = true;
            else
                g_dialArray[dialID].turningCCW = false;
        }

        /// <summary>
        /// Returns the board dial (index 5 to 24) nearest the ball, or -1 when none is closer than
        /// 101 board units. A tie keeps the lower index because the test is strictly less.
        /// </summary>
        public int dial_GetDialUnderBall(int ball)
        {
            int overDial = -1;

            int nearestDist = 101;
            {
                for (int dial = 5; dial < 25; dial++)
                {
                    int dialX = g_dialArray[dial].x;

                    int dialY = g_dialArray[dial].y;

                    int dx = dialX - g_ballArray[ball].posX;
                    int dy = dialY - g_ballArray[ball].posY;

                    {
                        dx <<= 16;
                        dy <<= 16;
                        int distToPos = dist(dx, dy) >> 16;

                        if (distToPos < nearestDist)
                        {
                            nearestDist = distToPos;
                            overDial = dial;
                        }
                    }
                }
            }
            return overDial;
        }

        /// <summary>
        /// Turns the dial at grid cell x, y and returns its index, or -1 when the cell is outside
        /// 0..29, the tutorial locks it or its path is made.
        /// </summary>
        public int RotateDialUnderCursor(int x, int y, int direction)
        {
            int dialID;

            // Any turn attempt, even a rejected one, ends the chain-reaction streak and stops this
            // move from counting as a chain reaction.
            gameData.okToTestChainReaction = false;
            gameData.chainReactionsInARow = 0;

            dialID = (x) + (y * g_columns);

            if (dialID < 0 || dialID >= 30)
                return -1;

            if (g_inTutorial == true && dialID != g_tutorialHighlightDial1 && dialID != g_tutorialHighlightDial2)
            {
                return -1;
            }

            if (g_dialArray[dialID].pathMade == true)
            {
                return -1;
            }

            if (g_dialArray[dialID].pathMade == false)
                dial_RotateInDirection(dialID, direction);

            // Types below 5 move the cursor to the cell, shifted by 2 on both axes.
            if (g_dialArray[dialID].type < 5)
            {
                g_cursorX = x - 2;
                g_cursorY = y - 2;
            }
            // force true removes every ball near the turned dial, whatever dial it came from or
            // was heading to.
            KillBallsInDial(dialID, true);

            return dialID;
        }
        /// <summary>
        /// Maps the pointer's x (already in board units) to a grid column from 0 to 4, or -1. A
        /// pointer at the board centre gives 2.5 dial widths, so column 2. The negative check runs
        /// before dividing because integer division would turn anything from -1 dial width to 0
        /// into column 0.
        /// </summary>
        public int GetCursorXFromPoint()
        {
            int dialSizeX = (dro_getDialSizeX() << 13) / 480;
            int boardCenX = (g_boardCenX << 13) / 480;

            int tx = g_pointerX - boardCenX;
            tx += (dialSizeX >> 1);
            tx += (dialSizeX << 1);
            if (tx < 0)
            {
                return -1;
            }
            tx = tx / dialSizeX;

            if (tx > 4)
                return -1;

            return tx;
        }

        /// <summary>
        /// Maps the pointer's y to a grid row 0..5 for column x, or -1. It uses a fixed dial height
        /// of (101 &lt;&lt; 13) / 800 = 1034 board units.
        /// </summary>
        public int GetCursorYFromPoint(int x)
        {
            int dialSizeY = (101 << 13) / 800;
            int boardMinY = (g_boardMinY << 13) / 800;

            int ty = g_pointerY - boardMinY;

            // Even columns sit half a dial lower on screen (see dial_Paint), so 517 is taken off
            // first. Example: an even column with the pointer 1034 units below boardMinY gives
            // 1034 - 517 + 1034 = 1551, so row 1.
            if ((x & 1) == 0)
            {
                ty -= dialSizeY >> 1;
            }
            ty += dialSizeY;
            if (ty < 0)
            {
                return -1;
            }
            ty = ty / dialSizeY;

            if (ty > 5)
                return -1;

            return ty;
        }

        /// <summary>
        /// Turns the dial under the pointer; both axis lookups must succeed before
        /// RotateDialUnderCursor checks the cell further.
        /// </summary>
        public int RotateDialUnderPoint(int direction)
        {
            int tx = GetCursorXFromPoint();

            if (tx == -1)
                return -1;

            int ty = GetCursorYFromPoint(tx);

            if (ty == -1)
                return -1;

            int dialID = tx + (ty * g_columns);

            debug_text("dial close to SE = " + (g_dialCloseTo[(dialID * 6) + 2]));
            return RotateDialUnderCursor(tx, ty, direction);
        }

        /// <summary>
        /// Checks whether the neighbour on side direction of fromDialID connects back to it,
        /// returning 1 or 0. A connection first recurses on from the neighbour through its open
        /// sides 0, 1 and 5, then counts the connection on the neighbour, drops bonus balls, and
        /// locks and scores the dials.
        /// </summary>
        public int dial_IsConnectedToDial(int fromDialID, int direction)
        {
            int dialID = g_dialCloseTo[(fromDialID * 6) + direction];

            if (dialID == -1)
                return 0;

            int column = g_dialArray[dialID].column;
            if (column > 0 && g_inSingleDropperMode == true)
                return 0;

            // In the tutorial, board dials (indices 5 to 24) join a path only when marked for the
            // tutorial.
            if (g_inTutorial == true && dialID > 4 && dialID < (25) && g_dialArray[dialID].highlightForTutorial == false)
            {
                return 0;
            }

            // The neighbour must be open on the side facing back: a search going out through side
            // 0 needs the neighbour's side 3 open.
            if (dial_IsValidPath(dialID, Wrap(direction + 3)))
            {
                if (dial_IsValidPath(dialID, 0))
                {
                    dial_IsConnectedToDial(dialID, 0);
                }
                if (dial_IsValidPath(dialID, 1))
                {
                    dial_IsConnectedToDial(dialID, 1);
                }
                if (dial_IsValidPath(dialID, 5))
                {
                    dial_IsConnectedToDial(dialID, 5);
                }

                // The recursion runs before the pathMade checks below. A chain that reaches a type
                // 8 or type 3 dial marks that dial first, and as each call returns its neighbour
                // already has pathMade, so the marking runs back down to the starting dial.
                g_dialArray[dialID].pathCount++;

                // DROP BALL
                // make sure bonus ball is dropped if needed  
                if (g_dialArray[dialID].type == 8 || g_dialArray[dialID].type == 3 || g_dialArray[dialID].pathMade == true)
                {
                    // Don't drop the balls in the tutorial.
                    if (g_inTutorial == false || (g_tutorialHighlightDial1 == -1 && g_tutorialHighlightDial2 == -1))
                    {
                        // First time, just drop one bonus ball
                        if ((g_dialArray[dialID].pathMade == false) && (g_dialArray[dialID].canRemove == false))
                        {
                            // A dial's first connection drops one bonus ball back toward
                            // fromDialID and sets canRemove, so that this first drop happens only
                            // once.
                            ball_Drop(dialID, Wrap(direction + 3), true, dialID);
                            g_dialArray[dialID].canRemove = true;
                            g_dialArray[dialID].bonusBallsDropped++;
                        }
                        else
                            // Extra bonus ball drop, drop as many balls as there are paths through a dial
                            if (g_dialArray[dialID].type == 8 || g_dialArray[dialID].type == 3)
                            {
                                // Type 8 and type 3 dials then drop one more bonus ball each time
                                // a search finds them, until bonusBallsDropped catches up with
                                // pathCount. Example: pathCount 3 with 1 already dropped allows
                                // another drop now.
                                if (g_dialArray[dialID].bonusBallsDropped < g_dialArray[dialID].pathCount)
                                {
                                    ball_Drop(dialID, Wrap(direction + 3), true, dialID);
                                    g_dialArray[dialID].bonusBallsDropped++;
                                }
                            }
                    }

                    // Reaching either tutorial dial, as this dial or as the one searched from,
                    // clears its highlight; once both are -1, bonus drops are allowed in the
                    // tutorial.
                    if (g_inTutorial == true)
                    {
                        if (dialID == g_tutorialHighlightDial1 || fromDialID == g_tutorialHighlightDial1)
                            g_tutorialHighlightDial1 = -1;
                        if (dialID == g_tutorialHighlightDial2 || fromDialID == g_tutorialHighlightDial2)
                            g_tutorialHighlightDial2 = -1;
                    }

                    // locked makes the particles, the one point of round score and the floating
                    // score happen only the first time the dial joins a path.
                    if (g_dialArray[dialID].locked == false)
                    {
                        particles_TriggerFromDial(dialID, 8);
                        g_dialArray[dialID].locked = true;
                        gameData.roundScore++;
                        floatyscore_Add(g_dialArray[dialID].x, g_dialArray[dialID].y, 1, false);
                    }
                    g_dialArray[dialID].pathMade = true;
                    g_dialArray[fromDialID].pathMade = true;
                    gameData.pathComplete = true;
                }
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Brings a side number back into 0..5 by adding or subtracting 6 once, so inputs from -6
        /// to 11 are handled. Example: direction 4 plus 3 gives 7, which becomes 1.
        /// </summary>
        public int Wrap(int value)
        {
            if (value < 0)
            {
                value = value + 6;
                Wrap(value);
            }
            if (value > 5)
            {
                value = value - 6;
                Wrap(value);
            }
            return value;
        }

        // ball_Methods

        public void ball_DoAllocs()
        {
            // Creates the 50 ball slots that ball_Drop, ball_Move and KillBallsInDial loop over,
            // and resets the snap flags and the shared ball speed.
            g_ballArray = new BallObject[50];
            for (int i = 0; i < g_ballArray.Length; i++)
            {
                g_ballArray[i] = new BallObject();
            }
            g_snapBallsToTarget = false;
            g_snapBallsWasWidescreen = false;
            g_ballSpeed = 0;
        }
        /// <summary>
        /// After this g_ballArray is null, and ball code can't run again until ball_DoAllocs
        /// creates it anew.
        /// </summary>
        public void ball_DestroyBalls()
        {
            for (int i = 0; i < g_ballArray.Length; i++)
            {
                g_ballArray[i] = null;
            }
            g_ballArray = null;

        }
        /// <summary>
        /// Resets one slot to unused, with -1 marking no position, target or source dial.
        /// </summary>
        public void ball_Init(int ballID)
        {
            g_ballArray[ballID].inUse = false;
            g_ballArray[ballID].checkTransition = false;
            g_ballArray[ballID].distTravelled = 0;
            g_ballArray[ballID].posX = -1;
            g_ballArray[ballID].posY = -1;
            g_ballArray[ballID].targetX = -1;
            g_ballArray[ballID].targetY = -1;
            g_ballArray[ballID].direction = 0;
            g_ballArray[ballID].targetDial = -1;
            g_ballArray[ballID].fromDial = -1;
            g_ballArray[ballID].droppedFrom = -1;
            g_ballArray[ballID].leapTimer = 0;
            g_ballArray[ballID].lastUpdateTime = 0; // 60fps stuff

            g_ballArray[ballID].isBonus = false;
            g_ballArray[ballID].fromDropper = false;
            g_ballArray[ballID].isScared = false;
            g_ballArray[ballID].leaping = false;
        }

        /// <summary>
        /// Moves one ball by one step of length delta and returns true when it reaches its target.
        /// Its speed depends on the game mode and on progress, and the value stored in g_ballSpeed
        /// also sets the dropper pause. Positions are board units.
        /// </summary>
        public bool ball_MoveAStep(int ballID, int delta)
        {
            int deltaX = 0;
            int deltaY = 0;
            int distance = 0;
            int travelSpeed = -1;

            int ballSpeed;

            // Tutorial balls move at a fixed 1536 per unit of delta.
            if (g_inTutorial)
            {
                travelSpeed = 512 * delta * 3;
            }
            else
            {
                ballSpeed = 0;
                switch (g_gameMode)
                {
                    // This mode also recomputes dropDelay here. Example: story stage 11 with 5
                    // paths gives speed 512 + 60 + 50 = 622 and dropDelay 10000 - 200 - 200 =
                    // 9600; the delay never goes below 1000.
                    case 203:
                        ballSpeed = 512 + (6 * (gameData.storyStage - 1));
                        ballSpeed += gameData.statPathsMadeInStage * 10;

                        gameData.dropDelay = 10000 - ((((gameData.storyStage - 1) / 5) * 100));
                        gameData.dropDelay -= gameData.statPathsMadeInStage * 40;
                        if (gameData.dropDelay < 1000)
                            gameData.dropDelay = 1000;
                        break;

                    case 207:
                    case 211:
                        ballSpeed = 768 + (15 * gameData.statClears);
                        break;

                    case 212:
                        ballSpeed = 1024 + (20 * gameData.statClears);
                        break;

                    case 209:
                    case 210:
                        ballSpeed = 512 + (10 * gameData.statClears);
                        break;

                    case 213:
                        ballSpeed = 1024;
                        break;

                    default:
                        ballSpeed = 512;
                        break;
                }
                // Speed is capped at 4096 per unit of delta in every mode.
                if (ballSpeed > 4096)
                    ballSpeed = 4096;

                travelSpeed = ballSpeed * delta;
            }
            g_ballSpeed = travelSpeed;

            // A leaping ball ignores the mode speed.
            if (g_ballArray[ballID].leaping == true)
                travelSpeed = 4608 * delta;

            // In widescreen a ball heading for a type 7 dial aims at the bottom edge of the board
            // (8192).
            if (g_widescreen == true && g_dialArray[g_ballArray[ballID].targetDial].type == 7)
            {
                g_ballArray[ballID].targetY = 1 << 13;
            }
            deltaX = g_ballArray[ballID].targetX - g_ballArray[ballID].posX;
            deltaY = g_ballArray[ballID].targetY - g_ballArray[ballID].posY;

            int scaledDx = deltaX << 16;
            int scaledDy = deltaY << 16;

            distance = dist(scaledDx, scaledDy) >> 16;
            // A zero distance is made 1 so the division below can't fail.
            if (distance == 0)
            {
                distance = 1;
            }

            // oob is 50 pixels in horizontal board units: (50 << 13) / 480 = 853.
            int oob = 50;
            oob <<= 13;
            oob /= 480;

            // A ball that has to move up more than 853 units is snapped onto its target at once
            // instead of moving there.
            if (deltaY < 0 && distance > oob)
            {
                g_ballArray[ballID].posX = g_ballArray[ballID].targetX;
                g_ballArray[ballID].posY = g_ballArray[ballID].targetY;
                travelSpeed = 0;
                distance = 0;
            }

            // checkTransition is set when the ball is within 853 units of its target, or when this
            // step moves it down by more than 426.
            if (distance < oob)
            {
                g_ballArray[ballID].checkTransition = true;
            }
            else
            {
                g_ballArray[ballID].checkTransition = false;
            }

            int movementInPixels = 0;
            int speedFactor = 0;
            if (g_ballArray[ballID].isBonus)
            {
                speedFactor = 2;
            }
            else
            {
                speedFactor = 1;
            }

            // Bonus balls move at twice the speed, and fast-forward makes them four times faster
            // again; normal balls ignore fast-forward.
            if (gameData.fastForward == true && g_ballArray[ballID].isBonus)
            {
                movementInPixels = (travelSpeed * speedFactor) << 2;
            }
            else
            {
                movementInPixels = (travelSpeed * speedFactor);
            }

            g_ballArray[ballID].distTravelled = g_ballArray[ballID].distTravelled + movementInPixels;

            int moveX = 0;
            int moveY = 0;

            // normalise it
            moveX = (deltaX * movementInPixels) >> 10;
            moveY = (deltaY * movementInPixels) >> 10;

            // The step is split along the direction of travel: movement is times 1024, so the >>
            // 10 and the division by distance give board units. Example: speed 512 at delta 16 is
            // 8192, and a ball 1000 units straight above its target moves 8000 / 1000 = 8 down.
            if (distance != 0)
            {
                moveX = moveX / distance;
                moveY = moveY / distance;
            }

            movementInPixels = movementInPixels >> 10;

            // Leap
            if (g_ballArray[ballID].leaping == true && g_ballArray[ballID].leapTimer < 400)
            {
                // While leapTimer is under 400, the vertical step follows an arc instead of the
                // target: up, getting slower, during the first 200 and then down, getting faster.
                // Example: a step of 8 at a timer of 100 gives -4, and at 300 gives 4. The
                // sideways step is doubled.
                g_ballArray[ballID].leapTimer += delta;
                if (g_ballArray[ballID].leapTimer < 400)
                {
                    moveY = -((movementInPixels * (200 - g_ballArray[ballID].leapTimer))) / 200;
                }
                else
                {
                    moveY = (movementInPixels * (g_ballArray[ballID].leapTimer - 200)) / 200;
                }
                moveX = (moveX * 100) / 50;
            }

            // move
            g_ballArray[ballID].posX += moveX;
            g_ballArray[ballID].posY += moveY;

            if (moveY > oob >> 1)
            {
                g_ballArray[ballID].checkTransition = true;
            }

            // are we there yet?
            if (distance <= movementInPixels)
            {
                // A leap that reaches its target isn't an arrival: the ball stops leaping,
                // retargets to the dial's resting row height (fixed 101-pixel rows, same offsets
                // as dial_Paint) and keeps going.
                if (g_ballArray[ballID].leaping == true)
                {
                    g_ballArray[ballID].leaping = false;
                    int ty = (g_dialArray[g_ballArray[ballID].targetDial].row + 1) * 101;

                    ty += 50;
                    if ((g_dialArray[g_ballArray[ballID].targetDial].column & 1) == 0)
                    {
                        ty += 50;
                    }
                    ty += g_boardMinY + g_screenBounceY;
                    ty = (ty << 13) / 800;
                    g_ballArray[ballID].targetY = ty;
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Advances an in-use ball by a fixed step, spawning a trail particle whenever
        /// distTravelled reaches 100; returns true when the ball arrives.
        /// </summary>
        public bool ball_Move(int ballID)
        {
            if (g_ballArray[ballID].inUse == true)
            {
                if (g_ballArray[ballID].distTravelled >= 100)
                {
                    if (g_ballArray[ballID].isBonus == true)
                    {
                        particles_TriggerFromBall(ballID, 6);
                    }
                    else
                    {
                        particles_TriggerFromBall(ballID, 5);
                    }
                    g_ballArray[ballID].distTravelled -= 100;
                }
                // Frames longer than 16 move the ball one step of the full frame time. Shorter
                // frames add up in lastUpdateTime until above 16, then move one 16 step and keep
                // the remainder. Example: frames of 10 step on the second frame and carry 4.
                if (g_limitedTimedelta > 16)
                {
                    if (ball_MoveAStep(ballID, g_limitedTimedelta))
                        return true;
                }
                else
                {
                    g_ballArray[ballID].lastUpdateTime = g_ballArray[ballID].lastUpdateTime + g_limitedTimedelta;
                    if (g_ballArray[ballID].lastUpdateTime > 16)
                    {
                        g_ballArray[ballID].lastUpdateTime = g_ballArray[ballID].lastUpdateTime - 16;

                        if (ball_MoveAStep(ballID, 16))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Starts a ball at fromDialID heading to its neighbour on side direction. Normal balls
        /// need balls in the pool and a non-zero dropDelay. No ball starts while dials move, and a
        /// dial that has dropped bonus balls starts no more normal ones. With all 50 slots in use
        /// nothing happens.
        /// </summary>
        public void ball_Drop(int fromDialID, int direction, bool isBonus, int droppedFromID)
        {
            if ((gameData.ballsInPool <= 0 || gameData.dropDelay == 0) && !isBonus)
                return;

            if (gameData.areDialsMoving == true)
                return;

            if (g_dialArray[fromDialID].bonusBallsDropped > 0 && isBonus == false)
                return;

            int xorig = g_dialArray[fromDialID].x;
            int yorig = g_dialArray[fromDialID].y;
            // Takes the first free slot.
            for (int i = 0; i < 50; i++)
            {
                if (g_ballArray[i].inUse == false)
                {
                    g_ballArray[i].fromDial = fromDialID;
                    g_ballArray[i].targetDial = g_dialCloseTo[(fromDialID * 6) + direction];

                    // Quick fix for ghost balls
                    if (g_ballArray[i].targetDial == -1)
                    {
                        // Without a neighbour on that side the slot stays unused and the ball
                        // bursts at once; a bonus ball goes back to the pool.
                        p_playSound(13, 128, 1);
                        particles_TriggerFromBall(i, 2);
                        g_ballArray[i].inUse = false;
                        if (isBonus == true)
                        {
                            ball_AddToBallPool();
                        }
                        return;
                    }
                    g_ballArray[i].inUse = true;
                    g_ballArray[i].posX = xorig;
                    g_ballArray[i].posY = yorig;
                    g_ballArray[i].isScared = false;
                    g_ballArray[i].leaping = false;
                    g_ballArray[i].leapTimer = 0;
                    g_ballArray[i].direction = direction;
                    // The target is worked out the same way as in dial_Paint, but without the drop
                    // offset, so it is the dial's resting place.
                    int tx = (g_dialArray[g_ballArray[i].targetDial].column) * dro_getDialSizeX();
                    int ty = (g_dialArray[g_ballArray[i].targetDial].row + 1) * dro_getDialSizeY();

                    // Outside that mode, a normal ball from a type 8 dial (not widescreen, pool
                    // not empty) aims 50 pixels higher.
                    if (g_gameMode != 213 && !isBonus)
                    {
                        if (g_widescreen == false && gameData.ballsInPool > 0 && g_dialArray[fromDialID].type == 8)
                        {
                            ty -= 50;
                        }
                    }
                    ty += 50;
                    if ((g_dialArray[g_ballArray[i].targetDial].column & 1) == 0)
                    {
                        ty += 50;
                    }

                    tx = tx + g_boardCenX + g_screenBounceX;
                    ty = ty + g_boardMinY + g_screenBounceY;

                    // tx and ty are in screen pixels; convert them to board coordinates.
                    tx = (tx << 13) / 480;
                    ty = (ty << 13) / 800;

                    g_ballArray[i].targetX = tx;
                    g_ballArray[i].targetY = ty;
                    g_ballArray[i].isBonus = isBonus;
                    g_ballArray[i].droppedFrom = droppedFromID;
                    // fromDial is overwritten with droppedFromID, so callers decide which dial
                    // KillBallsInDial treats as the source.
                    g_ballArray[i].fromDial = droppedFromID;
                    g_ballArray[i].fromDropper = true;

                    // Only balls from type 8 or type 3 dials change the multiplier, stats, face
                    // expression and pool.
                    if (g_dialArray[fromDialID].type == 8 || g_dialArray[fromDialID].type == 3)
                    {
                        if (isBonus == true)
                        {
                            p_playSound(14, 128, 1);

                            gameData.multi++;

                            if (gameData.multi > gameData.statHighestMulti)
                                gameData.statHighestMulti = gameData.multi;

                            if (g_inTutorial == false)
                            {
                                gameData.statPathsMade++;
                                gameData.statPathsMadeInStage++;
                                if (gameData.multi > 1)
                                {
                                    g_multiplierHighlight = 1250;
                                }
                            }
                            int expressionChoice = rand() & 1;

                            board_SetExpressionMouth(1);
                            switch (expressionChoice)
                            {
                                case 0: board_SetExpressionEyes(2); break;
                                case 1:
                                default:
                                    board_SetExpressionEyes(3);
                                    board_SetExpressionCharacter(1);
                                    break;

                            }
                            if (g_inTutorial == false)
                            {
                                gameData.numPathsMadeInRound++;
                            }

                            // A bonus from one of the droppers at dials 1 and 3 sets its own timer
                            // to 0, so it expires on its next update. The other dropper is moved
                            // to half of dropDelay, and both pauses are cleared.
                            if (g_dialArray[fromDialID].type == 8)
                            {
                                g_dialArray[fromDialID].timer = 0;
                                if (fromDialID == 1)
                                {
                                    g_dialArray[3].timer = gameData.dropDelay >> 1;
                                }
                                else
                                {
                                    g_dialArray[1].timer = gameData.dropDelay >> 1;
                                }
                                g_dialArray[1].dropPauseDelay = 0;
                                g_dialArray[3].dropPauseDelay = 0;
                            }
                        }
                        else
                        {
                            p_playSound(12, 128, 1);
                        }

                        // A normal ball uses up a pool ball (except in that mode). When not
                        // widescreen and the frame is shorter than 150, it starts from the pool at
                        // board x 4096, the middle of the board, and leaps onto the board when
                        // fired by a type 8 dial.
                        if (g_gameMode != 213 && gameData.ballsInPool > 0 && !isBonus)
                        {
                            gameData.ballsInPool--;

                            if (g_widescreen == false && timedelta < 150)
                            {
                                g_ballArray[i].posX = 4096;
                                g_ballArray[i].posY = (g_poolY << 13) / 800;

                                // Over the dial.
                                if (g_dialArray[fromDialID].type == 8)
                                {
                                    g_ballArray[i].leaping = true;
                                    g_ballArray[i].leapTimer = 0;
                                }
                            }
                        }
                    }
                    // Particles are started on every successful drop.
                    particles_TriggerFromBall(i, 7);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns one ball to the pool, capped at 14; in mode 207 the pool is never refilled.
        /// </summary>
        public void ball_AddToBallPool()
        {
            if (g_gameMode == 207)
                return;

            gameData.ballsInPool++;
            if (gameData.ballsInPool > 14)
            {
                gameData.ballsInPool = 14;
            }
        }
    }
}
