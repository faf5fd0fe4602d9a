/*
 * Runs several parts of the game: the autoplay move timer, the tutorial stage machine, trophy
 * checks and awards with their sync against the xbla achievement calls, leaderboard and textbox
 * drawing callbacks, and a repaint throttle used while loading. The tutorial moves forward only
 * through tutorial_CloseWindow, which calls tutorial_NextStage once for each closed popup;
 * g_tutorialStage chooses the popup text and the dial highlights, and the final stages hand over
 * to g_modeAfterTutorial. Trophies are stored as single bits in p_options[6] to [13]. Every award
 * checks its bit first, and trophies_Award sets the bit and calls cyrerio_saveOptions.
 */
namespace TalteVan {
public partial class TalteVan {
    /// <summary>
    /// Makes at most one autoplay move per 100 time units and does nothing while dials are still
    /// turning. Because the timer only grows while the dials are at rest, the time spent animating
    /// does not count toward the next move.
    /// </summary>
    public void autoplay_Update() {
        if (gameData.areDialsMoving) {
            return;
        }

        autoPlayMoveTimer += this.timedelta;
        // Example: a timer of 95 plus a timedelta of 17 reaches 112, so a move is tried and 12
        // carries over. A move is tried at most once per call, even when the timer is far past
        // 100.
        if (autoPlayMoveTimer >= 100) {
            // Bit 2048 of smoothtime flips the preferred search order every 2048 time units, so
            // the dials picked for change vary over time.
            bool flipTestOrder = (this.smoothtime & 2048) == 0;
            int dial = autoplay_FindDialToChange(flipTestOrder);
            if (dial != -1) {
                debug_text("moving to dial " + dial);
                autoplay_MoveToDial(dial);
            }
            else {
                debug_text("no dial to change");
                // The second search tries the other order.
                dial = autoplay_FindDialToChange(!flipTestOrder);
                if (dial != -1) {
                    debug_text("moving to dial " + dial);
                    autoplay_MoveToDial(dial);
                }
                else {
                    debug_text("-still- no dial to change");
                }
            }
            // The remainder is kept rather than zeroed, so the average rate stays at one attempt
            // per 100 units even when frames overshoot.
            autoPlayMoveTimer -= 100;
        }
    }
    /// <summary>
    /// Returns the tutorial state to its start. A value of -1 in either highlight dial field means
    /// no dial is singled out.
    /// </summary>
    public void tutorial_Init() {
        this.g_tutorialHighlightDial1 = -1;
        this.g_tutorialHighlightDial2 = -1;
        this.g_requestToSkipTutorial = false;
        this.g_tutorialStage = 0;
        this.g_exitingTutorial = false;
        this.g_cursorX = 0;
        this.g_cursorY = 0;
    }
    /// <summary>
    /// The bool argument is not read here. Each tutorial text opens on popup layer 1234.
    /// </summary>
    public void tutorial_createGUI(TalteVan.CyrerioString txt, bool b) {
        this.popup_create(txt, 1234, true);
    }
    public void tutorial_Start() {
        this.g_tutorialStage = 0;
        this.popup_create(this.p_allTexts[242], 1234, true);
        // tutorial_NextStage sets this entry to 2 when the tutorial ends.
        this.p_indexTable2[2865] = 0;
        return;
    }
    /// <summary>
    /// Each call handles one step of the tutorial, keyed on g_tutorialStage. Some stages advance by
    /// two or three at once to skip the numbers in between: 0 goes to 3, 6 to 8, 17 to 19, 20 to 22
    /// and 36 to 38. Any stage without a case returns without change. Cases 31 and 32 break out of
    /// the switch, and so does 30 or 40 outside mode 210; only these reach the shared
    /// end-of-tutorial block below the switch.
    /// </summary>
    public void tutorial_NextStage() {
        debug_text("tutorial_NextStage()");
        // The buttons from the popup that just closed are cleared before a new popup or the end
        // block builds its own.
        this.eg_reset();
        switch (this.g_tutorialStage) {
        default:
            return;
        case 0:
            this.g_dialArray[1].highlightForTutorial = true;
            this.g_dialArray[27].highlightForTutorial = true;
            this.g_tutorialStage++;
            this.g_tutorialStage++;
            this.g_tutorialStage++;
            this.tutorial_createGUI(this.p_allTexts[243], false);
            return;
        case 1:
            this.g_tutorialStage++;
            return;
        case 2:
            this.g_tutorialStage++;
            return;
        case 3:
            this.g_tutorialStage++;
            this.tutorial_createGUI(this.p_allTexts[244], false);
            return;
        case 4:
            this.g_tutorialStage++;
            this.tutorial_createGUI(this.p_allTexts[245], false);
            return;
        case 5:
            this.g_tutorialStage++;
            return;
        case 6:
            this.g_tutorialStage++;
            this.g_tutorialStage++;
            this.tutorial_createGUI(this.p_allTexts[246], true);
            return;
        case 7:
            this.g_tutorialStage++;
            return;
        case 9:
        case 14:
        case 19:
        case 24:
        case 29:
            // These stages remove every highlight and also set canRemove to false on all dials
            // before the next step.
            this.tutorial_ClearHighlights();
            this.g_tutorialStage++;
            return;
        case 8:
        case 11:
            this.g_tutorialStage++;
            return;
        case 10:
            this.g_tutorialStage++;
            this.tutorial_createGUI(this.p_allTexts[247], true);
            this.tutorial_ClearHighlights();
            this.g_dialArray[1].highlightForTutorial = true;
            this.g_dialArray[3].highlightForTutorial = true;
            this.g_dialArray[25].highlightForTutorial = true;
            this.g_dialArray[29].highlightForTutorial = true;
            this.g_dialArray[6].highlightForTutorial = true;
            this.g_dialArray[11].highlightForTutorial = true;
            this.g_dialArray[10].highlightForTutorial = true;
            this.g_dialArray[15].highlightForTutorial = true;
            this.g_dialArray[20].highlightForTutorial = true;
            this.g_dialArray[8].highlightForTutorial = true;
            this.g_dialArray[9].highlightForTutorial = true;
            this.g_dialArray[14].highlightForTutorial = true;
            this.g_dialArray[19].highlightForTutorial = true;
            this.g_dialArray[24].highlightForTutorial = true;
            // Marks two dials within the highlighted set. Where only one is needed, the second is
            // set to -1.
            this.g_tutorialHighlightDial1 = 11;
            this.g_tutorialHighlightDial2 = 9;
            return;
        case 12:
            this.tutorial_createGUI(this.p_allTexts[248], true);
            this.tutorial_HighlightMultiplier();
            this.g_tutorialStage++;
            return;
        case 13:
            this.g_tutorialStage++;
            return;
        case 15:
            this.g_tutorialStage++;
            this.tutorial_createGUI(this.p_allTexts[250], true);
            this.tutorial_ClearHighlights();
            this.g_dialArray[25].highlightForTutorial = true;
            this.g_dialArray[20].highlightForTutorial = true;
            this.g_dialArray[15].highlightForTutorial = true;
            this.g_dialArray[16].highlightForTutorial = true;
            this.g_dialArray[12].highlightForTutorial = true;
            this.g_tutorialHighlightDial1 = 12;
            this.g_tutorialHighlightDial2 = -1;
            // Dial indices are row-major, so dial = column + row * g_columns; with g_columns at 5,
            // row 2 column 3 is 13. This loop locks rows 1 to 4 in every column and leaves rows 0
            // and 5 as they were.
            for (int i = 1; i < 5; i++) {
                for (int j = 0; j < g_columns; j++) {
                    int k = j + i * g_columns;
                    this.g_dialArray[k].canRemove = false;
                }
            }
            return;
        case 16:
            this.g_tutorialStage++;
            return;
        case 17:
            this.g_tutorialStage++;
            this.g_tutorialStage++;
            return;
        case 18:
            this.g_tutorialStage++;
            return;
        case 20:
            this.g_tutorialStage++;
            this.g_tutorialStage++;
            this.tutorial_ClearHighlights();
            this.g_dialArray[3].highlightForTutorial = true;
            this.g_dialArray[12].highlightForTutorial = true;
            this.g_dialArray[13].highlightForTutorial = true;
            this.g_dialArray[8].highlightForTutorial = true;
            this.g_tutorialHighlightDial1 = 12;
            this.g_tutorialHighlightDial2 = -1;
            return;
        case 21:
            this.g_tutorialStage++;
            return;
        case 22:
            this.tutorial_createGUI(this.p_allTexts[251], true);
            this.g_tutorialStage++;
            return;
        case 23:
            this.g_tutorialStage++;
            return;
        case 25:
            this.g_tutorialStage++;
            this.tutorial_createGUI(this.p_allTexts[252], true);
            this.tutorial_ClearHighlights();
            this.g_dialArray[1].highlightForTutorial = true;
            this.g_dialArray[3].highlightForTutorial = true;
            this.g_dialArray[27].highlightForTutorial = true;
            this.g_dialArray[29].highlightForTutorial = true;
            this.g_dialArray[6].highlightForTutorial = true;
            this.g_dialArray[7].highlightForTutorial = true;
            this.g_dialArray[8].highlightForTutorial = true;
            this.g_dialArray[9].highlightForTutorial = true;
            this.g_dialArray[12].highlightForTutorial = true;
            this.g_dialArray[14].highlightForTutorial = true;
            this.g_dialArray[17].highlightForTutorial = true;
            this.g_dialArray[18].highlightForTutorial = true;
            this.g_dialArray[19].highlightForTutorial = true;
            this.g_dialArray[22].highlightForTutorial = true;
            this.g_dialArray[24].highlightForTutorial = true;
            this.g_tutorialHighlightDial1 = 7;
            this.g_tutorialHighlightDial2 = 14;
            return;
        case 26:
            this.g_tutorialStage++;
            return;
        case 27:
            this.tutorial_createGUI(this.p_allTexts[253], true);
            this.tutorial_HighlightMultiplier();
            this.g_tutorialStage++;
            return;
        case 28:
            this.g_tutorialStage++;
            return;
        case 31:
        case 32:
            // Stages 31 and 32 end the tutorial without changing the stage number.
            break;
        case 33:
            // Stage 33 stays put. trophies_TestForAward watches for this stage.
            return;
        case 34:
            this.g_tutorialStage++;
            return;
        case 37:
            this.g_tutorialStage++;
            return;
        case 35:
            this.tutorial_ClearHighlights();
            this.g_tutorialStage++;
            return;
        case 36:
            this.g_tutorialStage++;
            this.g_tutorialStage++;
            this.tutorial_ClearHighlights();
            this.g_dialArray[3].highlightForTutorial = true;
            this.g_dialArray[25].highlightForTutorial = true;
            this.g_dialArray[27].highlightForTutorial = true;
            this.g_dialArray[16].highlightForTutorial = true;
            this.g_dialArray[20].highlightForTutorial = true;
            this.g_dialArray[21].highlightForTutorial = true;
            this.g_dialArray[22].highlightForTutorial = true;
            this.g_dialArray[8].highlightForTutorial = true;
            this.g_dialArray[13].highlightForTutorial = true;
            this.g_dialArray[12].highlightForTutorial = true;
            this.g_dialArray[17].highlightForTutorial = true;
            this.g_dialArray[22].highlightForTutorial = true;
            return;
        case 38:
            this.tutorial_ClearHighlights();
            this.g_tutorialStage++;
            return;
        case 39:
            this.tutorial_createGUI(this.p_allTexts[254], true);
            this.tutorial_HighlightMultiplier();
            this.g_tutorialStage++;
            return;
        case 30:
        case 40:
            // In mode 210 one more popup (text 255) is shown and the stage moves on before the end
            // block runs. In other modes the tutorial ends on this call.
            if (this.g_modeAfterTutorial == 210) {
                this.tutorial_createGUI(this.p_allTexts[255], true);
                this.g_tutorialStage++;
                return;
            }
            this.g_tutorialStage++;
            break;
        }
        debug_text("=-=-=-=-=-=-=- end of the tutorial =-=-=-=-" + this.g_tutorialStage);
        this.tutorial_ClearHighlights();
        // This block matches tutorial_Skip, except for the trophy check after g_exitingTutorial.
        // Score, multiplier and round statistics are zeroed so that points earned during the
        // tutorial do not carry into the real game.
        this.g_inTutorial = false;
        this.gameData.roundScore = 0;
        this.gameData.score = 0;
        this.gameData.multi = 0;
        this.gameData.numPathsMadeInRound = 0;
        this.gameData.statPathsMade = 0;
        this.gameData.statHighestMulti = 0;
        this.gameData.statDialsDestroyed = 0;
        this.gameData.statDroplitz = 0;
        this.gameData.statClears = 0;
        this.gameData.tutorialOverMessage = 2000;
        this.gameData.okToTestChainReaction = false;
        this.gameData.pathComplete = false;
        this.g_gameMode = this.g_modeAfterTutorial;
        // A continued game keeps its saved dropper mode. A new game takes it from the mode: 203
        // and 209 use a single dropper, all others do not.
        if (!this.g_continueGame) {
            if (this.g_gameMode == 203 || this.g_gameMode == 209) {
                this.g_inSingleDropperMode = true;
            }
            else {
                this.g_inSingleDropperMode = false;
            }
        }
        this.p_options[16] = 1;
        this.cyrerio_saveOptions();
        // Marks the tutorial as finished. p_options[16] is set to 1 and saved, and
        // p_indexTable2[2865] goes from 0 to 2.
        this.p_indexTable2[2865] = 2;
        // tutorial_Init clears g_exitingTutorial, so it has to run before the flag is set to true
        // on the next line. Reversing the two lines would leave the flag false.
        this.tutorial_Init();
        this.g_exitingTutorial = true;
        if ((this.p_options[6] & 1) == 0) {
            this.trophies_Award(0, 1, 141, 91);
        }
        this.p_playSound(11, 128, 1);
        // Mode 209 forces a single dropper even in a continued game. This must come before the
        // dial loop, which reads the flag.
        if (this.g_gameMode == 209) {
            this.g_inSingleDropperMode = true;
        }
        // Every dial whose type is below 5 gets a particle burst, is turned into type 9, and is
        // unlocked and made removable. game_KillSpareBalls runs once for each dial converted.
        for (int dial = 0; dial < 30; dial++) {
            if (this.g_dialArray[dial].type < 5) {
                // g_dialCloseTo keeps six entries per dial, so dial 4 uses entries 24 to 29. In
                // single-dropper mode, column-0 dials have entries 1 and 2 of their block set to
                // -1.
                if (this.g_dialArray[dial].column == 0 && this.g_inSingleDropperMode) {
                    this.g_dialCloseTo[dial * 6 + 1] = -1;
                    this.g_dialCloseTo[dial * 6 + 2] = -1;
                }
                this.particles_TriggerFromDial(dial, 3);
                this.g_dialArray[dial].type = 9;
                this.g_dialArray[dial].locked = false;
                this.g_dialArray[dial].canRemove = true;
                this.game_KillSpareBalls();
            }
        }
    }
    /// <summary>
    /// Ends the tutorial at once from any stage, with the same reset and dial conversion as the end
    /// of tutorial_NextStage. It skips that path's trophy check and does not call eg_reset.
    /// </summary>
    public void tutorial_Skip() {
        this.tutorial_ClearHighlights();
        this.g_inTutorial = false;
        this.gameData.roundScore = 0;
        this.gameData.score = 0;
        this.gameData.multi = 0;
        this.gameData.numPathsMadeInRound = 0;
        this.gameData.statPathsMade = 0;
        this.gameData.statHighestMulti = 0;
        this.gameData.statDialsDestroyed = 0;
        this.gameData.statDroplitz = 0;
        this.gameData.statClears = 0;
        this.gameData.tutorialOverMessage = 2000;
        this.gameData.okToTestChainReaction = false;
        this.gameData.pathComplete = false;
        this.g_gameMode = this.g_modeAfterTutorial;
        if (!this.g_continueGame) {
            if (this.g_gameMode == 203 || this.g_gameMode == 209) {
                this.g_inSingleDropperMode = true;
            }
            else {
                this.g_inSingleDropperMode = false;
            }
        }
        this.p_options[16] = 1;
        this.cyrerio_saveOptions();
        this.p_indexTable2[2865] = 2;
        this.tutorial_Init();
        this.g_exitingTutorial = true;
        this.p_playSound(11, 128, 1);
        if (this.g_gameMode == 209) {
            this.g_inSingleDropperMode = true;
        }
        for (int i = 0; i < 30; i++) {
            if (this.g_dialArray[i].type < 5) {
                if (this.g_dialArray[i].column == 0 && this.g_inSingleDropperMode) {
                    this.g_dialCloseTo[i * 6 + 1] = -1;
                    this.g_dialCloseTo[i * 6 + 2] = -1;
                }
                this.particles_TriggerFromDial(i, 3);
                this.g_dialArray[i].type = 9;
                this.g_dialArray[i].locked = false;
                this.g_dialArray[i].canRemove = true;
                this.game_KillSpareBalls();
            }
        }
    }
    /// <summary>
    /// Shows the intro popup for the current game mode on layer 1235. A mode not listed here gets
    /// an empty text. Mode 203 also switches to single-dropper mode.
    /// </summary>
    public void tutorial_OpenGameStartScreen() {
        TalteVan.StringBuffer stringBuffer = new TalteVan.StringBuffer();
        switch (this.g_gameMode) {
        case 209:
            stringBuffer.append(this.p_allTexts[260]);
            break;
        case 210:
            stringBuffer.append(this.p_allTexts[256]);
            break;
        case 211:
            stringBuffer.append(this.p_allTexts[257]);
            break;
        case 212:
            stringBuffer.append(this.p_allTexts[258]);
            break;
        case 213:
            stringBuffer.append(this.p_allTexts[259]);
            break;
        case 207:
            stringBuffer.append(this.p_allTexts[262]);
            break;
        case 203:
            stringBuffer.append(this.p_allTexts[261]);
            this.g_inSingleDropperMode = true;
            break;
        }
        TalteVan.CyrerioString txt = stringBuffer.toString();
        stringBuffer = null;
        this.popup_create(txt, 1235, true);
        // Clears the path flags and the round path count, so no earlier path is scored once the
        // game starts.
        this.gameData.okToTestChainReaction = false;
        this.gameData.pathComplete = false;
        this.gameData.numPathsMadeInRound = 0;
    }
    /// <summary>
    /// Walks six rows of g_columns dials. Besides removing the highlight it sets canRemove to false
    /// on every dial, so each stage that calls this must set canRemove again for any dial that
    /// should stay removable.
    /// </summary>
    public void tutorial_ClearHighlights() {
        for (int i = 0; i < 6; i++) {
            for (int j = 0; j < g_columns; j++) {
                int dial = j + i * g_columns;
                this.g_dialArray[dial].highlightForTutorial = false;
                this.g_dialArray[dial].canRemove = false;
            }
        }
    }
    public void tutorial_HighlightMultiplier() {
        // Sets the multiplier highlight to 5000. The code that reads it is elsewhere.
        this.g_multiplierHighlight = 5000;
    }
    /// <summary>
    /// The tutorial popup's close handler. It passes input to the textbox, drops the popup's
    /// buttons and then advances exactly one stage.
    /// </summary>
    public void tutorial_CloseWindow() {
        this.p_tb_handleInput(0, true);
        this.eg_reset();
        this.tutorial_NextStage();
    }
    public void tutorial_createSkipButton() {
        // The button is as wide as its label in font 3 plus 128, and 64 high. It sits in the
        // bottom-right corner of a 480 by 800 area. Example: a 200-wide label gives a 328-wide
        // button at x 152, y 736.
        int width = this.gfx_stringWidth(3, this.p_allTexts[230]) + 128;
        int height = 64;
        this.eg_addButton(999, 0, "" + this.p_allTexts[230], 480 - width, 800 - height, width, height);
    }
    public void trophies_Reset() {
    }
    public void trophies_Unlock() {
    }
    /// <summary>
    /// Score trophies for mode 210. Each threshold is a strict greater-than, and several can be
    /// awarded in the same call.
    /// </summary>
    public void trophies_TestForBeginnerScoreAward() {
        if ((this.p_options[6] & 4) == 0 && this.gameData.score > 2500) {
            this.trophies_Award(0, 4, 147, 97);
        }
        if ((this.p_options[6] & 8) == 0 && this.gameData.score > 5000) {
            this.trophies_Award(0, 8, 148, 98);
        }
        if ((this.p_options[8] & 2) == 0 && this.gameData.score > 7500) {
            this.trophies_Award(2, 2, 149, 99);
        }
        if ((this.p_options[10] & 2) == 0 && this.gameData.score > 10000) {
            this.trophies_Award(4, 2, 150, 100);
        }
        if ((this.p_options[12] & 1) == 0 && this.gameData.score > 15000) {
            this.trophies_Award(6, 1, 151, 101);
        }
    }
    /// <summary>
    /// Score trophies for mode 211, with the same pattern and higher silver and gold thresholds.
    /// </summary>
    public void trophies_TestForNormalScoreAward() {
        if ((this.p_options[6] & 16) == 0 && this.gameData.score > 2500) {
            this.trophies_Award(0, 16, 152, 102);
        }
        if ((this.p_options[8] & 4) == 0 && this.gameData.score > 5000) {
            this.trophies_Award(2, 4, 153, 103);
        }
        if ((this.p_options[10] & 4) == 0 && this.gameData.score > 8000) {
            this.trophies_Award(4, 4, 154, 104);
        }
        if ((this.p_options[10] & 8) == 0 && this.gameData.score > 10000) {
            this.trophies_Award(4, 8, 155, 105);
        }
        if ((this.p_options[12] & 2) == 0 && this.gameData.score > 15000) {
            this.trophies_Award(6, 2, 156, 106);
        }
    }
    /// <summary>
    /// Score trophies for mode 212. The thresholds here are lower than in the other two modes.
    /// </summary>
    public void trophies_TestForExperiencedScoreAward() {
        if ((this.p_options[6] & 32) == 0 && this.gameData.score > 2000) {
            this.trophies_Award(0, 32, 157, 107);
        }
        if ((this.p_options[8] & 8) == 0 && this.gameData.score > 3000) {
            this.trophies_Award(2, 8, 158, 108);
        }
        if ((this.p_options[10] & 16) == 0 && this.gameData.score > 4000) {
            this.trophies_Award(4, 16, 159, 109);
        }
        if ((this.p_options[12] & 4) == 0 && this.gameData.score > 5000) {
            this.trophies_Award(6, 4, 160, 110);
        }
        if ((this.p_options[12] & 8) == 0 && this.gameData.score > 6000) {
            this.trophies_Award(6, 8, 161, 111);
        }
    }
    /// <summary>
    /// Story trophies, by the story stage reached (greater than 5, 15, 25, 30, 35 and 40). Once its
    /// bit is set, each award is skipped.
    /// </summary>
    public void trophies_TestForStoryAward() {
        if (this.gameData.storyStage > 5 && (this.p_options[7] & 4) == 0) {
            this.trophies_Award(1, 4, 183, 133);
        }
        if (this.gameData.storyStage > 15 && (this.p_options[7] & 8) == 0) {
            this.trophies_Award(1, 8, 184, 134);
        }
        if (this.gameData.storyStage > 25 && (this.p_options[9] & 1) == 0) {
            this.trophies_Award(3, 1, 185, 135);
        }
        if (this.gameData.storyStage > 30 && (this.p_options[11] & 2) == 0) {
            this.trophies_Award(5, 2, 186, 136);
        }
        if (this.gameData.storyStage > 35 && (this.p_options[11] & 4) == 0) {
            this.trophies_Award(5, 4, 187, 137);
        }
        if (this.gameData.storyStage > 40 && (this.p_options[13] & 2) == 0) {
            this.trophies_Award(7, 2, 182, 132);
        }
    }
    /// <summary>
    /// Nothing is awarded while the autoplay cheat is on. Outside the tutorial, the mode-specific
    /// score or story test runs first. Mode 207 returns right away and skips every later check,
    /// including the stage-33 and start-bonus blocks.
    /// </summary>
    public void trophies_TestForAward() {
        if (this.gameData.haveCheatAutoPlay) {
            return;
        }
        if (!this.g_inTutorial) {
            switch (this.g_gameMode) {
            case 210:
                this.trophies_TestForBeginnerScoreAward();
                break;
            case 211:
                this.trophies_TestForNormalScoreAward();
                break;
            case 212:
                this.trophies_TestForExperiencedScoreAward();
                break;
            case 203:
                this.trophies_TestForStoryAward();
                break;
            case 207:
                return;
            }
            // The chain and multiplier trophies are tested in every mode except 207, with
            // inclusive thresholds. A single high value can award several tiers in one call: a
            // multiplier of 26 passes both the 10 and 20 checks before the 25 check.
            if (this.gameData.chainReactionsInARow >= 3 && (this.p_options[7] & 2) == 0) {
                this.trophies_Award(1, 2, 174, 124);
            }
            if (this.gameData.chainReactionsInARow >= 4 && (this.p_options[8] & 64) == 0) {
                this.trophies_Award(2, 64, 175, 125);
            }
            if (this.gameData.chainReactionsInARow >= 5 && (this.p_options[10] & 128) == 0) {
                this.trophies_Award(4, 128, 176, 126);
            }
            if ((this.p_options[7] & 16) == 0 && this.gameData.multi >= 10) {
                this.trophies_Award(1, 16, 179, 129);
            }
            if ((this.p_options[9] & 128) == 0 && this.gameData.multi >= 20) {
                this.trophies_Award(3, 128, 180, 130);
            }
            if ((this.p_options[11] & 1) == 0 && this.gameData.multi >= 25) {
                this.trophies_Award(5, 1, 181, 131);
            }
            if ((this.p_options[13] & 4) == 0 && this.gameData.multi >= 30) {
                this.trophies_Award(7, 4, 188, 138);
            }
            if ((this.p_options[13] & 8) == 0 && this.gameData.multi >= 35) {
                this.trophies_Award(7, 8, 189, 139);
            }
        }
        // This check runs even during the tutorial. It fires when tutorial_NextStage has stopped
        // at stage 33.
        if (this.g_tutorialStage == 33 && (this.p_options[6] & 1) == 0) {
            this.trophies_Award(0, 1, 141, 91);
        }
        // The start-bonus tests run only while g_checkForStartBonus is set. They look at the
        // multiplier and the full-house message at that moment.
        if (!this.g_inTutorial && this.g_checkForStartBonus) {
            if (this.gameData.multi >= 1 && (this.p_options[6] & 2) == 0) {
                this.trophies_Award(0, 2, 144, 94);
            }
            if (this.gameData.multi >= 3 && (this.p_options[8] & 1) == 0) {
                this.trophies_Award(2, 1, 145, 95);
            }
            if (this.gameData.fullHouseMessage > 0 && (this.p_options[10] & 1) == 0) {
                this.trophies_Award(4, 1, 146, 96);
            }
            // Gives a good-start bonus of 99 round points, a sound, a vibration and a face
            // expression. While goodStartMessage stays above 0 the bonus is not repeated. The
            // message box is shown only when no story stage message is active, but the points and
            // the face change come either way.
            if (this.gameData.multi > 0 && this.gameData.goodStartMessage <= 0) {
                this.p_playSound(15, 128, 1);
                debug_text("/vibrate!/====== good start! =========");
                this.cyrerio_vibrate(100);
                this.gameData.roundScore += 99;
                if (this.gameData.storyStageMessage <= 0) {
                    this.gameData.goodStartMessage = 3000;
                    this.gameData.messageBoxText = 225;
                    this.gameData.messageBoxPosX = 8192;
                }
                this.board_SetExpressionEyes(4);
                this.board_SetExpressionMouth(1);
            }
        }
    }
    /// <summary>
    /// Title indices in this list return false, and every other index returns true. trophies_Award
    /// gives out nothing for a false result: it neither sets a bit nor shows a popup.
    /// </summary>
    public bool trophies_isSupported(int titleIndex){
        switch (titleIndex) {
            case 141:
            case 147:
            case 148:
            case 149:
            case 151:
            case 152:
            case 153:
            case 155:
            case 156:
            case 157:
            case 158:
            case 159:
            case 160:
            case 162:
            case 163:
            case 164:
            case 165:
            case 166:
            case 167:
            case 168:
            case 169:
            case 170:
            case 171:
            case 175:
            case 176:
            case 181:
            case 188:
            case 189:
                return false;
        }
        return true;
    }
    /// <summary>
    /// A trophy is recorded by ORing value into one of eight option bytes, p_options[6] to [13],
    /// chosen by category 0 to 7. The even categories are the first batch and the odd ones the
    /// second batch of each tier. Each value is a single bit, and callers check the bit first so an
    /// award is not repeated.
    /// </summary>
    public void trophies_Award(int category, int value, int titleIndex, int messageIndex) {
        // For a supported title, the platform achievement is awarded under the key from
        // xbla_getAchievementkey before the local bit is set.
        if (trophies_isSupported(titleIndex)) {
            xbla_AwardAchievement(xbla_getAchievementkey(titleIndex));
        } else {
            return;
        }
        this.cyrerio_resetKeys();
        this.p_playSound(21, 128, 1);
        this.cyrerio_vibrate(300);
        debug_text("/vibrate!/trophy awarded!======");
        // Each case ORs the bit into its category byte and picks the tier label text: 86 for
        // categories 0 and 1, 87 for 2 and 3, 88 for 4 and 5, and 89 for 6 and 7. For value 128
        // the sbyte cast gives -128, which still carries only that bit in its low eight bits, so
        // the & 128 checks see it as set.
        switch(category) {
        case 0:
            debug_text("awarded bronze " + value);
            this.p_options[6] |= (sbyte)value;
            this.trophy_createGUI(this.p_allTexts[titleIndex], this.p_allTexts[86], this.p_allTexts[messageIndex]);
            break;
        case 1:
            debug_text("awarded bronze(batch 2) " + value);
            this.p_options[7] |= (sbyte)value;
            this.trophy_createGUI(this.p_allTexts[titleIndex], this.p_allTexts[86], this.p_allTexts[messageIndex]);
            break;
        case 2:
            debug_text("awarded silver " + value);
            this.p_options[8] |= (sbyte)value;
            this.trophy_createGUI(this.p_allTexts[titleIndex], this.p_allTexts[87], this.p_allTexts[messageIndex]);
            break;
        case 3:
            debug_text("awarded silver(bathc 2) " + value);
            this.p_options[9] |= (sbyte)value;
            this.trophy_createGUI(this.p_allTexts[titleIndex], this.p_allTexts[87], this.p_allTexts[messageIndex]);
            break;
        case 4:
            debug_text("awarded gold " + value);
            this.p_options[10] |= (sbyte)value;
            this.trophy_createGUI(this.p_allTexts[titleIndex], this.p_allTexts[88], this.p_allTexts[messageIndex]);
            break;
        case 5:
            debug_text("awarded gold(batch 2) " + value);
            this.p_options[11] |= (sbyte)value;
            this.trophy_createGUI(this.p_allTexts[titleIndex], this.p_allTexts[88], this.p_allTexts[messageIndex]);
            break;
        case 6:
            debug_text("awarded uranium " + value);
            this.p_options[12] |= (sbyte)value;
            this.trophy_createGUI(this.p_allTexts[titleIndex], this.p_allTexts[89], this.p_allTexts[messageIndex]);
            break;
        case 7:
            debug_text("awarded uranium(batch 2) " + value);
            this.p_options[13] |= (sbyte)value;
            this.trophy_createGUI(this.p_allTexts[titleIndex], this.p_allTexts[89], this.p_allTexts[messageIndex]);
            break;
        default:
            // An unknown category shows the popup with label 86 but sets no bit, so the same award
            // can fire again.
            this.trophy_createGUI(this.p_allTexts[titleIndex], this.p_allTexts[86], this.p_allTexts[messageIndex]);
            break;
        }
        // Saved once at the end, after the bit is set.
        this.cyrerio_saveOptions();
    }
    /// <summary>
    /// Builds one popup string made of a leading U+0016 character, then the title, the tier label
    /// and the message joined with nothing between them. It opens on layer 1235, the same layer the
    /// game-start screen uses.
    /// </summary>
    public void trophy_createGUI(TalteVan.CyrerioString title, TalteVan.CyrerioString type, TalteVan.CyrerioString message) {
        debug_text("stats_createGUI");
        // The previous popup's buttons are removed first, so a trophy shown over a tutorial popup
        // replaces it.
        this.eg_reset();
        TalteVan.StringBuffer stringBuffer = new TalteVan.StringBuffer();
        stringBuffer.append('\u0016');
        stringBuffer.append(title);
        stringBuffer.append(type);
        stringBuffer.append(message);
        this.popup_create(stringBuffer.toString(), 1235, true);
        stringBuffer = null;
    }
    //
    // trophy
    //
    public void trophy_SyncWithXBLA() {
        // Runs at most once per session. If the achievement system is not ready, it returns
        // without setting the flag, so a later call tries again.
        if (g_trophySyncedWithXBLA) {
            return;
        }
        if (!xbla_achievements_isReady()) {
            return;
        }
        // 15 matches the orders 1 to 15 handled by trophy_setOptionIfAchieved. Any other order
        // returns without doing anything.
        int numAchievements = 15;
        for (int a = 0; a < numAchievements; a++) {
            trophy_setOptionIfAchieved(a + 1);
        }
        // Options are saved once after all the bits are merged, not once per trophy.
        cyrerio_saveOptions();
        g_trophySyncedWithXBLA = true;
    }
    /// <summary>
    /// For each order the category and value must match what trophies_Award uses for the same
    /// titleIndex. Otherwise the local flag and the award check disagree, and the award can fire
    /// again.
    /// </summary>
    public void trophy_setOptionIfAchieved(int order) {
        int titleIndex = 0;
        int category = 0;
        int value = 0;
        bool gottenTheTrophy = false;

        switch (order) {
                default:
                    return;
                case 1:
                    //Great_Start
                    titleIndex = 144;
                    category = 0;
                    value = 2;
                    break;
                case 2:
                    //Amazing_Start
                    titleIndex = 145;
                    category = 2;
                    value = 1;
                    break;
                case 3:
                    //Super_Start
                    titleIndex = 146;
                    category = 4;
                    value = 1;
                    break;
                case 4:
                    //10000_Beginner
                    titleIndex = 150;
                    category = 4;
                    value = 2;
                    break;
                case 5:
                    //8000_Normal
                    titleIndex = 154;
                    category = 4;
                    value = 4;
                    break;
                case 6:
                    //6000_Insane
                    titleIndex = 161;
                    category = 6;
                    value = 8;
                    break;
                case 7:
                    //Chain_3
                    titleIndex = 174;
                    category = 1;
                    value = 2;
                    break;
                case 8:
                    //10x_Multiplier
                    titleIndex = 179;
                    category = 1;
                    value = 16;
                    break;
                case 9:
                    //20x_Multiplier
                    titleIndex = 180;
                    category = 3;
                    value = 128;
                    break;
                case 10:
                    //Droplitz_Freed
                    titleIndex = 182;
                    category = 7;
                    value = 2;
                    break;
                case 11:
                    //Level_5_Passed
                    titleIndex = 183;
                    category = 1;
                    value = 4;
                    break;
                case 12:
                    //Level_15_Passed
                    titleIndex = 184;
                    category = 1;
                    value = 8;
                    break;
                case 13:
                    //Level_25_Passed
                    titleIndex = 185;
                    category = 3;
                    value = 1;
                    break;
                case 14:
                    //Level_30_Passed
                    titleIndex = 186;
                    category = 5;
                    value = 2;
                    break;
                case 15:
                    //Level_35_Passed
                    titleIndex = 187;
                    category = 5;
                    value = 4;
                    break;
        }
        // Nothing changes unless the platform reports this achievement as completed.
        gottenTheTrophy = xbla_achievement_isCompleted(xbla_getAchievementkey(titleIndex));
        if (!gottenTheTrophy) {
            return;
        }
        switch (category) {
            case 0:
                p_options[6] |= (sbyte)value;
                break;
            case 1:
                p_options[7] |= (sbyte)value;
                break;
            case 2:
                p_options[8] |= (sbyte)value;
                break;
            case 3:
                p_options[9] |= (sbyte)value;
                break;
            case 4:
                p_options[10] |= (sbyte)value;
                break;
            case 5:
                p_options[11] |= (sbyte)value;
                break;
            case 6:
                p_options[12] |= (sbyte)value;
                break;
            case 7:
                p_options[13] |= (sbyte)value;
                break;
        }
    }
    /// <summary>
    /// Maps the title indices with platform achievements to their key strings. Any other index
    /// gives an empty key.
    /// </summary>
    public TalteVan.CyrerioString xbla_getAchievementkey(int titleIndex) {
        switch (titleIndex) {
                //Great_Start
                case 144:
                    return "Great_Start";
                //Amazing_Start
                case 145:
                    return "Amazing_Start";
                //Super_Start
                case 146:
                    return "Super_Start";
                //10000_Beginner
                case 150:
                    return "10000_Beginner";
                //8000_Normal
                case 154:
                    return "8000_Normal";
                //6000_Insane
                case 161:
                    return "6000_Insane";
                //Chain_3
                case 174:
                    return "Chain_3";
                //10x_Multiplier
                case 179:
                    return "10x_Multiplier";
                //20x_Multiplier
                case 180:
                    return "20x_Multiplier";
                //Droplitz_Freed
                case 182:
                    return "Droplitz_Freed";
                //Level_5_Passed
                case 183:
                    return "Level_5_Passed";
                //Level_15_Passed
                case 184:
                    return "Level_15_Passed";
                //Level_25_Passed
                case 185:
                    return "Level_25_Passed";
                //Level_30_Passed
                case 186:
                    return "Level_30_Passed";
                //Level_35_Passed
                case 187:
                    return "Level_35_Passed";
        }
        return "";
    }
    //
    // textbox custom code section
    //
    public void textbox_createScrollArrows(int top, int bottom, bool center) {
        int left = 56;
        int right = 424 - 16;
        debug_text("create scroll top" + top);
        debug_text("create scroll bot" + bottom);
        debug_text("create scroll cen" + center);
        if (g_widescreen) {
            int boxwidth = 306;
            if ((right - left) > boxwidth) {
                left = 240 - (boxwidth >> 1);
                right = 240 + (boxwidth >> 1);
            }
        }
        this.g_popup_up_arrow = this.eg_addButton(1010, 0, "", center ? 240 - 49 : right - 17 - 32, top - 35 - 48, 99, 99);
        this.g_popup_down_arrow = this.eg_addButton(1011, 0, "", center ? 240 - 49 : right - 17 - 32, bottom - 16, 99, 99);
        this.eg_setAttribute(this.g_popup_up_arrow, 128, false);
        this.eg_setAttribute(this.g_popup_down_arrow, 128, false);
        this.eg_setLayer(this.g_popup_up_arrow, 1234);
        this.eg_setLayer(this.g_popup_down_arrow, 1234);
    }
    /// <summary>
    /// The language-select form of the arrows. Both sit at x 240, at exactly the top and bottom
    /// given, and use button ids 1017 and 1018.
    /// </summary>
    public void textbox_createLangSelectScrollArrows(int top, int bottom) {
        debug_text("create scroll top" + top);
        debug_text("create scroll bot" + bottom);
        this.g_popup_up_arrow = this.eg_addButton(1017, 0, "", 240, top, 99, 99);
        this.g_popup_down_arrow = this.eg_addButton(1018, 0, "", 240, bottom, 99, 99);
        this.eg_setAttribute(this.g_popup_up_arrow, 128, false);
        this.eg_setAttribute(this.g_popup_down_arrow, 128, false);
        this.eg_setLayer(this.g_popup_up_arrow, 1234);
        this.eg_setLayer(this.g_popup_down_arrow, 1234);
    }
    /// <summary>
    /// Packs the size as width &lt;&lt; 16 | height. Ids of 100 and up are leaderboard rows:
    /// 29491200 is 450 &lt;&lt; 16, which matches rowWidth in tbi_drawImage, and the height is
    /// twice the height of font 4. Lower ids are 1-based into g_imageIdx.
    /// </summary>
    public int tbi_getImageSize(int textboxId, int imageId) {
        if (imageId >= 100) {
            return 29491200 | (this.gfx_getFontHeight(4) * 2);
        }
        return (this.gfx_getImageWidth(this.g_imageIdx[imageId - 1]) << 16 | this.gfx_getImageHeight(this.g_imageIdx[imageId - 1]));
    }
    /// <summary>
    /// Ids of 100 and up draw leaderboard row imageId - 100 from hs_currentTable, with the rank
    /// shown 1-based, so id 102 draws "3. " and the alias. Lower ids draw a plain image from
    /// g_imageIdx.
    /// </summary>
    public void tbi_drawImage(int textboxId, int imageId, int x, int y) {
        if (imageId >= 100) {
            int rank = imageId - 100;
            int rowWidth = 450;
            TalteVan.CyrerioString alias = this.xbla_leaderboard_getAlias(this.hs_currentTable, rank);
            int score = (int)this.xbla_leaderboard_getScore(this.hs_currentTable, rank);
            if (this.sweeper_currentPage() == 0) {
                y += (this.gfx_getFontHeight(4) >> 2);
                this.dro_drawString(3, (rank + 1) + ". " + alias, x + 32 + this.g_widescreenMargin, y, 20, 16777215);
            } else if (this.sweeper_currentPage() == 4) {
                // Page 4 keeps the name clear of the score. scoreLeft is the right edge of the row (x +
                // 450 - 32 - margin) minus the width of the formatted score, so it marks where the
                // score text begins.
                int scoreLeft = x + rowWidth - 32 - this.g_widescreenMargin;
                scoreLeft -= this.gfx_stringWidth(5, this.DRO_addThousandSeparator(score));
                int nameLeft = x + 32 + this.g_widescreenMargin;
                TalteVan.CyrerioString label = (rank + 1) + ". " + alias;
                int nameRight = nameLeft + this.gfx_stringWidth(3, label);
                bool trimmed = false;
                // The loop drops one character at a time until the name ends before the score or
                // only two characters are left. If anything was cut, two more characters are
                // dropped and ".." is added, so a name cut down to two characters becomes just
                // "..".
                while (nameRight >= scoreLeft && label.length() > 2) {
                    label = label.substring(0, label.length() - 1);
                    nameRight = nameLeft + this.gfx_stringWidth(3, label);
                    trimmed = true;
                }
                if (trimmed) {
                    label = label.substring(0, label.length() - 2);
                    label += "..";
                }
                this.dro_drawString(3, label, x + 32 + this.g_widescreenMargin, y + this.gfx_getFontHeight(4) / 2, 20, 16777215);
            } else {
                this.dro_drawString(3, (rank + 1) + ". " + alias, x + 32 + this.g_widescreenMargin, y + this.gfx_getFontHeight(4) / 2, 20, 16777215);
            }
            // The score is drawn on every page, with its position anchored at the row's right edge
            // minus 32 and the margin.
            this.dro_drawString(5, this.DRO_addThousandSeparator(score), x + rowWidth - 32 - this.g_widescreenMargin, y + 8, 24, 16777215);
            return;
        }
        this.gfx_drawImage(this.g_imageIdx[imageId - 1], x, y, 20, 0);
    }
    /// <summary>
    /// Font ids 1 to 5 map to fonts 3 to 7. Any other id falls back to font 3.
    /// </summary>
    public int tbi_getFont(int tbId, int id) {
        switch (id) {
        case 1:
            return 3;
        case 2:
            return 4;
        case 3:
            return 5;
        case 4:
            return 6;
        case 5:
            return 7;
        default:
            return 3;
        }
    }
    /// <summary>
    /// Only ids 2 and 4 have their own color. Ids 1, 3, 5 and unknown ids all share one value.
    /// </summary>
    public int tbi_getFontColor(int textboxId, int colorId) {
        switch (colorId) {
        case 1:
            return 16777215;
        case 2:
            return 16770629;
        case 3:
            return 16777215;
        case 4:
            return 12189696;
        case 5:
            return 16777215;
        default:
            return 16777215;
        }
    }
    /// <summary>
    /// Repaints at most once per 100 time units while loading.
    /// </summary>
    public void game_loadingCallback(int callerID, int objectid) {
        // If smoothtime has gone backwards, the last paint time is moved 1000 behind it. The gap
        // is then over 100, so a repaint happens at once rather than waiting for time to catch up.
        if (this.g_lastLoadingTime > this.smoothtime) {
            this.g_lastLoadingTime = this.smoothtime - 1000;
        }
        if (this.smoothtime - this.g_lastLoadingTime > 100) {
            this.cyrerio_forcePaintNow();
            this.g_lastLoadingTime = this.smoothtime;
        }
    }
}
}
