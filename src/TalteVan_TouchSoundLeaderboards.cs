/*
 * Connects the game code to the XNA and Windows Phone platform, covering touch input, frame
 * timing, sound groups, vibration, and Gamer Services leaderboards and achievements. Touch events
 * fill a table of slots 1 to 8, and each new touch and each release is reported to the game as key
 * 47 through mrp_keyPressed and mrp_keyReleased. mrp_doTime counts frames and derives a smoothed
 * per-frame step that advances gametime. Sounds are loaded by group from the title stream "s",
 * using offsets and lengths read from p_indexTable1 to p_indexTable3, and are then played,
 * stepped, paused and stopped by slot. Leaderboard reads are asynchronous: load and paging calls
 * set a LeaderboardInfo state, and p_xbla_LeaderboardReadCallback completes the request under a
 * lock on that same info, while achievements are read from the static p_Achievements under
 * p_AchievementLock.
 */
using System;

namespace TalteVan
{
    public partial class TalteVan
    {
#pragma warning disable 169
        /// <summary>
        /// Allocates nine EmergeTouch slots, but every touch loop in this file scans only indices 1
        /// to 8, so 0 is free to mean "no slot", as p_mt_last_if_down uses it. Repeated calls
        /// return at the flag check, so the table is built once.
        /// </summary>
        public void mrp_multitouch_init()
        {
            if (p_multitouch_initialized)
                return;

            this.p_touchdata = new EmergeTouch[9];
            for (int i = 0; i <= 8; i++)
                this.p_touchdata[i] = new EmergeTouch();

            // The reset runs before the flag is set, while move, create and release still return
            // early and cannot touch half-prepared slots.
            this.mrp_multitouch_reset();
            this.p_multitouch_initialized = true;
            this.debug_text(new CyrerioString("MultiTouch Initialized!"));
        }

        /// <summary>
        /// Updates the latest position and time of the held slot with this tid. A move for a tid
        /// with no held slot is treated as a new touch through mrp_multitouch_create, so a missed
        /// down event still produces a press.
        /// </summary>
        public void mrp_multitouch_move(System.Int32 tid, System.Int64 time, System.Int32 x, System.Int32 y)
        {
            if (!this.p_multitouch_initialized)
                return;

            for (int i = 1; i <= 8; i++)
            {
                // Only state 1 (held) slots match; a released slot (state 2) that still carries
                // the same tid is ignored here.
                if ((this.p_touchdata[i].state == 1) && (this.p_touchdata[i].tid == tid))
                {
                    this.p_touchdata[i].upx = x;
                    this.p_touchdata[i].upy = y;
                    this.p_touchdata[i].upt = time;

                    return;
                }
            }

            this.mrp_multitouch_create(tid, time, x, y);
        }

        /// <summary>
        /// Claims the first slot in state 0 for a new touch. create sets state 1, release sets
        /// state 2, and this method returns state 2 slots to 0, except the slots recorded as first,
        /// secondary or last, whose data is kept. If all eight slots are held or kept, the touch is
        /// dropped and no press is sent.
        /// </summary>
        public void mrp_multitouch_create(System.Int32 tid, System.Int64 time, System.Int32 x, System.Int32 y)
        {
            if (!this.p_multitouch_initialized)
                return;

            for (int i = 1; i <= 8; i++)
            {
                // Example: with slots 1, 2 and 3 in state 2, p_mt_first 1, p_mt_last 3 and
                // p_mt_secondary 0, only slot 2 is cleared and becomes free.
                if ((this.p_touchdata[i].state == 2) && (i != this.p_mt_first) && (i != this.p_mt_secondary) && (i != this.p_mt_last))
                {
                    this.p_touchdata[i].state = 0;
                    this.p_touchdata[i].tid = -1;
                }
            }

            // Ends any slot still held under the same tid first, so a repeated down for one id
            // never leaves two held slots; that release sends key 47 up before the new press.
            this.mrp_multitouch_release(tid, time);

            for (int i = 1; i <= 8; i++)
            {
                if (this.p_touchdata[i].state == 0)
                {
                    this.p_touchdata[i].state = 1;
                    // Down and latest values start out equal; mrp_multitouch_move later changes
                    // only the up fields, so down minus up gives the distance travelled.
                    this.p_touchdata[i].dnx = this.p_touchdata[i].upx = x;
                    this.p_touchdata[i].dny = this.p_touchdata[i].upy = y;
                    this.p_touchdata[i].dnt = this.p_touchdata[i].upt = time;
                    this.p_touchdata[i].tid = tid;

                    // Recounted from scratch, including the slot just claimed, so p_mt_count is at
                    // least 1 at this point.
                    this.p_mt_count = 0;

                    for (int j = 1; j <= 8; j++)
                    {
                        if (this.p_touchdata[j].state == 1)
                            this.p_mt_count++;
                    }

                    // The new slot is always the last touch. If it is the only one held, it
                    // becomes first; otherwise it is recorded as secondary only while the first
                    // touch is still held. Example: A in slot 1 gives count 1 and first 1, then B
                    // in slot 2 gives count 2 and secondary 2. If A was released before B arrived,
                    // the count is 1 and B becomes first.
                    this.p_mt_last = this.p_mt_last_if_down = i;
                    if (this.p_mt_count == 1)
                        this.p_mt_first = i;
                    else if (this.p_touchdata[this.p_mt_first].state == 1)
                        this.p_mt_secondary = i;

                    this.mrp_keyPressed(47);

                    return;
                }
            }
        }

        /// <summary>
        /// Marks every held slot with this tid as released, stamps the release time and sends one
        /// key 47 release per slot. An unknown tid changes nothing but the recount. When the last
        /// touch lifts, only p_mt_last_if_down is cleared; p_mt_last still points at that slot.
        /// </summary>
        public void mrp_multitouch_release(System.Int32 tid, System.Int64 time)
        {
            if (!this.p_multitouch_initialized)
                return;

            for (int i = 1; i <= 8; i++)
            {
                if ((this.p_touchdata[i].tid == tid) && (this.p_touchdata[i].state == 1))
                {
                    this.p_touchdata[i].state = 2;
                    this.p_touchdata[i].upt = time;

                    if (i == this.p_mt_last)
                        this.p_mt_last_if_down = 0;

                    this.mrp_keyReleased(47);
                }
            }

            // Recounting instead of decrementing keeps p_mt_count equal to the number of state 1
            // slots even when no slot matched.
            this.p_mt_count = 0;

            for (int i = 1; i <= 8; i++)
            {
                if (this.p_touchdata[i].state == 1)
                    this.p_mt_count++;
            }
        }

        public void p_print_touches()
        {
        }

        /// <summary>
        /// The body is empty, so every debug message in this file is built and then discarded.
        /// </summary>
        public void debug_text(CyrerioString s)
        {
        }

        /// <summary>
        /// Logical right shift: casting to UInt32 makes zeros shift in at the top. Example:
        /// unsigned_shr(-16, 28) gives 15, where -16 &gt;&gt; 28 would give -1.
        /// </summary>
        public System.Int32 unsigned_shr(System.Int32 a, System.Int32 b)
        {
            return (System.Int32)((System.UInt32)a >> b);
        }

        public void System_gc()
        {
            GC.Collect();
        }

        public System.Int32 p_xna_getCurrentMS()
        {
            // Milliseconds since p_startTimeTicks. The Int32 result wraps after about 24.8 days of
            // uptime.
            return (System.Int32)((DateTime.Now.Ticks - p_startTimeTicks) / TimeSpan.TicksPerMillisecond);
        }

        /// <summary>
        /// Whole seconds since p_Jan1970, measured against UTC; the cast to Int32 drops the
        /// fractional part.
        /// </summary>
        public System.Int32 p_xna_getCalendarTime()
        {
            return (System.Int32)((DateTime.UtcNow - p_Jan1970).TotalMilliseconds/1000);
        }

        /// <summary>
        /// Does nothing for a zero or negative duration or when p_options[1] is zero. Any exception
        /// from the vibration controller is swallowed, so a vibration failure never reaches the
        /// game.
        /// </summary>
        public void cyrerio_vibrate(System.Int32 milliseconds)
        {
            if (milliseconds <= 0)
                return;

            if (this.p_options[1] == 0)
                return;

            try
            {
                Microsoft.Devices.VibrateController.Default.Start(TimeSpan.FromMilliseconds(Convert.ToDouble(milliseconds)));
            }
            catch(Exception e)
            {}
        }
        public void cyrerio_forcedPaint()
        {
        }

        public void cyrerio_setSoftkeyText1(CyrerioString s)
        {
        }

        public void cyrerio_setSoftkeyText2(CyrerioString s)
        {
        }

        /// <summary>
        /// Forwards to keyPressed; the touch handlers send key 47 through this path and
        /// mrp_keyReleased.
        /// </summary>
        public void mrp_keyPressed(System.Int32 key)
        {
            keyPressed(key);
        }

        public void mrp_keyReleased(System.Int32 key)
        {
            this.keyReleased(key);
        }

        public System.Boolean mrp_beginPaint()
        {
            return false;
        }

        public void mrp_endPaint()
        {
        }

        public void mrp_blitScreen()
        {
        }

        public System.Boolean mrp_eventCallback(TalteVan taltevan)
        {
            return true;
        }

        public void p_str_preinit()
        {
        }

        public void p_data_preinit()
        {
        }

        public void p_gfx_preinit()
        {
        }

        public void p_txt_preinit()
        {
        }

        public void p_gfx_free()
        {
        }

        public void p_txt_free()
        {
        }

        public void p_gfx_init()
        {
        }

        /// <summary>
        /// Captures the clock as p_starttime so that all later times are milliseconds counted from
        /// about zero, then clears the counters. The order matters: cyrerio_resetTime computes
        /// smoothtime from p_starttime.
        /// </summary>
        public void mrp_initTime()
        {
            this.p_starttime = p_xna_getCurrentMS();
            this.smoothtime = 0;
            this.p_realtime = 0;
            this.p_lasttime = 0;
            this.cyrerio_resetTime();
        }

        /// <summary>
        /// Restarts frame and game time without moving p_starttime. smoothtime is set to the
        /// current elapsed time, so the next step starts from now, and the emptied history makes
        /// p_mspf 0 on the first mrp_doTime call.
        /// </summary>
        public void cyrerio_resetTime()
        {
            this.frameNum = 0;
            this.p_timebufferlen = 0;
            this.timedelta = 0;
            this.gametime = 0;
            this.gametimePaused = false;
            this.smoothtime = this.p_xna_getCurrentMS() - this.p_starttime;

            for (int i = 0; i < 4; i++)
                this.p_timebuffer[i] = 0;

            this.cursorBlink = true;
            this.p_lastCursorBlink = 0;
        }

        /// <summary>
        /// Advances the frame clock. p_timebuffer holds the last four raw times, and p_mspf is the
        /// average interval over its filled part. smoothtime moves forward by p_mspf and is then
        /// pulled a quarter of the way toward the real time; timedelta is how far it moved.
        /// Example: a buffer of 0, 16, 33, 50 with realtime 50 gives p_mspf (50-0)/3 = 16. A
        /// smoothtime of 33 becomes 49, then 49 + ((50-49) &gt;&gt; 2) = 49, so timedelta is 16.
        /// </summary>
        public void mrp_doTime()
        {
            this.frameNum++;

            // diff compares real time with the previous smoothed time and is used only to detect
            // large jumps.
            this.p_lasttime = this.smoothtime;
            this.p_realtime = this.p_xna_getCurrentMS() - this.p_starttime;

            System.Int32 diff = this.p_realtime - this.p_lasttime;
            // Shifts the four-entry history left and appends the newest time; p_timebufferlen
            // stops growing at 4.
            for (int i = 0; i < 3; i++)
                this.p_timebuffer[i] = this.p_timebuffer[i + 1];

            this.p_timebuffer[3] = this.p_realtime;
            if (this.p_timebufferlen < 4)
                this.p_timebufferlen++;

            // The oldest valid entry sits at index 4 - p_timebufferlen. With two samples the
            // interval is buffer[3] - buffer[2]; integer division drops the remainder.
            if (this.p_timebufferlen > 1)
                this.p_mspf = (this.p_realtime - this.p_timebuffer[4 - this.p_timebufferlen]) / (this.p_timebufferlen - 1);
            else
                this.p_mspf = 0;

            this.timedelta = this.smoothtime;
            this.smoothtime += this.p_mspf;

            const System.Int32 SMOOTHING_FACTOR = 2;
            // The arithmetic shift takes a quarter of the error and rounds toward negative
            // infinity for negative errors; for example -5 >> 2 is -2.
            this.smoothtime += (this.p_realtime - this.smoothtime) >> SMOOTHING_FACTOR;

            this.timedelta = this.smoothtime - this.timedelta;
            // If real time and the previous smoothed time differ by more than a second in either
            // direction, the step is replaced by a fixed 10 ms so game time does not leap.
            if ((diff < -1000) || (diff > 1000))
                this.timedelta = 10;

            // smoothtime can move backwards when the pull toward real time outweighs p_mspf, so
            // such a step is clamped to 0 and gametime is never reduced here.
            if (this.timedelta < 0)
                this.timedelta = 0;

            // Game time grows only while p_gameDisplay is set and not paused; smoothtime and the
            // cursor blink keep running either way.
            if (this.p_gameDisplay && !this.gametimePaused)
                this.gametime += this.timedelta;

            // Toggles cursorBlink once more than 300 ms of smoothed time has passed since the last
            // toggle.
            if ((this.smoothtime - this.p_lastCursorBlink) > 300)
            {
                this.cursorBlink = !this.cursorBlink;
                this.p_lastCursorBlink = this.smoothtime;
            }
        }

        /// <summary>
        /// Holds one loaded flag per sound group; the load and unload methods index it by group, so
        /// only groups 0 and 1 fit.
        /// </summary>
        public void p_sfx_preinit()
        {
            this.p_xna_sfx_mediaPlayer_inUse = false;
            this.p_soundGroupLoaded = new System.Boolean[2];
        }

        public void p_sfx_free()
        {
            // After this, p_sfx_preinit must run again before any group is loaded or unloaded.
            this.p_soundGroupLoaded = null;
        }

        /// <summary>
        /// Reads the group's first sound index and sound count from p_indexTable2, and the start
        /// offset of its first sound from p_indexTable3. It then builds a Sound for each entry with
        /// a non-zero type, all from the shared stream "s". The offset advances by each sound's
        /// length, so the sounds of a group are read as consecutive ranges in index order. Types 19
        /// and 3 are built; other non-zero types are logged but still advance the offset.
        /// </summary>
        public void sfx_loadGroup(System.Int32 groupIndex)
        {
            System.Int32 first = this.p_indexTable2[2540 + groupIndex];
            System.Int32 count = this.p_indexTable2[2538 + groupIndex];

            System.Int32 soundOffset = this.p_indexTable3[28 + first];

            // Loading a group that is already loaded is logged and does nothing else.
            if (this.p_soundGroupLoaded[groupIndex])
            {
                this.debug_text(new CyrerioString("soundgroup already loaded"));
                return;
            }

            // The flag is set before the sounds are created; sfx_unloadGroup checks each slot for
            // null, so it copes with a group that was only partly created.
            this.p_soundGroupLoaded[groupIndex] = true;

            // One stream is opened per load and handed to every Sound built for this group.
            System.IO.Stream stream = Microsoft.Xna.Framework.TitleContainer.OpenStream("s");

            for (System.Int32 i = first; i < (first + count); i++)
            {
                this.cyrerio_loading(3, i);

                System.Int32 type = this.p_indexTable1[3875 + i];
                if (type != 0)
                {
                    // p_indexTable2 maps the sound index to a slot in p_soundEffects. The playback
                    // methods use the same mapping, and the loops in p_sfx_logic, sfx_stopAll,
                    // sfx_pauseAll and sfx_unpauseAll reach only slots 0 to 26.
                    System.Int32 realIndex = this.p_indexTable2[2542 + i];
                    System.Int32 length = this.p_indexTable3[82 + i];

                    // The Sound receives start and end offsets within the stream along with its
                    // type.
                    if ((type == 19) || (type == 3))
                        p_soundEffects[realIndex] = new Sound(stream, soundOffset, soundOffset + length, type);
                    else
                        this.debug_text(new CyrerioString("Unsupported sound type="+type));

                    soundOffset += length;
                }
            }
        }

        /// <summary>
        /// When the group is marked loaded, closes and clears each of its created sounds, then
        /// marks the group unloaded in every case. For a group that was never loaded, only the flag
        /// is reset.
        /// </summary>
        public void sfx_unloadGroup(System.Int32 groupIndex)
        {
            System.Int32 first = this.p_indexTable2[2540 + groupIndex];
            System.Int32 count = this.p_indexTable2[2538 + groupIndex];

            System.Int32 soundOffset = this.p_indexTable3[28 + first];

            if (this.p_soundGroupLoaded[groupIndex])
            {
                for (System.Int32 i = first; i < (first + count); i++)
                {
                    if (this.p_indexTable1[3875 + i] != 0)
                    {
                        System.Int32 realIndex = this.p_indexTable2[2542 + i];

                        if (this.p_soundEffects[realIndex] != null)
                        {
                            p_soundEffects[realIndex].Close();
                            this.p_soundEffects[realIndex] = null;
                        }
                    }
                }
            }

            this.p_soundGroupLoaded[groupIndex] = false;
        }

        /// <summary>
        /// Plays the slot mapped from index, passing loopCount to Play; priority is only logged. It
        /// returns early when p_options[0] (set by sfx_setOptionSound) is zero or the index has
        /// type 0. Once sfx_unpauseAll has marked the media player as in use, sounds stay silent
        /// until the game regains control, at which point the flag is cleared and playback
        /// continues.
        /// </summary>
        public void p_playSound(System.Int32 index, System.Int32 priority, System.Int32 loopCount)
        {
            if ((this.p_options[0] == 0) || (this.p_indexTable1[3875 + index] == 0))
                return;

            if (this.p_xna_sfx_mediaPlayer_inUse)
            {
                if (!Microsoft.Xna.Framework.Media.MediaPlayer.GameHasControl)
                    return;

                this.p_xna_sfx_mediaPlayer_inUse = false;
            }

            System.Int32 realIndex = this.p_indexTable2[2542 + index];
            System.Int32 type = this.p_indexTable1[3875 + index];

            this.debug_text(new CyrerioString("sfx_playExt " + index + ", " + priority + ", " + loopCount + " type=" + type + " realindex=" + realIndex));

            if (this.p_soundEffects[realIndex] != null)
                this.p_soundEffects[realIndex].Play(loopCount);
            else
                this.debug_text(new CyrerioString("Error: Sound not loaded == sfx_playExt "+index));
        }

        /// <summary>
        /// Stops one sound. Indices of type 0 have no slot and are skipped after the debug line.
        /// </summary>
        public void sfx_stop(System.Int32 index)
        {
            this.debug_text(new CyrerioString("sfx_stop " + index));

            if (this.p_indexTable1[3875 + index] == 0)
                return;

            System.Int32 realIndex = this.p_indexTable2[2542 + index];

            if (this.p_soundEffects[realIndex] != null)
                this.p_soundEffects[realIndex].Stop();
        }

        /// <summary>
        /// Returns the loaded sound's Length(), or 0 when the mapped slot holds no sound.
        /// </summary>
        public System.Int32 sfx_getPlayLength(System.Int32 index)
        {
            System.Int32 realIndex = this.p_indexTable2[2542 + index];

            if (this.p_soundEffects[realIndex] != null)
                return this.p_soundEffects[realIndex].Length();

            return 0;
        }

        /// <summary>
        /// Calls Logic() on every loaded sound in slots 0 to 26.
        /// </summary>
        public void p_sfx_logic()
        {
            for (System.Int32 index = 0; index < 27; index++)
            {
                if (this.p_soundEffects[index] != null)
                    this.p_soundEffects[index].Logic();
            }
        }

#pragma warning restore 169
        public void sfx_stopAll()
        {
            this.debug_text(new CyrerioString("sfx_stopAll"));

            for (System.Int32 index = 0; index < 27; index++ )
            {
                if (this.p_soundEffects[index] != null)
                    this.p_soundEffects[index].Stop();
            }
        }

        /// <summary>
        /// Stores the value as a signed byte in p_options[0]; zero makes p_playSound and
        /// sfx_unpauseAll return early.
        /// </summary>
        public void sfx_setOptionSound(System.Int32 isOn)
        {
            this.p_options[0] = (System.SByte)isOn;
        }

        public void sfx_pauseAll()
        {
            this.debug_text(new CyrerioString("sfx_pauseAll"));

            for (System.Int32 index = 0; index < 27; index++ )
            {
                if (this.p_soundEffects[index] != null)
                    this.p_soundEffects[index].Pause();
            }
        }

        /// <summary>
        /// Resumes paused sounds unless sound is off or the game does not control the media player.
        /// In that case p_xna_sfx_mediaPlayer_inUse is set, and this method keeps returning early
        /// until p_playSound or p_sfx_preinit clears the flag.
        /// </summary>
        public void sfx_unpauseAll()
        {
            this.debug_text(new CyrerioString("sfx_unpauseAll"));

            if (this.p_options[0] == 0)
                return;

            if (!Microsoft.Xna.Framework.Media.MediaPlayer.GameHasControl)
                this.p_xna_sfx_mediaPlayer_inUse = true;

            if (this.p_xna_sfx_mediaPlayer_inUse)
                return;

            for (System.Int32 index = 0; index < 27; index++)
            {
                if (this.p_soundEffects[index] != null)
                {
                    this.p_soundEffects[index].Resume();
                }
            }
        }

        public System.Boolean p_xbla_isUnlocked()
        {
            return this.customization_isUnlocked();
        }

#pragma warning disable 169
        /// <summary>
        /// Creates the static leaderboard table, subscribes the sign-in handler and adds a
        /// GamerServicesComponent to xnagame's components. p_xbla_disableGamerServices and
        /// p_xbla_isGamerServicesAvailable both work through that stored instance.
        /// </summary>
        public void p_xbla_preinit()
        {
            TalteVan.p_xbla_Leaderboards = new System.Collections.Generic.Dictionary<System.Int32, LeaderboardInfo>();

            Microsoft.Xna.Framework.GamerServices.SignedInGamer.SignedIn +=
                new EventHandler<Microsoft.Xna.Framework.GamerServices.SignedInEventArgs>(p_xbla_GamerSignedInCB);

            p_gamerServicesInstance = new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this.xnagame);
            this.xnagame.Components.Add(p_gamerServicesInstance);
        }

        public void p_xbla_disableGamerServices()
        {
            if (p_gamerServicesInstance != null)
                p_gamerServicesInstance.Enabled = false;
        }

        /// <summary>
        /// Requires the component to exist, to be enabled, and customization_isUnlocked (through
        /// p_xbla_isUnlocked) to return true; otherwise it logs and returns false. Leaderboard
        /// loading, score reporting, achievement awards and xbla_leaderboard_getError all check
        /// this.
        /// </summary>
        public System.Boolean p_xbla_isGamerServicesAvailable()
        {
            if (p_gamerServicesInstance != null)
            {
                if (p_gamerServicesInstance.Enabled)
                {
                    if (this.p_xbla_isUnlocked())
                        return true;
                }
            }

            this.debug_text(new CyrerioString("Note: GamerServices NOT available"));
            return false;
        }

        public System.Boolean xbla_isAvailable()
        {
            return this.p_xbla_isGamerServicesAvailable();
        }

        /// <summary>
        /// On sign-in, stores the gamer in the static p_SignedInGamer, starts an asynchronous
        /// achievement read handled by p_xbla_GetAchievementsCallback, and notifies the game.
        /// Exceptions are logged and not rethrown, so none propagate into the framework's event
        /// dispatch.
        /// </summary>
        public void p_xbla_GamerSignedInCB(System.Object sender, Microsoft.Xna.Framework.GamerServices.SignedInEventArgs args)
        {
            try
            {
                p_SignedInGamer = args.Gamer;

                if (TalteVan.p_SignedInGamer != null)
                {
                    TalteVan.p_SignedInGamer.BeginGetAchievements(new AsyncCallback(p_xbla_GetAchievementsCallback), TalteVan.p_SignedInGamer);

                    this.xbla_gameCallback_signedIn();
                }
            }
            catch (Exception e)
            {
                this.debug_text(new CyrerioString("Exception!!! in p_xbla_GamerSignedInCB"));
            }
        }

        /// <summary>
        /// Returns the signed-in gamer's Gamertag, or an empty string when nobody is signed in or
        /// reading it throws.
        /// </summary>
        public CyrerioString xbla_getPlayerId()
        {
            try
            {
                if (TalteVan.p_SignedInGamer != null)
                {
                    return new CyrerioString(TalteVan.p_SignedInGamer.Gamertag);
                }
            }
            catch (Exception e)
            {
            }

            return new CyrerioString(System.String.Empty);
        }

        public System.Boolean xbla_isAuthenticated()
        {
            try
            {
                if (TalteVan.p_SignedInGamer != null)
                    return true;
            }
            catch(Exception e)
            {}

            return false;
        }

        /// <summary>
        /// A board is valid only after a read has completed and stored a Reader; a load that was
        /// requested but has not finished is not valid.
        /// </summary>
        public System.Boolean p_xbla_isLeaderboardValid(System.Int32 leaderboardId)
        {
            if (p_xbla_Leaderboards.ContainsKey(leaderboardId) && (p_xbla_Leaderboards[leaderboardId].Reader != null))
                return true;

            return false;
        }

        /// <summary>
        /// timeScope 0 selects the lifetime keys and any other value the recent ones; valueType 0
        /// selects best score and any other value best time. Example: (1, 0) gives BestScoreRecent.
        /// </summary>
        public Microsoft.Xna.Framework.GamerServices.LeaderboardKey p_xbla_leaderboard_generateKey(System.Int32 timeScope, System.Int32 valueType)
        {
            if (timeScope == 0)
            {
                if (valueType == 0)
                    return Microsoft.Xna.Framework.GamerServices.LeaderboardKey.BestScoreLifeTime;

                return Microsoft.Xna.Framework.GamerServices.LeaderboardKey.BestTimeLifeTime;
            }

            if (valueType == 0)
                return Microsoft.Xna.Framework.GamerServices.LeaderboardKey.BestScoreRecent;

            return Microsoft.Xna.Framework.GamerServices.LeaderboardKey.BestTimeRecent;
        }

        /// <summary>
        /// Starts an asynchronous read of the board and returns its id as a handle. It returns -1
        /// when services are unavailable, nobody is signed in, the id is negative or the request
        /// throws. A repeat load is ignored while the entry is loading or loaded and ReloadTime has
        /// not passed, so data refreshes at most every 30 minutes unless
        /// xbla_leaderboard_reportScore moves ReloadTime to now.
        /// </summary>
        public System.Int32 xbla_leaderboard_load(System.Int32 leaderboardId, System.Boolean pivotGamer, System.Int32 startingPage, System.Int32 numScoresPerPage, System.Int32 timeScope, System.Int32 valueType)
        {
            try
            {
                if (!p_xbla_isGamerServicesAvailable())
                    return -1;

                if (TalteVan.p_SignedInGamer == null)
                    return -1;

                if (0 > leaderboardId)
                    return -1;

                Microsoft.Xna.Framework.GamerServices.LeaderboardKey key = p_xbla_leaderboard_generateKey(timeScope, valueType);

                LeaderboardInfo info;

                if (!p_xbla_Leaderboards.ContainsKey(leaderboardId))
                {
                    info = new LeaderboardInfo();
                    p_xbla_Leaderboards.Add(leaderboardId, info);
                }
                else
                {
                    info = p_xbla_Leaderboards[leaderboardId];

                    if ((info.State != LeaderBoardState.UnInitialized) && (info.ReloadTime >= System.DateTime.Now))
                    {
                        this.debug_text(new CyrerioString("Note: Leaderboard[" + leaderboardId + "] already loaded or loading, ignoring load request."));
                        return leaderboardId;
                    }
                }

                info.NumScoresPerPage = numScoresPerPage;
                // The identity uses leaderboardId as its game mode, and the read callback finds
                // this entry again through Identity.GameMode.
                info.Identity = Microsoft.Xna.Framework.GamerServices.LeaderboardIdentity.Create(key, leaderboardId);
                info.State = LeaderBoardState.PageRequested;
                info.ReloadTime = System.DateTime.Now.AddMinutes(30);

                this.debug_text(new CyrerioString("Info: request leaderboard " + info.Identity.GameMode));

                // With pivotGamer, the read is pivoted on the signed-in gamer and startingPage is
                // not used; otherwise it starts at startingPage.
                if (pivotGamer)
                    Microsoft.Xna.Framework.GamerServices.LeaderboardReader.BeginRead(info.Identity, TalteVan.p_SignedInGamer, numScoresPerPage, new AsyncCallback(p_xbla_LeaderboardReadCallback), info);
                else
                    Microsoft.Xna.Framework.GamerServices.LeaderboardReader.BeginRead(info.Identity, startingPage, numScoresPerPage, new AsyncCallback(p_xbla_LeaderboardReadCallback), info);

                return leaderboardId;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Gamertag of the entry at index in the current page, or an empty string when the board is
        /// not valid, the index is past the page or the access throws.
        /// </summary>
        public CyrerioString xbla_leaderboard_getAlias(System.Int32 leaderboardId, System.Int32 index)
        {
            try
            {
                if (p_xbla_isLeaderboardValid(leaderboardId))
                {
                    if (index < p_xbla_Leaderboards[leaderboardId].Reader.Entries.Count)
                    {
                        Microsoft.Xna.Framework.GamerServices.LeaderboardEntry entry =
                            p_xbla_Leaderboards[leaderboardId].Reader.Entries[index];

                        return new CyrerioString(entry.Gamer.Gamertag);
                    }
                }
            }
            catch (Exception e)
            {}

            return new CyrerioString(System.String.Empty);
        }

#pragma warning restore 169
        /// <summary>
        /// Reads the BestScore column of the entry at index as an Int32 widened to Int64, or 0 for
        /// an invalid board or index. The lock on the board's LeaderboardInfo serialises this read
        /// with the callback that replaces or pages the reader.
        /// </summary>
        public System.Int64 xbla_leaderboard_getScore(System.Int32 leaderboardId, System.Int32 index)
        {
            try
            {
                if (p_xbla_isLeaderboardValid(leaderboardId))
                {
                    if (index < p_xbla_Leaderboards[leaderboardId].Reader.Entries.Count)
                    {
                        lock (p_xbla_Leaderboards[leaderboardId])
                        {
                            Microsoft.Xna.Framework.GamerServices.LeaderboardEntry entry = p_xbla_Leaderboards[leaderboardId].Reader.Entries[index];
                            return entry.Columns.GetValueInt32("BestScore");
                        }
                    }
                }
            }
            catch (Exception e)
            {}

            return 0;
        }

        /// <summary>
        /// The rank is PageStart plus one plus index. Example: PageStart 20 with index 3 gives rank
        /// 24.
        /// </summary>
        public System.Int64 xbla_leaderboard_getRank(System.Int32 leaderboardId, System.Int32 index)
        {
            try
            {
                if (p_xbla_isLeaderboardValid(leaderboardId))
                {
                    lock (p_xbla_Leaderboards[leaderboardId])
                    {
                        return p_xbla_Leaderboards[leaderboardId].Reader.PageStart + 1L + index;
                    }
                }
            }
            catch (Exception e)
            {}

            return 0;
        }

        /// <summary>
        /// Completes the request named by info.State: a first read stores the new reader, and page
        /// up or down finishes on the existing reader. On success the state becomes PageReady and
        /// ReloadTime moves 30 minutes ahead. If no reader results or any step throws, the state
        /// falls back to UnInitialized so a later xbla_leaderboard_load can retry.
        /// </summary>
        public void p_xbla_LeaderboardReadCallback(System.IAsyncResult result)
        {
            LeaderboardInfo info = result.AsyncState as LeaderboardInfo;

            try
            {
                // The lock target is the table entry found by GameMode, which
                // xbla_leaderboard_load set to leaderboardId, so it is the same object the score,
                // rank and report methods lock.
                lock (p_xbla_Leaderboards[info.Identity.GameMode])
                {
                    switch (info.State)
                    {
                        case LeaderBoardState.PageRequested:
                            info.Reader = Microsoft.Xna.Framework.GamerServices.LeaderboardReader.EndRead(result);
                            break;

                        case LeaderBoardState.PageUpRequested:
                            info.Reader.EndPageUp(result);
                            break;

                        case LeaderBoardState.PageDownRequested:
                            info.Reader.EndPageDown(result);
                            break;
                    }
                }

                if (info.Reader != null)
                {
                    info.State = LeaderBoardState.PageReady;
                    info.ReloadTime = System.DateTime.Now.AddMinutes(30);

                    this.debug_text(new CyrerioString("Info: recv leaderboard " + info.Identity.GameMode));
                    return;
                }
            }
            catch (Exception e)
            {
                this.debug_text(new CyrerioString("ERR in p_xbla_LeaderboardReadCallback: " + e.ToString()));
            }

            if (info != null)
                info.State = LeaderBoardState.UnInitialized;
        }

        /// <summary>
        /// True when no request is pending: the board is unknown, uninitialised (never loaded or
        /// failed), or its page is ready. It is false while a read or page turn is in progress, or
        /// if the check throws.
        /// </summary>
        public System.Boolean xbla_leaderboard_isReady(System.Int32 leaderboardId)
        {
            try
            {
                if (!p_xbla_Leaderboards.ContainsKey(leaderboardId) ||
                    (p_xbla_Leaderboards[leaderboardId].State == LeaderBoardState.UnInitialized))
                {
                    return true;
                }

                if (LeaderBoardState.PageReady == p_xbla_Leaderboards[leaderboardId].State)
                    return true;
            }
            catch(Exception e)
            {}

            return false;
        }

        /// <summary>
        /// Returns 0 while a request is pending or a page is ready. For an unknown or uninitialised
        /// board it returns -3 if gamer services are available and -2 if not; it returns -1 if the
        /// check throws.
        /// </summary>
        public System.Int32 xbla_leaderboard_getError(System.Int32 leaderboardId)
        {
            try
            {
                if (!p_xbla_Leaderboards.ContainsKey(leaderboardId) ||
                    (p_xbla_Leaderboards[leaderboardId].State == LeaderBoardState.UnInitialized))
                {
                    if (this.p_xbla_isGamerServicesAvailable())
                        return -3;

                    return -2;
                }

                return 0;
            }
            catch (Exception e)
            {
                return -1;
            }
        }

        /// <summary>
        /// Paging is allowed only from a ready page, and only in a direction the reader reports as
        /// possible.
        /// </summary>
        public System.Boolean xbla_leaderboard_CanPageUp(System.Int32 leaderboardId)
        {
            try
            {
                if (this.p_xbla_isLeaderboardValid(leaderboardId) &&
                    (LeaderBoardState.PageReady == p_xbla_Leaderboards[leaderboardId].State) &&
                    (p_xbla_Leaderboards[leaderboardId].Reader.CanPageUp))
                {
                    return true;
                }
            }
            catch (Exception e)
            {}

            return false;
        }

        public System.Boolean xbla_leaderboard_CanPageDown(System.Int32 leaderboardId)
        {
            try
            {
                if (this.p_xbla_isLeaderboardValid(leaderboardId) &&
                    (LeaderBoardState.PageReady == p_xbla_Leaderboards[leaderboardId].State) &&
                    (p_xbla_Leaderboards[leaderboardId].Reader.CanPageDown))
                {
                    return true;
                }
            }
            catch(Exception e)
            {}

            return false;
        }

        /// <summary>
        /// The state is set to PageUpRequested before the page turn starts, so the callback calls
        /// EndPageUp. Until it completes, isReady is false and both CanPage checks refuse further
        /// turns.
        /// </summary>
        public System.Boolean xbla_leaderboard_PageUp(System.Int32 leaderboardId)
        {
            try
            {
                if (this.xbla_leaderboard_CanPageUp(leaderboardId))
                {
                    LeaderboardInfo info = p_xbla_Leaderboards[leaderboardId];
                    info.State = LeaderBoardState.PageUpRequested;
                    info.Reader.BeginPageUp(new AsyncCallback(p_xbla_LeaderboardReadCallback), info);
                    return true;
                }
            }
            catch (Exception e)
            {}

            return false;
        }

        /// <summary>
        /// Works like xbla_leaderboard_PageUp, moving down one page and finishing through
        /// EndPageDown.
        /// </summary>
        public System.Boolean xbla_leaderboard_PageDown(System.Int32 leaderboardId)
        {
            try
            {
                if (this.xbla_leaderboard_CanPageDown(leaderboardId))
                {
                    LeaderboardInfo info = p_xbla_Leaderboards[leaderboardId];
                    info.State = LeaderBoardState.PageDownRequested;
                    info.Reader.BeginPageDown(new AsyncCallback(p_xbla_LeaderboardReadCallback), info);
                    return true;
                }
            }
            catch (Exception e)
            {}

            return false;
        }

        /// <summary>
        /// Writes a score for the signed-in gamer, using the lifetime best-score key for valueType
        /// 0 and the lifetime best-time key otherwise. If the loaded page holds the gamer's own
        /// entry with a BestScore not lower than value, nothing is written. Otherwise the cached
        /// column is raised, the writer entry gets value as Rating plus the current time, and
        /// ReloadTime is set to now so the next load fetches again. Example: a cached 500 with
        /// value 400 returns early; value 600 updates the cache and writes.
        /// </summary>
        public void xbla_leaderboard_reportScore(System.Int32 leaderboardId, System.Int32 valueType, System.Int64 value)
        {
            try
            {
                if (!p_xbla_isGamerServicesAvailable())
                    return;

                if (TalteVan.p_SignedInGamer == null)
                    return;

                Microsoft.Xna.Framework.GamerServices.LeaderboardKey key;

                if (valueType == 0)
                    key = Microsoft.Xna.Framework.GamerServices.LeaderboardKey.BestScoreLifeTime;
                else
                    key = Microsoft.Xna.Framework.GamerServices.LeaderboardKey.BestTimeLifeTime;

                if (this.p_xbla_isLeaderboardValid(leaderboardId))
                {
                    lock (p_xbla_Leaderboards[leaderboardId])
                    {
                        for (System.Int32 i = 0, tot = p_xbla_Leaderboards[leaderboardId].Reader.Entries.Count; i < tot; i++)
                        {
                            Microsoft.Xna.Framework.GamerServices.LeaderboardEntry entry = p_xbla_Leaderboards[leaderboardId].Reader.Entries[i];

                            if (entry.Gamer.Gamertag == TalteVan.p_SignedInGamer.Gamertag)
                            {
                                if (entry.Columns.GetValueInt32("BestScore") < value)
                                    entry.Columns.SetValue("BestScore", value);
                                else
                                    return;
                            }
                        }
                    }
                }

                Microsoft.Xna.Framework.GamerServices.LeaderboardIdentity identity =
                    Microsoft.Xna.Framework.GamerServices.LeaderboardIdentity.Create(key, leaderboardId);

                Microsoft.Xna.Framework.GamerServices.LeaderboardEntry ourEntry =
                    TalteVan.p_SignedInGamer.LeaderboardWriter.GetLeaderboard(identity);

                ourEntry.Rating = value;
                ourEntry.Columns.SetValue("TimeStamp", System.DateTime.Now);

                p_xbla_Leaderboards[leaderboardId].ReloadTime = System.DateTime.Now;
            }
            catch (Exception e)
            {}
        }

        /// <summary>
        /// Returns the entry count of the current page once no request is pending, else 0. For an
        /// unknown board the indexer throws, which also yields 0.
        /// </summary>
        public System.Int32 xbla_leaderboard_getSize(System.Int32 leaderboardId)
        {
            try
            {
                if (this.xbla_leaderboard_isReady(leaderboardId))
                {
                    if (p_xbla_Leaderboards[leaderboardId].Reader != null)
                        return p_xbla_Leaderboards[leaderboardId].Reader.Entries.Count;

                    return 0;
                }
            }
            catch (Exception e)
            {}

            return 0;
        }

        /// <summary>
        /// Completion for BeginAwardAchievement: ends the award, then starts a fresh achievement
        /// read handled by p_xbla_GetAchievementsCallback.
        /// </summary>
        static void p_xbla_AwardAchievementCB(System.IAsyncResult result)
        {
            try
            {
                Microsoft.Xna.Framework.GamerServices.SignedInGamer signedInGamer = result.AsyncState
                    as Microsoft.Xna.Framework.GamerServices.SignedInGamer;

                if (signedInGamer != null)
                {
                    signedInGamer.EndAwardAchievement(result);
                    signedInGamer.BeginGetAchievements(new AsyncCallback(p_xbla_GetAchievementsCallback), signedInGamer);
                }
            }
            catch (Exception e)
            {}
        }

        /// <summary>
        /// Awards the achievement named by the key unless the key is empty, services are
        /// unavailable, nobody is signed in, or it is already earned.
        /// </summary>
        public void xbla_AwardAchievement(CyrerioString achievementKey)
        {
            this.debug_text(new CyrerioString("AwardAchievement: " + achievementKey.toString()));

            if ((null == achievementKey) || (achievementKey.length() == 0))
                return;

            try
            {
                if (!p_xbla_isGamerServicesAvailable())
                    return;

                if (TalteVan.p_SignedInGamer != null)
                {
                    if (this.xbla_achievement_isCompleted(achievementKey))
                        return;

                    TalteVan.p_SignedInGamer.BeginAwardAchievement(achievementKey.toString(),
                        new AsyncCallback(TalteVan.p_xbla_AwardAchievementCB), TalteVan.p_SignedInGamer);
                }
            }
            catch (Exception e)
            {}
        }

        /// <summary>
        /// Ready once p_Achievements has been assigned.
        /// </summary>
        public System.Boolean xbla_achievements_isReady()
        {
            if (null != p_Achievements)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the number of achievements, or 0 with a logged error before they have been read.
        /// </summary>
        public System.Int32 xbla_achievements_getNumber()
        {
            if (null != p_Achievements)
                return p_Achievements.Count;

            this.debug_text(new CyrerioString("Error: xbla_achievement_getNumber() called when achievements not downloaded yet, returning 0;"));
            return 0;
        }

        /// <summary>
        /// Returns the key of the achievement at index, read under p_AchievementLock. An index past
        /// the end logs and returns an empty string, as does any exception.
        /// </summary>
        public CyrerioString xbla_achievements_getId(System.Int32 index)
        {
            try
            {
                if (TalteVan.p_Achievements != null)
                {
                    lock (TalteVan.p_AchievementLock)
                    {
                        if (index < TalteVan.p_Achievements.Count)
                            return new CyrerioString(TalteVan.p_Achievements[index].Key);
                    }

                    this.debug_text(new CyrerioString("Error: xbla_achievements_getId(index) invalid index: " + index));
                }
            }
            catch (Exception e)
            { }

            return new CyrerioString(System.String.Empty);
        }

        /// <summary>
        /// An achievement counts as hidden unless it is earned or marked DisplayBeforeEarned. A
        /// missing list or any exception, for example from the lookup, also yields true.
        /// </summary>
        public System.Boolean xbla_achievement_isHidden(CyrerioString achievementKey)
        {
            try
            {
                if (TalteVan.p_Achievements != null)
                {
                    lock (TalteVan.p_AchievementLock)
                    {
                        Microsoft.Xna.Framework.GamerServices.Achievement achievement = TalteVan.p_Achievements[achievementKey.toString()];

                        if (achievement.IsEarned)
                            return false;

                        if (achievement.DisplayBeforeEarned)
                            return false;
                    }
                }
            }
            catch(Exception e)
            { }

            return true;
        }

        /// <summary>
        /// True only when the list is loaded, the key is non-empty and that achievement is earned;
        /// exceptions give false. xbla_AwardAchievement uses this to skip achievements already
        /// earned.
        /// </summary>
        public System.Boolean xbla_achievement_isCompleted(CyrerioString achievementKey)
        {
            try
            {
                if (TalteVan.p_Achievements == null) return false;
                if (achievementKey.len < 1) return false;

                lock (TalteVan.p_AchievementLock)
                {
                    Microsoft.Xna.Framework.GamerServices.Achievement achievement = TalteVan.p_Achievements[achievementKey.toString()];

                    if (achievement.IsEarned)
                        return true;
                }
            }
            catch (Exception e)
            {}

            return false;
        }

        /// <summary>
        /// Returns the earned date formatted by ToShortDateString, which follows the current
        /// culture, or an empty string when the achievement is not earned or cannot be read.
        /// </summary>
        public CyrerioString xbla_achievement_getDateEarned(CyrerioString achievementKey)
        {
            try
            {
                if (TalteVan.p_Achievements != null)
                {
                    lock (TalteVan.p_AchievementLock)
                    {
                        Microsoft.Xna.Framework.GamerServices.Achievement achievement = TalteVan.p_Achievements[achievementKey.toString()];

                        if (achievement.IsEarned)
                            return new CyrerioString(achievement.EarnedDateTime.ToShortDateString());
                    }
                }
            }
            catch (Exception e)
            {}

            return new CyrerioString(System.String.Empty);
        }

        /// <summary>
        /// Returns the achievement's display name, or an empty string when the list is missing or
        /// the lookup throws.
        /// </summary>
        public CyrerioString xbla_achievement_getName(CyrerioString achievementKey)
        {
            try
            {
                if (TalteVan.p_Achievements != null)
                {
                    lock (TalteVan.p_AchievementLock)
                    {
                        Microsoft.Xna.Framework.GamerServices.Achievement achievement = TalteVan.p_Achievements[achievementKey.toString()];
                        return new CyrerioString(achievement.Name);
                    }
                }
            }
            catch (Exception e)
            {}

            return new CyrerioString(System.String.Empty);
        }
#pragma warning restore 169
    }
}
