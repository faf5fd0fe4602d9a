/*
 * Runs the game-state logic for a board of 30 dials. It picks the board theme and builds the dial
 * neighbour table. It steps the drop, countdown and play stages, removes finished dials and drops
 * in new ones, advances key-dial stages, and ends the game with high-score entry. g_droplitzStage
 * acts as the shared stage machine: the drop update moves it to 3 (or 5 in the tutorial), the
 * countdown increments it and treats 7 specially, and game_GameOver sets it to 8, which game_Exit
 * and KeyDialDestroyed both check. game_UpdateGameStatePlay is the driver for the play stage; it
 * calls the removal, game-over and, in mode 203, story-threshold checks in a fixed order. Popups
 * are all built the same way, from p_allTexts entries passed through a StringBuffer to
 * popup_create.
 */
namespace TalteVan
{
    public partial class TalteVan
    {
        /// <summary>
        /// Picks a board theme index from the game mode. While the tutorial runs, the mode it
        /// returns to is used instead, so the tutorial board already matches the game that follows.
        /// </summary>
        public void game_SetTheme()
        {
            int mode = g_gameMode;
            if (g_inTutorial)
            {
                mode = g_modeAfterTutorial;
            }
            // Demo builds ignore the mode and cycle six themes by stage: storyStage 8 gives (8 -
            // 1) % 6 = 1, and stage 7 wraps back to 0. Without g_stageThresholds loaded, theme 0
            // is used.
            if (isDemo())
            {
                if (g_stageThresholds != null)
                {
                    board_SetTheme((gameData.storyStage - 1) % 6);
                }
                else
                {
                    board_SetTheme(0);
                }
                return;
            }
            switch (mode)
            {
                case 213:
                    board_SetTheme(1);
                    break;
                case 207:
                case 210:
                    board_SetTheme(0);
                    break;
                case 211:
                    board_SetTheme(2);
                    break;
                case 212:
                    board_SetTheme(4);
                    break;
                // Mode 203 maps stage bands to themes: 1-5 gives 0, 6-12 gives 1, 13-18 gives 2,
                // 19-24 gives 3, 25-30 gives 5 and anything above 30 gives 4. Theme 5 therefore
                // comes before theme 4, and a stage of 0 or below falls into the first band.
                case 203:
                    if (g_stageThresholds != null)
                    {
                        if (gameData.storyStage <= 5)
                        {
                            board_SetTheme(0);
                            break;
                        }
                        if (gameData.storyStage <= 12)
                        {
                            board_SetTheme(1);
                            break;
                        }
                        if (gameData.storyStage <= 18)
                        {
                            board_SetTheme(2);
                            break;
                        }
                        if (gameData.storyStage <= 24)
                        {
                            board_SetTheme(3);
                            break;
                        }
                        if (gameData.storyStage <= 30)
                        {
                            board_SetTheme(5);
                        }
                        else
                        {
                            board_SetTheme(4);
                        }
                    }
                    else
                    {
                        board_SetTheme(0);
                    }
                    break;
                default:
                    board_SetTheme(0);
                    break;
            }
        }

        /// <summary>
        /// Only draws during the tutorial. It stores the button position (35, 765) in
        /// g_skipTutorialX/Y before drawing images 70 and 71 on the same spot, so other code can
        /// read the position from those fields.
        /// </summary>
        public void game_PaintSoftkeys()
        {
            if (g_inTutorial)
            {
                g_skipTutorialX = 35;
                g_skipTutorialY = 765;
                gfx_drawImage(70, g_skipTutorialX, g_skipTutorialY, 3, 0);
                gfx_drawImage(71, g_skipTutorialX, g_skipTutorialY, 3, 0);
            }
        }

        /// <summary>
        /// Writes paired values into p_indexTable2: each pair of entries gets 0 and 2 in opposite
        /// order. When the stage is not 8 and the mode is not 207, entry 2765 gets 0 and 2769 gets
        /// 2, and entry 2770 is copied into 2886. Mode 207 and stage 8 both take the reverse
        /// setting and leave 2886 untouched.
        /// </summary>
        public void game_DecideContinueAfterExit()
        {
            if (g_droplitzStage != 8)
            {
                if (g_gameMode != 207)
                {
                    p_indexTable2[2765] = 0;
                    p_indexTable2[2769] = 2;
                    p_indexTable2[2885] = 0;
                    p_indexTable2[2886] = p_indexTable2[2770];
                }
                else
                {
                    p_indexTable2[2765] = 2;
                    p_indexTable2[2769] = 0;
                    p_indexTable2[2885] = 2;
                }
                debug_text("=-=-=-=-=-=-=   g_droplitzStage == DRO_GAMESTAGE_GAMEOVER");
                // The saved stage is read here only for the debug output. The branch at the end of
                // the method reads p_options[4] again.
                int savedStage = p_options[4];
                debug_text("=-=-=-=-=-=-=   saved level == " + savedStage);
            }
            else
            {
                debug_text("=-=-=-=-=-=-=   g_droplitzStage != DRO_GAMESTAGE_GAMEOVER");
                p_indexTable2[2765] = 2;
                p_indexTable2[2769] = 0;
                p_indexTable2[2885] = 2;
            }
            // p_options[4] holds the stage that KeyDialDestroyed stores and that the story-end
            // path resets to 0. A positive value sets entry 2941 to 2 and the other three to 0;
            // zero or less flips all four.
            if (p_options[4] > 0)
            {
                p_indexTable2[2941] = 2;
                p_indexTable2[2945] = 0;
                p_indexTable2[2949] = 0;
                p_indexTable2[2953] = 0;
            }
            else
            {
                p_indexTable2[2941] = 0;
                p_indexTable2[2945] = 2;
                p_indexTable2[2949] = 2;
                p_indexTable2[2953] = 2;
            }
        }

        /// <summary>
        /// Drops the tutorial maps and the stage thresholds, tears down dials, balls, particles,
        /// floaty scores and the board, and nulls gameData last. Nearly every other method here
        /// dereferences gameData, so none of them can run again until a new gameData is assigned.
        /// </summary>
        public void game_DestroyGameObjects()
        {
            if (g_tutorialChainMap != null)
            {
                g_tutorialChainMap = null;
            }
            if (g_tutorialMap != null)
            {
                g_tutorialMap = null;
            }
            if (g_stageThresholds != null)
            {
                g_stageThresholds = null;
            }
            dial_DestroyDials();
            ball_DestroyBalls();
            particle_DestroyParticles();
            floatyscore_DestroyFloatyScores();
            board_Destroy();
            gameData = null;
        }

        /// <summary>
        /// Saves only when no game-over countdown is running and the stage is not 8. A game that is
        /// ending or ended is therefore not saved; game_TestForGameOver erases the save when the
        /// countdown starts.
        /// </summary>
        public void game_Exit()
        {
            if (gameData.gameOverDelay == 0 && g_droplitzStage != 8)
            {
                game_SaveGame();
            }
        }

        /// <summary>
        /// Fills the six neighbour slots of dial d at g_dialCloseTo[d * 6 .. d * 6 + 5], with -1
        /// for a missing neighbour. The dial index is x + y * columns. The fixed ±5 offsets and the
        /// edge test x == 4 match a 5-column, 6-row grid, so g_columns is expected to be 5. Slots
        /// run clockwise: 0 above, 1 upper right, 2 lower right, 3 below, 4 lower left, 5 upper
        /// left.
        /// </summary>
        public void SetupDialConnections(int x, int y, int d)
        {
            if (y == 0)
            {
                g_dialCloseTo[d * 6] = -1;
            }
            else
            {
                g_dialCloseTo[d * 6] = d - 5;
            }
            if (y == 5)
            {
                g_dialCloseTo[d * 6 + 3] = -1;
            }
            else
            {
                g_dialCloseTo[d * 6 + 3] = d + 5;
            }
            // Columns are staggered: for odd x the right-hand neighbours are in rows y - 1 and y,
            // and for even x they are in rows y and y + 1. The left side mirrors this below. For
            // dial 7 (x = 2, y = 1) the slots come out as 2, 8, 13, 12, 11, 6.
            if (x == 4)
            {
                g_dialCloseTo[d * 6 + 1] = -1;
                g_dialCloseTo[d * 6 + 2] = -1;
            }
            else if ((x & 1) == 1)
            {
                if (y == 0)
                {
                    g_dialCloseTo[d * 6 + 1] = -1;
                }
                else
                {
                    g_dialCloseTo[d * 6 + 1] = d - 4;
                }
                g_dialCloseTo[d * 6 + 2] = d + 1;
            }
            else
            {
                g_dialCloseTo[d * 6 + 1] = d + 1;
                if (y == 5)
                {
                    g_dialCloseTo[d * 6 + 2] = -1;
                }
                else
                {
                    g_dialCloseTo[d * 6 + 2] = d + 6;
                }
            }
            // The leftmost column has no left neighbours. The early returns here and at y == 5
            // only skip writes that would be the last ones anyway.
            if (x == 0)
            {
                g_dialCloseTo[d * 6 + 5] = -1;
                g_dialCloseTo[d * 6 + 4] = -1;
                return;
            }
            if ((x & 1) == 1)
            {
                if (y == 0)
                {
                    g_dialCloseTo[d * 6 + 5] = -1;
                }
                else
                {
                    g_dialCloseTo[d * 6 + 5] = d - 6;
                }
                g_dialCloseTo[d * 6 + 4] = d - 1;
            }
            else
            {
                g_dialCloseTo[d * 6 + 5] = d - 1;
                if (y == 5)
                {
                    g_dialCloseTo[d * 6 + 4] = -1;
                    return;
                }
                g_dialCloseTo[d * 6 + 4] = d + 4;
            }
        }

        /// <summary>
        /// Rebuilds every dial at the start of a game. Columns are visited outer and rows top to
        /// bottom inner, so the dial above in the same column has already been set up when the
        /// type-8 check below reads it.
        /// </summary>
        public void game_SetupAllDials()
        {
            if (g_inTutorial)
            {
                g_tutorialStage = 0;
                g_exitingTutorial = false;
                // g_tutorialMap[0] names the first dial to highlight. After it come three entries
                // per dial for dials 5 to 24: type, direction, and a highlight flag where 1 means
                // true.
                g_tutorialHighlightDial1 = g_tutorialMap[0];
                // Loads the chain map that game_TestForRemovalOrRespawn later applies through
                // dial_AdjustForChainTutorial when dials respawn in the tutorial.
                g_tutorialChainMap = p_getFile_int(0, 768, 800, null);
            }
            for (int i = 0; i < g_columns; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    int dial = i + j * g_columns;
                    // Grid coordinates are passed centred: i - 2 runs from -2 to 2 and j - 2 runs
                    // from -2 to 3.
                    dial_Setup(dial, (sbyte)(i - 2), (sbyte)(j - 2));
                    // Only dials 5 to 24, which are rows 1 to 4 with five columns, take the
                    // tutorial layout. Each reads three map entries starting at (dial - 5) * 3 +
                    // 1, so dial 5 uses entries 1, 2 and 3.
                    if (g_inTutorial && dial >= 5 && dial <= 24 && g_tutorialMap != null)
                    {
                        int type = g_tutorialMap[(dial - 5) * 3 + 1];
                        int direction = g_tutorialMap[(dial - 5) * 3 + 2];
                        bool highlight = false;
                        if (g_tutorialMap[(dial - 5) * 3 + 3] == 1)
                        {
                            highlight = true;
                        }
                        dial_AdjustForTutorial(dial, (sbyte)type, direction, highlight);
                    }
                    SetupDialConnections(i, j, dial);
                    int above = g_dialCloseTo[dial * 6];
                    // A dial sitting directly under a type-8 dial is forced to direction 0.
                    if (above != -1 && g_dialArray[above].type == 8)
                    {
                        g_dialArray[dial].direction = 0;
                    }
                    // Rotation is stored as direction << 10: direction 3 becomes 3072.
                    g_dialArray[dial].rotation = g_dialArray[dial].direction << 10;
                }
            }
        }

        /// <summary>
        /// Runs while the board first drops in. It clears each dial's bonus counters and updates
        /// it, and any dial whose velocity (shifted down 10 bits) still exceeds 256 * timedelta
        /// resets gameData.dropping to 300. The board only counts as settled once no dial is moving
        /// fast enough to trigger that reset.
        /// </summary>
        public void game_UpdateGameStateDrop()
        {
            gameData.areDialsMoving = false;
            for (int i = 0; i < 30; i++)
            {
                g_dialArray[i].bonusBallsDropped = 0;
                g_dialArray[i].bonusBallsPassed = 0;
                dial_Update(i);
                if (abs(g_dialArray[i].dropVelocity >> 10) > 256 * timedelta)
                {
                    gameData.dropping = 300;
                }
            }
            gameData.skipDraw = false;
            // The stage advances only when the drop has settled and neither a continue prompt nor
            // a popup is pending.
            if (gameData.dropping <= 0 && !g_continueGame && !g_popup_show)
            {
                g_droplitzStage = 3;
                // The tutorial goes to stage 5 with a zero countdown timer, so the countdown moves
                // on at its next update. Sounds 4 and 5 are always stopped, and sound 5 is
                // restarted only when p_options[14] is 1. The early return skips sound 17, which
                // plays only outside the tutorial.
                if (g_inTutorial)
                {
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
                    g_droplitzStage = 5;
                    gameData.intro321Time = 0;
                    tutorial_Start();
                    return;
                }
                p_playSound(17, 128, 1);
            }
        }

        /// <summary>
        /// Every popup in this file is made the same way: text from p_allTexts goes through a
        /// StringBuffer into popup_create, always with 1235 and true. This one shows text 231
        /// unchanged.
        /// </summary>
        public void game_OpenHintInfoScreen()
        {
            TalteVan.StringBuffer stringBuffer = new TalteVan.StringBuffer();
            stringBuffer.append(p_allTexts[231]);
            CyrerioString message = stringBuffer.toString();
            stringBuffer = null;
            popup_create(message, 1235, true);
        }

        /// <summary>
        /// Mode 203 fills parameter 1 of text 227 with the current storyStage. Every other mode
        /// shows the fixed text 226.
        /// </summary>
        public void game_OpenGameOverScreen()
        {
            TalteVan.StringBuffer stringBuffer = new TalteVan.StringBuffer();
            if (g_gameMode == 203)
            {
                CyrerioString s = txt_stringParam(p_allTexts[227], gameData.storyStage.ToString(), 1);
                stringBuffer.append(s);
            }
            else
            {
                stringBuffer.append(p_allTexts[226]);
            }
            CyrerioString message = stringBuffer.toString();
            stringBuffer = null;
            popup_create(message, 1235, true);
        }

        /// <summary>
        /// Builds the end-of-game stats from heading 263 and five templates. Each template has
        /// parameter 1 replaced by a thousand-separated value, in this order: score, paths made,
        /// highest multiplier, droplitz and dials destroyed.
        /// </summary>
        public void game_OpenStatsScreen()
        {
            TalteVan.StringBuffer stringBuffer = new TalteVan.StringBuffer();
            stringBuffer.append(p_allTexts[263]);
            CyrerioString s = txt_stringParam(p_allTexts[267], DRO_addThousandSeparator(gameData.score), 1);
            stringBuffer.append(s);
            s = txt_stringParam(p_allTexts[264], DRO_addThousandSeparator(gameData.statPathsMade), 1);
            stringBuffer.append(s);
            s = txt_stringParam(p_allTexts[265], DRO_addThousandSeparator(gameData.statHighestMulti), 1);
            stringBuffer.append(s);
            s = txt_stringParam(p_allTexts[268], DRO_addThousandSeparator(gameData.statDroplitz), 1);
            stringBuffer.append(s);
            s = txt_stringParam(p_allTexts[266], DRO_addThousandSeparator(gameData.statDialsDestroyed), 1);
            stringBuffer.append(s);
            CyrerioString message = stringBuffer.toString();
            stringBuffer = null;
            popup_create(message, 1235, true);
        }

        public void game_OpenContinueStoryScreen()
        {
            TalteVan.StringBuffer stringBuffer = new TalteVan.StringBuffer();
            CyrerioString s = txt_stringParam(p_allTexts[274], gameData.storyStage.ToString(), 1);
            stringBuffer.append(s);
            CyrerioString message = stringBuffer.toString();
            stringBuffer = null;
            popup_create(message, 1235, true);
        }

        /// <summary>
        /// Shows a text chosen by game mode. An unlisted mode only logs, and the popup is still
        /// created with nothing appended.
        /// </summary>
        public void game_OpenAutoContinueScreen()
        {
            TalteVan.StringBuffer stringBuffer = new TalteVan.StringBuffer();
            switch (g_gameMode)
            {
                case 210:
                    stringBuffer.append(p_allTexts[269]);
                    break;
                case 211:
                    stringBuffer.append(p_allTexts[270]);
                    break;
                case 212:
                    stringBuffer.append(p_allTexts[271]);
                    break;
                case 213:
                    stringBuffer.append(p_allTexts[272]);
                    break;
                case 203:
                    {
                        CyrerioString s = txt_stringParam(p_allTexts[273], gameData.storyStage.ToString(), 1);
                        stringBuffer.append(s);
                        // Mode 203 also decides single-dropper mode here. It turns off from stage
                        // 5, or from stage 3 in demo mode, since && binds tighter than ||. Stage 4
                        // keeps it on in a normal game but turns it off in a demo.
                        if (gameData.storyStage >= 5 || gameData.inDemoMode && gameData.storyStage >= 3)
                        {
                            g_inSingleDropperMode = false;
                        }
                        else
                        {
                            g_inSingleDropperMode = true;
                        }
                        break;
                    }
                default:
                    debug_text("game mode was set to " + g_gameMode);
                    break;
            }
            CyrerioString message = stringBuffer.toString();
            stringBuffer = null;
            popup_create(message, 1235, true);
        }

        /// <summary>
        /// Returns before building any popup while the autoplay cheat is on, so no popup appears
        /// during autoplay.
        /// </summary>
        public void game_OpenKeyIntroScreen()
        {
            if (gameData.haveCheatAutoPlay)
            {
                return;
            }
            TalteVan.StringBuffer stringBuffer = new TalteVan.StringBuffer();
            stringBuffer.append(p_allTexts[229]);
            CyrerioString message = stringBuffer.toString();
            stringBuffer = null;
            popup_create(message, 1235, true);
        }

        public void game_OpenStoryOverScreen()
        {
            TalteVan.StringBuffer stringBuffer = new TalteVan.StringBuffer();
            debug_text("about to create story over screen");
            stringBuffer.append(p_allTexts[235]);
            CyrerioString message = stringBuffer.toString();
            stringBuffer = null;
            debug_text("story over text is" + message);
            popup_create(message, 1235, true);
            debug_text("popup made");
        }

        /// <summary>
        /// Creates no popup; it sets the banner state. Sound 15, the 100 vibration and banner text
        /// 234 happen only when no stage message is currently showing, and the banner is skipped
        /// while a no-solution message is up. storyStageMessage is always reset to 4000, so a
        /// second call inside that window only extends the timer.
        /// </summary>
        public void game_OpenKeyUsedScreen()
        {
            if (gameData.storyStageMessage <= 0)
            {
                p_playSound(15, 128, 1);
                debug_text("/vibrate!/====== next stage =========");
                cyrerio_vibrate(100);
                if (gameData.noSolutionMessage <= 0)
                {
                    gameData.messageBoxText = 234;
                    gameData.messageBoxPosX = 8192;
                }
            }
            gameData.storyStageMessage = 4000;
        }

        /// <summary>
        /// Shows fixed text 228. game_TestForGameOver opens it once per game in demo mode.
        /// </summary>
        public void game_OpenDemoOverScreen()
        {
            TalteVan.StringBuffer stringBuffer = new TalteVan.StringBuffer();
            stringBuffer.append(p_allTexts[228]);
            CyrerioString message = stringBuffer.toString();
            stringBuffer = null;
            popup_create(message, 1235, true);
        }

        /// <summary>
        /// Fills parameter 1 of text 237 with the balls left in the pool and parameter 2 with 25
        /// points per ball. For example, 12 balls gives "12" and "300". game_UpdateGameStatePlay
        /// adds the same amount to the score when the mode-207 timer expires.
        /// </summary>
        public void game_OpenTimeOverScreen()
        {
            TalteVan.StringBuffer stringBuffer = new TalteVan.StringBuffer();
            stringBuffer.append(p_allTexts[236]);
            CyrerioString s = txt_stringParam(p_allTexts[237], DRO_addThousandSeparator(gameData.ballsShownInPool), 1);
            int poolBonus = gameData.ballsShownInPool * 25;
            s = txt_stringParam(s, DRO_addThousandSeparator(poolBonus), 2);
            stringBuffer.append("\n");
            stringBuffer.append(s);
            CyrerioString message = stringBuffer.toString();
            stringBuffer = null;
            popup_create(message, 1235, true);
        }

        /// <summary>
        /// Countdown stage. Dials keep animating, and each time intro321Time runs out the stage
        /// number goes up by one and the timer reloads to 1000.
        /// </summary>
        public void game_UpdateGameState321GO()
        {
            gameData.areDialsMoving = false;
            for (int i = 0; i < 30; i++)
            {
                dial_Update(i);
            }
            if (gameData.intro321Time <= 0)
            {
                g_droplitzStage++;
                gameData.intro321Time = 1000;
                // Reaching stage 7 applies the same sound handling as the end of the drop: sounds
                // 4 and 5 are stopped, and sound 5 is restarted only when p_options[14] is 1.
                if (g_droplitzStage == 7)
                {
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
            }
            else if (!g_popup_show)
            {
                gameData.intro321Time -= (short)timedelta;
            }
            trophies_TestForAward();
        }

        /// <summary>
        /// Runs only when no bonus ball is in play and at least one dial is marked removable. It
        /// works in four passes: remove finished dials, let dials fall into the gaps, respawn empty
        /// dials once everything has settled, and announce a new key dial.
        /// </summary>
        public void game_TestForRemovalOrRespawn()
        {
            if (gameData.bonusBalls == 0 && gameData.tilesToRemove > 0)
            {
                gameData.fastForward = false;
                for (int i = 0; i < 30; i++)
                {
                    g_dialArray[i].bonusBallsDropped = 0;
                    g_dialArray[i].bonusBallsPassed = 0;
                }
                for (int i = 0; i < g_columns; i++)
                {
                    // Each column is walked bottom row first. Finished dials below type 5 are
                    // emptied to type 9, which restarts the drop and toggles flipTestRoot once per
                    // removed dial. Finished dials of type 5 or more are not removed; only their
                    // path flags are cleared.
                    for (int j = 5; j >= 0; j--)
                    {
                        int dial = i + j * g_columns;
                        if (g_dialArray[dial].pathMade && g_dialArray[dial].canRemove)
                        {
                            if (g_dialArray[dial].type < 5)
                            {
                                if (g_dialArray[dial].type != 9)
                                {
                                    g_dialArray[dial].type = 9;
                                    g_dialArray[dial].locked = false;
                                    if (g_gameMode == 203 && g_dialArray[dial].isKeyDial)
                                    {
                                        // KeyDialDestroyed empties every dial below type 5 at
                                        // once, so dials visited later in this loop are already
                                        // type 9 and only have their flags cleared.
                                        KeyDialDestroyed(dial);
                                    }
                                    gameData.statDialsDestroyed++;
                                    particles_TriggerFromDial(dial, 3);
                                    particles_TriggerFromDial(dial, 4);
                                    p_playSound(11, 128, 1);
                                    gameData.droppingNewDials = true;
                                    gameData.dropping = 300;
                                    gameData.flipTestRoot = !gameData.flipTestRoot;
                                    game_KillSpareBalls();
                                }
                            }
                            else
                            {
                                g_dialArray[dial].pathMade = false;
                                g_dialArray[dial].canRemove = false;
                            }
                        }
                    }
                }
                int keyDial = -1;
                for (int i = 0; i < g_columns; i++)
                {
                    for (int j = 5; j >= 0; j--)
                    {
                        int dial = i + j * g_columns;
                        // A dial of type 5 or less that is nearly settled (dropAmount at most
                        // 524288, that is 512 << 10) moves into an empty dial directly below it.
                        // Because rows are scanned bottom-up and the moved dial restarts at 1034
                        // << 10 = 1058816, each dial falls at most one row per call; larger gaps
                        // fill over later calls.
                        if (g_dialArray[dial].type <= 5 && g_dialArray[dial].dropAmount <= 524288)
                        {
                            int below = g_dialCloseTo[dial * 6 + 3];
                            if (below != -1 && g_dialArray[below].type == 9)
                            {
                                g_dialArray[below].type = g_dialArray[dial].type;
                                g_dialArray[below].pathCount = g_dialArray[dial].pathCount;
                                g_dialArray[below].direction = g_dialArray[dial].direction;
                                g_dialArray[below].isKeyDial = g_dialArray[dial].isKeyDial;
                                g_dialArray[below].rotation = g_dialArray[dial].direction << 10;
                                g_dialArray[below].pathMade = g_dialArray[dial].pathMade;
                                g_dialArray[below].dropAmount = 1034 << 10;
                                g_dialArray[below].dropVelocity = g_dialArray[dial].dropVelocity + -2048;
                                // Only unlocked dials score the +1 for falling.
                                if (!g_dialArray[dial].locked)
                                {
                                    gameData.roundScore++;
                                    floatyscore_Add(g_dialArray[dial].x, g_dialArray[dial].y, 1, false);
                                }
                                g_dialArray[dial].type = 9;
                                g_dialArray[dial].locked = false;
                                p_playSound(11, 128, 1);
                                gameData.statDialsDestroyed++;
                                game_KillSpareBalls();
                                gameData.droppingNewDials = true;
                                gameData.dropping = 300;
                            }
                        }
                    }
                }
                // Respawning waits until nothing is dropping. Each mode shortens dropDelay by its
                // own step, with a floor of 1000. Mode 212 at 1100 goes to 900 and is clamped back
                // to 1000. Modes 203 and 213 leave it alone, and unlisted modes such as 208 take
                // the default step of 175.
                if (gameData.dropping <= 0)
                {
                    if (gameData.droppingNewDials)
                    {
                        switch (g_gameMode)
                        {
                            case 209:
                            case 210:
                                gameData.dropDelay -= 150;
                                break;
                            case 212:
                                gameData.dropDelay -= 200;
                                break;
                            case 213:
                                break;
                            case 203:
                                break;
                            case 211:
                            default:
                                gameData.dropDelay -= 175;
                                break;
                        }
                        if (gameData.dropDelay < 1000)
                        {
                            gameData.dropDelay = 1000;
                        }
                    }
                    if (gameData.pathComplete)
                    {
                        gameData.wantToSaveGame = true;
                        gameData.statClears++;
                    }
                    gameData.pathComplete = false;
                    gameData.droppingNewDials = false;
                    gameData.numPathsMadeInRound = 0;
                    // These tutorial stages are the ones that wait for dials to start dropping;
                    // game_UpdateGameStatePlay advances the stage after each one once the dials
                    // stop.
                    if (g_inTutorial && (g_tutorialStage == 9 || g_tutorialStage == 14 || g_tutorialStage == 19 || g_tutorialStage == 24 || g_tutorialStage == 29 || g_tutorialStage == 32 || g_tutorialStage == 35 || g_tutorialStage == 38))
                    {
                        debug_text("dials have started dropping " + g_tutorialStage);
                        tutorial_NextStage();
                    }
                    for (int i = 0; i < g_columns; i++)
                    {
                        for (int j = 5; j >= 0; j--)
                        {
                            int dial = i + j * g_columns;
                            if (g_dialArray[dial].type == 9)
                            {
                                dial_Setup(dial, (sbyte)(i - 2), (sbyte)(j - 2));
                                // While a key dial is requested, each eligible respawned dial may
                                // become the key dial. Single-dropper mode limits candidates to
                                // columns 0 to 2. The first candidate always takes the flag and
                                // each later one takes it with 1/2 chance, clearing the previous
                                // holder, so at most one key dial is made per pass. With three
                                // candidates the last gets it half the time and the first two a
                                // quarter each.
                                if (gameData.triggerKeyDial > 0 && (!g_inSingleDropperMode || i <= 2))
                                {
                                    debug_text("want to trigger a dial");
                                    if (keyDial == -1 || (rand() & 1) == 1)
                                    {
                                        debug_text("setting as key, dial " + dial);
                                        if (keyDial != -1)
                                        {
                                            g_dialArray[keyDial].isKeyDial = false;
                                        }
                                        keyDial = dial;
                                        g_dialArray[dial].isKeyDial = true;
                                    }
                                }
                                if (g_inTutorial)
                                {
                                    dial_AdjustForChainTutorial(dial, i);
                                }
                                else
                                {
                                    bool belowAllType0 = true;
                                    // Outside the tutorial, once the stage is past 3, a dial
                                    // respawning in row 1 becomes type 4 or type 1 at random if
                                    // the three dials below it in rows 2 to 4 are all type 0.
                                    if (j == 1 && g_droplitzStage > 3)
                                    {
                                        for (int k = 0; k < 3; k++)
                                        {
                                            int below = i + (j + 1 + k) * 5;
                                            if (g_dialArray[below].type != 0)
                                            {
                                                belowAllType0 = false;
                                            }
                                        }
                                        if (belowAllType0)
                                        {
                                            if ((rand() & 1) == 1)
                                            {
                                                g_dialArray[dial].type = 4;
                                            }
                                            else
                                            {
                                                g_dialArray[dial].type = 1;
                                            }
                                        }
                                    }
                                }
                                gameData.dropping = 300;
                            }
                        }
                    }
                }
                // keyDial stays -1 when no dial respawned on this call, so the request in
                // triggerKeyDial carries over to a later call. The intro popup and sound 22 appear
                // only the first time, and only at storyStage 1.
                if (gameData.triggerKeyDial > 0 && keyDial != -1)
                {
                    if (!gameData.iskeyDialIntroDone && gameData.storyStage == 1)
                    {
                        debug_text("====key dial intro screen====");
                        game_OpenKeyIntroScreen();
                        gameData.iskeyDialIntroDone = true;
                        p_playSound(22, 128, 1);
                    }
                    debug_text("triggered on dial " + keyDial);
                    gameData.triggerKeyDial--;
                    gameData.rippleTimer = 3000;
                    g_highscoreBarPercentage = 0;
                }
            }
        }

        /// <summary>
        /// Main update for the play stage. It runs timers, then dials, scoring, balls and
        /// particles, then removal and respawn, the impossible-board test, game over, full house,
        /// trophies, autoplay and the story thresholds, in that order. While a popup is open only
        /// dial animation, and particles after the story has ended, continue.
        /// </summary>
        public void game_UpdateGameStatePlay()
        {
            // In a demo past stage 5, the delay set by KeyDialDestroyed counts down and then
            // starts the 2000 game-over countdown.
            if (gameData.inDemoMode && gameData.storyStage > 5 && gameData.demoOverDelay > 0)
            {
                gameData.demoOverDelay -= (short)timedelta;
                if (gameData.demoOverDelay <= 0)
                {
                    gameData.gameOverDelay = 2000;
                }
            }
            // The mode-207 timer runs only while no popup or tutorial-over message is showing. At
            // expiry it banks the round score times the multiplier (0 counts as 1), adds 25 per
            // pool ball and starts game over. For example, round 40, multiplier 3 and 12 pool
            // balls adds 120 + 300.
            if (g_gameMode == 207 && !g_popup_show && gameData.tutorialOverMessage <= 0 && gameData.timedModeTimer > 0)
            {
                gameData.timedModeTimer -= timedelta;
                if (gameData.timedModeTimer <= 0)
                {
                    int multiplier;
                    if (gameData.multi == 0)
                    {
                        multiplier = 1;
                    }
                    else
                    {
                        multiplier = gameData.multi;
                    }
                    gameData.score += gameData.roundScore * multiplier;
                    gameData.roundScore = 0;
                    gameData.multi = 0;
                    gameData.score += gameData.ballsShownInPool * 25;
                    gameData.gameOverDelay = 2000;
                }
            }
            if (g_requestToSkipTutorial)
            {
                g_requestToSkipTutorial = false;
                tutorial_Skip();
            }
            if (g_popup_show)
            {
                for (int i = 0; i < 30; i++)
                {
                    dial_Update(i);
                }
                if (g_storyOver)
                {
                    for (int i = 0; i < 500; i++)
                    {
                        particle_Update(i);
                    }
                }
                return;
            }
            // The value from before this update is kept so that the moment dials stop moving can
            // be detected below. areDialsMoving is cleared first, so after the loop it is true
            // only if these dial updates set it.
            bool dialsWereMoving = gameData.areDialsMoving;
            gameData.areDialsMoving = false;
            for (int i = 0; i < 30; i++)
            {
                dial_Update(i);
                if (abs(g_dialArray[i].dropVelocity) > 256 * timedelta)
                {
                    gameData.dropping = 300;
                }
                if (g_dialArray[i].canRemove)
                {
                    gameData.tilesToRemove++;
                }
            }
            if (gameData.wantToSaveGame && !gameData.areDialsMoving)
            {
                game_SaveGame();
                gameData.wantToSaveGame = false;
            }
            // From tutorial stage 28 on, scoring is left alone. Otherwise, once no path is pending
            // and the drop has settled, the round score is banked with a multiplier of at least 1
            // and the multiplier resets.
            if (!g_inTutorial || g_tutorialStage < 28)
            {
                if (!gameData.pathComplete && gameData.dropping <= 0)
                {
                    if (gameData.roundScore > 0)
                    {
                        int multiplier;
                        if (gameData.multi == 0)
                        {
                            multiplier = 1;
                        }
                        else
                        {
                            multiplier = gameData.multi;
                        }
                        gameData.score += gameData.roundScore * multiplier;
                        gameData.roundScore = 0;
                        // The beaten-best notice fires at most once per game. It is skipped in
                        // modes 213 and 207, in the tutorial and when no previous best exists
                        // (below 0), and its banner is skipped while a stage message shows.
                        if (g_gameMode != 213 && g_gameMode != 207 && !g_inTutorial && gameData.score > gameData.previousBestScore && gameData.previousBestScore >= 0 && !gameData.beatenPreviousScore)
                        {
                            if (gameData.storyStageMessage <= 0)
                            {
                                gameData.highscoreBeatenMessage = 3000;
                                gameData.messageBoxText = 39;
                                gameData.messageBoxPosX = 8192;
                            }
                            gameData.beatenPreviousScore = true;
                            p_playSound(22, 128, 1);
                            cyrerio_vibrate(300);
                            debug_text("/vibrate!/====== beaten best score =========");
                            board_SetExpressionEyes(5);
                            board_SetExpressionCharacter(2);
                            board_SetExpressionMouth(3);
                        }
                    }
                    gameData.multi = 0;
                }
            }
            if (g_playCharacterSound != -1)
            {
                g_playCharacterSound = -1;
            }
            // Chain reactions are tested only once dials stop after a round in which paths were
            // made. The first such stop after leaving the tutorial only clears g_exitingTutorial.
            if (dialsWereMoving && !gameData.areDialsMoving && !g_popup_show && gameData.numPathsMadeInRound > 0)
            {
                if (g_exitingTutorial)
                {
                    g_exitingTutorial = false;
                }
                else
                {
                    gameData.okToTestChainReaction = true;
                }
            }
            if (g_inTutorial && !gameData.areDialsMoving && (g_tutorialStage == 10 || g_tutorialStage == 15 || g_tutorialStage == 20 || g_tutorialStage == 25 || g_tutorialStage == 30 || g_tutorialStage == 33 || g_tutorialStage == 36 || g_tutorialStage == 39))
            {
                tutorial_NextStage();
            }
            if (g_snapBallsToTarget)
            {
                ball_SnapToTarget();
            }
            // Balls freeze while a stage or tutorial-over message shows. Each bonus ball in use
            // adds one to bonusBalls, which game_TestForRemovalOrRespawn requires to be zero.
            if (gameData.storyStageMessage <= 0 && gameData.tutorialOverMessage <= 0)
            {
                g_limitedTimedelta = timedelta;
                for (int i = 0; i < 50; i++)
                {
                    ball_Update(i);
                    if (g_ballArray[i].isBonus && g_ballArray[i].inUse)
                    {
                        gameData.bonusBalls++;
                    }
                }
            }
            if (gameData.triggerBannerParticles)
            {
                if (gameData.messageBoxPosX != 0)
                {
                    // Seven passes each start at most one particle: the first free one, after
                    // which i = 500 ends the search. Even-indexed particles start at the banner x
                    // + 4096; odd ones alternate 2048 to the right or left from pass to pass. If
                    // no particle is free in a pass, that pass starts none.
                    for (int j = 0; j < 7; j++)
                    {
                        for (int i = 0; i < 500; i++)
                        {
                            if (g_particleArray[i].life <= 0)
                            {
                                if ((i & 1) == 0)
                                {
                                    particle_Start(i, 2, gameData.messageBoxPosX + 4096, gameData.messageBoxPosY);
                                }
                                else if ((j & 1) == 0)
                                {
                                    particle_Start(i, 2, gameData.messageBoxPosX + 4096 + 2048, gameData.messageBoxPosY);
                                }
                                else
                                {
                                    particle_Start(i, 2, gameData.messageBoxPosX + 4096 - 2048, gameData.messageBoxPosY);
                                }
                                i = 500;
                            }
                        }
                    }
                }
                gameData.triggerBannerParticles = false;
            }
            for (int i = 0; i < 500; i++)
            {
                particle_Update(i);
            }
            for (int i = 0; i < 10; i++)
            {
                floatyscore_Update(i);
            }
            game_TestForRemovalOrRespawn();
            // The impossible-board test is armed while anything is dropping and runs exactly once
            // after the drop settles.
            if (gameData.dropping > 0)
            {
                gameData.testForImpossibleBoard = true;
            }
            if (gameData.dropping <= 0 && gameData.testForImpossibleBoard)
            {
                gameData.testForImpossibleBoard = false;
                game_TestForImpossibleBoard();
            }
            game_TestForGameOver();
            game_IsThereAFullHouse();
            trophies_TestForAward();
            if (gameData.haveCheatAutoPlay)
            {
                gameData.haveCheatPathHint = true;
                autoplay_Update();
            }
            if (g_gameMode == 203)
            {
                game_HandleStoryMode();
            }
            g_checkForStartBonus = false;
        }

        /// <summary>
        /// Compares score plus unbanked round score with the threshold at storyDialStage. Passing
        /// it moves to the next threshold and requests one key dial. Only one step is taken per
        /// call: with thresholds 100 and 250 and a score of 300, two calls are needed to pass both,
        /// and after that the index is out of range and the method returns at once.
        /// </summary>
        public void game_HandleStoryMode()
        {
            if (gameData.storyDialStage < 0 || gameData.storyDialStage >= g_stageThresholds.Length)
            {
                return;
            }
            int threshold = g_stageThresholds[gameData.storyDialStage];
            if (gameData.score + gameData.roundScore <= threshold)
            {
                return;
            }
            gameData.storyDialStage += 1;
            gameData.triggerKeyDial++;
        }

        /// <summary>
        /// Advances storyStage and empties every remaining dial below type 5, marking each as
        /// removable and unlocked, so the whole board respawns.
        /// </summary>
        public void KeyDialDestroyed(int dialID)
        {
            debug_text("====key dial destroyed====");
            g_dialArray[dialID].isKeyDial = false;
            gameData.storyStage++;
            gameData.statPathsMadeInStage = 0;
            p_playSound(22, 128, 1);
            for (int i = 0; i < 30; i++)
            {
                if (g_dialArray[i].type < 5)
                {
                    particles_TriggerFromDial(i, 3);
                    particles_TriggerFromDial(i, 4);
                    g_dialArray[i].type = 9;
                    if (g_gameMode == 203 && g_dialArray[i].isKeyDial)
                    {
                        g_dialArray[dialID].isKeyDial = false;
                        gameData.storyStage++;
                    }
                    g_dialArray[i].locked = false;
                    g_dialArray[i].canRemove = true;
                    g_dialArray[i].isKeyDial = false;
                    game_KillSpareBalls();
                }
            }
            // A demo past stage 5 gets a very large dropping value, which holds off respawning,
            // and arms the demo-over delay. The early return skips saving the stage and the stage
            // message.
            if (gameData.inDemoMode && gameData.storyStage > 5)
            {
                gameData.demoOverDelay = 2000;
                gameData.dropping = 2048000;
                return;
            }
            gameData.droppingNewDials = true;
            gameData.dropping = 300;
            // The reached stage is stored in p_options[4] and written out by cyrerio_saveOptions
            // at the end. Single-dropper mode is only ever switched off here.
            p_options[4] = gameData.storyStage;
            debug_text("===current story stage is " + gameData.storyStage);
            if (gameData.storyStage >= 5 || gameData.inDemoMode && gameData.storyStage >= 3)
            {
                g_inSingleDropperMode = false;
            }
            // Passing stage 40 ends the story. If bit 2 of p_options[13] is clear, only the trophy
            // test runs. Otherwise the story-over popup opens, the game-over countdown starts, and
            // the saved stage and save game are cleared.
            if (gameData.storyStage > 40 && g_droplitzStage != 8)
            {
                g_storyOverTimer = 500;
                g_storyOver = true;
                if ((p_options[13] & 2) == 0)
                {
                    debug_text("path1--------------------------------------------------------------------");
                    trophies_TestForAward();
                }
                else
                {
                    debug_text("path2--------------------------------------------------------------------");
                    if (gameData.storyStage > 40 && g_droplitzStage != 8)
                    {
                        game_OpenStoryOverScreen();
                        gameData.gameOverDelay = 2000;
                        p_options[4] = 0;
                        game_EraseSaveGame();
                    }
                }
            }
            if (gameData.storyStage <= 40)
            {
                game_OpenKeyUsedScreen();
            }
            cyrerio_saveOptions();
        }

        /// <summary>
        /// While gameOverDelay is positive, it counts down from 2000, paused during popups and
        /// stage messages. Normal games show stats at 1750 or below.
        /// </summary>
        public void game_TestForGameOver()
        {
            if (gameData.gameOverDelay > 0)
            {
                if (!g_popup_show && gameData.storyStageMessage <= 0)
                {
                    gameData.gameOverDelay -= (short)timedelta;
                }
                if (!gameData.inDemoMode)
                {
                    if (gameData.gameOverDelay <= 1750 && !g_statsHasBeenShown)
                    {
                        game_OpenStatsScreen();
                        g_statsHasBeenShown = true;
                    }
                }
                else
                {
                    // Demos first show the demo-over screen once and drop the delay to 1750, then
                    // show stats at 1500 or below. The flags make sure each screen opens only
                    // once.
                    if (gameData.gameOverDelay > 0 && !g_demooverHasBeenShown)
                    {
                        debug_text("====demo over screen====");
                        game_OpenDemoOverScreen();
                        g_demooverHasBeenShown = true;
                        gameData.gameOverDelay = 1750;
                    }
                    if (gameData.gameOverDelay <= 1500 && !g_statsHasBeenShown)
                    {
                        game_OpenStatsScreen();
                        g_statsHasBeenShown = true;
                    }
                }
                // When the countdown finishes it is clamped to 0 and game_GameOver sets stage 8.
                if (gameData.gameOverDelay <= 0)
                {
                    gameData.gameOverDelay = 0;
                    game_GameOver();
                    return;
                }
            }
            else
            {
                // The never-end cheat refills an empty pool with one ball, so game over never
                // starts.
                if (gameData.haveCheatNeverEnd && gameData.ballsInPool <= 0)
                {
                    gameData.ballsInPool = 1;
                    return;
                }
                // The game ends only when the pool is empty and no ball is still in use. Starting
                // the countdown also erases the save, so the finished game cannot be resumed.
                if (gameData.ballsInPool <= 0)
                {
                    for (int i = 0; i < 50; i++)
                    {
                        if (g_ballArray[i].inUse)
                        {
                            return;
                        }
                    }
                    board_SetExpressionEyes(4);
                    if (gameData.gameOverDelay <= 0)
                    {
                        gameData.gameOverDelay = 2000;
                        game_EraseSaveGame();
                    }
                }
            }
        }

        /// <summary>
        /// Erases the save, files the score and sets stage 8 last. Mode 213 records no score.
        /// </summary>
        public void game_GameOver()
        {
            debug_text("----------------game_GameOver()-------------");
            game_EraseSaveGame();
            if (g_gameMode != 213)
            {
                // Tables: 210 uses 0, 211 uses 1, 212 uses 2, 203 uses 3 and 207 uses 4. Modes
                // 208, 209 and any unlisted mode keep 0 and share a table with 210.
                int table = 0;
                switch (g_gameMode)
                {
                    case 203:
                        table = 3;
                        break;
                    case 207:
                        table = 4;
                        break;
                    case 208:
                    case 209:
                        break;
                    case 210:
                        table = 0;
                        break;
                    case 211:
                        table = 1;
                        break;
                    case 212:
                        table = 2;
                        break;
                }
                int place = hs_queryPlace(table, gameData.score);
                // A place of -1 means the score did not rank, so nothing is recorded. Mode 203
                // stores the stage capped at 40, because story completion pushes storyStage to 41;
                // other modes store the highest multiplier.
                if (place != -1)
                {
                    eg_reset();
                    CyrerioString playerId = xbla_getPlayerId();
                    if (g_gameMode == 203)
                    {
                        int stage;
                        if (gameData.storyStage <= 40)
                        {
                            stage = gameData.storyStage;
                        }
                        else
                        {
                            stage = 40;
                        }
                        hs_addScore(table, playerId, gameData.score, stage, gameData.sessionNumber, null);
                    }
                    else
                    {
                        hs_addScore(table, playerId, gameData.score, gameData.statHighestMulti, gameData.sessionNumber, null);
                    }
                    xbla_leaderboard_reportScore(table, 0, gameData.score);
                }
            }
            g_droplitzStage = 8;
        }
    }
}
