/*
 * Holds the shared fields of the TalteVan class and implements a 2D drawing transform with a
 * save/restore stack, plus palette decoding and image-size lookups. The transform is two 2x2
 * matrices: a coordinate matrix (Xx, Xy, Yx, Yy) with translation (X1, Y1), changed by the move,
 * coord and rotate/scale-about methods, and a pixel matrix (Xu, Xv, Yu, Yv), changed by the pixel
 * methods. Every method that changes a matrix entry then recomputes the derived invdet and p_tf_
 * values, and egfx_pop does the same after restoring, so those values stay in step. mrp_egfx_init
 * must run before egfx_push or egfx_pop, since it allocates the stack. Palettes are decoded once
 * from a data stream and cached until p_freeGlobalPalettes clears them.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;

namespace TalteVan {
	
	public partial class TalteVan {
		public Game1 xnagame;
		/// <summary>
		/// Coordinate matrix is Xx, Xy, Yx, Yy with translation X1, Y1 (a step x, y moves X1 by
		/// Xx*x + Xy*y); pixel matrix is Xu, Xv, Yu, Yv. egfx_reset sets both to identity with zero
		/// translation.
		/// </summary>
		public float TransformXu;
		public float TransformXv;
		public float TransformXx;
		public float TransformXy;
		public float TransformX1;
		public float TransformYu;
		public float TransformYv;
		public float TransformYx;
		public float TransformYy;
		public float TransformY1;
		/// <summary>
		/// invdet1 is 1 over the determinant of the coordinate matrix and invdet2 of the pixel
		/// matrix; the four p_tf_ values are the entries of inverse(coordinate matrix) times pixel
		/// matrix, rebuilt after every matrix change.
		/// </summary>
		public float p_tf_invdet1;
		public float p_tf_invdet2;
		public float p_tf_xu;
		public float p_tf_yu;
		public float p_tf_xv;
		public float p_tf_yv;
		/// <summary>
		/// Save stack for the ten Transform values, sized 160 by mrp_egfx_init so it holds 16
		/// nested pushes; EffectStackPointer is the next free slot and moves by 10 per push or pop.
		/// </summary>
		public float[] p_egfx_stack;
		public int EffectStackPointer;
		public int dynamic_X_RES;
		public int dynamic_Y_RES;
		/// <summary>
		/// One int array per palette, filled by p_loadGlobalPalettes; p_gp_loaded tells whether the
		/// arrays are current.
		/// </summary>
		public int[][] p_globalPalettes;
		public bool p_gp_loaded;
		public int p_tempClipX;
		public int p_tempClipY;
		public int p_tempClipWidth;
		public int p_tempClipHeight;
		public int fgColor;
		public int p_blendmode;
		private Color cFgColor;
		public sbyte[] p_options;
		public sbyte[] p_indexTable1;
		public short[] p_indexTable2;
		public int[] p_indexTable3;
		public bool p_inDisabledOrientation;
		public bool mainTextLoaded;
		public bool p_mainGroupsLoaded;
		public bool p_sizeChangedBeforeMainGroupsLoaded;
		public long p_lastloadtime;
		public bool p_lb_fillScreen;
		public int p_loadingBoxCounter;
		public ByteInput p_data_istream;
		public ByteInput p_bytecodec_istream;
		private BinaryWriter p_binaryWriter;
		public int p_keyCounter;
		public bool p_newKeyEvent;
		public EmergeTouch[] p_touchdata;
		public int p_mt_first;
		public int p_mt_secondary;
		public int p_mt_last;
		public int p_mt_last_if_down;
		public int p_mt_count;
		public bool p_multitouch_initialized;
		public int p_optionSound;
		public bool p_inGame;
		public bool p_gameDisplay;
		public bool p_forcedPaint;
		public bool p_exitrunko;
		public bool repaintAll;
		public bool repaintScreen;
		public bool p_initializingState;
		public long p_startTimeTicks;
		public int frameNum;
		public int smoothtime;
		public int gametime;
		public int timedelta;
		public bool cursorBlink;
		public int p_lastCursorBlink;
		public bool gametimePaused;
		public int p_realtime;
		public int p_lasttime;
		public int p_timebufferlen;
		public int p_mspf;
		public int p_starttime;
		public bool[] p_soundGroupLoaded;
		public bool p_xna_sfx_mediaPlayer_inUse;
		private static Dictionary<int, LeaderboardInfo> p_xbla_Leaderboards;
		public int runko_state;
		public bool p_inputtingText;
		public bool p_isUnlocked;
		public bool p_em_selectLanguageActive;
		public int p_langID;
		public bool p_em_gotoGame;
		public bool p_em_introMode;
		public bool p_em_confirming;
		public bool p_gameIntroInited;
		public bool p_game_menuInited;
		public int p_em_confirmElement;
		public CyrerioString p_em_confirmText;
		public int p_em_stackPos;
		public int p_em_currentMenuPointer;
		public int p_em_currentMenuLength;
		public int p_em_currentMenuType;
		public int p_em_currentMenuTopic;
		public int p_em_currentMenuScroll;
		public int p_em_specialStartMenu;
		public int p_em_specialIngameMenu;
		public int p_em_textboxCurrentLine;
		public int p_em_maxLines;
		public int p_em_cursorY;
		public CyrerioString p_em_currentMenuTextboxString;
		public sbyte[] p_options_multioption;
		public int p_em_scroll;
		public int p_em_origScroll;
		public bool p_em_scrolled;
		public int p_em_scrollVelocity;
		public int p_em_scrollTimeLeft;
		public int p_confirmationPage;
		public int customization_menuid;
		public short customization_initialStartElementTextIndex;
		public bool p_em_softkeysPaintedInThisFrame;
		public int p_eg_prevLogicDTime;
		public int p_eg_controller;
		public bool p_eg_insideCallback;
		public bool p_eg_initialized;
		public int[] p_eg_containerIdLookUp;
		public GuiElement[] p_eg_elementContainer;
		public int[] p_eg_paramArray;
		public int p_eg_elementAmount;
		public int[] p_eg_eventParams;
		public int p_eg_currentHandle;
		public int[] p_eg_freeSlots;
		public int p_eg_freeSlots_size;
		public int p_eg_physicsCounter;
		public int p_eg_pointerState;
		public int p_eg_pointerXOnStateChange;
		public int p_eg_pointerYOnStateChange;
		public int p_eg_pointerStateTime;
		public int p_eg_pointerPrevX;
		public int p_eg_pointerPrevY;
		public int p_eg_pointerPrevHoverElement;
		public int p_eg_pointerDraggingHoriz;
		public int p_eg_pointerDraggingVert;
		public int p_eg_pointerVX;
		public int p_eg_pointerVY;
		public int p_eg_keyElement;
		public int p_eg_naviHeuristics;
		public int p_eg_tracedElement;
		public GuiKeyBind[] p_eg_keyBinds;
		public int p_eg_bindAmount;
		public int p_eg_defaultElement;
		public int eg_bbox_x_min;
		public int eg_bbox_y_min;
		public int eg_bbox_x_max;
		public int eg_bbox_y_max;
		public int p_eg_dbg_scrx;
		public int p_eg_dbg_scry;
		public int hs_currentTable;
		public int[] hs_data_int;
		public CyrerioString[] hs_data_string;
		public int p_tb_scroll;
		public int p_tb_origScroll;
		public int p_tb_scrollTime;
		public int p_tb_changeTime;
		public int p_tb_scrollHeight;
		public int p_tb_scrollVelocity;
		public int p_tb_timeLeft;
		public int p_tb_inputHandleFlags;
		public int p_tb_backupConfirmHandleFlags;
		public int p_tbBackupHandleFlags;
		public bool p_tb_pointerPressedInside;
		public int p_tb_pointerOrigScroll;
		public int p_tb_pointerLastY;
		public int p_tb_pointerLastYSpeed;
		public bool p_tb_pointerHandleRelease;
		public CyrerioString p_tb_text;
		public int p_tb_stuffCount;
		public int p_tb_imageCount;
		public int p_tb_lineCount;
		public int p_tb_anchorCount;
		public int p_tb_realLineCount;
		public int p_tb_boxSizeHeight;
		public int p_tb_stuffHeight;
		public int p_tb_avgLinesPerPage;
		public int p_tb_currentBoxId;
		public bool p_tb_oldBehavior;
		public int p_tbBackupId;
		public int p_tb_lastVisibleLine;
		public int tb_maxLines;
		public int tb_numLines;
		public int tb_numPages;
		public int tb_lScrollLine;
		public int p_tbBackupFont;
		public int p_tbBackupWidth;
		public int p_tbBackupHeight;
		public CyrerioString p_tbBackupString;
		public bool p_tbBackupEmulateOld;
		public int p_tbBackupBorderX;
		public int p_tbBackupBorderY;
		public int p_tbBackupBorderWidth;
		public int p_tbBackupBorderHeight;
		public int p_tbBackupTextX;
		public int p_tbBackupTextY;
		public int p_tbBorderX;
		public int p_tbBorderY;
		public int p_tbBorderWidth;
		public int p_tbBorderHeight;
		public int p_tbTextX;
		public int p_tbTextY;
		public int p_tbMaxLineWidth;
		public int p_tbFont;
		public int p_tbCurrentLine;
		public bool tb_loadFinished;
		public int p_cal_secs;
		public int p_cal_day;
		public int p_cal_month;
		public int p_cal_year;
		public CyrerioString p_cal_tmpstr;
		public int p_cal_timezoneTemp;
		public CyrerioString p_textinputString;
		public int p_textinputOkLabel;
		public CyrerioString p_textinputCaption;
		public int[] p_bmfont_charindextbl;
		private Random rand_randomi;
		public int[] g_highscores;
		public bool g_updateScores;
		public int p_savedClipX;
		public int p_savedClipY;
		public int p_savedClipW;
		public int p_savedClipH;
		public CyrerioString g_popup_interruptedText;
		public int g_popup_interruptedType;
		public bool g_popup_interruptedOk;
		public bool g_popup_recreate;
		public bool g_popup_show;
		public CyrerioString g_popup_lastText;
		public int g_popup_lastType;
		public int g_popup_type;
		public int g_popup_bounce;
		public int g_popup_up_arrow;
		public int g_popup_down_arrow;
		public int g_popup_inputDelay;
		public int g_popup_height;
		public bool g_popup_okButton;
		public int g_popup_startTime;
		public int g_popup_blendx2;
		public int g_tutorialClashDelay;
		public int sweeper_frameHandle;
		public int sweeper_top;
		public int sweeper_bottom;
		public int sweeper_left;
		public int sweeper_right;
		public int sweeper_targetX;
		public int sweeper_currentPlate;
		public int sweeper_leftArrow;
		public int sweeper_rightArrow;
		public int sweeper_numPages;
		public int g_widescreenMargin;
		public int g_sweeperTopEdge;
		public int g_menuYPosition;
		public int g_menuVel;
		public int g_menuGravity;
		public int g_menuCharacterX;
		public int g_menuCharacterDX;
		public int g_menuCharacterY;
		public int g_menuCharacterDY;
		public int g_overrideSoftkeyIcon;
		public int g_tickerXPosition;
		public int g_previousMenuElement;
		public CyrerioString g_tickerString;
		public CyrerioString g_lastTickerString;
		public bool g_menuInitialised;
		public sbyte g_previousSoundValue;
		public int[] g_defaultHighscores;
		public int[] g_trophyIds;
		public CyrerioString g_menuTitle;
		public int g_menu_up_arrow;
		public int g_menu_down_arrow;
		public int g_menuFrame;
		public int g_menuContentHeight;
		public int[] g_imageIdx;
		public bool g_inTutorial;
		public bool g_exitingTutorial;
		public int g_modeAfterTutorial;
		public bool g_exitGame;
		public short[] sinTbl;
		public int tmp_efCounter;
		public bool g_emergeIsScrolling;
		public bool g_allowHardExit;
		public bool g_dontConfirmYet;
		public int[] g_introCloudTextures;
		public int[] g_introCloudSpeeds;
		public int[] g_introCloudX;
		public int[] g_introCloudY;
		public int g_introTitleY;
		public int g_introLogo1Y;
		public int g_introLogo2Y;
		public bool g_inIntro;
		public short g_introSetupDone;
		public int g_displayOffsetX;
		public int g_displayOffsetY;
		public int[] g_tutorialMap;
		public int[] g_tutorialChainMap;
		public int[] g_stageThresholds;
		public int g_gameMode;
		public bool g_gameOverMessageShown;
		public bool g_statsHasBeenShown;
		public bool g_demooverHasBeenShown;
		public bool g_timeOutHasBeenShown;
		public bool g_makeLowTimeParticle;
		public bool g_checkForStartBonus;
		public bool g_inSingleDropperMode;
		public short g_columns;
		public int g_limitedTimedelta;
		public int g_storyOverTimer;
		public bool g_storyOver;
		public bool g_restartMusic;
		public bool g_highscoreInputScreenMade;
		public int g_droplitzStage;
		public bool g_continueGame;
		public GameDataObject gameData;
		public int g_fpGradientTopR;
		public int g_fpGradientTopG;
		public int g_fpGradientTopB;
		public int g_fpGradientMidR;
		public int g_fpGradientMidG;
		public int g_fpGradientMidB;
		public int g_fpGradientBotR;
		public int g_fpGradientBotG;
		public int g_fpGradientBotB;
		public int g_pointerX;
		public int g_pointerY;
		public int g_cursorX;
		public int g_cursorY;
		public int g_previousCursorX;
		public int g_previousCursorY;
		public int g_cursorAngle;
		public int g_cursorBlend;
		public int g_flipDirection;
		public bool g_isCursorVisible;
		public bool g_pressedDown;
		public int g_controls_startY;
		public int g_controls_startX;
		public int g_boardCenX;
		public int g_boardMinY;
		public int g_boardMaxY;
		public int g_boardCenY;
		public int FastForwardX;
		public int FastForwardY;
		public int g_rotateX;
		public int g_rotateY;
		public int g_pauseX;
		public int g_pauseY;
		public int g_poolX;
		public int g_poolY;
		public int g_poolTapped;
		public int g_skipTutorialX;
		public int g_skipTutorialY;
		public int g_screenBounceY;
		public int g_screenBounceX;
		public int g_bounceValue;
		public int g_highscoreBarPercentage;
		public int g_multiplierHighlight;
		public int g_theme;
		public bool g_widescreen;
		public bool g_saveHintHelpShown;
		public int[] g_cloudX;
		public int[] g_cloudY;
		public int[] g_cloudTextures;
		public int[] g_cloudSpeeds;
		public int g_playCharacterSound;
		public int g_blinkTimer;
		public bool g_doubleBlink;
		public int g_eye1X;
		public int g_eye1Y;
		public int g_eye2X;
		public int g_eye2Y;
		public int g_characterPosX;
		public int g_characterPosY;
		public int g_characterRadius;
		public int g_characterYOffBig;
		public int g_characterYOffSmall;
		public int g_eyeBehaviour;
		public int g_characterBehaviour;
		public int g_mouthBehaviour;
		public int g_expressionTimer;
		public int g_deadShift;
		public int g_lastCharacterIndex;
		public DialObject[] g_dialArray;
		public int[] dialWeights;
		public int[] g_dialCloseTo;
		public int[] g_dialPaths;
		public int g_dropperToggle;
		public int g_tutorialHighlightDial1;
		public int g_tutorialHighlightDial2;
		public int g_selectedDialScale;
		public int[] dialDescription;
		public bool g_snapBallsToTarget;
		public bool g_snapBallsWasWidescreen;
		public int g_ballSpeed;
		public BallObject[] g_ballArray;
		public ParticleObject[] g_particleArray;
		public FloatyScoreObject[] g_floatyScoreArray;
		public int autoPlayMoveTimer;
		public int g_tutorialStage;
		public bool g_requestToSkipTutorial;
		public bool g_trophySyncedWithXBLA;
		public int g_lastLoadingTime;
		/// <summary>
		/// Restores identity for both matrices with zero translation and recomputes the derived
		/// values: both determinants are 1, so invdet1 = invdet2 = 1, p_tf_xu = p_tf_yv = 1 and the
		/// two cross terms are 0. EffectStackPointer is not touched.
		/// </summary>
		public void egfx_reset(){
			TransformXu = TransformXx = TransformYv = TransformYy = 1.0f;
			TransformXv = TransformXy = TransformX1 = TransformYu = TransformYx = TransformY1 = 0.0f;
			// Float division: a zero determinant gives infinity rather than an exception, and that
			// then spreads into the p_tf_ values.
			p_tf_invdet1 = 1.0f / ((TransformXx * TransformYy) - (TransformYx * TransformXy));
			p_tf_invdet2 = 1.0f / ((TransformXu * TransformYv) - (TransformYu * TransformXv));
			// Algebraically equal to (Xu*Yy - Yu*Xy)*invdet1, the top-left entry of
			// inverse(coordinate) times pixel; written as 1 plus a difference, so when the u
			// column equals the x column the result is exactly 1 rather than a rounded product.
			p_tf_xu = 1.0f + ((((TransformXu - TransformXx) * TransformYy) - ((TransformYu - TransformYx) * TransformXy)) * p_tf_invdet1);
			p_tf_xv = (((TransformXv * TransformYy) - (TransformYv * TransformXy)) * p_tf_invdet1);
			p_tf_yu = (((TransformYu * TransformXx) - (TransformXu * TransformYx)) * p_tf_invdet1);
			p_tf_yv = 1.0f + ((((TransformYv - TransformYy) * TransformXx) - ((TransformXv - TransformXy) * TransformYx)) * p_tf_invdet1);
			return;
		}
		/// <summary>
		/// Saves the ten matrix and translation values in a fixed order; derived values are not
		/// saved because egfx_pop recomputes them. A seventeenth nested push without a pop runs
		/// past the 160-slot array and throws IndexOutOfRangeException.
		/// </summary>
		public void egfx_push(){
			p_egfx_stack[EffectStackPointer++] = TransformXu;
			p_egfx_stack[EffectStackPointer++] = TransformXv;
			p_egfx_stack[EffectStackPointer++] = TransformXx;
			p_egfx_stack[EffectStackPointer++] = TransformXy;
			p_egfx_stack[EffectStackPointer++] = TransformX1;
			p_egfx_stack[EffectStackPointer++] = TransformYu;
			p_egfx_stack[EffectStackPointer++] = TransformYv;
			p_egfx_stack[EffectStackPointer++] = TransformYx;
			p_egfx_stack[EffectStackPointer++] = TransformYy;
			p_egfx_stack[EffectStackPointer++] = TransformY1;
			return;
		}
		/// <summary>
		/// Reads back in the exact reverse of egfx_push's order, so every pop must pair with an
		/// earlier push; popping an empty stack drives the pointer below zero and throws.
		/// Afterwards invdet and p_tf_ are rebuilt from the restored matrices.
		/// </summary>
		public void egfx_pop(){
			TransformY1 = p_egfx_stack[--EffectStackPointer];
			TransformYy = p_egfx_stack[--EffectStackPointer];
			TransformYx = p_egfx_stack[--EffectStackPointer];
			TransformYv = p_egfx_stack[--EffectStackPointer];
			TransformYu = p_egfx_stack[--EffectStackPointer];
			TransformX1 = p_egfx_stack[--EffectStackPointer];
			TransformXy = p_egfx_stack[--EffectStackPointer];
			TransformXx = p_egfx_stack[--EffectStackPointer];
			TransformXv = p_egfx_stack[--EffectStackPointer];
			TransformXu = p_egfx_stack[--EffectStackPointer];
			p_tf_invdet1 = 1.0f / ((TransformXx * TransformYy) - (TransformYx * TransformXy));
			p_tf_invdet2 = 1.0f / ((TransformXu * TransformYv) - (TransformYu * TransformXv));
			p_tf_xu = 1.0f + ((((TransformXu - TransformXx) * TransformYy) - ((TransformYu - TransformYx) * TransformXy)) * p_tf_invdet1);
			p_tf_xv = (((TransformXv * TransformYy) - (TransformYv * TransformXy)) * p_tf_invdet1);
			p_tf_yu = (((TransformYu * TransformXx) - (TransformXu * TransformYx)) * p_tf_invdet1);
			p_tf_yv = 1.0f + ((((TransformYv - TransformYy) * TransformXx) - ((TransformXv - TransformXy) * TransformYx)) * p_tf_invdet1);
			return;
		}
		/// <summary>
		/// Allocates room for 16 saved states (16 × 10 floats), empties the stack and resets both
		/// matrices to identity.
		/// </summary>
		public void mrp_egfx_init(){
			p_egfx_stack = new float[160];
			EffectStackPointer = 0;
			egfx_reset();
			return;
		}
		/// <summary>
		/// After this, egfx_push and egfx_pop fail with a null array until mrp_egfx_init runs
		/// again.
		/// </summary>
		public void mrp_egfx_free(){
			p_egfx_stack = null;
			return;
		}
		/// <summary>
		/// Moves the origin by (x, y) measured in the current coordinate frame, so the step passes
		/// through the coordinate matrix first: with Xx = 2, Xy = 0, a move of (3, 4) adds 6 to X1.
		/// No matrix entry changes, so the derived values need no update.
		/// </summary>
		public void p_egfx_coord_move_f(float x, float y){
			TransformX1 += ((x * TransformXx) + (y * TransformXy));
			TransformY1 += ((x * TransformYx) + (y * TransformYy));
			return;
		}
		/// <summary>
		/// Scales only the pixel matrix; coordinate matrix and translation stay as they are. The
		/// derived values are rebuilt because invdet2 and every p_tf_ entry depend on the pixel
		/// entries.
		/// </summary>
		public void p_egfx_pixel_scale_f(float scale){
			TransformXu *= scale;
			TransformXv *= scale;
			TransformYu *= scale;
			TransformYv *= scale;
			p_tf_invdet1 = 1.0f / ((TransformXx * TransformYy) - (TransformYx * TransformXy));
			p_tf_invdet2 = 1.0f / ((TransformXu * TransformYv) - (TransformYu * TransformXv));
			p_tf_xu = 1.0f + ((((TransformXu - TransformXx) * TransformYy) - ((TransformYu - TransformYx) * TransformXy)) * p_tf_invdet1);
			p_tf_xv = (((TransformXv * TransformYy) - (TransformYv * TransformXy)) * p_tf_invdet1);
			p_tf_yu = (((TransformYu * TransformXx) - (TransformXu * TransformYx)) * p_tf_invdet1);
			p_tf_yv = 1.0f + ((((TransformYv - TransformYy) * TransformXx) - ((TransformXv - TransformXy) * TransformYx)) * p_tf_invdet1);
			return;
		}
		/// <summary>
		/// Scales the coordinate matrix while keeping (centerx, centery) fixed: move the origin to
		/// the center, scale, then move back through the scaled matrix. From identity with scale
		/// 0.5 and center (100, 0), X1 gets +100 then -50, ending at 50, and 100*0.5 + 50 still
		/// maps to 100.
		/// </summary>
		public void p_egfx_coord_scaleAbout_f(float scale, float centerx, float centery){
			p_egfx_coord_move_f(centerx, centery);
			TransformXx *= scale;
			TransformYx *= scale;
			TransformXy *= scale;
			TransformYy *= scale;
			p_egfx_coord_move_f(-centerx, -centery);
			p_tf_invdet1 = 1.0f / ((TransformXx * TransformYy) - (TransformYx * TransformXy));
			p_tf_invdet2 = 1.0f / ((TransformXu * TransformYv) - (TransformYu * TransformXv));
			p_tf_xu = 1.0f + ((((TransformXu - TransformXx) * TransformYy) - ((TransformYu - TransformYx) * TransformXy)) * p_tf_invdet1);
			p_tf_xv = (((TransformXv * TransformYy) - (TransformYv * TransformXy)) * p_tf_invdet1);
			p_tf_yu = (((TransformYu * TransformXx) - (TransformXu * TransformYx)) * p_tf_invdet1);
			p_tf_yv = 1.0f + ((((TransformYv - TransformYy) * TransformXx) - ((TransformXv - TransformXy) * TransformYx)) * p_tf_invdet1);
			return;
		}
		/// <summary>
		/// scale is fixed point with 65536 meaning 1.0 (the factor is 1/65536), so 32768 halves;
		/// both the coordinates about the center and the pixel matrix get the same factor.
		/// </summary>
		public void egfx_scaleAbout(int scale, int centerx, int centery){
			p_egfx_coord_scaleAbout_f(scale * 1.5258789e-05f, centerx, centery);
			p_egfx_pixel_scale_f(scale * 1.5258789e-05f);
			return;
		}
		/// <summary>
		/// Multiplies the u column (Xu, Yu) by scaleu and the v column (Xv, Yv) by scalev; equal
		/// factors give the same result as p_egfx_pixel_scale_f.
		/// </summary>
		public void p_egfx_pixel_stretch_f(float scaleu, float scalev){
			TransformXu *= scaleu;
			TransformXv *= scalev;
			TransformYu *= scaleu;
			TransformYv *= scalev;
			p_tf_invdet1 = 1.0f / ((TransformXx * TransformYy) - (TransformYx * TransformXy));
			p_tf_invdet2 = 1.0f / ((TransformXu * TransformYv) - (TransformYu * TransformXv));
			p_tf_xu = 1.0f + ((((TransformXu - TransformXx) * TransformYy) - ((TransformYu - TransformYx) * TransformXy)) * p_tf_invdet1);
			p_tf_xv = (((TransformXv * TransformYy) - (TransformYv * TransformXy)) * p_tf_invdet1);
			p_tf_yu = (((TransformYu * TransformXx) - (TransformXu * TransformYx)) * p_tf_invdet1);
			p_tf_yv = 1.0f + ((((TransformYv - TransformYy) * TransformXx) - ((TransformXv - TransformXy) * TransformYx)) * p_tf_invdet1);
			return;
		}
		/// <summary>
		/// Right-multiplies the pixel matrix by [[Xu, Xv], [Yu, Yv]] built from the arguments, so
		/// the new map is applied before the existing one. The old entries are copied first because
		/// each new entry reads two of them.
		/// </summary>
		public void p_egfx_pixel_linearTransform_f(float Xu, float Yu, float Xv, float Yv){
			float oldXu = TransformXu;
			float oldYu = TransformYu;
			float oldXv = TransformXv;
			float oldYv = TransformYv;
			TransformXu = (Xu * oldXu) + (Yu * oldXv);
			TransformYu = (Xu * oldYu) + (Yu * oldYv);
			TransformXv = (Xv * oldXu) + (Yv * oldXv);
			TransformYv = (Xv * oldYu) + (Yv * oldYv);
			p_tf_invdet1 = 1.0f / ((TransformXx * TransformYy) - (TransformYx * TransformXy));
			p_tf_invdet2 = 1.0f / ((TransformXu * TransformYv) - (TransformYu * TransformXv));
			p_tf_xu = 1.0f + ((((TransformXu - TransformXx) * TransformYy) - ((TransformYu - TransformYx) * TransformXy)) * p_tf_invdet1);
			p_tf_xv = (((TransformXv * TransformYy) - (TransformYv * TransformXy)) * p_tf_invdet1);
			p_tf_yu = (((TransformYu * TransformXx) - (TransformXu * TransformYx)) * p_tf_invdet1);
			p_tf_yv = 1.0f + ((((TransformYv - TransformYy) * TransformXx) - ((TransformXv - TransformXy) * TransformYx)) * p_tf_invdet1);
			return;
		}
		/// <summary>
		/// IEEERemainder folds the turn count into -0.5..0.5 before converting to radians, e.g.
		/// 1.25 becomes 0.25, a quarter turn with cos about 0 and sin 1. The argument order hands
		/// [[cos, -sin], [sin, cos]] to p_egfx_pixel_linearTransform_f.
		/// </summary>
		public void p_egfx_pixel_rotate_f(float revolutions){
			double sin = (float)Math.Sin((Math.IEEERemainder((double)revolutions, 1.0) * 6.2831853071795862));
			float cos = (float)Math.Cos((Math.IEEERemainder((double)revolutions, 1.0) * 6.2831853071795862));
			p_egfx_pixel_linearTransform_f(cos, (float)sin, -(float)sin, cos);
			return;
		}
		/// <summary>
		/// Same right-multiplication as the pixel version but on the coordinate matrix; translation
		/// is left alone, so the change acts around the current origin.
		/// </summary>
		public void p_egfx_coord_linearTransform_f(float Xx, float Yx, float Xy, float Yy){
			float oldXx = TransformXx;
			float oldYx = TransformYx;
			float oldXy = TransformXy;
			float oldYy = TransformYy;
			TransformXx = (Xx * oldXx) + (Yx * oldXy);
			TransformYx = (Xx * oldYx) + (Yx * oldYy);
			TransformXy = (Xy * oldXx) + (Yy * oldXy);
			TransformYy = (Xy * oldYx) + (Yy * oldYy);
			p_tf_invdet1 = 1.0f / ((TransformXx * TransformYy) - (TransformYx * TransformXy));
			p_tf_invdet2 = 1.0f / ((TransformXu * TransformYv) - (TransformYu * TransformXv));
			p_tf_xu = 1.0f + ((((TransformXu - TransformXx) * TransformYy) - ((TransformYu - TransformYx) * TransformXy)) * p_tf_invdet1);
			p_tf_xv = (((TransformXv * TransformYy) - (TransformYv * TransformXy)) * p_tf_invdet1);
			p_tf_yu = (((TransformYu * TransformXx) - (TransformXu * TransformYx)) * p_tf_invdet1);
			p_tf_yv = 1.0f + ((((TransformYv - TransformYy) * TransformXx) - ((TransformXv - TransformXy) * TransformYx)) * p_tf_invdet1);
			return;
		}
		/// <summary>
		/// Rotates the coordinate matrix about (centerx, centery) with the same move, transform,
		/// move-back sequence as p_egfx_coord_scaleAbout_f; the pixel matrix is not rotated here.
		/// </summary>
		public void p_egfx_coord_rotateAbout_f(float revolutions, float centerx, float centery){
			double sin = (float)Math.Sin((Math.IEEERemainder((double)revolutions, 1.0) * 6.2831853071795862));
			float cos = (float)Math.Cos((Math.IEEERemainder((double)revolutions, 1.0) * 6.2831853071795862));
			p_egfx_coord_move_f(centerx, centery);
			p_egfx_coord_linearTransform_f(cos, (float)sin, -(float)sin, cos);
			p_egfx_coord_move_f(-centerx, -centery);
			return;
		}
		/// <summary>
		/// r16 is a fraction of a full turn with 65536 meaning one turn, so 16384 is a quarter
		/// turn; both the coordinates about the center and the pixel matrix are rotated by that
		/// angle.
		/// </summary>
		public void egfx_rotateAbout(int r16, int centerx, int centery){
			p_egfx_coord_rotateAbout_f(r16 * 1.5258789e-05f, centerx, centery);
			p_egfx_pixel_rotate_f(r16 * 1.5258789e-05f);
			return;
		}
		/// <summary>
		/// Offset for horizontal alignment flags: bit 1 gives half the width, otherwise bit 8 gives
		/// the full width, otherwise 0. Bit 1 wins when both are set, and an odd width rounds down,
		/// e.g. 7 gives 3.
		/// </summary>
		public int gfx_getAlignX(int bits, int xsize){
			int result;
			if ((bits & 1) != 0) {
				result = xsize >> 1;
			}
			else if ((bits & 8) != 0) {
				result = xsize;
			}
			else {
				result = 0;
			}
			return result;
		}
		/// <summary>
		/// Vertical counterpart of gfx_getAlignX: bit 2 gives half the height, otherwise bit 32 the
		/// full height, otherwise 0; bit 2 wins when both are set.
		/// </summary>
		public int gfx_getAlignY(int bits, int ysize){
			int result;
			if ((bits & 2) != 0) {
				result = ysize >> 1;
			}
			else if ((bits & 32) != 0) {
				result = ysize;
			}
			else {
				result = 0;
			}
			return result;
		}
		/// <summary>
		/// Reads palettes from data input "p" once; later calls return early until
		/// p_freeGlobalPalettes clears the flag. The stream holds a palette count byte, then per
		/// palette a color count byte followed by two-byte colors, high byte first.
		/// </summary>
		public void p_loadGlobalPalettes(){
			if (this.p_gp_loaded) {
				return;
			}
			// Frees the previous stream and opens a new one only when p_bi_free returns null;
			// otherwise the field is set to null.
			this.p_data_istream = ((p_bi_free(this.p_data_istream) != null) ? null : data_createFileInput("p", 0));
			int palAmount;
			// pos is advanced first and the byte just passed over is read; a refill is tried only
			// when the advance goes past limit, and if it fails the count becomes -1. The & 255
			// keeps the byte in 0..255.
			if ((this.p_data_istream.pos += 1) > this.p_data_istream.limit && !p_bi_fillbuf_rev(this.p_data_istream, 1)) {
				palAmount = -1;
			}
			else {
				palAmount = (this.p_data_istream.buf[this.p_data_istream.pos - 1] & 255);
			}
			this.p_globalPalettes = new int[palAmount][];
			for (int pal = 0; pal < palAmount; pal++) {
				int colorAmount;
				if ((this.p_data_istream.pos += 1) > this.p_data_istream.limit && !p_bi_fillbuf_rev(this.p_data_istream, 1)) {
					colorAmount = -1;
				}
				else {
					colorAmount = (this.p_data_istream.buf[this.p_data_istream.pos - 1] & 255);
				}
				// Slot 0 of each palette is never written and stays 0, since reading starts at
				// index 1; a color count of N stores N - 1 colors.
				this.p_globalPalettes[pal] = new int[colorAmount];
				for (int color = 1; color < colorAmount; color++) {
					int data16;
					// A failed two-byte read yields -1, all bits set, which decodes below to every
					// field at its maximum.
					if ((this.p_data_istream.pos += 2) > this.p_data_istream.limit && !p_bi_fillbuf_rev(this.p_data_istream, 2)) {
						data16 = -1;
					}
					else {
						data16 = (short)((this.p_data_istream.buf[this.p_data_istream.pos - 2] << 8) | (this.p_data_istream.buf[this.p_data_istream.pos - 1] & 255));
					}
					short data = (short)data16;
					// Decodes a 5-6-5 packed value: the masks take bits 0-4, 5-10 and 11-15, so
					// sign extension from the short cast has no effect. Each field widens to 8
					// bits by repeating its top bits underneath: a 5-bit 31 gives 248 + 7 = 255,
					// 16 gives 128 + 4 = 132, and a 6-bit 63 gives 252 + 3 = 255.
					uint data_unsigned = (uint)data;
					uint field = data_unsigned & 31U;
					uint data32 = (byte)((int)(field << 3) + (int)(field >> 2));
					// The shifts place bits 0-4 of the input in byte 2 of the result, bits 5-10 in
					// byte 1 and bits 11-15 in byte 0.
					data32 <<= 8;
					field = ((data_unsigned >> 5) & 63U);
					data32 |= (byte)((int)(field << 2) + (int)(field >> 4));
					data32 <<= 8;
					field = ((data_unsigned >> 11) & 31U);
					data32 |= (byte)((int)(field << 3) + (int)(field >> 2));
					// OR with -16777216 (0xFF000000) sets the top byte to 255.
					this.p_globalPalettes[pal][color] = (int)data32 | -16777216;
				}
			}
			// The flag is set only after every palette has been read, so a load that throws part
			// way leaves it false.
			this.p_gp_loaded = true;
			return;
		}
		/// <summary>
		/// Drops the cache and clears the flag, so the next p_loadGlobalPalettes reads the stream
		/// again.
		/// </summary>
		public void p_freeGlobalPalettes(){
			this.p_globalPalettes = null;
			this.p_gp_loaded = false;
			return;
		}
		/// <summary>
		/// Maps an image index to a stored image number through p_indexTable2 at a fixed offset of
		/// 1366.
		/// </summary>
		public int getTransImageNum(int imageindex){
			return this.p_indexTable2[1366 + imageindex];
		}
		/// <summary>
		/// Translates the index through getTransImageNum and returns that image's height; the width
		/// getter below works the same way.
		/// </summary>
		public int gfx_getImageHeight(int imageindex){
			int realimageindex = this.getTransImageNum(imageindex);
			return this.p_allImages[realimageindex].height;
		}
		public int gfx_getImageWidth(int imageindex){
			int realimageindex = this.getTransImageNum(imageindex);
			return this.p_allImages[realimageindex].width;
		}
	}
}
