/*
 * Runs one frame of the dial-and-ball puzzle game. game_UpdateGameLoop ticks shared timers, clears
 * per-frame dial path flags, dispatches on g_droplitzStage, and returns false once stage 8 has no
 * popup left; game_Paint and game_PaintBackground draw the score, banners and colour glow that
 * those timers drive. game_TestForImpossibleBoard runs the recursive game_CanThisDialDoThis search
 * over the six-entry neighbour table g_dialCloseTo. When no route exists, it turns dials into type
 * 9 and calls game_KillSpareBalls so balls heading to them are scored and removed. Touch handlers
 * convert 480 by 800 screen pixels into a 0..8192 board space, pick the cursor dial, and hit-test
 * the rotate, fast-forward, pause, skip and pool buttons. All these methods share the partial
 * class's fields and gameData, so the order of updates within a frame matters.
 */
namespace TalteVan
{
    public partial class TalteVan
    {
        /// <summary>
        /// Advances the game by one frame of timedelta. It returns false only when stage 8 is
        /// reached with no popup showing, which tells the caller to leave the game; every other
        /// path returns true after board_Update.
        /// </summary>
        public bool game_UpdateGameLoop()
        {
            // While dials are still dropping, the hint delay is pinned at 2000, so the countdown
            // to a hint only starts once dropping has run out.
            if (gameData.dropping > 0)
            {
                gameData.dropping -= timedelta;
                gameData.delayUntilHint = 2000;
            }
            // A pending music restart stops every effect; sound 5 is started again only when
            // option 14 is 1, the value game_resetOptions sets.
            if (g_restartMusic)
            {
                g_restartMusic = false;
                sfx_stopAll();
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
            }
            game_SetTheme();
            if (g_popup_inputDelay > 0)
            {
                g_popup_inputDelay -= timedelta;
            }
            // The hint countdown and the hint-button timer are shorts, so timedelta is narrowed
            // before subtracting; the values assigned in this file (2000, 3000, 7000) all fit well
            // within short range.
            if (gameData.delayUntilHint > 0)
            {
                if (gameData.haveCheatPathHint)
                {
                    gameData.delayUntilHint = 0;
                }
                gameData.delayUntilHint = (short)(gameData.delayUntilHint - (short)timedelta);
            }
            if (gameData.hintPressed > 0)
            {
                gameData.hintPressed = (short)(gameData.hintPressed - (short)timedelta);
            }
            // Per-frame tallies, and the path count and pathMade flag of each of the 30 dials, are
            // cleared before the stage update. Anything that reads them later in the frame, such
            // as game_IsThereAFullHouse, therefore sees only what this frame set.
            gameData.bonusBalls = 0;
            gameData.tilesToRemove = 0;
            int index = 0;
            for (; index < 30; index++)
            {
                g_dialArray[index].pathCount = 0;
                g_dialArray[index].pathMade = false;
            }
            // Stage 0 skips drawing for one frame and moves to 2. Stage 2 runs the drop phase, 3
            // to 6 run the countdown whose texts game_Paint shows, 7 is normal play, and 8 waits
            // for the popup to close. Any other stage value goes straight to board_Update.
            switch (g_droplitzStage)
            {
                case 0:
                    gameData.skipDraw = true;
                    g_droplitzStage = 2;
                    break;
                case 2:
                    game_UpdateGameStateDrop();
                    break;
                case 3:
                case 4:
                case 5:
                case 6:
                    game_UpdateGameState321GO();
                    break;
                case 7:
                    game_UpdateGameStatePlay();
                    break;
                case 8:
                    // After a story ends, particles keep animating while the end popup is open;
                    // closing the popup exits the game.
                    if (g_storyOver)
                    {
                        index = 0;
                        for (; index < 500; index++)
                        {
                            particle_Update(index);
                        }
                    }
                    if (!g_popup_show)
                    {
                        debug_text("exiting game");
                        return false;
                    }
                    break;
            }
            board_Update();
            // Fireworks only run in game mode 203 once the story is over, and only after the board
            // has updated for this frame.
            if (g_gameMode == 203 && g_storyOver)
            {
                game_storyOverFireworks();
            }
            return true;
        }

        /// <summary>
        /// Launches one firework particle every 500 units of g_storyOverTimer. Every frame, each of
        /// dials 25, 27 and 29 also gets an independent one-in-four chance of a particle burst.
        /// </summary>
        public void game_storyOverFireworks()
        {
            g_storyOverTimer -= timedelta;
            if (g_storyOverTimer <= 0)
            {
                // Adding 500 rather than resetting keeps the interval steady when a large
                // timedelta overshoots; a timer at -30 becomes 470.
                g_storyOverTimer += 500;
                if (!g_popup_show)
                {
                    // The launch sound is skipped while a popup is open, but the particle still
                    // starts.
                    p_playSound(25, 128, 1);
                }
                // Scans the 500-slot particle pool from the top down for the first free slot,
                // meaning life at or below zero; if none is free, no firework starts this time.
                // The start point 4096, 8192 is the horizontal centre and bottom edge in the
                // 0..8192 board space.
                for (int particleIndex = 499; particleIndex >= 0; particleIndex--)
                {
                    if (g_particleArray[particleIndex].life <= 0)
                    {
                        particle_Start(particleIndex, 10, 4096, 8192);
                        particleIndex = -1;
                        break;
                    }
                }
            }
            // rand() & 3 is zero for one value in four, so each of the three dials fires on about
            // a quarter of frames.
            if ((rand() & 3) == 0)
            {
                particles_TriggerFromDial(25, 9);
            }
            if ((rand() & 3) == 0)
            {
                particles_TriggerFromDial(27, 9);
            }
            if ((rand() & 3) == 0)
            {
                particles_TriggerFromDial(29, 9);
            }
        }

        /// <summary>
        /// Removes and scores every in-use ball among the 50 slots that sits on a type 9 dial, sits
        /// on a fast-dropping dial, or is travelling along a link whose nearer end is a type 9
        /// dial. game_TestForImpossibleBoard calls it after converting dials to type 9.
        /// </summary>
        public void game_KillSpareBalls()
        {
            for (int ballIndex = 0; ballIndex < 50; ballIndex++)
            {
                if (g_ballArray[ballIndex].inUse)
                {
                    bool killBall = false;
                    int dialUnder = dial_GetDialUnderBall(ballIndex);
                    // A dial_GetDialUnderBall result of zero or below skips this test, so dial
                    // index 0 is never checked here.
                    if (dialUnder > 0)
                    {
                        // dropVelocity is shifted down 10 bits and compared with 256 per unit of
                        // timedelta; a dial falling faster than that takes the ball with it.
                        if (g_dialArray[dialUnder].type == 9 || abs(g_dialArray[dialUnder].dropVelocity >> 10) > 256 * timedelta)
                        {
                            killBall = true;
                        }
                    }
                    if (!killBall)
                    {
                        // A ball moving between two dials is killed when it is closer to the end
                        // that is type 9; if both ends are type 9, it is killed either way.
                        if (g_dialArray[g_ballArray[ballIndex].fromDial].type == 9 || g_dialArray[g_ballArray[ballIndex].targetDial].type == 9)
                        {
                            // Dial width is converted from pixels into board space: a 96-pixel
                            // dial gives (96 << 13) / 480 = 1638. Half of that is subtracted from
                            // each dial's x and y before measuring.
                            int dialSize = (dro_getDialSizeX() << 13) / 480;
                            int fromX = g_dialArray[g_ballArray[ballIndex].fromDial].x - (dialSize >> 1);
                            int fromY = g_dialArray[g_ballArray[ballIndex].fromDial].y - (dialSize >> 1);
                            int targetX = g_dialArray[g_ballArray[ballIndex].targetDial].x - (dialSize >> 1);
                            int targetY = g_dialArray[g_ballArray[ballIndex].targetDial].y - (dialSize >> 1);
                            int deltaX = g_ballArray[ballIndex].posX - fromX;
                            int deltaY = g_ballArray[ballIndex].posY - fromY;
                            // Both deltas are shifted up 16 bits before dist and the result
                            // shifted back down, so the two distances are compared in board units.
                            deltaX <<= 16;
                            deltaY <<= 16;
                            int fromDistance = dist(deltaX, deltaY) >> 16;
                            deltaX = g_ballArray[ballIndex].posX - targetX;
                            deltaY = g_ballArray[ballIndex].posY - targetY;
                            deltaX <<= 16;
                            deltaY <<= 16;
                            int targetDistance = dist(deltaX, deltaY) >> 16;
                            // Ties go to the else branch, so a ball exactly halfway between its
                            // dials is judged by its target dial.
                            if (fromDistance < targetDistance)
                            {
                                if (g_dialArray[g_ballArray[ballIndex].fromDial].type == 9)
                                {
                                    killBall = true;
                                }
                            }
                            else if (g_dialArray[g_ballArray[ballIndex].targetDial].type == 9)
                            {
                                killBall = true;
                            }
                        }
                    }
                    if (killBall)
                    {
                        particles_TriggerFromBall(ballIndex, 1);
                        // ball_AddToBallPool is called and the slot freed. Bonus balls score 2 and
                        // others 1; both add to statDroplitz and show a floating score at the
                        // ball's position.
                        ball_AddToBallPool();
                        g_ballArray[ballIndex].inUse = false;
                        if (g_ballArray[ballIndex].isBonus)
                        {
                            gameData.statDroplitz++;
                            gameData.roundScore += 2;
                            floatyscore_Add(g_ballArray[ballIndex].posX, g_ballArray[ballIndex].posY, 2, true);
                        }
                        else
                        {
                            gameData.statDroplitz++;
                            gameData.roundScore++;
                            floatyscore_Add(g_ballArray[ballIndex].posX, g_ballArray[ballIndex].posY, 1, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether any route still reaches a type 3 dial. If none does, it clears the board:
        /// every dial of type below 5 becomes type 9 and a new drop starts. Nothing happens while
        /// dials are dropping.
        /// </summary>
        public void game_TestForImpossibleBoard()
        {
            if (gameData.dropping <= 0)
            {
                bool pathFound = false;
                int dialIndex = 0;
                // Old path marks are cleared so that only the route found by this call is
                // highlighted.
                for (; dialIndex < 30; dialIndex++)
                {
                    g_dialArray[dialIndex].isInPossiblePath = false;
                }
                // The first root is dial 3 when flipTestRoot is set outside single-dropper mode,
                // and dial 1 otherwise; single-dropper mode only ever searches from dial 1.
                if (gameData.flipTestRoot && !g_inSingleDropperMode)
                {
                    dialIndex = 3;
                }
                else
                {
                    dialIndex = 1;
                }
                if (dialIndex == 3 && g_inSingleDropperMode)
                {
                    return;
                }
                // Each root is tried in direction 3. The other root is tried only when the first
                // fails and two droppers are in play.
                pathFound = game_CanThisDialDoThis(dialIndex, 3);
                if (!pathFound && !g_inSingleDropperMode)
                {
                    if (gameData.flipTestRoot)
                    {
                        dialIndex = 1;
                    }
                    else
                    {
                        dialIndex = 3;
                    }
                    pathFound = game_CanThisDialDoThis(dialIndex, 3);
                }
                // As a fallback, every type 3 dial is tried in directions 3, 4 and 2, in that
                // order. The loop stops at the first success and leaves dialIndex on that dial.
                if (!pathFound)
                {
                    dialIndex = 0;
                    for (; dialIndex < 30; dialIndex++)
                    {
                        if (g_dialArray[dialIndex].type == 3)
                        {
                            pathFound = game_CanThisDialDoThis(dialIndex, 3);
                            if (pathFound)
                            {
                                break;
                            }
                            pathFound = game_CanThisDialDoThis(dialIndex, 4);
                            if (pathFound)
                            {
                                break;
                            }
                            pathFound = game_CanThisDialDoThis(dialIndex, 2);
                            if (pathFound)
                            {
                                break;
                            }
                        }
                    }
                }
                // On success, dialIndex is the root or dial that found the route, and it is marked
                // as well.
                if (pathFound)
                {
                    g_dialArray[dialIndex].isInPossiblePath = true;
                }
                if (!pathFound)
                {
                    debug_DumpBoardMap();
                    debug_text("impossible board!");
                    // The 3000-unit no-solution banner only starts if it is not already the
                    // current message, so repeated detections don't restart its slide-in. An
                    // active story-stage message is extended to 7000, so game_Paint can bring it
                    // back after this banner ends.
                    if (gameData.messageBoxText != 222)
                    {
                        gameData.noSolutionMessage = 3000;
                        gameData.messageBoxText = 222;
                        gameData.messageBoxPosX = 8192;
                    }
                    if (gameData.storyStageMessage > 0)
                    {
                        gameData.storyStageMessage = 7000;
                    }
                    p_playSound(11, 128, 1);
                    dialIndex = 0;
                    for (; dialIndex < 30; dialIndex++)
                    {
                        // Only types 0 to 4 are cleared. Each gets two particle bursts, becomes
                        // type 9, is unlocked and marked removable, and in game mode 203 a key
                        // dial reports its loss. game_KillSpareBalls runs after each dial, so
                        // balls bound for it are scored and removed.
                        if (g_dialArray[dialIndex].type < 5)
                        {
                            particles_TriggerFromDial(dialIndex, 3);
                            particles_TriggerFromDial(dialIndex, 4);
                            g_dialArray[dialIndex].type = 9;
                            if (g_gameMode == 203 && g_dialArray[dialIndex].isKeyDial)
                            {
                                KeyDialDestroyed(dialIndex);
                            }
                            g_dialArray[dialIndex].locked = false;
                            g_dialArray[dialIndex].canRemove = true;
                            game_KillSpareBalls();
                        }
                    }
                    // Setting dropping to 300 blocks the next check until game_UpdateGameLoop
                    // counts it down, and the hint delay is held during that time.
                    gameData.droppingNewDials = true;
                    gameData.dropping = 300;
                }
            }
        }

        /// <summary>
        /// Returns true when the ball leaving dialID in the given direction can reach a type 3
        /// dial, following each neighbour's type recursively and marking isInPossiblePath on every
        /// dial of the route found. For example, if dial 1 going in direction 3 reaches a type 0
        /// dial, that dial passes direction 3 on to its own neighbour. If that neighbour is type 3,
        /// both calls return true and all three dials are marked.
        /// </summary>
        public bool game_CanThisDialDoThis(int dialID, int direction)
        {
            // g_dialCloseTo holds six neighbour entries per dial, one per direction, with -1 where
            // there is no neighbour.
            int neighbour = g_dialCloseTo[dialID * 6 + direction];
            if (neighbour == -1)
            {
                return false;
            }
            // Only directions 2, 3 and 4 can carry a route; any other direction fails even when a
            // neighbour exists.
            if (direction == 0 || direction == 1 || direction == 5)
            {
                return false;
            }
            // In single-dropper mode, both dials must be in column 0 or below, which keeps the
            // search within that column.
            if (g_inSingleDropperMode)
            {
                if (g_dialArray[neighbour].column > 0 || g_dialArray[dialID].column > 0)
                {
                    return false;
                }
            }
            // The neighbour's type decides the outcome. Type 3 ends the route, and 7 ends it only
            // when entered in direction 3. Type 0 passes the direction straight on, and 2 and 4
            // turn one step either way via Wrap. Type 1 tries the same direction, then one step
            // and two steps each way. Every other type blocks the route.
            switch (g_dialArray[neighbour].type)
            {
                case 3:
                    g_dialArray[dialID].isInPossiblePath = true;
                    g_dialArray[neighbour].isInPossiblePath = true;
                    return true;
                case 7:
                    if (direction == 3)
                    {
                        g_dialArray[dialID].isInPossiblePath = true;
                        g_dialArray[neighbour].isInPossiblePath = true;
                        return true;
                    }
                    break;
                case 0:
                    if (game_CanThisDialDoThis(neighbour, direction))
                    {
                        // The neighbour was already marked by the deeper call, so only this dial
                        // needs marking here.
                        g_dialArray[dialID].isInPossiblePath = true;
                        return true;
                    }
                    break;
                case 2:
                case 4:
                    if (game_CanThisDialDoThis(neighbour, Wrap(direction + 1)))
                    {
                        g_dialArray[dialID].isInPossiblePath = true;
                        return true;
                    }
                    if (game_CanThisDialDoThis(neighbour, Wrap(direction - 1)))
                    {
                        g_dialArray[dialID].isInPossiblePath = true;
                        return true;
                    }
                    break;
                case 1:
                    if (game_CanThisDialDoThis(neighbour, Wrap(direction)))
                    {
                        g_dialArray[dialID].isInPossiblePath = true;
                        return true;
                    }
                    if (game_CanThisDialDoThis(neighbour, Wrap(direction + 1)))
                    {
                        g_dialArray[dialID].isInPossiblePath = true;
                        return true;
                    }
                    if (game_CanThisDialDoThis(neighbour, Wrap(direction - 1)))
                    {
                        g_dialArray[dialID].isInPossiblePath = true;
                        return true;
                    }
                    if (game_CanThisDialDoThis(neighbour, Wrap(direction + 2)))
                    {
                        g_dialArray[dialID].isInPossiblePath = true;
                        return true;
                    }
                    if (game_CanThisDialDoThis(neighbour, Wrap(direction - 2)))
                    {
                        g_dialArray[dialID].isInPossiblePath = true;
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Draws the sliding message banner for messageBoxText at messageY and moves it along.
        /// messageBoxPosX runs from 8192, where the text sits right of the screen, down to 0. It
        /// stays at 0 until clearMessage lets it continue below zero, and once under -8192 the
        /// banner is no longer drawn.
        /// </summary>
        public void game_drawMessageBanner(int messageY, bool clearMessage)
        {
            int fontHeight = gfx_getFontHeight(5);
            // A popup cancels every message timer and parks the banner at -8193, just past the
            // cut-off below, so nothing draws until a new message resets it.
            if (g_popup_show)
            {
                gameData.noSolutionMessage = 0;
                gameData.highscoreBeatenMessage = 0;
                gameData.fullHouseMessage = 0;
                gameData.chainReactionMessage = 0;
                gameData.storyStageMessage = 0;
                gameData.goodStartMessage = 0;
                gameData.messageBoxPosX = -8193;
                return;
            }
            if (gameData.messageBoxText == 0 || gameData.messageBoxPosX < -8192)
            {
                return;
            }
            int speed;
            // The banner moves 30 board units per unit of timedelta while it is right of centre or
            // being cleared. Otherwise it is snapped to 0, so it never passes the centre on the
            // way in.
            if (gameData.messageBoxPosX > 0 || clearMessage)
            {
                speed = 30;
                gameData.messageBoxPosX -= speed * timedelta;
            }
            else
            {
                gameData.messageBoxPosX = 0;
            }
            // Converts board position to pixels: a messageBoxPosX of 4096 gives offsetX 240, which
            // puts the text centre at x 480.
            int offsetX = gameData.messageBoxPosX * 480 / 8192;
            // The story-stage message 234 is drawn at y 400, and widescreen overrides every
            // message to sit just above the bottom edge.
            if (gameData.messageBoxText == 234)
            {
                messageY = 400;
            }
            if (g_widescreen)
            {
                messageY = 800 - fontHeight - 28 - 7;
            }
            // The banner's y is stored in 0..8192 board space; y 400 gives 4096.
            gameData.messageBoxPosY = (messageY << 13) / 800;
            gameData.triggerBannerParticles = true;
            // The band shrinks in proportion to the banner's distance from the centre: at offsetX
            // 240 it is half the font height, and at 0 it is full height.
            int baseHeight = fontHeight;
            int bannerHeight = baseHeight;
            int widthLeft = 480 - abs(offsetX);
            bannerHeight *= widthLeft;
            bannerHeight /= 480;
            int innerColour;
            int outerColour;
            if (gameData.messageBoxText == 234)
            {
                innerColour = 67597;
                outerColour = 562943;
            }
            else
            {
                innerColour = 12321792;
                outerColour = 16037632;
            }
            horizGradient(0, messageY - (bannerHeight >> 1) + baseHeight / 3, 480, bannerHeight, innerColour, outerColour, 16);
            // Two 12-pixel strips with the colours reversed are drawn above and below the main
            // band.
            int edgeHeight = 12;
            horizGradient(0, messageY - (bannerHeight >> 1) + baseHeight / 3 - edgeHeight, 480, edgeHeight, outerColour, innerColour, 8);
            horizGradient(0, messageY - (bannerHeight >> 1) + baseHeight / 3 + bannerHeight, 480, edgeHeight, outerColour, innerColour, 8);
            gfx_setColor(16777215);
            // Messages other than 234 are plain text. Message 234 gets the stage number
            // substituted by txt_stringParam, plus an image placed left of centre by the width of
            // the unsubstituted text.
            if (gameData.messageBoxText != 234)
            {
                dro_drawString(5, p_allTexts[gameData.messageBoxText], offsetX + 240, messageY, 17, 16777215);
                return;
            }
            TalteVan.CyrerioString stageText = txt_stringParam(p_allTexts[234], gameData.storyStage + "", 1);
            int textWidth = gfx_stringWidth(5, p_allTexts[234]);
            gfx_drawImage(1002, offsetX + 240 - textWidth, messageY - (bannerHeight >> 1) + baseHeight / 3 + (bannerHeight >> 1), 6, 0);
            dro_drawString(5, stageText, offsetX + 240, messageY, 17, 16777215);
        }

        /// <summary>
        /// Draws the overlay for the current frame and also ticks the message timers, so those
        /// timers only advance while painting happens. Outside the tutorial it shows countdown
        /// texts 238 to 241 for stages 3 to 6, then the score, timer and multiplier, and finally
        /// opens end screens and popups as the timers dictate.
        /// </summary>
        public void game_Paint()
        {
            if (!g_inTutorial)
            {
                switch (g_droplitzStage)
                {
                    case 3:
                        dro_drawString(5, p_allTexts[238], 240, 400, 33, 16777215);
                        break;
                    case 4:
                        dro_drawString(5, p_allTexts[239], 240, 400, 33, 16777215);
                        break;
                    case 5:
                        dro_drawString(5, p_allTexts[240], 240, 400, 33, 16777215);
                        break;
                    case 6:
                        dro_drawString(5, p_allTexts[241], 240, 400, 33, 16777215);
                        break;
                }
            }
            if (g_gameMode != 213)
            {
                int multiplier;
                // A multiplier of 0 is displayed as x1.
                if (gameData.multi == 0)
                {
                    multiplier = 1;
                }
                else
                {
                    multiplier = gameData.multi;
                }
                TalteVan.CyrerioString scoreText = DRO_addThousandSeparator(gameData.score);
                TalteVan.CyrerioString roundText = DRO_addThousandSeparator(gameData.roundScore);
                TalteVan.CyrerioString multiText = roundText + (TalteVan.CyrerioString)" x" + (TalteVan.CyrerioString)multiplier;
                dro_drawString(7, scoreText, gameData.scoreX, gameData.scoreY, 36, 16777215);
                // Mode 207 shows the timer divided by 1000 beside the score, moved right and down
                // in widescreen.
                if (g_gameMode == 207)
                {
                    int timerX = gameData.scoreX - 70 - 9;
                    int timerY = gameData.scoreY;
                    timerX -= 9;
                    timerX += 35;
                    if (g_widescreen)
                    {
                        timerX += 70;
                        timerY += 112;
                    }
                    scoreText = DRO_addThousandSeparator(gameData.timedModeTimer / 1000);
                    // Below 10000 the timer blinks, with bit 128 switching the small font on and
                    // off. g_makeLowTimeParticle is re-armed whenever the timer is outside its
                    // visible low-time phase, so each blink spawns one set of three particles at
                    // the text centre.
                    if (gameData.timedModeTimer < 10000 && (gameData.timedModeTimer & 128) == 0)
                    {
                        int fontHeight = gfx_getFontHeight(5);
                        int textWidth = gfx_stringWidth(5, scoreText);
                        dro_drawString(5, scoreText, timerX, timerY, 33, 16777215);
                        if (g_makeLowTimeParticle)
                        {
                            g_makeLowTimeParticle = false;
                            timerX += textWidth >> 1;
                            timerY -= fontHeight >> 1;
                            // The text centre is converted to board space before the particles
                            // start.
                            timerX = (timerX << 13) / 480;
                            timerY = (timerY << 13) / 800;
                            for (int burst = 0; burst < 3; burst++)
                            {
                                // Each burst takes the first free particle slot, and setting
                                // particleIndex to 500 ends the scan.
                                for (int particleIndex = 0; particleIndex < 500; particleIndex++)
                                {
                                    if (g_particleArray[particleIndex].life <= 0)
                                    {
                                        particle_Start(particleIndex, 2, timerX, timerY);
                                        particleIndex = 500;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        g_makeLowTimeParticle = true;
                        dro_drawString(7, scoreText, timerX, timerY, 33, 16777215);
                    }
                }
                // While g_multiplierHighlight counts down, bit 128 switches between fonts 5 and 7
                // to make the multiplier blink.
                if (g_multiplierHighlight > 0)
                {
                    if ((g_multiplierHighlight & 128) == 0)
                    {
                        dro_drawString(5, multiText, gameData.multiX, gameData.multiY, 20, 16777215);
                    }
                    else
                    {
                        dro_drawString(7, multiText, gameData.multiX, gameData.multiY, 20, 16777215);
                    }
                    g_multiplierHighlight -= timedelta;
                }
                else
                {
                    dro_drawString(7, multiText, gameData.multiX, gameData.multiY, 20, 16777215);
                }
            }
            // The no-solution banner takes priority: while it runs, the game-over check and the
            // other timers are frozen. If it ends during a story-stage message, the banner
            // switches to message 234 and slides in again from 8192.
            if (gameData.noSolutionMessage > 0)
            {
                gameData.noSolutionMessage = (short)(gameData.noSolutionMessage - (short)timedelta);
                if (gameData.noSolutionMessage <= 0 && gameData.storyStageMessage > 0)
                {
                    gameData.messageBoxText = 234;
                    gameData.messageBoxPosX = 8192;
                }
            }
            else if (gameData.gameOverDelay > 0)
            {
                // g_gameOverMessageShown makes this block run once. Mode 207 opens the time-over
                // screen; demo mode opens the game-over screen only up to stage 5, and other modes
                // only below stage 40.
                if (!g_gameOverMessageShown)
                {
                    g_gameOverMessageShown = true;
                    if (g_gameMode == 207)
                    {
                        game_OpenTimeOverScreen();
                    }
                    else if (gameData.inDemoMode)
                    {
                        if (gameData.storyStage <= 5)
                        {
                            game_OpenGameOverScreen();
                        }
                    }
                    else
                    {
                        if (gameData.storyStage < 40)
                        {
                            game_OpenGameOverScreen();
                        }
                    }
                }
            }
            else
            {
                if (gameData.highscoreBeatenMessage > 0)
                {
                    gameData.highscoreBeatenMessage = (short)(gameData.highscoreBeatenMessage - (short)timedelta);
                }
                if (gameData.fullHouseMessage > 0)
                {
                    gameData.fullHouseMessage = (short)(gameData.fullHouseMessage - (short)timedelta);
                }
                if (gameData.chainReactionMessage > 0)
                {
                    gameData.chainReactionMessage = (short)(gameData.chainReactionMessage - (short)timedelta);
                }
                if (gameData.storyStageMessage > 0)
                {
                    gameData.storyStageMessage = (short)(gameData.storyStageMessage - (short)timedelta);
                }
                // The ripple timer only counts down while no story message or popup is active;
                // otherwise it is zeroed.
                if (gameData.rippleTimer > 0 && gameData.storyStageMessage <= 0 && !g_popup_show)
                {
                    gameData.rippleTimer = (short)(gameData.rippleTimer - (short)timedelta);
                }
                else
                {
                    gameData.rippleTimer = 0;
                }
                // When the tutorial-over message runs out, the game-start screen opens.
                if (gameData.tutorialOverMessage > 0)
                {
                    gameData.tutorialOverMessage = (short)(gameData.tutorialOverMessage - (short)timedelta);
                    if (gameData.tutorialOverMessage <= 0)
                    {
                        tutorial_OpenGameStartScreen();
                    }
                }
                if (gameData.goodStartMessage > 0)
                {
                    gameData.goodStartMessage = (short)(gameData.goodStartMessage - (short)timedelta);
                }
            }
            board_DrawPause();
            popup_drawBackground();
            // Past story stage 40, the popup, the softkeys and eg_paint are all skipped.
            if (gameData.storyStage <= 40)
            {
                if (g_popup_show)
                {
                    popup_draw();
                }
                game_PaintSoftkeys();
                eg_paint();
            }
        }

        /// <summary>
        /// Returns true when dials 6, 8, 25, 27 and 29 all have pathMade set this frame. The reward
        /// of 25 round points, a sound, vibration and a face change is given only when no
        /// full-house message is running and the banner isn't already 223, so a held full house
        /// pays once per message. The banner itself is skipped while a story message is active.
        /// </summary>
        public bool game_IsThereAFullHouse()
        {
            if (!g_dialArray[6].pathMade)
            {
                return false;
            }
            if (!g_dialArray[8].pathMade)
            {
                return false;
            }
            if (!g_dialArray[25].pathMade)
            {
                return false;
            }
            if (!g_dialArray[27].pathMade)
            {
                return false;
            }
            if (!g_dialArray[29].pathMade)
            {
                return false;
            }
            if (gameData.fullHouseMessage <= 0 && gameData.messageBoxText != 223)
            {
                p_playSound(15, 128, 1);
                debug_text("/vibrate!/====== full house =========");
                cyrerio_vibrate(100);
                gameData.roundScore += 25;
                if (gameData.storyStageMessage <= 0)
                {
                    gameData.fullHouseMessage = 3000;
                    gameData.messageBoxText = 223;
                    gameData.messageBoxPosX = 8192;
                }
                board_SetExpressionEyes(5);
                board_SetExpressionMouth(2);
            }
            return true;
        }

        /// <summary>
        /// Paints the sky and the glowing backdrop behind the board. The glow's three colours are
        /// chosen from game state, then each channel eases towards its target so that colour
        /// changes spread over several frames.
        /// </summary>
        public void game_PaintBackground()
        {
            int glowTop = 272;
            int glowMid = glowTop + 176;
            int fadeHeight = 202;
            if (g_widescreen)
            {
                horizGradient(280, 0, 200, 800, board_GetThemedSkyTopColour(), board_GetThemedSkyBotColour(), 32);
            }
            else
            {
                horizGradient(0, 0, 480, glowTop, board_GetThemedSkyTopColour(), board_GetThemedSkyBotColour(), 32);
            }
            board_DrawSky();
            int topColour = 0;
            int midColour = 0;
            int botColour = 64509;
            // The choices are in priority order: few balls left (3 or fewer) or a low timer; then
            // a story message, full house, chain reaction, paths made or high score; otherwise the
            // default colours.
            if (gameData.ballsInPool <= 3 || gameData.timedModeTimer < 10000)
            {
                // The worried eyes are only set when no other expression is timing and the pool
                // isn't empty.
                if (g_expressionTimer <= 0 && gameData.ballsInPool != 0)
                {
                    board_SetExpressionEyes(6);
                }
                topColour = 0;
                midColour = 16711680;
                botColour = 16711680;
            }
            else if (gameData.storyStageMessage > 0)
            {
                topColour = 0;
                midColour = 4238335;
                botColour = 14683135;
            }
            else if (gameData.fullHouseMessage > 0)
            {
                topColour = 16739842;
                midColour = 16776960;
                botColour = 16739842;
            }
            else if (gameData.chainReactionMessage > 0)
            {
                topColour = 65280;
                midColour = 0;
                botColour = 0;
            }
            else if (gameData.numPathsMadeInRound > 0 || gameData.highscoreBeatenMessage > 0)
            {
                topColour = 0;
                midColour = 16711926;
                botColour = 16711926;
            }
            int topR = (topColour & 16711680) >> 16;
            int topG = (topColour & 65280) >> 8;
            int topB = topColour & 255;
            int midR = (midColour & 16711680) >> 16;
            int midG = (midColour & 65280) >> 8;
            int midB = midColour & 255;
            int botR = (botColour & 16711680) >> 16;
            int botG = (botColour & 65280) >> 8;
            int botB = botColour & 255;
            // With a low timer, the red channel of all three colours follows smoothtime / 2,
            // cycling through 0 to 255.
            if (gameData.timedModeTimer < 10000)
            {
                midR = (smoothtime / 2 & 255);
                topR = (smoothtime / 2 & 255);
                botR = (smoothtime / 2 & 255);
            }
            // Each channel keeps 10 fractional bits and moves 1/16 of the way to its target per
            // call. Easing from 0 towards 255, the first step adds 261120 / 16 = 16320, about 15.9
            // on the 0..255 scale.
            g_fpGradientTopR += ((topR << 10) - g_fpGradientTopR) / 16;
            g_fpGradientTopG += ((topG << 10) - g_fpGradientTopG) / 16;
            g_fpGradientTopB += ((topB << 10) - g_fpGradientTopB) / 16;
            g_fpGradientMidR += ((midR << 10) - g_fpGradientMidR) / 16;
            g_fpGradientMidG += ((midG << 10) - g_fpGradientMidG) / 16;
            g_fpGradientMidB += ((midB << 10) - g_fpGradientMidB) / 16;
            g_fpGradientBotR += ((botR << 10) - g_fpGradientBotR) / 16;
            g_fpGradientBotG += ((botG << 10) - g_fpGradientBotG) / 16;
            g_fpGradientBotB += ((botB << 10) - g_fpGradientBotB) / 16;
            // The eased values are packed back into single colour ints by dropping the fraction
            // bits.
            topColour = g_fpGradientTopR >> 10 << 16 | g_fpGradientTopG >> 10 << 8 | g_fpGradientTopB >> 10;
            midColour = g_fpGradientMidR >> 10 << 16 | g_fpGradientMidG >> 10 << 8 | g_fpGradientMidB >> 10;
            botColour = g_fpGradientBotR >> 10 << 16 | g_fpGradientBotG >> 10 << 8 | g_fpGradientBotB >> 10;
            // Widescreen fills the left 280 pixels with the theme colour and draws the glow there.
            // With two droppers the glow width is clipped so that -122 plus the width stops at
            // 280, giving 402. glowTop becomes 800 - 158 - 528 = 114, and glowMid becomes 290.
            if (g_widescreen)
            {
                gfx_setColor(board_GetThemedColour());
                gfx_fillRect(0, 0, 280, 800);
                int gradientX;
                int gradientWidth;
                if (g_inSingleDropperMode)
                {
                    gradientX = -40;
                    gradientWidth = 360;
                }
                else
                {
                    gradientX = -122;
                    gradientWidth = 524;
                    if (gradientX + gradientWidth > 280)
                    {
                        gradientWidth = 280 - gradientX;
                    }
                }
                int gradientBottom = 800;
                gradientBottom -= 158;
                glowTop = gradientBottom - 528;
                glowMid = glowTop + 176;
                horizGradient(gradientX, glowTop, gradientWidth, 176, topColour, midColour, 32);
                horizGradient(gradientX, glowMid, gradientWidth, gradientBottom - fadeHeight - glowMid, midColour, botColour, 32);
                horizGradient(gradientX, gradientBottom - fadeHeight, gradientWidth, fadeHeight, botColour, 0, 32);
                return;
            }
            // The portrait layout draws the glow across all 480 pixels from y 272, then fills
            // strips at both sides with the theme colour; sideWidth is 60 in single-dropper mode.
            horizGradient(0, glowTop, 480, 176, topColour, midColour, 32);
            horizGradient(0, glowMid, 480, 800 - fadeHeight - glowMid, midColour, botColour, 32);
            horizGradient(0, 800 - fadeHeight, 480, fadeHeight, botColour, 0, 32);
            int sideWidth = 240;
            if (g_inSingleDropperMode)
            {
                sideWidth -= 180;
            }
            else
            {
                sideWidth -= 262;
            }
            gfx_setColor(board_GetThemedColour());
            gfx_fillRect(0, glowTop, sideWidth, 800 - glowTop);
            gfx_fillRect(480 - sideWidth - 1, glowTop, sideWidth + 1, 800 - glowTop);
        }

        /// <summary>
        /// Logs the type and canRemove of every dial in rows 1 to 4, indexed row-major with
        /// g_columns dials per row; row 0 is not printed.
        /// </summary>
        public void debug_DumpBoardMap()
        {
            for (int row = 1; row < 5; row++)
            {
                for (int column = 0; column < g_columns; column++)
                {
                    int dialIndex = column + row * g_columns;
                    object[] parts = new object[4];
                    parts[0] = "  ";
                    parts[1] = g_dialArray[dialIndex].type;
                    parts[2] = ":";
                    parts[3] = g_dialArray[dialIndex].canRemove;
                    debug_text(string.Concat(parts));
                }
                debug_text("\n===========row " + row);
            }
        }

        /// <summary>
        /// Resets cursor and pointer state for a new game. g_cursorX ends at -3, outside the -2..2
        /// range game_PaintCursor accepts, so no cursor shows until a touch picks a dial. The
        /// tutorial starts with g_cursorY at -1.
        /// </summary>
        public void controls_Init()
        {
            g_cursorX = 0;
            g_cursorY = 0;
            if (g_inTutorial)
            {
                g_cursorY--;
            }
            g_cursorAngle = 0;
            g_cursorBlend = 0;
            g_flipDirection = 0;
            g_isCursorVisible = false;
            g_cursorX = -3;
            g_previousCursorX = g_cursorX;
            g_previousCursorY = g_cursorY;
            g_pointerX = 0;
            g_pointerY = 0;
        }

        /// <summary>
        /// A touch whose down point lies within 28 pixels of the skip button on each axis skips the
        /// tutorial and closes the popup; -1 coordinates are ignored.
        /// </summary>
        public void controls_CheckForSkipTutorial()
        {
            if (p_touchdata[p_mt_last].state == 1)
            {
                int touchX = p_touchdata[p_mt_last].dnx;
                int touchY = p_touchdata[p_mt_last].dny;
                if (touchX != -1 && touchY != -1)
                {
                    if (touchX > g_skipTutorialX - 28 && touchX < g_skipTutorialX + 28 && touchY > g_skipTutorialY - 28 && touchY < g_skipTutorialY + 28)
                    {
                        tutorial_Skip();
                        popup_close();
                    }
                }
            }
        }

        /// <summary>
        /// Handles a press. Key 196616 closes an open popup, and while a popup or blocking message
        /// is up, the only other input accepted is the tutorial skip button. Otherwise the touch
        /// start is kept for drag measurement and the dial under the touch becomes the cursor.
        /// </summary>
        public void game_UpdateControlsPressed(int keyCode)
        {
            debug_text("g_cursorX =" + g_cursorX);
            debug_text("g_cursorY =" + g_cursorY);
            if (cyrerio_isKey(keyCode, 196616))
            {
                debug_text("popup OK pressed");
                if (g_popup_show)
                {
                    popup_close();
                }
            }
            if (g_popup_show || gameData.storyStageMessage > 0 || gameData.tutorialOverMessage > 0)
            {
                if (g_inTutorial)
                {
                    controls_CheckForSkipTutorial();
                }
                return;
            }
            g_controls_startX = p_touchdata[p_mt_last].dnx;
            g_controls_startY = p_touchdata[p_mt_last].dny;
            // Key 131083 never moves the cursor.
            if (p_touchdata[p_mt_last].state == 1 && !cyrerio_isKey(keyCode, 131083))
            {
                g_pointerX = p_touchdata[p_mt_last].upx;
                g_pointerY = p_touchdata[p_mt_last].upy;
                // Pixels are scaled to board space; x 240 becomes (240 << 13) / 480 = 4096. The
                // GetCursorXFromPoint and GetCursorYFromPoint results are offset by 2 into the
                // ranges checked below.
                g_pointerX = (g_pointerX << 13) / 480;
                g_pointerY = (g_pointerY << 13) / 800;
                g_cursorX = GetCursorXFromPoint() - 2;
                g_cursorY = GetCursorYFromPoint(g_cursorX) - 2;
                // A point outside those ranges, or any press during game over, keeps the previous
                // cursor. Single-dropper mode also rejects columns right of 0.
                if (g_cursorY < -1 || g_cursorY > 2 || g_cursorX < -2 || g_cursorX > 2 || gameData.gameOverDelay > 0)
                {
                    g_cursorX = g_previousCursorX;
                    g_cursorY = g_previousCursorY;
                }
                if (g_inSingleDropperMode && g_cursorX > 0)
                {
                    g_cursorX = g_previousCursorX;
                    g_cursorY = g_previousCursorY;
                }
                g_previousCursorX = g_cursorX;
                g_previousCursorY = g_cursorY;
                g_pressedDown = true;
            }
        }

        /// <summary>
        /// Handles a release. It rotates the dial under the press point, then hit-tests the
        /// on-screen buttons with the touch-down point. In the tutorial, rotation is allowed only
        /// on stages 6, 12, 17, 22 and 27.
        /// </summary>
        public void game_UpdateControlsReleased(int keyCode)
        {
            if (g_popup_show || gameData.storyStageMessage > 0 || gameData.tutorialOverMessage > 0)
            {
                return;
            }
            bool canRotate = true;
            if (g_inTutorial)
            {
                int stage = g_tutorialStage;
                if (stage != 6 && stage != 12 && stage != 17 && stage != 22 && stage != 27)
                {
                    canRotate = false;
                }
            }

            if (g_popup_show || gameData.storyStageMessage > 0 || gameData.tutorialOverMessage > 0)
            {
                return;
            }
            int touchDownX = p_touchdata[p_mt_last].dnx;
            int touchDownY = p_touchdata[p_mt_last].dny;
            int touchUpX = p_touchdata[p_mt_last].upx;
            int touchUpY = p_touchdata[p_mt_last].upy;
            g_pressedDown = false;
            if (touchDownX != -1 && touchDownY != -1 && touchUpX != -1 && touchUpY != -1)
            {
                g_pointerX = (touchDownX << 13) / 480;
                g_pointerY = (touchDownY << 13) / 800;
                g_cursorBlend = 0;
                if (canRotate && gameData.gameOverDelay <= 0)
                {
                    // A drag longer than 112 pixels from the press point rotates opposite to
                    // gameData.turnDirection, while a shorter drag or a tap uses it unchanged.
                    // game_PaintCursor uses the same test to preview the direction.
                    int dragX = abs(touchUpX - g_controls_startX) << 16;
                    int dragY = abs(touchUpY - g_controls_startY) << 16;
                    int dragDistance = dist(dragX, dragY) >> 16;
                    if (dragDistance > 112)
                    {
                        RotateDialUnderPoint(-gameData.turnDirection);
                    }
                    else
                    {
                        RotateDialUnderPoint(gameData.turnDirection);
                    }
                }
                controls_TestForFFDirection(touchDownX, touchDownY);
            }
            // g_flipDirection returns to 1, so the cursor shows the normal direction after
            // release.
            g_flipDirection = 1;
            if (canRotate)
            {
                cyrerio_resetKeys();
            }
        }

        /// <summary>
        /// Hit-tests the touch-down point in pixels against the screen buttons. Each region is
        /// tested separately, so one touch can trigger more than one. Button boxes are 140 wide and
        /// 70 tall below their anchor, except pause, which lies left of and above its anchor.
        /// </summary>
        public void controls_TestForFFDirection(int x, int y)
        {
            // The rotate button flips turnDirection between its two signs.
            if (x > g_rotateX - 70 && x < g_rotateX + 70 && y > g_rotateY && y < g_rotateY + 70)
            {
                gameData.turnDirection *= -1;
            }
            // The fast-forward area doubles as the hint button. Once a path has been made this
            // round, outside the tutorial and when not already fast-forwarding, it starts
            // fast-forward. Otherwise, except in mode 210 and single-dropper mode, it shows a hint
            // for 3000 units and clears the hint delay.
            if (gameData.numPathsMadeInRound > 0 && !g_inTutorial && !gameData.fastForward)
            {
                if (x > FastForwardX - 70 && x < FastForwardX + 70 && y > FastForwardY && y < FastForwardY + 70)
                {
                    p_playSound(24, 128, 1);
                    gameData.fastForward = true;
                }
            }
            else if (g_gameMode != 210 && !g_inSingleDropperMode)
            {
                if (x > FastForwardX - 70 && x < FastForwardX + 70 && y > FastForwardY && y < FastForwardY + 70)
                {
                    gameData.hintPressed = 3000;
                    gameData.delayUntilHint = 0;
                }
            }
            if (x > g_pauseX - 70 && x < g_pauseX && y > g_pauseY - 70 && y < g_pauseY)
            {
                cyrerio_requestIngameMenu();
            }
            if (g_inTutorial && x > g_skipTutorialX - 28 && x < g_skipTutorialX + 28 && y > g_skipTutorialY - 28 && y < g_skipTutorialY + 28)
            {
                tutorial_Skip();
            }
            // The pool area grows 29 pixels per shown ball. g_poolTapped at 1000 blocks repeat
            // taps until it is back to 0 or below.
            if (x > g_poolX && x < g_poolX + gameData.ballsShownInPool * 29 && y < g_poolY + 70 && y > g_poolY && g_poolTapped <= 0)
            {
                p_playSound(23, 128, 1);
                g_poolTapped = 1000;
            }
        }

        /// <summary>
        /// Draws the rotating selection ring over the cursor dial. The ring is hidden when the
        /// cursor is out of range, during game over, or right of column 0 in single-dropper mode.
        /// </summary>
        public void game_PaintCursor()
        {
            if (g_cursorY < -1 || g_cursorY > 2 || g_cursorX < -2 || g_cursorX > 2 || gameData.gameOverDelay > 0)
            {
                g_isCursorVisible = false;
                return;
            }
            if (g_inSingleDropperMode && g_cursorX > 0)
            {
                g_isCursorVisible = false;
                return;
            }
            g_isCursorVisible = true;
            // Converts grid cell to pixels: columns step by dial width from the board centre, rows
            // step by dial height from the board top, and even columns sit 50 pixels lower.
            int screenX = g_cursorX * dro_getDialSizeX();
            int screenY = (g_cursorY + 1) * dro_getDialSizeY();
            screenX -= dro_getDialSizeX() >> 1;
            screenX += g_boardCenX + g_screenBounceX;
            screenY += g_boardMinY + g_screenBounceY;
            if ((g_cursorX & 1) == 0)
            {
                screenY += 50;
            }
            screenX += dro_getDialSizeX() >> 1;
            screenY += dro_getDialSizeY() >> 1;
            int touchUpX = p_touchdata[p_mt_last].upx;
            int touchUpY = p_touchdata[p_mt_last].upy;
            // While pressed, a drag past 112 pixels sets g_flipDirection to -1, so the ring
            // previews the reversed turn that game_UpdateControlsReleased will apply.
            if (touchUpX != -1 && touchUpY != -1 && g_pressedDown)
            {
                int dragX = abs(touchUpX - g_controls_startX) << 16;
                int dragY = abs(touchUpY - g_controls_startY) << 16;
                int dragDistance = dist(dragX, dragY) >> 16;
                if (dragDistance > 112)
                {
                    g_flipDirection = -1;
                }
                else
                {
                    g_flipDirection = 1;
                }
            }
            // When turnDirection matches g_flipDirection, the ring spins one way and is drawn
            // mirrored with trans 4; otherwise it spins the other way unmirrored.
            if (gameData.turnDirection == g_flipDirection)
            {
                g_cursorAngle -= timedelta << 6;
            }
            else
            {
                g_cursorAngle += timedelta << 6;
            }
            if (g_pressedDown)
            {
                g_cursorBlend = 0;
            }
            // The ring fades from full opacity to a floor of 200. Alpha is (255 - g_cursorBlend /
            // 32) * 2, clamped to 200..255, so it stays near 255 until g_cursorBlend passes 4096
            // and reaches 200 at 4960. Pressing resets the fade.
            g_cursorBlend += timedelta << 4;
            int alpha = (255 - (g_cursorBlend >> 5)) * 2;
            if (alpha > 255)
            {
                alpha = 255;
            }
            if (alpha < 200)
            {
                alpha = 200;
            }
            gfx_setColorExt(alpha << 24 | 16777215, 18);
            egfx_scaleAbout(g_selectedDialScale, screenX, screenY);
            egfx_rotateAbout(g_cursorAngle % 23592960, screenX, screenY);
            int trans = 0;
            if (gameData.turnDirection == g_flipDirection)
            {
                trans = 4;
            }
            gfx_drawImage(1077, screenX, screenY, 3, trans);
            // Colour and transform are reset so that later drawing is unaffected.
            gfx_setColorExt(-1, 18);
            egfx_reset();
        }

        /// <summary>
        /// Restores option 14 to 1, which makes game_UpdateGameLoop start sound 5 again when music
        /// restarts.
        /// </summary>
        public void game_resetOptions()
        {
            p_options[14] = 1;
        }
    }
}
