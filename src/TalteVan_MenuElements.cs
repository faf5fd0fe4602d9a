/*
 * Draws and handles the game's menu buttons, builds each menu screen's elements, and reacts to
 * menu lifecycle events and option changes. emi_event is the entry point for lifecycle events: it
 * calls menu_createGui, which picks a sweeper, a popup, or a scrolling button frame
 * (createMenuFrame plus createMenu) for the menu. egi_paint and egi_event later draw and react to
 * those elements by the id stored in each element's user data. The parts share four-int element
 * records in p_indexTable2 starting at 2763, the p_options values, and the g_menuFrame,
 * g_menuContentHeight and g_popup_* fields. menu_createGui only builds past the language menu once
 * emi_init has set g_menuInitialised.
 */
namespace TalteVan
{
public partial class TalteVan
{
    /// <summary>
    /// Paints one element when pass is 0 and returns true in every case. sweeper_paint runs for
    /// every element first, then the element's id selects a drawing style; ids not listed below get
    /// nothing beyond the sweeper call.
    /// </summary>
    public bool egi_paint(int handle, int[] user, int pass, int x, int y, int w, int h)
    {
        if(pass == 0)
        {
            int id = eg_getUser(handle, 0);
            // Element records are four ints wide from index 2763, indexed by the element number in
            // user[1]; field 0 gives menuid and field 1 gives eventid, so element 3 reads indices
            // 2775 and 2776.
            int menuid = p_indexTable2[(2763 + (user[1] * 4))];
            int eventid = p_indexTable2[(2763 + ((user[1] * 4) + 1))];
            sweeper_paint(handle, x, y, w, h);
            // Id 13 is the language-select button built in menu_createGui; it is resized to the
            // widest sibling caption plus 85 and centred on x = 240, e.g. a widest caption of 200
            // gives w = 285 and x = 98.
            if(id == 13)
            {
                w = 0;
                int parentHandle = eg_getParentHandle(handle);
                int child = p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles_size > 0 ? p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles[0]: -1;
                // The step expression takes (++j) % size, so after the last child the index wraps
                // to 0 instead of reading past the array, and the loop test then ends it; with no
                // children w stays 0.
                for(int j = 0; j < p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles_size; child = p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles[(++j) % p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles_size])
                {
                    int strW = (gfx_stringWidth(3, eg_getCaption(child)) + 85);
                    if(strW > w)
                        w = strW;
                }

                x = 240 - (w >> 1);
                int fontHeight = gfx_getFontHeight(0);
                TalteVan.CyrerioString label = eg_getCaption(handle);
                int midY = y + (h >> 1);
                bool pressed = false;
                // States 1 and 2 both count as pressed and select the pressed colours.
                if(eg_getElementState(handle) == 1 || eg_getElementState(handle) == 2)
                    pressed = true;
                if(pressed)
                {
                    gfx_setColor(16497207);
                } else
                {
                    gfx_setColor(12982784);
                }
                gfx_fillRect(x, y, w, h);
                if(pressed)
                {
                    gfx_setColor(12982784);
                } else
                {
                    gfx_setColor(0xffffff);
                }
                dro_drawString(0, label, x + (w >> 1), midY - (fontHeight >> 1), 17, 0xffffff);
            }
            // Id 1012 draws a slider: a caption panel 36 px wider on each side, a track below it,
            // and a handle, then returns without reaching the generic button code.
            if(id == 1012)
            {
                int fontHeight = gfx_getFontHeight(5);
                x = 240 - (w >> 1);
                bool pressed = false;
                if(eg_getElementState(handle) == 1 || eg_getElementState(handle) == 2)
                    pressed = true;
                gfx_paintImageBox(x - 36, y, w + 72, h, pressed ? 10 : 1);
                if(pressed)
                {
                    horizGradient(x - 36, y + 18, (w - 4) + 72, h - 18 - 18, 16497207, 16573696, 16);
                    // Subtraction binds tighter than >>, so this is y + ((h - fontHeight) >> 1) +
                    // 9 - (h >> 2); with h = 100 and fontHeight = 30 the text sits at y + 19.
                    dro_drawString(6, p_allTexts[43], x + (w >> 1), (y + (h - fontHeight >> 1) + 9) - (h >> 2), 17, 12189696);
                } else
                {
                    horizGradient(x - 36, y + 18, (w - 4) + 72, h - 18 - 18, 12982784, 16089600, 16);
                    dro_drawString(5, p_allTexts[43], x + (w >> 1), (y + (h - fontHeight >> 1) + 9) - (h >> 2), 17, 0xffffff);
                }
                int trackY = y + 18 + 9 + h / 3;
                int height = 36;
                gfx_paintImageBox(x, trackY, w, height, 1);
                horizGradient(x, (trackY + 18) - 4, w - 4, 9, 12982784, 16089600, 4);
                // Element data slot 0 holds the handle position in pixels from the track's left
                // edge; the 36-wide handle is centred on it and starts 18 px (72 >> 2) above the
                // track.
                int sliderX = eg_el_getData(handle, 0);
                int handleheight = 72;
                gfx_paintImageBox((x + sliderX) - 18, trackY - (handleheight >> 2), 36, handleheight, 1);
                horizGradient((x + sliderX) - 18, (trackY - (handleheight >> 2)) + 18, 32, (handleheight - 18) - 18, 12982784, 16089600, 16);
                return true;
            }
            if((pass == 0) && (id == 1010))
            {
                // The page arrows are hidden while a popup is shown and its bounce value is still
                // below 1000.
                if(!g_popup_show || (g_popup_bounce >= 1000))
                    gfx_drawImage(79, x + 32, y + 32, 20, 0);
            } else
            if((pass == 0) && (id == 1011))
            {
                if(!g_popup_show || (g_popup_bounce >= 1000))
                    gfx_drawImage(80, x + 32, y + 32, 20, 0);
            } else
            if((pass == 0) && (id == 1017))
            {
                // Scroll Y is 0 at the top and goes negative as the frame scrolls down, so the up
                // triangle appears once it has moved more than 1 px.
                if(abs(eg_getScrollY(g_menuFrame)) > 1)
                {
                    gfx_setColor(0xff0000);
                    int arrowSize = 30;
                    gfx_fillTriangle(240 - arrowSize, y, 240 + arrowSize, y, 240, y - arrowSize);
                }
            } else
            if((pass == 0) && (id == 1018))
            {
                // Down indicator shows while scroll Y is above its lowest value, frame height
                // minus content height; a 531-tall frame with 800 of content gives a limit of
                // -269.
                if(eg_getScrollY(g_menuFrame) > eg_getElementHeight(g_menuFrame) - g_menuContentHeight)
                {
                    gfx_setColor(0xff0000);
                    int arrowSize = 30;
                    gfx_fillTriangle(240 - arrowSize, y, 240 + arrowSize, y, 240, y + arrowSize);
                }
            } else
            if((pass == 0) && (id == 1015))
            {
                if(abs(eg_getScrollY(g_menuFrame)) > 1)
                    gfx_drawImage(79, x + 32, y + 32, 20, 0);
            } else
            if((pass == 0) && (id == 1016))
            {
                if(eg_getScrollY(g_menuFrame) > eg_getElementHeight(g_menuFrame) - g_menuContentHeight)
                    gfx_drawImage(80, x + 32, y + 32, 20, 0);
            } else
            if((pass == 0) && (id == 1013))
            {
                gfx_drawImage(82, x + 32, y + 32, 20, 0);
            } else
            if((pass == 0) && (id == 1014))
            {
                gfx_drawImage(81, x + 32, y + 32, 20, 0);
            } else
            if((pass == 0) && ((id == 2) || (id == 3) || (id == 4) || (id == 5) || ((id == 9) && (g_popup_bounce >= 1000)) || (id == 999)))
            {
                // Yes/no buttons (ids 4 and 3 from emi_event's confirm dialog) ignore their 450
                // width and are resized to the widest sibling caption plus 85, centred on x = 240.
                if((id == 3) || (id == 4))
                {
                    w = 0;
                    int parentHandle = eg_getParentHandle(handle);
                    int child = p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles_size > 0 ? p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles[0]: -1;
                    for(int j = 0; j < p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles_size; child = p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles[(++j) % p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles_size])
                    {
                        int strW = (gfx_stringWidth(3, eg_getCaption(child)) + 85);
                        if(strW > w)
                            w = strW;
                    }

                    x = 240 - (w >> 1);
                }
                // For id 2, w keeps the width passed in and only grows, to the widest non-null
                // sibling caption plus 102, so the button never shrinks below its laid-out width.
                if(id == 2)
                {
                    int parentHandle = eg_getParentHandle(handle);
                    int child = p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles_size > 0 ? p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles[0]: -1;
                    for(int j = 0; j < p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles_size; child = p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles[(++j) % p_eg_elementContainer[p_eg_getContainerId(parentHandle)].childHandles_size])
                    {
                        TalteVan.CyrerioString caption = eg_getCaption(child);
                        if(caption != null)
                        {
                            int strW = (gfx_stringWidth(3, eg_getCaption(child)) + 102);
                            if(strW > w)
                                w = strW;
                        }
                    }

                    x = 240 - (w >> 1);
                }
                sbyte musicOption = p_options[16];
                // (value + 1) & 1 turns a stored 0 into 1 and a stored 1 into 0; egi_event stores
                // this same toggled value when option 16 is pressed.
                musicOption = ((sbyte)((++musicOption) & 1));
                sbyte soundOption = p_options[0];
                sbyte vibraOption = p_options[14];
                sbyte tipOption = p_options[1];
                TalteVan.CyrerioString label;
                // Only elements whose field 0 is 4 or 5 get an on/off suffix, chosen by their
                // field 1. Option 16 shows text 80 when its stored value is 0, because the toggled
                // value is tested; option 0 shows text 80 when positive, and options 14 and 1 only
                // when exactly 1.
                if((menuid == 4) || (menuid == 5))
                {
                    switch(eventid)
                    {
                    case 16: // '\020'
                        label = eg_getCaption(handle) + " " + (musicOption == 1 ? p_allTexts[80] : p_allTexts[81]);
                        break;

                    case 0: // '\0'
                        label = eg_getCaption(handle) + " " + (soundOption > 0 ? p_allTexts[80] : p_allTexts[81]);
                        break;

                    case 14: // '\016'
                        label = eg_getCaption(handle) + " " + (vibraOption != 1 ? p_allTexts[81] : p_allTexts[80]);
                        break;

                    case 1: // '\001'
                        label = eg_getCaption(handle) + " " + (tipOption != 1 ? p_allTexts[81] : p_allTexts[80]);
                        break;

                    default:
                        label = eg_getCaption(handle);
                        break;
                    }
                } else
                {
                    label = eg_getCaption(handle);
                }
                bool pressed = false;
                if(eg_getElementState(handle) == 1 || eg_getElementState(handle) == 2)
                    pressed = true;
                int fontHeight = gfx_getFontHeight(5);
                // In the demo build, unpressed buttons with any of four specific captions use box
                // style 19 and their own gradient; pressing one falls back to the normal pressed
                // look.
                if(isDemo() && ((label.equals(p_allTexts[206]) || label.equals(p_allTexts[213]) || label.equals(p_allTexts[27]) || label.equals(p_allTexts[28])) && !pressed))
                {
                    gfx_paintImageBox(x, y, w, h, 19);
                    horizGradient(x, y + 18, w - 4, (h - 18) - 18, 5263440, 9342606, 16);
                    dro_drawString(5, label, x + (w >> 1), (y + (h - fontHeight >> 1) + 9), 17, 0xffffff);
                } else
                {
                    gfx_paintImageBox(x, y, w, h, pressed ? 10 : 1);
                    if(pressed)
                    {
                        horizGradient(x, y + 18, w - 4, h - 18 - 18, 16497207, 16573696, 16);
                        dro_drawString(6, label, x + (w >> 1), y + (h - fontHeight >> 1) + 9, 17, 12189696);
                    } else
                    {
                        horizGradient(x, y + 18, w - 4, h - 18 - 18, 12982784, 16089600, 16);
                        dro_drawString(5, label, x + (w >> 1), y + (h - fontHeight >> 1) + 9, 17, 0xffffff);
                    }
                }
            }
            return true;
        }
        return true;
    }
    
        /// <summary>
        /// Handles events for one element, with the element's id taken from user[0]. Only event 64
        /// goes beyond the two checks at the top; every other event returns early.
        /// </summary>
        public void egi_event(int handle, int[] user, int eventId)
        {
            int id = user[0];
            // While language selection is active, a press on a language button selects the menu
            // element that menu_createGui stored in the button's user slot 1, and stops here.
            if(p_em_selectLanguageActive && (eventId == 64) && (id == 13))
            {
                int languageElement = eg_getUser(handle, 1);
                debug_text("SELECT LANGUAGE!!!! " + languageElement);
                em_selectItem(languageElement);
                return;
            }
            // The sweeper (id 7) receives every event, not just presses, before the event-64
            // filter below.
            if(id == 7)
                sweeper_handleEvent(handle, eventId);
            if(eventId != 64)
                return;
            debug_text("\n\n\npressed event on id " + id);
            int menuid = p_indexTable2[(2763 + (user[1] * 4))];
            int eventid = p_indexTable2[(2763 + ((user[1] * 4) + 1))];
            sbyte musicOption = p_options[16];
            musicOption = ((sbyte)((++musicOption) & 1));
            switch(id)
            {
            case 7: // '\007'
            case 8: // '\b'
            case 1012: // '\u03F4'
                break;

            case 6: // '\006'
                debug_text("DRO_ID_POSITIVE_SOFTKEY");
                break;

            case 2: // '\002'
                debug_text("DRO_ID_MENUBUTTON");
                em_selectItem(user[1]);
                debug_text("SELECT ITEM: " + user[1]);
                // Evaluated after em_selectItem, so this sees whichever menu is on top of the
                // stack after the selection; the current menu is the stack top when the menu is
                // inited and stackPos >= 0, otherwise 0. Only in menu 1 does pressing the
                // option-16 element store the toggled value.
                if((p_game_menuInited && p_em_stackPos >= 0 ? p_em_menuStack[p_em_stackPos] : 0) != 1)
                    break;
                switch(eventid)
                {
                case 16: // '\020'
                    p_options[16] = musicOption;
                    break;
                }
                break;

            case 4: // '\004'
                em_doAction(13, 1);
                break;

            case 3: // '\003'
                em_doAction(14, 1);
                break;

            case 5: // '\005'
                debug_text("DRO_ID_NEGATIVE_SOFTKEY");
                // Options are saved only when leaving menu 1. menu_SetComingBackTo must run before
                // em_back because it reads the menu that is still on top of the stack.
                if((p_game_menuInited && p_em_stackPos >= 0 ? p_em_menuStack[p_em_stackPos] : 0) == 1)
                {
                    debug_text("exiting options screen - saving");
                    cyrerio_saveOptions();
                }
                menu_SetComingBackTo();
                em_back();
                break;

            case 9: // '\t'
                debug_text("popup OK event");
                popup_close();
                break;

            case 1010: 
                debug_text("UP!");
                p_tb_changePage(3);
                break;

            case 1011: 
                debug_text("DOWN!");
                p_tb_changePage(1);
                break;

            case 1015: 
                // A step of 73 + 16 = 89 matches createMenu's button height plus gap, so each
                // press scrolls exactly one row; adding moves toward the top at scroll Y 0.
                eg_scrollTo(g_menuFrame, 0, eg_getScrollY(g_menuFrame) + 73 + 16);
                break;

            case 1016: 
                eg_scrollTo(g_menuFrame, 0, eg_getScrollY(g_menuFrame) - 73 - 16);
                break;

            case 1013: 
                sweeper_goLeft();
                break;

            case 1014: 
                sweeper_goRight();
                break;

            case 999: 
                debug_text("skippy!");
                break;
            }
        }

        /// <summary>
        /// Resets all menu state before the menus are used and sets g_menuInitialised, which
        /// menu_createGui checks before building anything beyond the language menu. It also sets up
        /// demo or full-game element flags and loads three int tables.
        /// </summary>
        public void emi_init()
        {
            g_allowHardExit = false;
            g_inIntro = false;
            g_lastLoadingTime = 0;
            g_inTutorial = false;
            g_exitingTutorial = false;
            g_gameMode = 210;
            g_inSingleDropperMode = false;
            g_tutorialMap = null;
            g_tutorialChainMap = null;
            g_stageThresholds = null;
            g_defaultHighscores = null;
            g_trophyIds = null;
            g_imageIdx = null;
            g_widescreen = false;
            intro_ExitIntro();
            debug_text("***************************************bounce reset");
            g_menuYPosition = -40960;
            g_menuVel = 0;
            g_menuGravity = 1;
            g_previousMenuElement = -1;
            g_menu_up_arrow = 0;
            g_menu_down_arrow = 0;
            g_menuFrame = 0;
            g_menuContentHeight = 0;
            g_menuTitle = "";
            g_overrideSoftkeyIcon = -1;
            g_continueGame = false;
            g_tickerString = null;
            g_droplitzStage = 9;
            g_tickerXPosition = 320;
            // Ticker position is stored scaled by 8192: 320 << 13 = 2621440, and dividing by 480
            // gives 5461.
            g_tickerXPosition = ((int)((uint)g_tickerXPosition << 13));
            g_tickerXPosition = g_tickerXPosition / 480;
            g_lastTickerString = null;
            menu_SetTickerText("empty");
            popup_Init();
            sweeper_Init();
            game_CheckForSaveGame();
            g_menuInitialised = true;
            g_modeAfterTutorial = 210;
            g_previousSoundValue = p_options[0];
            // Each index here is 2763 + element * 4 + 2, field 2 of an element record; these clear
            // elements 51, 52, 53, 50, 54, 48 and 55.
            p_indexTable2[2969] = 0;
            p_indexTable2[2973] = 0;
            p_indexTable2[2977] = 0;
            p_indexTable2[2965] = 0;
            p_indexTable2[2981] = 0;
            p_indexTable2[2957] = 0;
            p_indexTable2[2985] = 0;
            // Demo and full builds set field 2 to opposite values in each pair: elements 48/38,
            // 54/39, 23/28 and 24/29. Element 44 is also set opposite to elements 45, 46 and 47.
            if(isDemo())
            {
                p_indexTable2[2957] = 2;
                p_indexTable2[2917] = 0;
                p_indexTable2[2981] = 2;
                p_indexTable2[2921] = 0;
                p_indexTable2[2857] = 2;
                p_indexTable2[2877] = 0;
                p_indexTable2[2861] = 2;
                p_indexTable2[2881] = 0;
                p_indexTable2[2941] = 0;
                p_indexTable2[2945] = 2;
                p_indexTable2[2949] = 2;
                p_indexTable2[2953] = 2;
            } else
            {
                p_indexTable2[2957] = 0;
                p_indexTable2[2917] = 2;
                p_indexTable2[2981] = 0;
                p_indexTable2[2921] = 2;
                p_indexTable2[2857] = 0;
                p_indexTable2[2877] = 2;
                p_indexTable2[2861] = 0;
                p_indexTable2[2881] = 2;
                int levelOption = p_options[4];
                debug_text("=====level = " + levelOption);
                // In the full build, a stored level from 1 to 40 sets element 44 to 2 and 45 to 47
                // to 0; any other level, including 0 after a mode-204 start, gives the reverse.
                if((levelOption > 0) && (levelOption < 41))
                {
                    p_indexTable2[2941] = 2;
                    p_indexTable2[2945] = 0;
                    p_indexTable2[2949] = 0;
                    p_indexTable2[2953] = 0;
                } else
                {
                    p_indexTable2[2941] = 0;
                    p_indexTable2[2945] = 2;
                    p_indexTable2[2949] = 2;
                    p_indexTable2[2953] = 2;
                }
            }
            g_defaultHighscores = p_getFile_int(0, 0, 160, null);
            g_trophyIds = p_getFile_int(0, 1728, 60, null);
            // Character positions are remainders modulo 8192, the same scale as the ticker
            // position.
            g_menuCharacterX = rand() % 8192;
            g_menuCharacterDX = 8;
            g_menuCharacterY = rand() % 8192;
            g_menuCharacterDY = rand() % 8;
            g_imageIdx = p_getFile_int(0, 160, 76, null);
        }

        public void emi_resetScores()
        {
            debug_text("RESET HS");
        }

        /// <summary>
        /// Starts the action stored in field 3 of the chosen element's record. Game starts set
        /// p_em_gotoGame, and element 11 also exits the game whatever its code is.
        /// </summary>
        public void emi_gameAction(int elementID)
        {
            debug_text("emi_gameAction");
            sbyte musicOption = p_options[16];
            musicOption = ((sbyte)((++musicOption) & 1));
            switch(p_indexTable2[2763 + ((elementID * 4) + 3)])
            {
            case 208: 
                g_inTutorial = true;
                g_gameMode = 210;
                g_modeAfterTutorial = 210;
                g_inSingleDropperMode = false;
                g_continueGame = false;
                p_em_gotoGame = true;
                break;

            case 19: 
                g_inTutorial = false;
                g_exitingTutorial = false;
                g_continueGame = true;
                p_em_gotoGame = true;
                break;

            case 44: 
                g_requestToSkipTutorial = true;
                em_doAction(10, 1);
                break;

            case 23: 
            case 194: 
            case 200: 
                em_doAction(1, 1);
                break;

            case 203: 
            case 204: 
            case 205: 
            case 207: 
            case 209: 
            case 210: 
            case 211: 
            case 212: 
            case 213: 
                // When the toggled option-16 value is 1 (stored option 0), the tutorial runs first
                // as mode 210 and the chosen mode is kept in g_modeAfterTutorial, with 204 and 205
                // mapped to 203; otherwise the chosen mode starts directly.
                if(musicOption == 1)
                {
                    g_inTutorial = true;
                    g_gameMode = 210;
                    g_modeAfterTutorial = p_indexTable2[2763 + ((elementID * 4) + 3)];
                    if((g_modeAfterTutorial == 205) || (g_modeAfterTutorial == 204))
                        g_modeAfterTutorial = 203;
                } else
                {
                    g_gameMode = p_indexTable2[2763 + ((elementID * 4) + 3)];
                    g_inTutorial = false;
                }
                // Only reached with mode 204 when started directly: the stored level is reset to 0
                // and saved, and play continues as mode 203.
                if(g_gameMode == 204)
                {
                    p_options[4] = 0;
                    cyrerio_saveOptions();
                    g_gameMode = 203;
                }
                // Single-dropper mode follows the current g_gameMode, so it stays off during the
                // tutorial even if 203 is queued to follow it.
                if((g_gameMode == 203) || (g_gameMode == 209))
                    g_inSingleDropperMode = true;
                else
                    g_inSingleDropperMode = false;
                g_continueGame = false;
                p_em_gotoGame = true;
                break;
            }
            if(elementID == 11)
            {
                p_em_gotoGame = true;
                game_exit();
            }
        }

        public void emi_introStart()
        {
            intro_InitIntro();
        }

        public bool emi_introKeyPressed(int keyCode)
        {
            return false;
        }

        public void emi_introPaint()
        {
            gfx_setColorExt(-1, 18);
            intro_DrawIntro();
        }
        public void emi_gameMenu_init(int menuID)
        {
        }
        public void emi_gameMenu_paint(int menuID)
        {
        }
        public void emi_gameMenu_keyPressed(int k, int menuID)
        {
        }
        public void emi_gameMenu_keyReleased(int keycode, int menuID)
        {
        }
        /// <summary>
        /// Builds the standard 450-wide menu frame at (15, 217). For menus 24 and 22, font-3 height
        /// plus 26 is taken off the 531 height, e.g. a font height of 30 gives 475.
        /// </summary>
        public int createMenuFrame()
        {
            int arrowHeight = 0;
            if(((p_game_menuInited && p_em_stackPos >= 0 ? p_em_menuStack[p_em_stackPos] : 0) == 24) || ((p_game_menuInited && p_em_stackPos >= 0 ? p_em_menuStack[p_em_stackPos] : 0) == 22))
            {
                arrowHeight = gfx_getFontHeight(3);
                arrowHeight += 26;
            }
            return eg_addFrame(1, 0, 15, 217, 450, 531 - arrowHeight, true);
        }
        /// <summary>
        /// Lists the menus shown as a sweeper instead of a button list; menu_createGui and
        /// menu_SetComingBackTo use the same ids.
        /// </summary>
        public bool useSweeper(int menuId)
        {
            if(menuId == 25 || menuId == 26 || menuId == 27 || menuId == 28 || menuId == 29 || menuId == 8 || menuId == 9 || menuId == 10 || menuId == 11 || menuId == 12 || menuId == 13 || menuId == 21)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Rebuilds all elements for a menu after clearing the element tree. The language menu (5)
        /// is built first with no init check; once g_menuInitialised is set, eg_reset wipes that
        /// build and the generic path below builds the menu again.
        /// </summary>
        public void menu_createGui(int menuId)
        {
            if(menuId == 5)
            {
                eg_reset();
                debug_text("\n\n======== select lang menu =========\n\n");
                int count = em_getAmountOfVisibleElements(5);
                // Rows are 73 tall with a 16 gap (89 per row), centred vertically in 800 px, or in
                // 799 minus a font-3 line when a continue hint is shown.
                int frameHeight = count * 89;
                int maxHeight = 800;
                if(em_getContinueKeyHint() != -1)
                    maxHeight = 799 - gfx_getFontHeight(3);
                int startY = (maxHeight - frameHeight) / 2;
                // Clamped at the top: 10 languages give 890 px against 800, startY -45 becomes 25
                // and the frame 775 tall; 890 then exceeds 775, so scrolling is enabled below.
                if(startY < 25)
                {
                    startY = 25;
                    frameHeight = maxHeight - 25;
                }
                int frameID = eg_addFrame(1, 0, 0, startY, 480, frameHeight, true);
                textbox_createLangSelectScrollArrows(startY - 16, startY + frameHeight);
                int dy = 0;
                int i = 0;
                for(; i < count; i++)
                {
                    int visibleMenuElement = em_getVisibleMenuElement(5, i);
                    TalteVan.CyrerioString label = p_allTexts[p_indexTable2[(2763 + ((visibleMenuElement * 4) + 3))]];
                    debug_text("LANGUAGE SELECT - adding button for " + label);
                    int buttonID = eg_addButton(13, frameID, label, 0, dy, 480, 73);
                    // User slot 1 holds the menu element number that egi_event passes to
                    // em_selectItem for id 13.
                    eg_setUser(buttonID, 1, visibleMenuElement);
                    eg_setAttribute(buttonID, 128, true);
                    dy += 89;
                    if(i == 0)
                        eg_setDefaultElement(buttonID);
                }

                if(dy > frameHeight)
                {
                    eg_setEvent(frameID, 28672, true);
                    eg_util_setScrollBoundsAuto(frameID, 2);
                }
            }
            if(!g_menuInitialised)
                return;
            eg_reset();
            // Entering menu 2 while a popup is up saves the popup so emi_event can rebuild it,
            // unless menu_SetComingBackTo marked the previous element as 26 (leaving menu 6) or a
            // rebuild is already pending.
            if(menuId == 2 && g_popup_show && g_previousMenuElement != 26 && !g_popup_recreate)
            {
                g_popup_interruptedText = g_popup_lastText;
                g_popup_interruptedType = g_popup_lastType;
                g_popup_interruptedOk = g_popup_okButton;
                g_popup_recreate = true;
            }
            // Menu types 1 and 4 become a sweeper, configured by menu id, or a popup showing the
            // menu's text; any other type gets the scrolling button frame.
            if(em_getMenuType(menuId) == 1 || em_getMenuType(menuId) == 4)
            {
                if(useSweeper(menuId))
                    switch(menuId)
                    {
                    case 21: // '\025'
                        sweeper_create(15, 0, true);
                        break;

                    case 25: // '\031'
                        sweeper_create(5, 1, false);
                        break;

                    case 26: // '\032'
                        sweeper_create(5, 2, false);
                        break;

                    case 27: // '\033'
                        sweeper_create(5, 3, false);
                        break;

                    case 28: // '\034'
                        sweeper_create(5, 0, false);
                        break;

                    case 29: // '\035'
                        sweeper_create(5, 4, false);
                        break;

                    case 8: // '\b'
                        sweeper_create(6, 0, true);
                        break;

                    case 9: // '\t'
                        sweeper_create(6, 1, true);
                        break;

                    case 10: // '\n'
                        sweeper_create(6, 2, true);
                        break;

                    case 11: // '\013'
                        sweeper_create(6, 3, true);
                        break;

                    case 12: // '\f'
                        sweeper_create(6, 4, true);
                        break;

                    case 13: // '\r'
                        sweeper_create(6, 5, true);
                        break;

                    default:
                        break;
                    }
                else
                    popup_create(em_getCurrentMenuText(), false);
            } else
            {
                g_menuFrame = createMenuFrame();
                createMenu(menuId, g_menuFrame);
            }
            // Menu 2 gets no back button.
            if(menuId == 2)
                return;
            int backItem = em_getBackKeyHint();
            // A back button is added only when a hint exists and it is not text 9; it sits at the
            // top-level origin, sized to its text plus 64, raised and bound to a key.
            if(backItem != -1 && backItem != 9)
            {
                int btnWidth = gfx_stringWidth(3, p_allTexts[em_getBackKeyHint()]) + 64;
                int btnHeight = 64;
                int btn = eg_addButton(5, 0, p_allTexts[em_getBackKeyHint()], 0, 0, btnWidth, btnHeight);
                eg_setAttribute(btn, 128, false);
                eg_riseElement(btn);
                eg_bindKey(btn, 0x3000f, 1);
            }
        }
        
        /// <summary>
        /// Lays out one button per visible element of the menu in the frame, then adds scroll
        /// arrows when the content is taller than the frame.
        /// </summary>
        public void createMenu(int menuId, int parentHandle)
        {
            int visibleItemCount = em_getAmountOfVisibleElements(menuId);
            int parentWidth = eg_getElementWidth(parentHandle);
            if(menuId == 0)
            {
                g_popup_bounce = -1;
                g_popup_show = false;
            }
            // Menu 22 reapplies the same demo/full field-2 settings as emi_init, except for
            // elements 44 to 47.
            if(menuId == 22)
                if(isDemo())
                {
                    p_indexTable2[2957] = 2;
                    p_indexTable2[2917] = 0;
                    p_indexTable2[2981] = 2;
                    p_indexTable2[2921] = 0;
                    p_indexTable2[2857] = 2;
                    p_indexTable2[2877] = 0;
                    p_indexTable2[2861] = 2;
                    p_indexTable2[2881] = 0;
                    p_indexTable2[2941] = 0;
                    p_indexTable2[2945] = 2;
                    p_indexTable2[2949] = 2;
                    p_indexTable2[2953] = 2;
                } else
                {
                    p_indexTable2[2957] = 0;
                    p_indexTable2[2917] = 2;
                    p_indexTable2[2981] = 0;
                    p_indexTable2[2921] = 2;
                    p_indexTable2[2857] = 0;
                    p_indexTable2[2877] = 2;
                    p_indexTable2[2861] = 0;
                    p_indexTable2[2881] = 2;
                }
            // Buttons are the frame width minus 64, capped at 512; a 450 frame gives 386, centred
            // at x = 32.
            int btnWidth = parentWidth - 64;
            if(btnWidth > 512)
                btnWidth = 512;
            int selectedElementHandle = -1;
            int dy = 0;
            for(int i = 0; i < visibleItemCount; i++)
            {
                int visibleMenuElement = em_getVisibleMenuElement(menuId, i);
                int textIndex = p_indexTable2[(2763 + ((visibleMenuElement * 4) + 3))];
                // Elements whose field 0 is 5 are skipped and take no vertical space.
                if(p_indexTable2[2763 + (visibleMenuElement * 4)] != 5)
                {
                    debug_text("adding button " + p_allTexts[textIndex] + " element ID: " + visibleMenuElement);
                    int buttonID = eg_addButton(2, parentHandle, p_allTexts[textIndex], ((parentWidth - btnWidth) >> 1), dy, btnWidth, 73);
                    eg_setUser(buttonID, 1, visibleMenuElement);
                    dy += 89;
                }
            }

            eg_util_setScrollBoundsAuto(parentHandle, 1);
            eg_computeBoundingBox(parentHandle);
            // g_menuContentHeight feeds egi_paint's down-arrow test and must hold this menu's
            // content height before arrows are painted.
            g_menuContentHeight = eg_bbox_y_max;
            eg_setNaviHeuristics(1);
            // When content overflows, drag events are enabled and 99x99 arrow buttons (ids
            // 1015/1016) are added at the top level, placed just above and just below the frame.
            if(eg_getElementHeight(parentHandle) < g_menuContentHeight)
            {
                debug_text("DRAG SCROLLING ENABLED!");
                eg_enableEvent(parentHandle, 29568);
                g_menu_up_arrow = eg_addButton(1015, 0, "", (eg_getElementScreenX(parentHandle) + (eg_getElementWidth(parentHandle) >> 1)) - 32 - 17, (eg_getElementScreenY(parentHandle) - 32) - 35, 99, 99);
                g_menu_down_arrow = eg_addButton(1016, 0, "", (eg_getElementScreenX(parentHandle) + (eg_getElementWidth(parentHandle) >> 1)) - 32 - 17, (eg_getElementScreenY(parentHandle) + eg_getElementHeight(parentHandle)) - 32, 99, 99);
                eg_setAttribute(g_menu_up_arrow, 128, false);
                eg_setAttribute(g_menu_down_arrow, 128, false);
                eg_setLayer(g_menu_up_arrow, 43962);
                eg_setLayer(g_menu_down_arrow, 43962);
            }
            if((selectedElementHandle != -1) && (eg_getElementHeight(g_menuFrame) < eg_getElementLocalY(selectedElementHandle) + eg_getElementHeight(selectedElementHandle)))
            {
                debug_text("parentHandle: " + g_menuFrame + " scrollToElement: " + selectedElementHandle + " eg_getElementLocalY(scrollToElement) " + eg_getElementLocalY(selectedElementHandle));
                eg_scrollToImmediately(g_menuFrame, 0, -eg_getElementLocalY(selectedElementHandle));
            }
        }

        /// <summary>
        /// Records in g_previousMenuElement which element leads back into the current menu, chosen
        /// by the menu on top of the stack. For sweepers the choice comes from user slot 1 of the
        /// current plate; unlisted menus give -1.
        /// </summary>
        public void menu_SetComingBackTo()
        {
            int menuId = p_game_menuInited && p_em_stackPos >= 0 ? p_em_menuStack[p_em_stackPos] : 0;
            int selectedSweeper = -1;
            switch(menuId)
            {
            case 1: // '\001'
                g_previousMenuElement = 2;
                break;

            case 3: // '\003'
                g_previousMenuElement = 3;
                break;

            case 4: // '\004'
                g_previousMenuElement = 23;
                break;

            case 6: // '\006'
                g_previousMenuElement = 26;
                break;

            case 7: // '\007'
                // Leaving menu 7 with a popup up also closes the popup and clears the elements.
                if(g_popup_show)
                {
                    p_tb_handleInput(0, true);
                    eg_reset();
                    g_popup_show = false;
                }
                g_previousMenuElement = 27;
                break;

            case 8: // '\b'
            case 9: // '\t'
            case 10: // '\n'
            case 11: // '\013'
            case 12: // '\f'
            case 13: // '\r'
                selectedSweeper = eg_getUser(sweeper_currentPlate, 1);
                switch(selectedSweeper)
                {
                case 0: // '\0'
                    g_previousMenuElement = 31;
                    break;

                case 1: // '\001'
                    g_previousMenuElement = 32;
                    break;

                case 2: // '\002'
                    g_previousMenuElement = 33;
                    break;

                case 3: // '\003'
                    g_previousMenuElement = 34;
                    break;

                case 4: // '\004'
                    g_previousMenuElement = 35;
                    break;

                default:
                    g_previousMenuElement = 36;
                    break;
                }
                break;

            case 24: // '\030'
                g_previousMenuElement = 48;
                break;

            case 25: // '\031'
            case 26: // '\032'
            case 27: // '\033'
            case 28: // '\034'
            case 29: // '\035'
                selectedSweeper = eg_getUser(sweeper_currentPlate, 1);
                switch(selectedSweeper)
                {
                case 0: // '\0'
                    g_previousMenuElement = 59;
                    break;

                case 1: // '\001'
                    g_previousMenuElement = 56;
                    break;

                case 2: // '\002'
                    g_previousMenuElement = 57;
                    break;

                case 4: // '\004'
                    g_previousMenuElement = 60;
                    break;

                default:
                    g_previousMenuElement = 58;
                    break;
                }
                break;

            case 21: // '\025'
                g_previousMenuElement = 24;
                break;

            case 22: // '\026'
                g_previousMenuElement = 1;
                break;

            case 20: // '\024'
                g_previousMenuElement = 43;
                break;

            default:
                g_previousMenuElement = -1;
                break;
            }
        }

        /// <summary>
        /// Called after an option changes. Sounds 4 and 5 are always stopped first, and sound 4
        /// restarts only when option 14 is 1.
        /// </summary>
        public void emi_optionNotify(int optionIndex)
        {
            debug_text("emi_optionNotify");
            if(p_options[14] == 1)
            {
                sfx_stop(4);
                sfx_stop(5);
                p_playSound(4, 200, 0);
            } else
            {
                sfx_stop(4);
                sfx_stop(5);
            }
            if(optionIndex == 0)
            {
                int soundValue = p_options[optionIndex];
                debug_text("emi_optionNotify: sound? -" + (p_options[0] != 0) + " soundValue:" + soundValue + " g_previousSoundValue:" + g_previousSoundValue);
                // Sound option (index 0): in game with the game display off, a positive value
                // plays sound 7. Elsewhere, sound 4 restarts when the value goes from 0 to
                // positive and option 14 is 1.
                if(!p_gameDisplay && p_inGame)
                {
                    if((sbyte)soundValue > 0)
                        p_playSound(7, 128, 1);
                } else
                if((sbyte)(soundValue > 0 ? 1 : 0) != 0 && g_previousSoundValue == 0)
                {
                    debug_text("music restarted via optionNotify()");
                    sfx_stop(4);
                    if(p_options[14] == 1)
                        p_playSound(4, 200, 0);
                }
                // True exactly when option 0 is 0: all sounds stop and key state is reset.
                if((sbyte)(p_options[0] != 0 ? 0 : 1) != 0)
                {
                    sfx_stopAll();
                    cyrerio_resetKeys();
                }
                // Must be updated last so the next call can detect a change from 0.
                g_previousSoundValue = p_options[0];
            }
        }

        public void game_showNotify()
        {
            debug_text("game_showNotify");
            // Music is only flagged to restart when sound was on at the last option change.
            if(g_previousSoundValue > 0)
                g_restartMusic = true;
        }

        public void game_hideNotify()
        {
            debug_text("game_hideNotify");
            g_tutorialClashDelay = 100;
        }

        /// <summary>
        /// Handles menu lifecycle events: events 0 and 1 play a sound first, 0, 3 and 4 build the
        /// menu's elements, 1 tears them down, and 2 builds a yes/no confirm screen.
        /// </summary>
        public void emi_event(int menuId, int _event, int param)
        {
            switch(_event)
            {
            case 0: // '\0'
                p_playSound(7, 128, 1);
                break;

            case 1: // '\001'
                p_playSound(8, 128, 1);
                break;
            }
            // On event 1 for menu 2 with a non-zero param, music restarts and a popup saved by
            // menu_createGui is rebuilt, returning before the input reset below.
            if(_event == 1)
            {
                bool doRestart = param == 0 ? false : true;
                eg_reset();
                if(menuId == 2)
                {
                    if(doRestart)
                    {
                        g_restartMusic = true;
                        if(g_popup_recreate)
                        {
                            debug_text("recreating2 " + g_popup_interruptedText);
                            g_popup_recreate = false;
                            popup_create(g_popup_interruptedText, g_popup_interruptedType, g_popup_interruptedOk, true);
                            return;
                        }
                    }
                }
                p_tb_handleInput(0, true);
                return;
            }
            if(_event == 0 || _event == 4)
            {
                menu_createGui(menuId);
                return;
            }
            if(_event == 2)
            {
                g_dontConfirmYet = true;
                eg_reset();
                cyrerio_resetKeys();
                int menuWidth = 450;
                g_menuFrame = eg_addFrame(1, 0, 15, 217, menuWidth, 583, true);
                int btnY = 177;
                int btnMaxY = 354;
                // 177 + 73 = 250 is within 354, so the yes button stays at 177; the clamp only
                // applies if these constants change.
                if(btnY + 73 > btnMaxY)
                    btnY = btnMaxY - 73;
                // The yes (id 4) and no (id 3) buttons map to em_doAction 13 and 14 in egi_event;
                // egi_paint resizes both from their captions.
                int yesButton = eg_addButton(4, g_menuFrame, p_allTexts[3], 0, btnY, menuWidth, 73);
                eg_addButton(3, g_menuFrame, p_allTexts[4], 0, btnMaxY, menuWidth, 73);
                eg_setAttribute(yesButton, 128, true);
                int textY = 217;
                int textHeight = gfx_getFontHeight(5);
                int textWidth = gfx_stringWidth(5, p_em_confirmText);
                int textMaxY = 394;
                // Text wider than 480 is assumed to wrap to two lines, and the text is moved up so
                // it ends by 394; e.g. a font height of 30 doubled to 60 gives 277, within the
                // limit.
                if(textWidth > 480)
                    textHeight *= 2;
                if(textY + textHeight > textMaxY)
                    textY = textMaxY - textHeight;
                p_tb_makeBordered(5, p_em_confirmText, 0, textY, 480, 800 - textY, 0, 0, 8, true);
                return;
            }
            if(_event == 3)
                menu_createGui(menuId);
        }
    }
}
