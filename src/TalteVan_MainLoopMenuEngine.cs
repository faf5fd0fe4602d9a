/*
 * Drives a phone game's whole life cycle and its menu system. A step function is called again and
 * again and moves through three states: load everything, run one frame of logic for either the
 * menu or the game, and free everything. Achievement totals are filled by an asynchronous
 * gamer-services callback and read under a shared lock. A title-update flow uses the guide and
 * marketplace tasks. The menu engine reads element records from a flat index table, handles
 * confirmations, toggles options and pushes submenus, and routes each event to hook methods and to
 * an optional customization layer.
 */
using System;
using System.Threading;
using System.Collections.Generic;

using Microsoft.Phone.Info;
using Microsoft.Phone.Tasks;
using Microsoft.Devices;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
namespace TalteVan
{
	public partial class TalteVan
	{
		/// <summary>
		/// Looks up an achievement by key under the achievement lock and returns its description.
		/// It returns an empty string when the list has not loaded yet, and also when the key is
		/// missing or any exception is thrown.
		/// </summary>
		public CyrerioString xbla_achievement_getDescription(CyrerioString achievementKey)
		{
			try
			{
				if(p_Achievements != null)
				{
					lock(p_AchievementLock)
						{
							Microsoft.Xna.Framework.GamerServices.Achievement achievement = p_Achievements[achievementKey.toString()];
							return new CyrerioString(achievement.Description);
						}
				}
			}
			catch(Exception)
			{
			}
			return new CyrerioString(string.Empty);
		}
		
		/// <summary>
		/// Works the same way as the description getter but reads the HowToEarn text. It falls back
		/// to an empty string in the same cases.
		/// </summary>
		public CyrerioString xbla_achievement_getHowToEarn(CyrerioString achievementKey)
		{
			try
			{
				if(p_Achievements != null)
				{
					lock(p_AchievementLock)
						{
							Microsoft.Xna.Framework.GamerServices.Achievement achievement = p_Achievements[achievementKey.toString()];
							return new CyrerioString(achievement.HowToEarn);
						}
				}
			}
			catch(Exception)
			{
			}
			return new CyrerioString(string.Empty);
		}
		
		/// <summary>
		/// Reads under the same lock the callback holds while it rebuilds the totals, so a reader
		/// does not see a half-summed value.
		/// </summary>
		public int xbla_achievement_GetMaxGamerScore()
		{
			int score;
			lock(p_AchievementLock)
				{
					score = p_xbla_MaxGamerScore;
				}
			return score;
		}
		
		public int xbla_achievement_GetEarnedGamerScore()
		{
			int score;
			lock(p_AchievementLock)
				{
					score = p_xbla_EarnedGamerScore;
				}
			return score;
		}
		
		/// <summary>
		/// Completes the asynchronous achievement request. The signed-in gamer comes back as the
		/// async state; without it, nothing changes. Both totals are zeroed before the new list is
		/// summed. For example, achievements worth 10, 20 and 30, with only the 20 earned, give max
		/// 60 and earned 20. If an exception occurs partway, the totals keep whatever was summed up
		/// to that point.
		/// </summary>
		private static void p_xbla_GetAchievementsCallback(System.IAsyncResult result)
		{
			Microsoft.Xna.Framework.GamerServices.SignedInGamer gamer = result.AsyncState as Microsoft.Xna.Framework.GamerServices.SignedInGamer;
			if(gamer == null)
			{
				return;
			}
			lock(p_AchievementLock)
				{
					try
					{
						p_xbla_MaxGamerScore = 0;
						p_xbla_EarnedGamerScore = 0;
						p_Achievements = gamer.EndGetAchievements(result);
						int i = 0;
						while(i < p_Achievements.Count)
						{
							{
								Microsoft.Xna.Framework.GamerServices.Achievement achievement = p_Achievements[i];
								p_xbla_MaxGamerScore = p_xbla_MaxGamerScore + achievement.GamerScore;
								if(achievement.IsEarned)
								{
									p_xbla_EarnedGamerScore = p_xbla_EarnedGamerScore + achievement.GamerScore;
								}
							}
							i++;
						}
					}
					catch(Exception)
					{
					}
				}
		}
		
		/// <summary>
		/// True while either a title-update prompt is still to be shown or a marketplace guide is
		/// still to be opened.
		/// </summary>
		public bool p_isUpdateAvailable()
		{
			return p_displayTitleUpdateAvailable || p_xbla_showMarketPlace;
		}
		
		/// <summary>
		/// Runs only once. After p_TitleUpdateAvailable is set, later calls do nothing, so the
		/// prompt is queued at most once.
		/// </summary>
		public void p_xbla_HandleUpdateRequired()
		{
			if(p_TitleUpdateAvailable)
			{
				return;
			}
			p_TitleUpdateAvailable = true;
			p_displayTitleUpdateAvailable = true;
		}
		
		/// <summary>
		/// Must be called repeatedly, and does nothing while the guide is visible. A pending
		/// marketplace request wins and is served first. Otherwise the update prompt is shown once,
		/// because its flag is cleared before the box opens. Focus goes to the second button, index
		/// 1.
		/// </summary>
		public void p_ShowUpdateAvailableDialog()
		{
			CyrerioString firstButtonText = this.p_allTexts[70];
			CyrerioString secondButtonText = this.p_allTexts[69];
			CyrerioString titleText = this.p_allTexts[29];
			CyrerioString messageText = this.p_allTexts[30];
			try
			{
				if(this.p_xna_GuideIsVisible())
				{
					return;
				}
				if(TalteVan.p_xbla_showMarketPlace)
				{
					TalteVan.p_xbla_showMarketPlace = false;
					this.p_xna_ShowMarketPlaceGuide();
					return;
				}
				if(!TalteVan.p_displayTitleUpdateAvailable)
				{
					return;
				}
				TalteVan.p_displayTitleUpdateAvailable = false;
				List<string> buttons = new List<string>();
				buttons.Add(firstButtonText.toString());
				buttons.Add(secondButtonText.toString());
				Guide.BeginShowMessageBox(titleText.toString(), messageText.toString(), buttons, 1, MessageBoxIcon.Alert, new System.AsyncCallback(this.p_UpdateAvailableDialogCB), null);
			}
			catch(Exception)
			{
			}
		}
		
		/// <summary>
		/// A null result means the box was dismissed and button 0 means decline; both change
		/// nothing. In trial mode the marketplace guide is queued for the next
		/// p_ShowUpdateAvailableDialog call; otherwise the marketplace detail task opens right
		/// away.
		/// </summary>
		public void p_UpdateAvailableDialogCB(System.IAsyncResult userResult)
		{
			try
			{
				System.Nullable<int> result = Guide.EndShowMessageBox(userResult);
				if(!result.HasValue)
				{
					return;
				}
				if(result.Value == 0)
				{
					return;
				}
				if(Guide.IsTrialMode)
				{
					TalteVan.p_xbla_showMarketPlace = true;
				}
				else
				{
					MarketplaceDetailTask task = new MarketplaceDetailTask();
					task.ContentType = MarketplaceContentType.Applications;
					task.Show();
				}
			}
			catch(Exception)
			{
			}
		}
		
		/// <summary>
		/// These four acceleration-sensor hooks have empty bodies, so calling them has no effect.
		/// </summary>
		public void p_xna_startAccelerationSensor_withState()
		{
		}
		
		public void p_xna_stopAccelerationSensor_withState()
		{
		}
		
		public void cyrerio_startAccelerationSensor()
		{
		}
		
		public void cyrerio_stopAccelerationSensor()
		{
		}
		
		/// <summary>
		/// Guarded by p_exitrunko, so sounds are stopped and options saved at most once. The set
		/// flag also makes the running state of mrp_runkoStep move to teardown on its next call.
		/// </summary>
		public void mrp_exitRunko()
		{
			if(this.p_exitrunko)
			{
				return;
			}
			this.p_exitrunko = true;
			this.sfx_stopAll();
			if(this.p_options != null)
			{
				this.cyrerio_saveOptions();
			}
		}
		
		public void cyrerio_exitApp()
		{
			this.mrp_exitRunko();
		}
		
		/// <summary>
		/// Leaves game display and forces a full repaint. menu_start then sees p_inGame and opens
		/// the in-game menu, which keeps the game loaded.
		/// </summary>
		public void cyrerio_requestIngameMenuPauseSound(bool pause)
		{
			if(pause)
			{
				this.sfx_pauseAll();
			}
			this.p_gameDisplay = false;
			this.repaintAll = true;
			this.menu_start();
		}
		
		public void cyrerio_requestIngameMenu()
		{
			this.cyrerio_requestIngameMenuPauseSound(true);
		}
		
		/// <summary>
		/// Paints one frame outside the normal loop. The first pass of the basic effect is applied
		/// before drawing, and the frame is presented at once. p_forcedPaint is true only for the
		/// length of this call.
		/// </summary>
		public void cyrerio_forcePaintNow()
		{
			this.p_forcedPaint = true;
			this.xnagame.basicEffect.CurrentTechnique.Passes[0].Apply();
			this.p_realPaint();
			this.mrp_endPaint();
			this.xnagame.graphics.GraphicsDevice.Present();
			this.p_forcedPaint = false;
		}
		
		/// <summary>
		/// State 3 stops all further stepping. Every other state is passed to mrp_runkoStep and
		/// replaced by what it returns.
		/// </summary>
		public void mrp_runkoMain()
		{
			if(this.runko_state != 3)
			{
				this.runko_state = this.mrp_runkoStep(this.runko_state);
			}
		}
		
		/// <summary>
		/// Maps the system's two-letter language code to p_langID. The lookup dictionary is built
		/// lazily once and shared through NameIndexTable. "br" and "pt" both give the same id.
		/// "en", a code not in the map, or a null code all end at the default of 9; the "en" case
		/// breaks out of the switch and reaches the last line.
		/// </summary>
		public void p_lng_preinit()
		{
			string languageCode = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
			if(languageCode != null)
			{
				if(NameIndexTable.NameIndex == null)
				{
					Dictionary<string, int> languageMap = new Dictionary<string, int>(12);
					languageMap.Add("it", 0);
					languageMap.Add("fr", 1);
					languageMap.Add("de", 2);
					languageMap.Add("es", 3);
					languageMap.Add("br", 4);
					languageMap.Add("pt", 5);
					languageMap.Add("pl", 6);
					languageMap.Add("ru", 7);
					languageMap.Add("fi", 8);
					languageMap.Add("el", 9);
					languageMap.Add("cs", 10);
					languageMap.Add("en", 11);
					NameIndexTable.NameIndex = languageMap;
				}
				int languageIndex = default(int);
				if(NameIndexTable.NameIndex.TryGetValue(languageCode, out languageIndex))
				{
					switch(languageIndex)
					{
						case 11:
							break;
						case 0:
							this.p_langID = 16;
							return;
						case 1:
							this.p_langID = 12;
							return;
						case 2:
							this.p_langID = 7;
							return;
						case 3:
							this.p_langID = 10;
							return;
						case 4:
						case 5:
							this.p_langID = 22;
							return;
						case 6:
							this.p_langID = 21;
							return;
						case 7:
							this.p_langID = 25;
							return;
						case 8:
							this.p_langID = 11;
							return;
						case 9:
							this.p_langID = 8;
							return;
						case 10:
							this.p_langID = 5;
							return;
					}
				}
			}
			this.p_langID = 9;
		}
		
		/// <summary>
		/// Runs the language preinit first, before the string, data, graphics, sound and
		/// gamer-service preinits.
		/// </summary>
		public void mrp_preinits()
		{
			this.p_lng_preinit();
			this.p_str_preinit();
			this.p_data_preinit();
			this.p_gfx_preinit();
			this.p_sfx_preinit();
			this.p_xbla_preinit();
		}
		
		/// <summary>
		/// Unloads the game and returns to the top menu. p_inGame is cleared before menu_start, so
		/// the main menu is built and not the in-game one. The p_initializingState bracket marks
		/// the transition for the whole sequence.
		/// </summary>
		public void cyrerio_exitToMain()
		{
			this.p_initializingState = true;
			this.debug_text(new CyrerioString("exit game to menu!"));
			this.game_unload();
			this.cyrerio_resetTime();
			this.p_inGame = false;
			this.p_gameDisplay = false;
			this.repaintAll = true;
			this.repaintScreen = false;
			this.menu_start();
			this.cyrerio_resetKeys();
			this.p_initializingState = false;
		}
		
		/// <summary>
		/// A state machine: 0 loads everything and returns 1, 1 runs one frame and stays at 1 until
		/// the event callback fails or exit is requested, and 2 frees everything and returns 0.
		/// After teardown the next call therefore starts loading again. Any other value also gives
		/// 0.
		/// </summary>
		public int mrp_runkoStep(int oldstate)
		{
			switch(oldstate)
			{
				case 0:
				{
					this.p_initializingState = true;
					this.p_lb_fillScreen = false;
					this.p_mainGroupsLoaded = false;
					this.mrp_multitouch_init();
					this.mainTextLoaded = false;
					this.hs_currentTable = -1;
					this.hs_data_int = null;
					this.p_exitrunko = false;
					// The order matters here: text, data, index tables and options must exist
					// before p_em_selectLanguage, which reads p_options[3] and can block in its
					// own menu loop.
					this.p_txt_preinit();
					this.p_data_init();
					this.p_loadIndexTables();
					this.p_loadOptions();
					this.p_gfx_init();
					this.p_em_selectLanguage();
					this.mrp_initTime();
					this.cyrerio_resetKeys();
					this.mrp_egfx_init();
					this.p_bmfont_init();
					this.p_eg_init();
					this.menu_preinit();
					this.game_preinit();
					this.p_tb_initSmoothScroll(0, 0);
					this.p_tb_timeLeft = 0;
					this.p_tb_scroll = 0;
					this.p_tb_changeTime = 0;
					this.p_tb_text = null;
					this.p_tbFont = 0;
					this.txt_loadGroup(0);
					this.mainTextLoaded = true;
					this.p_gameDisplay = false;
					this.gfx_loadGroup(0);
					this.sfx_loadGroup(0);
					this.p_mainGroupsLoaded = true;
					this.debug_text(new CyrerioString("start mainloop"));
					this.p_inGame = false;
					this.repaintScreen = false;
					this.repaintAll = true;
					this.p_forcedPaint = false;
					this.debug_text(new CyrerioString("going to menu start"));
					this.menu_start();
					this.debug_text(new CyrerioString("starting mainloop"));
					this.cyrerio_resetKeys();
					this.p_initializingState = false;
					return 1;
				}
				case 1:
				{
					// mrp_eventCallback returning false, or an exit request, ends the loop and
					// leads to teardown.
					if(this.mrp_eventCallback(this) && !this.p_exitrunko)
					{
						this.mrp_doTime();
						this.p_runKeyEvents();
						this.p_sfx_logic();
						if(this.p_tb_inputHandleFlags != 0)
						{
							this.p_tb_inputHandlerLogic();
						}
						this.p_eg_logic();
						if(this.p_gameDisplay)
						{
							// game_logic returning false means the game has ended; the engine
							// unloads it and goes back to the main menu.
							if(!this.game_logic())
							{
								this.cyrerio_exitToMain();
							}
						}
						else
						{
							// menu_logic returns false when the player leaves the menu for the
							// game. A fresh start unloads the menu and starts the game. Resuming
							// restores the text box saved earlier, if one exists, with its
							// borders, text position and input flags.
							if(!this.menu_logic())
							{
								this.p_initializingState = true;
								this.debug_text(new CyrerioString("exit menu to game!"));
								this.repaintScreen = false;
								this.repaintAll = true;
								this.p_gameDisplay = true;
								if(!this.p_inGame)
								{
									this.debug_text(new CyrerioString("MainLoop: p_inGame=false"));
									this.menu_unload();
									this.cyrerio_resetTime();
									this.p_inGame = true;
									this.game_start();
								}
								else
								{
									if(!(this.p_tbBackupString == null))
									{
										this.debug_text(new CyrerioString("Restore backup textbox"));
										this.p_tb2_make(this.p_tbBackupId, this.p_tbBackupFont, this.p_tbBackupString, this.p_tbBackupWidth, this.p_tbBackupHeight, false, this.p_tbBackupEmulateOld);
										this.p_tbBorderX = this.p_tbBackupBorderX;
										this.p_tbBorderY = this.p_tbBackupBorderY;
										this.p_tbBorderWidth = this.p_tbBackupBorderWidth;
										this.p_tbBorderHeight = this.p_tbBackupBorderHeight;
										this.p_tbTextX = this.p_tbBackupTextX;
										this.p_tbTextY = this.p_tbBackupTextY;
										this.p_tb_inputHandleFlags = this.p_tbBackupHandleFlags;
									}
								}
								this.cyrerio_resetKeys();
								this.sfx_unpauseAll();
								this.p_initializingState = false;
							}
						}
						this.p_tb_updateSmoothScroll();
						return 1;
					}
					else
					{
						return 2;
					}
				}
				case 2:
				{
					// The menu or the game is unloaded first, depending on which is active, and
					// then shared resources are freed.
					this.p_initializingState = true;
					if(this.p_inGame)
					{
						this.game_unload();
					}
					else
					{
						this.menu_unload();
					}
					this.game_free();
					this.p_gfx_free();
					this.p_bmfont_free();
					this.p_eg_free();
					this.p_em_free();
					this.p_options = null;
					this.hs_unload();
					this.p_sfx_free();
					this.p_data_free();
					this.p_freeIndexTables();
					this.p_txt_free();
					this.debug_text(new CyrerioString("exit mainloop"));
					this.p_initializingState = false;
					return 0;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// A fixed portrait size of 480 by 800 is used whatever w and h are passed.
		/// </summary>
		public void mrp_initSize(int w, int h)
		{
			this.dynamic_X_RES = 480;
			this.dynamic_Y_RES = 800;
		}
		
		public void mrp_sizeChanged(int w, int h)
		{
		}
		
		public static DisplayOrientation mrp_getSupportedOrientations()
		{
			return DisplayOrientation.Portrait;
		}
		
		/// <summary>
		/// The difference between total device memory and the application's current usage, both
		/// read from device extended properties, cast to int.
		/// </summary>
		public int mrp_getFreeMemory()
		{
			long usedMemory = ((long)DeviceExtendedProperties.GetValue("ApplicationCurrentMemoryUsage"));
			long totalMemory = ((long)DeviceExtendedProperties.GetValue("DeviceTotalMemory"));
			return (int)(totalMemory - usedMemory);
		}
		
		/// <summary>
		/// Returns 0 when the property is missing. Values above int.MaxValue are clamped to
		/// 2147483647 before conversion.
		/// </summary>
		public int mrp_getTotalMemory()
		{
			object value = DeviceExtendedProperties.GetValue("DeviceTotalMemory");
			if(value == null)
			{
				return 0;
			}
			long totalMemory = ((long)value);
			if(totalMemory > 2147483647)
			{
				return 2147483647;
			}
			return System.Convert.ToInt32(totalMemory);
		}
		
		/// <summary>
		/// Blocks the calling thread on the wait handle until the keyboard input dialog closes.
		/// p_inputtingText is true only during that wait. The description is always empty, and null
		/// caption or text become empty strings; oklabel and len are not used.
		/// </summary>
		public CyrerioString mrp_textinput(CyrerioString caption, CyrerioString s, int oklabel, int len)
		{
			string defaultText = string.Empty;
			string description = string.Empty;
			string title = string.Empty;
			this.p_inputtingText = true;
			if(null != s)
			{
				defaultText = s.toString();
			}
			if(null != caption)
			{
				title = caption.toString();
			}
			System.IAsyncResult asyncResult = Guide.BeginShowKeyboardInput(PlayerIndex.One, title, description, defaultText, null, null);
			System.Threading.Thread.Sleep(0);
			asyncResult.AsyncWaitHandle.WaitOne();
			this.p_inputtingText = false;
			return new CyrerioString(Guide.EndShowKeyboardInput(asyncResult));
		}
		
		public void customization_preinitUnlock()
		{
		}
		
		/// <summary>
		/// The full version and the trial get different starting text indices, 194 versus 23.
		/// </summary>
		public void customization_unlockInit()
		{
			this.p_isUnlocked = !Guide.IsTrialMode;
			if(this.p_isUnlocked)
			{
				this.customization_initialStartElementTextIndex = 194;
			}
			else
			{
				this.customization_initialStartElementTextIndex = 23;
			}
		}
		
		public bool customization_isUnlocked()
		{
			return this.p_isUnlocked;
		}
		
		public bool p_xna_GuideIsVisible()
		{
			if(Guide.IsVisible)
			{
				return true;
			}
			return false;
		}
		
		public void p_xna_ShowMarketPlaceGuide()
		{
			try
			{
				if(this.p_xna_GuideIsVisible())
				{
					return;
				}
				Guide.ShowMarketplace(PlayerIndex.One);
			}
			catch(Exception)
			{
			}
		}
		
		/// <summary>
		/// Opens the marketplace detail page for the content identifier given as gameGuid.
		/// </summary>
		public void p_xna_ShowMarketPlaceTask(CyrerioString gameGuid)
		{
			MarketplaceDetailTask task = new MarketplaceDetailTask();
			task.ContentIdentifier = gameGuid.toString();
			task.ContentType = MarketplaceContentType.Applications;
			task.Show();
		}
		
		public void p_xna_ShowMarketPlaceReviewTask()
		{
			MarketplaceReviewTask task = new MarketplaceReviewTask();
			task.Show();
		}
		
		public bool cyrerio_isNetworkAvailable()
		{
			return DeviceNetworkInformation.IsNetworkAvailable;
		}
		
		/// <summary>
		/// Returns the culture's own code when it is one of the seven listed, compared in lower
		/// case; otherwise it returns "en".
		/// </summary>
		public string cyrerio_getTwoLetterLanguageCode()
		{
			string[] codes = new string[]{"EN",
				"DE",
				"ES",
				"FR",
				"IT",
				"PL",
				"PT"};
			int i = 0;
			while(i < 7)
			{
				if(System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.Equals(codes[i].ToLower()))
				{
					return System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
				}
				i++;
			}
			return codes[0].ToLower();
		}
		
		public string cyrerio_getSplashScreenName()
		{
			return "loading";
		}
		
		/// <summary>
		/// Skipped when p_options[3] already holds a language, that is, when it is not -1.
		/// Otherwise p_allTexts is swapped for literal language names and menu 5 is pushed. A
		/// private loop of logic, paint and event draining then blocks until p_em_runkoAction
		/// stores the choice and clears p_em_selectLanguageActive. Afterwards a fresh 275-entry
		/// text table replaces the literals.
		/// </summary>
		public void p_em_selectLanguage()
		{
			if(this.p_options[3] != -1)
			{
				return;
			}
			this.p_em_selectLanguageActive = true;
			CyrerioString[] languageTexts = new CyrerioString[]{"Select Language",
				"English",
				"Deutsch",
				"Español",
				"Français",
				"Italiano",
				"Polski",
				"Português",
				"OK"};
			this.p_allTexts = languageTexts;
			if(!this.p_em_selectLanguageActive)
			{
				return;
			}
			this.p_options_multioption = new sbyte[17];
			this.p_em_introMode = false;
			this.p_game_menuInited = true;
			this.p_em_specialStartMenu = -1;
			this.p_em_specialIngameMenu = -1;
			this.p_em_cursorY = -1;
			this.p_em_confirming = false;
			// The visible line count is the integer number of font-3 lines that fit in 531 pixels.
			// For example, a height of 27 gives 19.
			this.p_em_maxLines = 531 / this.gfx_getFontHeight(3);
			this.p_em_gotoGame = false;
			this.em_resetStack();
			this.em_pushMenu(5);
			if(this.p_options[3] != -1)
			{
				this.p_em_currentMenuPointer = this.p_options[3];
			}
			this.cyrerio_resetKeys();
			this.debug_text(new CyrerioString("currentLangIndex:" + this.p_options[3]));
			do
			{
				this.mrp_doTime();
				this.p_eg_logic();
				this.menu_logic();
				if(this.repaintScreen)
				{
					this.mrp_doTime();
					this.p_runKeyEvents();
					if(this.mrp_beginPaint())
					{
						this.p_realPaint();
						this.mrp_endPaint();
					}
					this.mrp_blitScreen();
					// Keeps pumping platform events until a pass delivers no new key event.
					do
					{
						this.p_newKeyEvent = false;
						this.mrp_eventCallback(this);
					}
					while(this.p_newKeyEvent);
				}
				this.repaintScreen = false;
				this.p_runKeyEvents();
			}
			while(this.p_em_selectLanguageActive);
			this.debug_text(new CyrerioString("Language Selected currentLangIndex:" + this.p_options[3]));
			this.p_allTexts = new CyrerioString[275];
			this.p_options_multioption = null;
		}
		
		/// <summary>
		/// Each menu element takes four shorts from offset 2763 on: slot 0 is the type and slot 1
		/// the value. em_confirm also reads slot 3 as a text index.
		/// </summary>
		public void em_setElementType(int eid, int type, int value)
		{
			this.p_indexTable2[2763 + eid * 4] = (short)type;
			this.p_indexTable2[2763 + (eid * 4 + 1)] = (short)value;
		}
		
		public void p_em_free()
		{
			this.p_options_multioption = null;
		}
		
		/// <summary>
		/// Sets the menu engine to intro mode with nothing initialised and no scroll. menu_start
		/// and menu_logic branch on these flags.
		/// </summary>
		public void menu_preinit()
		{
			this.p_options_multioption = new sbyte[17];
			this.p_em_introMode = true;
			this.p_em_specialStartMenu = -1;
			this.p_gameIntroInited = false;
			this.p_game_menuInited = false;
			this.p_em_currentMenuTopic = -1;
			this.p_em_specialIngameMenu = -1;
			this.p_em_cursorY = -1;
			this.p_em_confirming = false;
			this.customization_preinit();
			this.p_em_scroll = 0;
			this.p_em_origScroll = 0;
			this.p_em_scrolled = false;
			this.p_em_scrollVelocity = 0;
			this.p_em_scrollTimeLeft = 0;
		}
		
		public void em_setSpecialStartMenu(int menuid)
		{
			this.p_em_specialStartMenu = menuid;
		}
		
		public void em_setSpecialIngameMenu(int menuid)
		{
			this.p_em_specialIngameMenu = menuid;
		}
		
		/// <summary>
		/// Intro mode loads intro texts and, if the media player is not under game control, only
		/// records that and returns. Otherwise, when a game is running, the special in-game menu is
		/// pushed once (or menu 2) and sound is paused. When no game is running, the menu graphics
		/// and texts are loaded, the menu is initialised once, and menu 0 is pushed with an
		/// optional special start menu on top.
		/// </summary>
		public void menu_start()
		{
			this.debug_text(new CyrerioString("menu p_start " + this.p_em_introMode + " ingame: " + this.p_inGame));
			if(this.p_em_introMode)
			{
				this.txt_loadGroup(1);
				if(!MediaPlayer.GameHasControl)
				{
					this.p_xna_sfx_mediaPlayer_inUse = true;
					return;
				}
			}
			else
			{
				this.p_em_gotoGame = false;
				this.em_resetStack();
				if(this.p_inGame)
				{
					if(this.p_em_specialIngameMenu != -1)
					{
						this.em_pushMenu(this.p_em_specialIngameMenu);
						this.p_em_specialIngameMenu = -1;
					}
					else
					{
						this.em_pushMenu(2);
					}
					this.sfx_pauseAll();
					return;
				}
				this.gfx_loadGroup(1);
				this.txt_loadGroup(2);
				if(!this.p_game_menuInited)
				{
					// p_customizationStuff may itself mark the menu as initialised, which is why
					// the flag is checked again before emi_init.
					this.p_customizationStuff();
					if(!this.p_game_menuInited)
					{
						this.emi_init();
						this.p_game_menuInited = true;
					}
				}
				this.em_pushMenu(0);
				if(this.p_em_specialStartMenu != -1)
				{
					this.em_pushMenu(this.p_em_specialStartMenu);
					this.p_em_specialStartMenu = -1;
				}
			}
		}
		
		public void menu_unload()
		{
			this.gfx_unloadGroup(1);
			this.txt_unloadGroup(2);
			this.p_em_confirmText = null;
		}
		
		/// <summary>
		/// Returns false only when p_em_gotoGame is set, after sending event 1 to the current menu;
		/// the main loop treats false as leaving for the game. The current menu is the top of the
		/// stack once the menu is initialised and the stack is non-empty, and 0 otherwise.
		/// </summary>
		public bool menu_logic()
		{
			if(this.p_em_introMode)
			{
				if(!this.p_gameIntroInited && !this.p_em_confirming)
				{
					this.emi_introStart();
					this.p_gameIntroInited = true;
				}
				this.repaintScreen = true;
				return true;
			}
			else
			{
				if(this.p_em_gotoGame)
				{
					this.p_em_dispatchEvent(this.p_game_menuInited && this.p_em_stackPos >= 0 ? this.p_em_menuStack[this.p_em_stackPos] : 0, 1, 1);
					return false;
				}
				this.emi_logic(this.p_game_menuInited && this.p_em_stackPos >= 0 ? this.p_em_menuStack[this.p_em_stackPos] : 0);
				this.customization_logic();
				this.repaintScreen = true;
			}
			return true;
		}
		
		/// <summary>
		/// p_em_scroll is fixed point with 10 fractional bits; / binds tighter than &gt;&gt;. With
		/// element height 40 and scroll 40960, the first visible line is 40960/40 &gt;&gt; 10 = 1.
		/// The scroll is moved so that the pointer is within the visible line range.
		/// </summary>
		public void p_em_validatePointerScroll()
		{
			int sy = this.p_em_scroll / this.em_getCurrentMenuElementHeight() >> 10;
			int ey = sy + this.p_em_maxLines;
			if(this.p_em_currentMenuPointer <= sy)
			{
				this.p_em_scroll = this.p_em_currentMenuPointer * this.em_getCurrentMenuElementHeight() << 10;
			}
			if(this.p_em_currentMenuPointer >= ey)
			{
				this.p_em_scroll = (this.p_em_currentMenuPointer - this.p_em_maxLines + 1) * this.em_getCurrentMenuElementHeight() << 10;
			}
		}
		
		/// <summary>
		/// The menu hook always gets the event; the customization layer gets a copy only while it
		/// is active.
		/// </summary>
		public void p_em_dispatchEvent(int menuId, int _event, int param)
		{
			this.debug_text(new CyrerioString("emi_event: " + _event));
			this.emi_event(menuId, _event, param);
			if(this.em_isCustomizationActive())
			{
				this.customization_menuEvent(menuId, _event, param);
			}
		}
		
		/// <summary>
		/// Opens a confirmation with free text that is tied to no element (-1). A later "yes" then
		/// only clears the confirming state.
		/// </summary>
		public void em_invokeCustomConfirmation(CyrerioString text)
		{
			this.p_em_confirming = true;
			this.p_em_confirmText = text;
			this.p_em_confirmElement = -1;
			this.p_em_dispatchEvent(this.p_game_menuInited && this.p_em_stackPos >= 0 ? this.p_em_menuStack[this.p_em_stackPos] : 0, 2, -1);
		}
		
		/// <summary>
		/// Only element types 2 and 3 can ask for confirmation, and only when their value slot is
		/// 1.
		/// </summary>
		public bool em_hasElementConfirmation(int elId)
		{
			if(this.p_indexTable2[2763 + elId * 4] == 3 || this.p_indexTable2[2763 + elId * 4] == 2)
			{
				int confirmValue = this.p_indexTable2[2763 + (elId * 4 + 1)];
				return confirmValue == 1;
			}
			return false;
		}
		
		public bool em_confirm(int elementid)
		{
			return this.em_confirm(elementid, false);
		}
		
		/// <summary>
		/// When the menu is locked, or the table entry at 2765 is 2, element 1 skips confirmation.
		/// For an element whose value slot is 1, the first call opens the dialog and returns false.
		/// The "yes" handler later calls em_doAction again while p_em_confirming is still true, so
		/// this returns true and the action runs. Without a hook-supplied text, the prompt is built
		/// from text 5 with the element's own label.
		/// </summary>
		public bool em_confirm(int elementid, bool sizeChanged)
		{
			this.debug_text(new CyrerioString("*********************em_confirm:" + elementid + "******************"));
			if(!this.customization_isUnlocked() || this.p_indexTable2[2765] == 2)
			{
				if(elementid == 1)
				{
					return true;
				}
			}
			this.debug_text(new CyrerioString("em_confirm: 0"));
			int confirmValue = this.p_indexTable2[2763 + (elementid * 4 + 1)];
			if(!this.p_em_confirming && confirmValue == 1)
			{
				this.debug_text(new CyrerioString("em_confirm: 1"));
				this.p_em_confirming = true;
				this.p_em_confirmElement = elementid;
				this.p_tb_backupConfirmHandleFlags = this.p_tb_inputHandleFlags;
				this.debug_text(new CyrerioString("em_confirm: 2"));
				this.debug_text(new CyrerioString("em_confirm: 3"));
				if((this.p_em_confirmText = this.emi_getConfirmationText(elementid)) == null)
				{
					this.p_em_confirmText = this.txt_stringParam(this.p_allTexts[5], this.p_allTexts[this.p_indexTable2[2763 + (elementid * 4 + 3)]], 1);
				}
				this.p_confirmationPage = 0;
				this.p_em_dispatchEvent(this.p_game_menuInited && this.p_em_stackPos >= 0 ? this.p_em_menuStack[this.p_em_stackPos] : 0, 2, elementid);
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// The customization layer can veto any action by returning false. Type 1 with action 1
		/// pushes the submenu whose id is in the value slot. Type 4 flips option val between 0 and
		/// 1 and saves. Type 6 steps a multi-option by 65536, 1 or -1 for actions 1, 2 and 3. Types
		/// 2 and 3 run an engine or game action after confirmation.
		/// </summary>
		public void em_doAction(int elementid, int action)
		{
			int type = this.p_indexTable2[2763 + elementid * 4];
			int val = this.p_indexTable2[2763 + (elementid * 4 + 1)];
			if(!this.customization_doAction(elementid, action))
			{
				return;
			}
			if(type == 1 && action == 1)
			{
				this.em_pushMenu(val);
			}
			if(type == 4 && action == 1)
			{
				// 1 - x turns 0 into 1 and 1 into 0. Option 0 then stops all sound and plays sound
				// 3, and option 1 vibrates when it becomes non-zero.
				this.p_options[val] = (sbyte)(1 - this.p_options[val]);
				this.cyrerio_saveOptions();
				if(val == 0)
				{
					this.sfx_stopAll();
					this.p_playSound(3, 128, 1);
				}
				if(val == 1 && this.p_options[1] != 0)
				{
					this.cyrerio_vibrate(300);
				}
				this.emi_optionNotify(val);
			}
			if(type == 6)
			{
				if(action == 1)
				{
					this.p_em_setMultiOption(elementid, val, 65536);
				}
				if(action == 2)
				{
					this.p_em_setMultiOption(elementid, val, 1);
				}
				if(action == 3)
				{
					this.p_em_setMultiOption(elementid, val, -1);
				}
				this.emi_optionNotify(val);
			}
			if(type == 2 && action == 1)
			{
				if(this.em_confirm(elementid))
				{
					this.p_em_runkoAction(elementid);
				}
			}
			if(type == 3 && action == 1)
			{
				if(this.em_confirm(elementid))
				{
					this.emi_gameAction(elementid);
				}
			}
		}
		
		/// <summary>
		/// While the language picker is active, any action stores elementid - 15 as the language
		/// index, so element 15 maps to 0. It then ends the picker loop and skips the handlers
		/// below.
		/// </summary>
		public void p_em_runkoAction(int elementid)
		{
			this.debug_text(new CyrerioString("p_em_runkoAction:" + elementid));
			if(this.p_em_selectLanguageActive)
			{
				this.debug_text(new CyrerioString("selected element:" + elementid));
				this.p_options[3] = (sbyte)(elementid - 15);
				this.p_em_selectLanguageActive = false;
				return;
			}
			if(elementid == 10)
			{
				this.debug_text(new CyrerioString("p_em_runkoAction:EE_RETURN"));
				this.p_em_gotoGame = true;
			}
			if(elementid == 4)
			{
				this.debug_text(new CyrerioString("p_em_runkoAction:EE_EXIT"));
				this.cyrerio_exitApp();
			}
			if(elementid == 12)
			{
				this.debug_text(new CyrerioString("p_em_runkoAction:EE_BACK"));
				this.em_popMenu();
			}
			if(elementid == 13)
			{
				// em_doAction must run before p_em_confirming is cleared, so that its em_confirm
				// call lets the confirmed action through. The saved text-box input flags are then
				// restored.
				this.debug_text(new CyrerioString("p_em_runkoAction:EE_CONFIRMYES"));
				if(this.p_em_confirmElement != -1)
				{
					this.em_doAction(this.p_em_confirmElement, 1);
					this.p_em_confirming = false;
					this.debug_text(new CyrerioString("RESTORE FLAGS"));
					this.p_tb_handleInput(this.p_tb_backupConfirmHandleFlags, false);
				}
				else
				{
					this.p_em_confirming = false;
				}
				if(this.em_isCustomizationActive())
				{
					this.customization_confirmedYes();
				}
				this.p_em_dispatchEvent(this.p_game_menuInited && this.p_em_stackPos >= 0 ? this.p_em_menuStack[this.p_em_stackPos] : 0, 3, this.p_em_confirmElement);
			}
			if(elementid == 14)
			{
				this.debug_text(new CyrerioString("EE_CONFIRMNO"));
				this.p_em_confirming = false;
				if(this.p_em_confirmElement != -1)
				{
					this.debug_text(new CyrerioString("RESTORE FALGS"));
					this.p_tb_handleInput(this.p_tb_backupConfirmHandleFlags, false);
				}
				if(this.em_isCustomizationActive())
				{
					this.customization_confirmedNo();
				}
				this.debug_text(new CyrerioString("elementid " + elementid));
				// Only element 8 is passed on to the menu hook as the rejected element; every
				// other rejection is reported as -1.
				this.p_em_dispatchEvent(this.p_game_menuInited && this.p_em_stackPos >= 0 ? this.p_em_menuStack[this.p_em_stackPos] : 0, 3, this.p_em_confirmElement != 8 ? -1 : this.p_em_confirmElement);
			}
			if(elementid == 6)
			{
				this.p_hs_resetAll();
				this.emi_resetScores();
			}
			if(elementid == 8)
			{
				this.p_options[0] = 1;
				MediaPlayer.Stop();
				this.p_indexTable2[2793] = 0;
			}
		}
		
		/// <summary>
		/// Leaves intro mode and unloads the intro texts. menu_start, now out of intro mode, builds
		/// the main menu, and keys are reset so that the key press that ended the intro does not
		/// reach it.
		/// </summary>
		public void p_em_exitIntro()
		{
			this.debug_text(new CyrerioString("************** p_em_introMode=false; *****************"));
			this.p_em_introMode = false;
			this.txt_unloadGroup(1);
			this.menu_start();
			this.cyrerio_resetKeys();
		}
		
		/// <summary>
		/// Ignored while moving to the game. The menu hook always sees the key first, but a pending
		/// confirmation stops further handling. In intro mode the intro ends when
		/// emi_introKeyPressed returns false. Menu type 1 lets the customization layer take the
		/// key.
		/// </summary>
		public void menu_keyPressed(int k)
		{
			if(this.p_em_gotoGame)
			{
				return;
			}
			this.emi_keyPressed(this.p_game_menuInited && this.p_em_stackPos >= 0 ? this.p_em_menuStack[this.p_em_stackPos] : 0, k);
			if(this.p_em_confirming)
			{
				return;
			}
			if(this.p_em_introMode)
			{
				if(this.p_gameIntroInited)
				{
					if(!this.emi_introKeyPressed(k))
					{
						this.p_em_exitIntro();
					}
				}
				return;
			}
			switch(this.p_em_currentMenuType)
			{
				case 1:
				{
					if(this.customization_isKeyPressed(k, this.p_game_menuInited && this.p_em_stackPos >= 0 ? this.p_em_menuStack[this.p_em_stackPos] : 0))
					{
						return;
					}
					break;
				}
			}
		}
	}
	
}
