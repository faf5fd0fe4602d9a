/*
 * Supplies the nested helper types and shared fields of the partial TalteVan class: image records
 * that sort tallest first, a byte-buffer reader that refills from a stream, Java-style string and
 * string-builder wrappers, and plain records for GUI elements, key binds, game state, dials,
 * balls, particles and floating scores. Sound reads either 4-bit ADPCM bytes or a RIFF WAVE chunk
 * from a stream into an XNA SoundEffect at construction. It then tracks each instance it creates
 * so that Pause, Resume, Stop, Logic and Close can act on them. game_forcedPaint draws a circling
 * dot indicator over a gradient and adds a text line only once the main groups are flagged loaded.
 * Fixed-size arrays at the end hold images, texts, key state, sounds and menu stacks by index.
 */
using System;

namespace TalteVan
{
	public partial class TalteVan
	{
		public class Image: System.IComparable
		{
			/// <summary>
			/// Orders by height, tallest first: the result is other.height minus this.height, so
			/// with this at 10 and other at 20 it returns 10 and a sort puts the taller image
			/// first. A null or non-Image argument throws ArgumentException.
			/// </summary>
			public int CompareTo(object obj)
			{
				TalteVan.Image other= obj as TalteVan.Image;
				if (other != null)
				{
					return other.height - this.height;
				}
				else
				{
					throw new System.ArgumentException("Object is not an Image");
				}
			}
			
			public int width;
			public int height;
			public int x;
			public int y;
			public int size;
			public uint[] data;
			public Microsoft.Xna.Framework.Graphics.Texture2D tex;
			public bool gp;
			public Microsoft.Xna.Framework.Vector2 t1;
			public Microsoft.Xna.Framework.Vector2 t2;
		}
		
		/// <summary>
		/// Base reader whose fillbuf does nothing and whose close returns itself; unread bytes lie
		/// in buf from pos up to limit, as DataByteInput.fillbuf keeps them.
		/// </summary>
		public class ByteInput
		{
			public virtual void fillbuf(int bytesneeded)
			{
			}
			
			public virtual TalteVan.ByteInput close()
			{
				return this;
			}
			
			public sbyte[] buf;
			public int pos;
			public int limit;
			public int flags;
		}
		
		public class DataByteInput: TalteVan.ByteInput
		{
			/// <summary>
			/// Refills buf from stream: leftover bytes between pos and limit move to the front,
			/// then one Read fills as much free space as the stream gives, so limit may grow by
			/// less than the space or by zero at end of stream. Example: an 8-byte buf with pos 6
			/// and limit 8 keeps its 2 bytes at 0 and 1 and asks for 6 more.
			/// </summary>
			public override void fillbuf(int readahead)
			{
				// A pos past limit means the reader skipped beyond the buffered bytes; the stream
				// seeks forward by the shortfall so the skip takes effect, and pos drops back to
				// limit so the copy below moves nothing.
				if (this.pos > this.limit)
				{
					this.stream.Seek(this.pos - this.limit, System.IO.SeekOrigin.Current);
					this.pos = this.limit;
				}
				// Now append new data to the buffer
				System.Array.Copy(this.buf, this.pos, this.buf, 0, this.limit - this.pos);
				this.limit -= this.pos;
				this.pos = 0;
				byte[] incoming = new byte[this.buf.Length - this.limit];
				int read = this.stream.Read(incoming, 0, incoming.Length);
				// BlockCopy moves raw bytes into the sbyte buffer, so values 128 to 255 read back
				// as negative numbers.
				System.Buffer.BlockCopy(incoming, 0, this.buf, this.limit, read);
				this.limit += read;
			}
			
			public override TalteVan.ByteInput close()
			{
				stream.Close();
				return this;
			}
			
			public System.IO.Stream stream;
		}
		
		public class EmergeTouch
		{
			public int dnx;
			public int dny;
			public int upx;
			public int upy;
			public long dnt;
			public long upt;
			public int state;
			public int tid;
		}
		
		/// Represents an unmutable C# string.
		public class CyrerioString {
			private String str;

			public CyrerioString() {
				this.str=String.Empty;
			}

			/// <summary>
			/// A null argument becomes the empty string, so str is never null in any instance.
			/// </summary>
			public CyrerioString(String s) {
				if (null==s) {
					this.str=String.Empty;
				} else {
					this.str=s;
				}
			}

			/// <summary>
			/// A count of zero or less gives the empty string, and any exception from the String
			/// constructor, such as a null array or a range outside chars, is swallowed and also
			/// gives the empty string.
			/// </summary>
			public CyrerioString(char[] chars, int start, int count) {
				try {
					if (0<count) {
						this.str=new String(chars,start,count);
					} else {
						this.str=String.Empty;
					}
				} catch {
					this.str=String.Empty;
				}
			}

			public static implicit operator CyrerioString(String s) {
				return new CyrerioString(s);
			}

			public static implicit operator CyrerioString(char c) {
				return new CyrerioString(c.ToString());
			}

			public static implicit operator CyrerioString(short i) {
				return new CyrerioString(i.ToString());
			}

			public static implicit operator CyrerioString(int i) {
				return new CyrerioString(i.ToString());
			}

			public static implicit operator CyrerioString(long i) {
				return new CyrerioString(i.ToString());
			}

			/// <summary>
			/// Null and empty compare equal to each other: a null a with b holding "" returns true.
			/// Otherwise the wrapped strings are compared by ordinal value through Object.Equals.
			/// </summary>
			public static bool operator ==(CyrerioString a, CyrerioString b) {
				if (Object.Equals(a, null) ||0==a.length()) {
					if (Object.Equals(b, null) ||0==b.length()) {
						return true;
					}
					return false;
				}
				if (Object.Equals(b, null) ||0==b.length()) {
					return false;
				}
				if (Object.Equals(a.str, b.str)) {
					return true;
				}
				return false;
			}

			public static bool operator !=(CyrerioString a, CyrerioString b) {
				return !(a==b);
			}

			/// <summary>
			/// Concatenates the wrapped strings; unlike ==, neither operand may be null, since str
			/// is read from both directly.
			/// </summary>
			public static CyrerioString operator +(CyrerioString a, CyrerioString b) {
				return new CyrerioString(a.str+b.str);
			}

			public char this[int key] {
				get {
					return this.str[key];
				}
			}

			public String toString() {
				return this.str;
			}

			public override bool Equals( object o) {
				// A non-CyrerioString object becomes null and so equals only an empty or null
				// operand.
				return this == o as CyrerioString;
			}

			public override int GetHashCode() {
				if (str==null) return 0;
				return str.GetHashCode();
			}

			public char charAt(int index) {
				return str[index];
			}

			/// <summary>
			/// Unlike ==, a null argument gives false even when this string is empty.
			/// </summary>
			public bool equals(CyrerioString another) {
				return !Object.Equals(another, null) && this.str==another.str;
			}

			/// <summary>
			/// A null argument gives false because str is never null.
			/// </summary>
			public bool equals(String another) {
				return this.str==another;
			}

			public int indexOf(char needle) {
				return str.IndexOf(needle);
			}

			public int indexOf(CyrerioString needle) {
				return str.IndexOf(needle.str);
			}

			public int lastIndexOf(char needle) {
				return str.LastIndexOf(needle);
			}

			public int lastIndexOf(char needle,int start) {
				return str.LastIndexOf(needle, start);
			}

			public int length() {
				return this.str.Length;
			}
			
			public int len {
				get {
					return this.str.Length;
				}
			}

			public bool startsWith(CyrerioString what) {
				return this.str.StartsWith(what.str);
			}

			public CyrerioString substring(int from) {
				return new CyrerioString(this.str.Substring(from));
			}

			/// <summary>
			/// Takes Java-style bounds, start inclusive and end exclusive: on "hello", substring(1,
			/// 3) uses length 2 and returns "el".
			/// </summary>
			public CyrerioString substring(int from,int to) {
				return new CyrerioString(this.str.Substring(from,to-from));
			}

			/// <summary>
			/// ToLower and ToUpper follow the current culture's casing rules.
			/// </summary>
			public CyrerioString toLowerCase() {
				return new CyrerioString(this.str.ToLower());
			}

			public CyrerioString toUpperCase() {
				return new CyrerioString(this.str.ToUpper());
			}
		}
		
		/// <summary>
		/// Each append replaces str with a new concatenated string, and toString wraps a snapshot
		/// of it in a CyrerioString.
		/// </summary>
		public class StringBuffer {
			private String str=String.Empty;
			/// <summary>
			/// A null object appends nothing, since string concatenation treats null as empty.
			/// </summary>
			public void append( object c) {
				str+=c;
			}

			public CyrerioString toString() {
				return new CyrerioString(str);
			}

			public void append(char c) {
				this.str+=c;
			}

			public void append(String s) {
				this.str+=s;
			}

			public void append(CyrerioString s) {
				// The overloaded != also treats an empty wrapper as null; either way nothing is
				// appended then.
				this.str+=(s!=null ? s.toString() : String.Empty);
			}

			public void append(int i) {
				this.str+=i;
			}
		}
		
		/// <summary>
		/// Unix epoch as a UTC DateTime.
		/// </summary>
		private static System.DateTime p_Jan1970=new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
		
		private static Microsoft.Xna.Framework.GamerServices.GamerServicesComponent p_gamerServicesInstance=null;
		
		private static Microsoft.Xna.Framework.GamerServices.SignedInGamer p_SignedInGamer=null;
		
		private static bool p_TitleUpdateAvailable=false;
		
		private static bool p_displayTitleUpdateAvailable=false;
		
		private static bool p_xbla_showMarketPlace=false;
		
		private static object p_AchievementLock=new object();
		
		private static Microsoft.Xna.Framework.GamerServices.AchievementCollection p_Achievements=null;
		
		private static int p_xbla_MaxGamerScore=0;
		
		private static int p_xbla_EarnedGamerScore=0;
		/// <summary>
		/// Draws a full 480 by 800 gradient, then eight dots placed around the point 240, 600, and
		/// finally text 20 only when p_mainGroupsLoaded is set.
		/// </summary>
		public void  game_forcedPaint()
		{
			this.horizGradient(0, 0, 480, 800, 29629, 65535, 64);
			int radius = 60;
			int px = 0;
			int py = 0;
			int dotSize = 15;
			int col = 0;
			for (int i = 0; i < 8; i++)
			{
				// Fades the dots from first to last: i = 0 gives 255 and i = 7 gives 255 * 1 / 8 =
				// 31, while the OR below sets fixed upper bits so only the lowest byte changes.
				col = ((255 * (8 - i)) / 8);
				col = 16776960 | col;
				// sinTbl has 512 steps per turn, with 128 as a quarter turn for the cosine. Its
				// values are scaled by 1<<14, so >>14 puts each dot radius pixels out. Each dot sits
				// 32 steps (1/16 turn) behind the one before it.
				px = (this.sinTbl[((this.smoothtime >> 2) + i * 32) % 512] * radius) >> 14;
				// smoothtime >> 2 turns the ring one table step per four units of smoothtime.
				py = (this.sinTbl[((this.smoothtime >> 2) + i * 32 + 128) % 512] * radius) >> 14;
				this.gfx_setColor(col);
				this.gfx_fillArc(240 + px, 600 + py, dotSize, dotSize, 0, 360);
			}
			// Returning here leaves just the spinner on screen until p_mainGroupsLoaded is set.
			if (!this.p_mainGroupsLoaded)
			{
				return ;
			}
			this.dro_drawString(0, this.p_allTexts[20], 240, 100, 33, 16777215);
		}
		
		/// <summary>
		/// Decodes one sound from a byte range of a stream into a SoundEffect when constructed, and
		/// keeps each SoundEffectInstance it creates in clips until Logic finds it stopped or Stop
		/// or Close clears the list.
		/// </summary>
		public class Sound
		{
			private System.Collections.Generic.List<Microsoft.Xna.Framework.Audio.SoundEffectInstance> clips;
			
			/// <summary>
			/// Only audioFormat 19 (ADPCM bytes from start to end) and 3 (a WAVE file beginning at
			/// start) build sndResource; any other value leaves it null. The stream reference is
			/// dropped afterwards, so all reading happens here.
			/// </summary>
			public Sound(System.IO.Stream stream, int start, int end, int audioFormat)
			{
				this.clips = new System.Collections.Generic.List<Microsoft.Xna.Framework.Audio.SoundEffectInstance>();
				this.start = start;
				this.end = end;
				this.pos = start;
				this.mSampleRate = 44100;
				this.mChannels = Microsoft.Xna.Framework.Audio.AudioChannels.Mono;
				this.stream = stream;
				this.adpcmstate = 0;
				if (audioFormat == 19)
				{
					// Each input byte holds two 4-bit codes that decode to two 16-bit samples, so
					// the PCM size is four times the byte count: 100 bytes give 400 bytes, played
					// at the default 44100 Hz mono.
					this.sndResource = new Microsoft.Xna.Framework.Audio.SoundEffect(this.GetADPCMData(), 0, (end - start) * 4, this.mSampleRate, this.mChannels, 0, 0);
				}
				else if (audioFormat == 3)
				{
					// GetWaveData runs first as an argument, so mBufferSize, mSampleRate and
					// mChannels are already set from the header when the later arguments read
					// them.
					this.sndResource = new Microsoft.Xna.Framework.Audio.SoundEffect(this.GetWaveData(), 0, this.mBufferSize, this.mSampleRate, this.mChannels, 0, 0);
				}
				this.stream = null;
			}
			
			public int Length()
			{
				return (int)this.sndResource.Duration.TotalMilliseconds;
			}
			
			private byte[] GetADPCMData()
			{
				int length = end - start;
				this.stream.Seek(this.start, System.IO.SeekOrigin.Begin);
				// Sizes the buffer to five times the input, rounded up to even (3 bytes give 16),
				// and reads the compressed bytes into its tail so decoding can write from the
				// front in place. After k of L input bytes the writer is at 4k and the reader at
				// least at 4L + k, so output never overwrites unread input.
				byte[] buffaud = new byte[(length * 5 + 1) & ~0x1];
				this.stream.Read(buffaud, buffaud.Length - length, length);
				// Starting from state 0 means step index 0 and a previous sample of 0.
				this.adpcmstate = Sound.decodeadpcm(buffaud, buffaud.Length - length, buffaud, 0, length, this.adpcmstate);
				return buffaud;
			}
			
			private byte[] GetWaveData()
			{
				this.stream.Seek(this.start, System.IO.SeekOrigin.Begin);
				System.IO.BinaryReader br = new System.IO.BinaryReader(this.stream);
				// Skips the three words of the RIFF header and the format chunk id, then reads the
				// format chunk size.
				br.ReadInt32();
				br.ReadInt32();
				br.ReadInt32();
				br.ReadInt32();
				int headersize = br.ReadInt32();
				// Skips the format tag, keeps channel count and sample rate, and then skips byte
				// rate, block align and bits per sample.
				br.ReadInt16();
				int channelNo = br.ReadInt16();
				this.mSampleRate = br.ReadInt32();
				br.ReadInt32();
				br.ReadInt16();
				br.ReadInt16();
				// Any channel count other than 1 is treated as stereo.
				if (1 == channelNo)
				{
					this.mChannels = Microsoft.Xna.Framework.Audio.AudioChannels.Mono;
				}
				else
				{
					this.mChannels = Microsoft.Xna.Framework.Audio.AudioChannels.Stereo;
				}
				// An 18-byte format chunk ends with a 16-bit extension length, and that many bytes
				// are skipped; a 16-byte one has no extension.
				if (headersize == 18)
				{
					int extralen = br.ReadInt16();
					br.ReadBytes(extralen);
				}
				int datamarker = br.ReadInt32();
				int chunkSize = br.ReadInt32();
				// Skips whole chunks by their declared size until the id matches the marker
				// constant, whose payload is taken as the samples; if the stream ends first,
				// ReadInt32 throws EndOfStreamException.
				while (datamarker != 0x61746164)
				{
					br.ReadBytes(chunkSize);
					datamarker = br.ReadInt32();
					chunkSize = br.ReadInt32();
				}
				// Clears the low bit so the sample buffer has even length, e.g. a 1001-byte chunk
				// yields 1000 bytes.
				chunkSize = chunkSize & ~0x1;
				byte[] data = br.ReadBytes(chunkSize);
				// ReadBytes can return fewer bytes than asked at end of stream, so the size comes
				// from the array actually read.
				this.mBufferSize = data.Length;
				return data;
			}
			
			/// <summary>
			/// Creates a fresh instance on each call, so the same sound can overlap itself. loops 0
			/// loops forever and any other value plays once; errors from creating or starting the
			/// instance are swallowed.
			/// </summary>
			public void  Play(int loops)
			{
				try
				{
					Microsoft.Xna.Framework.Audio.SoundEffectInstance clip = this.sndResource.CreateInstance();
					if (loops == 0)
					{
						clip.IsLooped = true;
					}
					
					this.clips.Add(clip);
					clip.Play();
				}
				catch (System.Exception ex)
				{
				}
			}
			
			/// <summary>
			/// Stops and disposes every tracked instance and empties clips; an exception part way
			/// skips the Clear, leaving all of them in the list.
			/// </summary>
			public void  Stop()
			{
				try
				{
					for (int i = 0; i < this.clips.Count; i++)
					{
						Microsoft.Xna.Framework.Audio.SoundEffectInstance clip = this.clips[i];
						clip.Stop();
						clip.Dispose();
					}
					this.clips.Clear();
				}
				catch (System.Exception ex)
				{
				}
			}
			
			/// <summary>
			/// Pauses only instances in the Playing state; stopped ones are left for Logic to
			/// remove.
			/// </summary>
			public void  Pause()
			{
				int i;
				for (i = 0; i < this.clips.Count; i++)
				{
					Microsoft.Xna.Framework.Audio.SoundEffectInstance clip = this.clips[i];
					if (Microsoft.Xna.Framework.Audio.SoundState.Playing == clip.State)
					{
						clip.Pause();
					}
				}
			}
			
			public void  Resume()
			{
				try
				{
					for (int i = 0; i < this.clips.Count; i++)
					{
						Microsoft.Xna.Framework.Audio.SoundEffectInstance clip = this.clips[i];
						if (Microsoft.Xna.Framework.Audio.SoundState.Paused == clip.State)
						{
							clip.Resume();
						}
					}
				}
				catch (System.Exception ex)
				{
				}
			}
			
			/// <summary>
			/// Disposes and removes instances that have stopped, such as finished one-shot plays.
			/// </summary>
			public void  Logic()
			{
				try
				{
					for (int i = 0; i < this.clips.Count; i++)
					{
						Microsoft.Xna.Framework.Audio.SoundEffectInstance clip = this.clips[i];
						if (Microsoft.Xna.Framework.Audio.SoundState.Stopped == clip.State)
						{
							clip.Dispose();
							this.clips.RemoveAt(i);
							// RemoveAt shifts later clips down, so stepping back makes the loop
							// check the clip that moved into this index.
							--i;
						}
					}
				}
				catch (System.Exception ex)
				{
				}
			}
			
			private System.IO.Stream stream;
			
			private int start;
			
			private int end;
			
			private int pos;
			
			private int mBufferSize;
			
			private int mSampleRate;
			
			private Microsoft.Xna.Framework.Audio.AudioChannels mChannels;
			
			private Microsoft.Xna.Framework.Audio.SoundEffect sndResource;
			
			/// <summary>
			/// Packed decoder state in the layout that decodeadpcm describes.
			/// </summary>
			private int adpcmstate;
			
			private static int[] adpcm_steptbl;
			
			private static int[] adpcm_indtbl;
			
			/// <summary>
			/// For each of the 89 step indexes, 16 entries, one per 4-bit code: the step index
			/// change in the top byte plus the signed sample delta.
			/// </summary>
			private static int[] adpcm_prec_deltas;
			
			/// <summary>
			/// Stops and disposes instances not yet disposed, then disposes the SoundEffect; errors
			/// are swallowed, so a null sndResource just ends in the catch.
			/// </summary>
			public void  Close()
			{
				try
				{
					for (int i = 0; i < this.clips.Count; i++)
					{
						Microsoft.Xna.Framework.Audio.SoundEffectInstance clip = this.clips[i];
						if (!clip.IsDisposed)
						{
							clip.Stop();
							clip.Dispose();
						}
					}
					this.clips.Clear();
					this.sndResource.Dispose();
				}
				catch (System.Exception ex)
				{
				}
			}
			/// <summary>
			/// Precomputes one entry per step index and code, so decoding needs one lookup and one
			/// addition per code.
			/// </summary>
			static Sound()
			{
				adpcm_steptbl = new int[]{7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45, 50, 55, 60, 66, 73, 80, 88, 97, 107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307, 337, 371, 408, 449, 494, 544, 598, 658, 724, 796, 876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066, 2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871, 5358, 5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635, 13899, 15289, 16818, 18500, 20350, 22385, 24623, 27086, 29794, 32767};
				adpcm_indtbl = new int[]{- 1, - 1, - 1, - 1, 2, 4, 6, 8, - 1, - 1, - 1, - 1, 2, 4, 6, 8};
				adpcm_prec_deltas = new int[1424];
				for (int i = 0; i < 89; ++i)
				{
					int step = adpcm_steptbl[i];
					for (int nybble = 0; nybble < 16; ++nybble)
					{
						// The delta is step/8, plus step/4, step/2 and step for code bits 0, 1 and
						// 2, and bit 3 negates it. Example: index 0 (step 7) with code 5 gives 0 +
						// 1 + 7 = 8, and the index moves by +4.
						int d = step >> 3;

						if ((nybble & 0x1) != 0)
							d += step >> 2;
						if ((nybble & 0x2) != 0)
							d += step >> 1;
						if ((nybble & 0x4) != 0)
							d += step;
						if ((nybble & 0x8) != 0)
							d = - d;
						int next_i = i + adpcm_indtbl[nybble];
						if (next_i < 0)
							next_i = 0;
						if (next_i > 88)
							next_i = 88;
						// Shifting the index change into the top byte lets one addition to the
						// packed state move both index and sample; a negative change subtracts
						// from the top byte in two's complement. Index 0 with code 5 stores (4 <<
						// 24) + 8.
						adpcm_prec_deltas[i * 16 + nybble] = ((next_i- i) << 24) + d;
					}
				}
			}
			private static int decodeadpcm(byte[] source, int si, byte[] dest, int di, int bytes, int state)
			{
				// Packs the decoder: bits 24 to 31 hold the step index (0 to 88), the low bits the
				// sign-extended sample, and adding 0x80000 keeps that field non-negative below bit
				// 20. So state >> 20 equals index * 16 and OR-ing a code picks its row: index 3
				// with sample -2 gives 0x0307FFFE, and >> 20 gives 48.
				state = (state & unchecked((int)0xff000000)) + 0x00080000 + (short) state;
				for (; bytes > 0; -- bytes)
				{
					// Low nibble, then high nibble
					{
						int nibbles = source[si++];
						// One addition applies the table entry, moving the step index in the top
						// byte and the sample in the low bits.
						state += adpcm_prec_deltas[(state >> 20) | (nibbles & 15)];
						// Writes the sample as little-endian 16-bit PCM, low byte first.
						dest[di++] = (byte) state;
						dest[di++] = (byte) (state >> 8);
						state += adpcm_prec_deltas[(state >> 20) | ((nibbles >> 4) & 15)];
						dest[di++] = (byte) state;
						dest[di++] = (byte) (state >> 8);
					}
				}
				// Clearing bits 16 to 23 removes the 0x80000 offset and any bits above the 16-bit
				// sample, leaving index and sample in the form the first line expects.
				return state & ~unchecked(0xff0000);
			}
		}
		
		public enum LeaderBoardState
		{
			UnInitialized, 
			PageReady, 
			PageRequested, 
			PageUpRequested, 
			PageDownRequested
		}
		
		public class LeaderboardInfo
		{
			/// <summary>
			/// Starts UnInitialized, with ReloadTime set to the current local time.
			/// </summary>
			public LeaderboardInfo()
			{
				this.ReloadTime = System.DateTime.Now;
				this.State = TalteVan.LeaderBoardState.UnInitialized;
			}
			
			public Microsoft.Xna.Framework.GamerServices.LeaderboardIdentity Identity;
			
			public Microsoft.Xna.Framework.GamerServices.LeaderboardReader Reader;
			
			public int NumScoresPerPage;
			
			public TalteVan.LeaderBoardState State;
			
			public System.DateTime ReloadTime;
		}
		
		public class GuiElement
		{
			public bool removed;
			public int handle;
			public int parentHandle;
			public int[] user;
			public int user_size;
			public int[] priv;
			public int priv_size;
			public TalteVan.CyrerioString caption;
			public int x;
			public int y;
			public int w;
			public int h;
			public int flags;
			public int privFlags;
			public int layer;
			public int state;
			public int stateTime;
			public int listenEvents;
			public int removalDelay;
			public int removalRequestTime;
			public int[] eventTimeList;
			public int[] childHandles;
			public int childHandles_size;
			public int[] scrollParams;
			public int elType;
		}
		
		public class GuiKeyBind
		{
			public int key;
			public int handle;
			public int action;
			public int bindTime;
		}
		
		public class GameDataObject
		{
			public int roundScore;
			public int score;
			public int dropping;
			public int messageBoxText;
			public int messageBoxPosX;
			public int messageBoxPosY;
			public int sessionNumber;
			public System.Int16 ballsInPool;
			public System.Int16 ballsShownInPool;
			public int ballPoolFrame;
			public System.Int16 intro321Time;
			public System.Int16 gameOverDelay;
			public System.Int16 demoOverDelay;
			public System.Int16 multi;
			public System.Int16 numPathsMadeInRound;
			public System.Int16 bonusBalls;
			public System.Int16 tilesToRemove;
			public System.Int16 noSolutionMessage;
			public System.Int16 highscoreBeatenMessage;
			public System.Int16 fullHouseMessage;
			public System.Int16 chainReactionMessage;
			public System.Int16 goodStartMessage;
			public System.Int16 storyStageMessage;
			public System.Int16 tutorialOverMessage;
			public System.Int16 rippleTimer;
			public int previousBestScore;
			public bool beatenPreviousScore;
			public bool triggerBannerParticles;
			public int scoreX;
			public int scoreY;
			public int multiX;
			public int multiY;
			public int dropDelay;
			public System.Int16 delayUntilHint;
			public int statPathsMade;
			public int statHighestMulti;
			public int statDialsDestroyed;
			public int statDroplitz;
			public int statClears;
			public int statPathsMadeInStage;
			public int timedModeTimer;
			public System.Int16 hintPressed;
			public sbyte storyDialStage;
			public sbyte storyStage;
			public sbyte turnDirection;
			public sbyte chainReactionsInARow;
			public sbyte triggerKeyDial;
			public bool inDemoMode;
			public bool skipDraw;
			public bool pathComplete;
			public bool fastForward;
			public bool droppingNewDials;
			public bool areDialsMoving;
			public bool flipTestRoot;
			public bool showEdgeDials;
			public bool okToTestChainReaction;
			public bool wantToSaveGame;
			public bool iskeyDialIntroDone;
			public bool testForImpossibleBoard;
			public bool haveCheatNeverEnd;
			public bool haveCheatPathHint;
			public bool haveCheatAutoPlay;
		}
		
		public class DialObject
		{
			public sbyte column;
			public sbyte row;
			public sbyte type;
			public sbyte pathCount;
			public int direction;
			public int bonusBallsDropped;
			public int bonusBallsPassed;
			public int timer;
			public int dropPauseDelay;
			public int dropVelocity;
			public int dropAmount;
			public int x;
			public int y;
			public int rotation;
			public bool used;
			public bool makePlink;
			public bool pathMade;
			public bool dropZone;
			public bool dropBall;
			public bool canRemove;
			public bool turningCCW;
			public bool isInPossiblePath;
			public bool highlightForTutorial;
			public bool isKeyDial;
			public bool locked;
		}
		
		public class BallObject
		{
			public int posX;
			public int posY;
			public int targetX;
			public int targetY;
			public int direction;
			public int targetDial;
			public int fromDial;
			public int droppedFrom;
			public int leapTimer;
			public int distTravelled;
			public int lastUpdateTime;
			public bool inUse;
			public bool isBonus;
			public bool fromDropper;
			public bool checkTransition;
			public bool isScared;
			public bool leaping;
		}
		
		public class ParticleObject
		{
			public int type;
			public int posX;
			public int posY;
			public int velX;
			public int velY;
			public int fpScale;
			public int velS;
			public int life;
			public int maxLife;
			public int spin;
			public int Alpha;
			public int Red;
			public int Green;
			public int Blue;
		}
		
		public class FloatyScoreObject
		{
			public int posX;
			public int posY;
			public int life;
			public int value;
		}
		
		public bool p_pow2_texture=true;
		
		/// <summary>
		/// One slot per image id; entries start null until assigned.
		/// </summary>
		public TalteVan.Image[] p_allImages=new TalteVan.Image[1172];
		
		public TalteVan.CyrerioString[] p_localelist=new TalteVan.CyrerioString[]{new TalteVan.CyrerioString("EN"), new TalteVan.CyrerioString("DE"), new TalteVan.CyrerioString("ES"), new TalteVan.CyrerioString("FR"), new TalteVan.CyrerioString("IT"), new TalteVan.CyrerioString("PL"), new TalteVan.CyrerioString("PT")};
		
		/// <summary>
		/// Texts by fixed id; game_forcedPaint reads entry 20.
		/// </summary>
		public TalteVan.CyrerioString[] p_allTexts=new TalteVan.CyrerioString[275];
		
		public int[] p_keyBuffer=new int[20];
		
		public bool[] p_keys=new bool[80];
		
		public bool[] p_keyTypeBuffer=new bool[20];
		
		public int[] p_timebuffer=new int[4];
		
		/// <summary>
		/// Sound effects by id; entries start null until assigned.
		/// </summary>
		private TalteVan.Sound[] p_soundEffects=new TalteVan.Sound[27];
		
		public int[] p_em_menuStack=new int[5];
		
		public int[] p_em_pointerStack=new int[5];
		
		public int[] p_em_currentMenuElements=new int[12];
		
		public short[] p_tb_stuff=new short[1800];
		
		public short[] p_tb_lines=new short[300];
		
		public short[] p_tb_images=new short[80];
	}
}
