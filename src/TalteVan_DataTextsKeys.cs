/*
 * Bridges a portable game core onto XNA on Windows Phone. It draws primitives through the shared
 * vertex array and basic effect, reads packed asset files through a buffered ByteInput, keeps
 * options in isolated storage, loads localized text groups and queues key events. The asset
 * readers all reuse the one p_data_istream field: each closes any previous stream, opens its own
 * and closes it when done, so they must not be interleaved. Key presses and releases are buffered
 * by keyPressed and keyReleased, and reach menu or game handlers only when p_runKeyEvents drains
 * the buffer. p_loadIndexTables must run before text groups, key mappings or intro-mode notify
 * handling can work.
 */
namespace TalteVan {

using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Input.Touch;

public partial class TalteVan
{
	/// <summary>
	/// Draws the triangle outline as a line strip of four vertices: vertex 3 repeats vertex 0, so
	/// the three segments close the shape. Each point goes through the current affine transform,
	/// and the foreground color is applied to all four vertices. The texture coordinate is pinned
	/// to (1,1) of xnagame.tex.
	/// </summary>
	public void gfx_drawTriangle(int x0, int y0, int x1, int y1, int x2, int y2)
	{
		   xnagame.vertices[3].Position.X = xnagame.vertices[0].Position.X = x0*TransformXx+y0*TransformXy+TransformX1;
		   xnagame.vertices[3].Position.Y = xnagame.vertices[0].Position.Y = x0*TransformYx+y0*TransformYy+TransformY1;
		   xnagame.vertices[1].Position.X = x1*TransformXx+y1*TransformXy+TransformX1;
		   xnagame.vertices[1].Position.Y = x1*TransformYx+y1*TransformYy+TransformY1;
		   xnagame.vertices[2].Position.X = x2*TransformXx+y2*TransformXy+TransformX1;
		   xnagame.vertices[2].Position.Y = x2*TransformYx+y2*TransformYy+TransformY1;
		   xnagame.graphics.GraphicsDevice.Textures[0] = xnagame.tex;
		   for(int i=0; i<4; ++i) { xnagame.vertices[i].Color = cFgColor; xnagame.vertices[i].TextureCoordinate = Vector2.One; }
		   xnagame.graphics.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.LineStrip, xnagame.vertices, 0, 3);
	}

	/// <summary>
	/// The image's texture must be a RenderTarget2D, as made by gfx_createMutableImage; any other
	/// texture makes the cast throw. The projection maps pixel coordinates across the image size
	/// with y growing downward, shifted by half a unit. The pass is applied again so that the new
	/// projection takes effect.
	/// </summary>
	public void gfx_setRenderTargetImage(int index)
	{
		xnagame.graphics.GraphicsDevice.SetRenderTarget((RenderTarget2D)p_allImages[index].tex);
		xnagame.basicEffect.Projection = Matrix.CreateOrthographicOffCenter(0.5f, p_allImages[index].tex.Width+0.5f,
                                                                   p_allImages[index].tex.Height+0.5f, 0.5f, 0, 1);        
		xnagame.basicEffect.CurrentTechnique.Passes[0].Apply();
	}
	/// <summary>
	/// Returns drawing to the back buffer and builds the same y-down projection for the preferred
	/// back buffer size; index is not used.
	/// </summary>
	public void gfx_setRenderTarget_DISPLAY(int index)
	{
		xnagame.graphics.GraphicsDevice.SetRenderTarget(null);
		int w = xnagame.graphics.PreferredBackBufferWidth;
		int h = xnagame.graphics.PreferredBackBufferHeight;
		xnagame.basicEffect.Projection = Matrix.CreateOrthographicOffCenter(0.5f, w+0.5f,
                                                                   h+0.5f, 0.5f, 0, 1);     
	}

	/// <summary>
	/// Creates an offscreen image that can later be a render target. t1..t2 spans the full texture,
	/// so texture coordinates in gfx_triangleStrip cover the whole image.
	/// </summary>
	public void gfx_createMutableImage(int index, int w, int h)
	{
		p_allImages[index] = new Image();
		p_allImages[index].tex = new RenderTarget2D(xnagame.graphics.GraphicsDevice, w, h);
		p_allImages[index].tex.Name = "Mutable";
		p_allImages[index].width = w;
		p_allImages[index].height = h;
		p_allImages[index].t1 = Vector2.Zero;
		p_allImages[index].t2 = Vector2.One;
	}
	/// <summary>
	/// Disposes the GPU texture and empties the slot; the slot must hold an image or this throws.
	/// </summary>
	public void gfx_freeMutableImage(int index)
	{
		p_allImages[index].tex.Dispose();
		p_allImages[index].tex = null;
		p_allImages[index] = null;
	}

	/// <summary>
	/// Draws a triangle strip from interleaved x,y pairs, and a trailing odd coordinate is dropped.
	/// Positions go through the current transform. Colors depend on p_blendmode and on whether
	/// texcoords are given. The texture is either the image slot chosen by getTransImageNum or
	/// xnagame.tex.
	/// </summary>
	public void gfx_triangleStrip(int[] coords, int[] colors, int imageindex, int[] texcoords)
	{
		int len = coords.Length >> 1;
		var xnaCoords = new VertexPositionColorTexture[len];
		int ii=0;
		for(int i = 0; i<len; i++)
		{
			int x = coords[ii++];
			int y = coords[ii++];
			xnaCoords[i].Position = new Vector3(x*TransformXx+y*TransformXy+TransformX1, x*TransformYx+y*TransformYy+TransformY1, 0);
		}
		if(colors != null)
		{
			for(int i=0; i<len; i++)
			{
				Color c = new Color();
				UInt32 packed = 0;
				UInt32 src = (UInt32)colors[i];
				// if transforming tex and coloring -- color modulates tex
				if(texcoords != null)
				{
					// With a texture, mode 18 premultiplies the vertex color and 17 passes it
					// unchanged. Any other mode uses opaque white, so the texture shows
					// unmodulated.
					switch(p_blendmode)
					{
						case 18:
                            // colors are unpremult, but xna premults colors, so we must premult here
							UInt32 alpha = (src>>24 & 0xFF)+1;
							packed = ((src & 0xFF00FF ) * alpha >> 8 & 0xFF00FF) | ((src >> 8 & 0xFF | 0xFF0000 ) * alpha & 0xFF00FF00);
						break;
						case 17:
							packed = src;
						break;
						default:
							packed = unchecked((uint)~0);
						break;
					}
				} else
				switch(p_blendmode)
				{
					// Mode 0 forces full opacity. Modes not listed in this switch leave packed at
					// 0, a fully transparent black.
					case 0:
						packed = src | 0xFF000000;
					break;
					case 2:
						// alpha+1 (1..256) scales red and blue together in one multiply. A second
						// multiply scales green, with 255 parked in the alpha byte, and the high
						// byte of each product is kept. For 0x80FF0000, alpha becomes 129, red
						// 0xFF becomes 0x80 and the alpha byte stays 0x80, giving 0x80800000.
						UInt32 alpha = (src>>24 & 0xFF)+1;
						packed = ((src & 0xFF00FF ) * alpha >> 8 & 0xFF00FF) | ((src >> 8 & 0xFF | 0xFF0000 ) * alpha & 0xFF00FF00);
					break;
					case 1:
						packed = src;
					break;
					case 18:
						alpha = (src>>24 & 0xFF)+1;
						packed = ((src & 0xFF00FF ) * alpha >> 8 & 0xFF00FF) | ((src >> 8 & 0xFF | 0xFF0000 ) * alpha & 0xFF00FF00);
					break;
					case 17:
						packed = src;
					break;
					case 3:
						// Sets alpha to 0xFF and inverts each RGB channel, since subtracting the
						// low 24 bits from all-ones is their bitwise complement.
						packed = unchecked((uint)~0) - (src & 0xFFFFFF);
					break;
				}			
				
				c.PackedValue = packed;
				// swap red and blue channels
				c.PackedValue ^= (((c.PackedValue       & 0xFF) ^ (c.PackedValue >> 16 & 0xFF)) << 16) ^ (((c.PackedValue       & 0xFF) ^ (c.PackedValue >> 16 & 0xFF)));
				xnaCoords[i].Color = c;
			}
		}
		else 
		{
			for(int i=0; i<len; i++)
			{
				// Without per-vertex colors, blend modes with bit 16 set use the current
				// foreground color and the rest use white.
				xnaCoords[i].Color = ((p_blendmode & 16)!=0)? cFgColor : Color.White;
			}
		}
		if(imageindex >= 0)
		{
		
			int slot = getTransImageNum(imageindex);
			Image image = p_allImages[slot];
			xnagame.graphics.GraphicsDevice.Textures[0] = image.tex;
			// Without texture coordinates, every vertex samples texture coordinate (0,0).
			if(texcoords == null) 
			{
				for(int k=0; k<len; k++)
					xnaCoords[k].TextureCoordinate = Vector2.Zero;
			} 
			else 
			{
				float x = image.t1.X;
				float y = image.t1.Y;
				float xsiz = (image.t2.X-x);
				float ysiz = (image.t2.Y-y);
				int ip = 0;
				for(int k=0; k<len; k++)
				{
					int u = texcoords[ip++];
					int v = texcoords[ip++];
					// Multiplying by 1.5258789e-5 (1/65536) maps u and v from 0..65536 across the
					// image's t1..t2 sub-rectangle, so u = 32768 lands halfway between t1.X and
					// t2.X.
					xnaCoords[k].TextureCoordinate = new Vector2(x+u*1.5258789e-5f*xsiz, y+v*1.5258789e-5f*ysiz);
				}
			}
		}
		else
		{
			// Untextured strips still bind xnagame.tex and sample its (0,0).
			xnagame.graphics.GraphicsDevice.Textures[0] = xnagame.tex;
			for(int k=0; k<len; k++)
				xnaCoords[k].TextureCoordinate =  Vector2.Zero;
		}
		// A strip of len vertices holds len-2 triangles, none for two vertices or fewer.
		if(len > 2)
			xnagame.graphics.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, xnaCoords, 0, (len-2));
	}

	// configuration
	public void p_loadOptions()
	{
		// Options are a 17-byte record stored under "ropt". A missing record, or one of another
		// length, is replaced by defaults and game_resetOptions is called. The language byte at
		// index 3 is overwritten by p_setPhoneLanguage on every load, defaults or not.
		p_options = cyrerio_loadData("ropt");
		if(p_options == null || p_options.Length != 17)
		{
			if(p_options != null)
			{
				p_options = null;
			}
			p_options = new sbyte[17];
			for(int i=0; i<17; i++)
			{
				p_options[i] = 0;
			}
			p_options[0] = 1;
			debug_text("soundoption index: ");
			p_options[1] = 1;
			debug_text("vibraoption index: " + 1);
			p_options[3] = -1;
			game_resetOptions();
			debug_text("options size: " + 17);
		}
		p_setPhoneLanguage();
	}
	public void cyrerio_saveOptions()
	{
		// Writes p_options under the same key that p_loadOptions reads.
		cyrerio_saveData("ropt",p_options);
	}
	public void p_freeIndexTables()
	{
		p_indexTable1 = null;
		p_indexTable2 = null;
		p_indexTable3 = null;
	}
	public void p_loadIndexTables()
	{
		// p_bi_free always returns null, so this closes any open stream and then opens a fresh
		// one. The three tables are read back to back from the start of file "i".
		this.p_data_istream = null == p_bi_free(this.p_data_istream) ? data_createFileInput("i", 0) : null;
		this.p_indexTable1 = new sbyte[3902];
		bi_getBytes(this.p_data_istream, this.p_indexTable1, 0, 3902);
		this.p_indexTable2 = new short[4303];
		// Each read advances pos first. If that overruns the buffer, p_bi_fillbuf_rev steps back,
		// refills and advances again, and a read that still cannot be satisfied yields -1. Values
		// are big-endian.
		for(int i = 0; i < 4303; ++i) this.p_indexTable2[i] = (short)((this.p_data_istream.pos += 2) <= this.p_data_istream.limit || p_bi_fillbuf_rev(this.p_data_istream, 2) ? (short)(this.p_data_istream.buf[this.p_data_istream.pos + -2] << 8 | this.p_data_istream.buf[this.p_data_istream.pos + -1] & 255) : -1);
		this.p_indexTable3 = new int[109];
		for(int i=0; i < 109; ++i) this.p_indexTable3[i] = (this.p_data_istream.pos += 4) <= this.p_data_istream.limit || p_bi_fillbuf_rev(this.p_data_istream, 4) ? this.p_data_istream.buf[this.p_data_istream.pos + -4] << 24 | (this.p_data_istream.buf[this.p_data_istream.pos + -3] & 255) << 16 | (this.p_data_istream.buf[this.p_data_istream.pos + -2] & 255) << 8 | this.p_data_istream.buf[this.p_data_istream.pos + -1] & 255 : -1;
		// Leaves p_data_istream null for the next reader.
		this.p_data_istream = p_bi_free(this.p_data_istream);
	}

	/// <summary>
	/// Only records the new size and flags a full repaint; p_realPaint uses the size to choose
	/// portrait or landscape handling.
	/// </summary>
	public void sizeChanged(int w, int h)
	{
		dynamic_X_RES = w;
		dynamic_Y_RES = h;
		repaintAll = true;
	}

	/// <summary>
	/// Paints only when width is less than height. Otherwise the screen is cleared to black with a
	/// message, and the first such frame pauses sound and, during play, requests the ingame menu.
	/// Returning to portrait clears that flag and calls showNotify once.
	/// </summary>
	public void p_realPaint()
	{
		EffectStackPointer = 0;
		egfx_reset();
		if(repaintAll)
		{
			gfx_setClip(0, 0, dynamic_X_RES, dynamic_Y_RES);
		}
		if(dynamic_X_RES < dynamic_Y_RES)
		{
			if(p_inDisabledOrientation)
			{
				p_inDisabledOrientation = false;
				showNotify();
			}
			if(p_forcedPaint)
			{
				if(p_lb_fillScreen)
				{
					CyrerioString loadingString = p_allTexts[20];
					// Appends one to three dots, cycling with each forced paint.
					for(int i=0; i<1+(p_loadingBoxCounter % 3); i++) loadingString += (CyrerioString)".";
					p_loadingBoxCounter++;
					int strwidth = gfx_stringWidth(0, p_allTexts[20]+(CyrerioString)"...");
					// Pads the box by a quarter of the text width, so 200 becomes 250. The width
					// is measured with three dots, so the box keeps its size as the dots cycle.
					strwidth += strwidth >> 2;
					int strheight = gfx_getFontHeight(0);
					int boxTop = 400 - (strheight >> 1) - strheight;
					gfx_setColor(0);
					// A black rectangle one pixel left of and two pixels below the grey box serves
					// as its shadow, and is drawn first so that the box covers it.
					gfx_fillRect(240 - (strwidth >> 1)-1, boxTop+2, strwidth, strheight*2);
					gfx_setColor(0x777777);
					gfx_fillRect(240 - (strwidth >> 1), boxTop, strwidth, strheight*2);
					gfx_setColor(0xffffff);
					gfx_drawRect(240 - (strwidth >> 1), boxTop, strwidth, strheight*2);
					gfx_drawString(0, loadingString,  240 - (gfx_stringWidth(0, p_allTexts[20]+(CyrerioString)"...") >> 1), 400, 36);
					// The box is drawn for one forced paint only. Later forced paints go to
					// game_forcedPaint until cyrerio_drawLoadingBox sets the flag again.
					p_lb_fillScreen = false;
				}
				else
					game_forcedPaint();
				return;
			}
			if(!p_gameDisplay)
			{
				menu_paint();
			}
			else
			{
				game_paint();
			}
		}
		else
		{
			gfx_setColor(0);
			gfx_setClip(0,0,dynamic_X_RES, dynamic_Y_RES);
			gfx_fillRect(0,0,dynamic_X_RES, dynamic_Y_RES);
			gfx_setColor(0xffffff);
			if(!p_em_selectLanguageActive)
				gfx_drawString(0, p_allTexts[2], dynamic_X_RES/2, dynamic_Y_RES/2, 33);
			else
				gfx_drawString(0, "Orientation not supported", dynamic_X_RES/2, dynamic_Y_RES/2, 33);
			if(!p_inDisabledOrientation)
			{
				p_inDisabledOrientation = true;
				if(p_gameDisplay)
				{
					cyrerio_requestIngameMenu();
				}
				sfx_pauseAll();
			}
		}
	}

	public void cyrerio_loading(int callerId, int objectId)
	{		
		mrp_doTime();
		// Runs loading updates at most once every 50 ms. A negative elapsed time, as when the
		// clock steps back, is not throttled. Nothing happens until the main text is loaded.
		long t = p_xna_getCurrentMS() - p_lastloadtime;
		if(t >= 0 && t < 50)
			return;
		if(!mainTextLoaded)
			return;

		cyrerio_setSoftkeyText1(" ");
		cyrerio_setSoftkeyText2(" ");
		if(p_mainGroupsLoaded)
		{
			game_loadingCallback(callerId, objectId);
		}
		repaintAll = true;
		// Time is taken after the callback, so the 50 ms gap counts from the end of this update.
		p_lastloadtime = p_xna_getCurrentMS();
	}

	public void cyrerio_drawLoadingBox()
	{
		// Makes the next forced paint draw the loading box in place of game_forcedPaint.
		p_lb_fillScreen = true;

		cyrerio_forcePaintNow();
	}

	public void hideNotify()
	{
		// Pauses all sound and forces a full repaint on return. During gameplay, outside
		// initialization and text input, it asks for the ingame menu. In intro mode, a key code
		// taken from the index table is passed to mrp_keyPressed.
		game_hideNotify();		
		if(p_em_introMode && !p_em_confirming && !p_initializingState)
		{
			mrp_keyPressed(p_indexTable2[18]-10);
		}
		repaintAll = true;
		sfx_pauseAll();

		if(p_gameDisplay && !p_initializingState && !p_inputtingText)
		{
			cyrerio_requestIngameMenu();
		}
		
	}

	public void showNotify()
	{
		// Resumes sound, clears all held and queued keys so none stay stuck from before the pause,
		// and forces both repaints. game_showNotify is skipped while initializing.
		sfx_unpauseAll();
		if(!p_initializingState)
		{
			game_showNotify();
		}
		cyrerio_resetKeys();
		repaintAll = true;
		repaintScreen = true;
		sfx_unpauseAll();
		if(p_em_introMode && !p_em_confirming && !p_initializingState)
		{
			mrp_keyPressed(p_indexTable2[18]-10);
		}
	}

	public bool cyrerio_isPointerOnSoftkey1()
	{
		// Softkey 1 is hit when the last touch was released within the bottom band, one font-3
		// height tall, and right of x = 240 plus two font heights.
		if(p_touchdata[p_mt_last].upy > 799-gfx_getFontHeight(3) && p_touchdata[p_mt_last].upx > 240+(gfx_getFontHeight(3)<<1)) 
			return true;
		return false;
	}
	public bool cyrerio_isPointerOnSoftkey2()
	{
		// Mirrors softkey 1 on the left side: the same bottom band, with x below 240 minus two
		// font heights.
		if(p_touchdata[p_mt_last].upy > 799-gfx_getFontHeight(3) && p_touchdata[p_mt_last].upx < 240-(gfx_getFontHeight(3)<<1)) 
			return true;
		return false;
	}

	public bool p_bi_fillbuf_fwd(ByteInput bi, int bytes)
	{
		// Asks the input to refill, and reports whether bytes more bytes are now available from
		// pos.
		bi.fillbuf(bytes);
		return bi.pos + bytes <= bi.limit;
	}
	public bool p_bi_fillbuf_rev(ByteInput bi, int bytes)
	{
		// Serves reads that already advanced pos: it steps pos back, refills, and restores the
		// advance only on success; on failure pos is left stepped back.
		bi.pos -= bytes;
		bi.fillbuf(bytes);
		if(bi.pos + bytes <= bi.limit)
		{
			bi.pos += bytes;
			return true;
		}
		return false;
	}
	public CyrerioString bi_getString(ByteInput bi)
	{
		CyrerioString result = "";
		// The first two bytes give the encoded byte length, big-endian. Null is returned when they
		// are missing, or when the whole encoded string cannot be buffered, so decoding never
		// needs a refill.
		int remaining = bi.pos + 2 <= bi.limit || p_bi_fillbuf_fwd(bi, 2) ? (bi.buf[bi.pos] & 255) << 8 | bi.buf[bi.pos + 1] & 255 : -1;
		if(remaining < 0 || (bi.pos + (remaining + 2) > bi.limit && !p_bi_fillbuf_fwd(bi, remaining + 2)))
		{
			return null;
		}
		bi.pos += 2;
		while(remaining > 0)
		{
			int ch = bi.buf[bi.pos++] & 255;
			remaining--;
			// The lead byte's high bits give the count of continuation bytes (0 to 3), and the
			// mask 127 >> extra clears the marker bits. For 0xC3 0xA9, extra is 1, ch becomes 3,
			// and 3 << 6 | 0x29 gives 0xE9.
			int extra = (ch & 128) != 0 ? ((ch & 32) != 0 ? ((ch & 16) != 0 ? 3 : 2) : 1) : 0;
			ch &= 127 >> extra;
			while(extra-- > 0)
			{
				int next = bi.buf[bi.pos++] & 255;
				remaining--;
				ch = ch << 6 | next & 63;
			}
			result += (CyrerioString)(char)ch;
		}
		return result;
	}
	public int bi_getBytes(ByteInput bi, sbyte[] arr, int start, int len)
	{
		// Copies in chunks of at most 4096 bytes, the buffer size that data_createFileInput
		// allocates, refilling when the buffer lacks a chunk. It stops when no bytes remain and
		// returns how many were copied, which is less than len at end of file.
		int total = 0;
		while(len > 0)
		{
			int chunk = 4096 < len ? 4096 : len;
			if(bi.pos + chunk > bi.limit)
			{
				p_bi_fillbuf_fwd(bi, chunk);
			}
			// Takes whatever the buffer holds after the refill, capped at len.
			chunk = bi.limit - bi.pos;
			if(chunk > len)
			{
				chunk = len;
			}
			if(chunk <= 0)
			{
				break;
			}
			Array.Copy(bi.buf, bi.pos, arr, start + total, chunk);
			bi.pos += chunk;
			total += chunk;
			len -= chunk;
		}
		return total;
	}
	public ByteInput p_bi_free(ByteInput bi)
	{
		// Closes a non-null input and always returns null, so callers write p = p_bi_free(p).
		if(bi != null)
		{
			bi.close();
		}
		return null;
	}
	public void p_data_init()
	{
		p_data_istream = null;
	}
	public void p_data_free()
	{
		p_data_istream = p_bi_free(p_data_istream);
	}
	public ByteInput data_createFileInput(CyrerioString filename, int skip)
	{
		try
		{
			// Opens an asset from the title container at byte offset skip. The buffer starts
			// empty, with pos and limit 0, so the first read triggers a fill. A missing file
			// yields null.
			Stream stream = TitleContainer.OpenStream(filename.toString());
			stream.Seek(skip, SeekOrigin.Begin);
			DataByteInput input = new DataByteInput();
			input.stream = stream;
			input.buf = new sbyte[4096];
			input.limit = 0;
			input.pos = 0;
			return input;
		}
		catch(FileNotFoundException)
		{
			return null;
		}
	}
	public bool cyrerio_saveData(CyrerioString rmsId, sbyte[] data)
	{
		IsolatedStorageFileStream stream = null;
		try
		{
			// Writes a 4-byte length from BitConverter, in the machine's byte order, followed by
			// the raw bytes; cyrerio_loadData reads the same layout back. A storage error returns
			// false.
			stream = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(rmsId.toString(), FileMode.OpenOrCreate);
		}
		catch(IsolatedStorageException)
		{
			return false;
		}
		if(stream != null)
		{
			byte[] header = BitConverter.GetBytes(data.Length);
			stream.Write(header, 0, 4);
			byte[] bytes = new byte[data.Length];
			Buffer.BlockCopy(data, 0, bytes, 0, data.Length);
			stream.Write(bytes, 0, data.Length);
			stream.Close();
			return true;
		}
		return false;
	}
	public sbyte[] cyrerio_loadData(CyrerioString rmsId)
	{
		IsolatedStorageFileStream stream = null;
		try
		{
			// Reads the length header written by cyrerio_saveData and then that many bytes. A
			// missing file or a storage error returns null.
			if(!IsolatedStorageFile.GetUserStoreForApplication().FileExists(rmsId.toString()))
			{
				return null;
			}
			stream = IsolatedStorageFile.GetUserStoreForApplication().OpenFile(rmsId.toString(), FileMode.Open);
		}
		catch(IsolatedStorageException)
		{
			return null;
		}
		if(stream != null)
		{
			byte[] bytes = new byte[4];
			stream.Read(bytes, 0, 4);
			int length = BitConverter.ToInt32(bytes, 0);
			bytes = new byte[length];
			stream.Read(bytes, 0, length);
			stream.Close();
			sbyte[] result = new sbyte[bytes.Length];
			Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
			return result;
		}
		return null;
	}
	public void cyrerio_eraseData(CyrerioString rmsId)
	{
		IsolatedStorageFile.GetUserStoreForApplication().DeleteFile(rmsId.toString());
	}
	public void p_resetRecordStore()
	{
		// Removes the application's whole isolated store, with every saved record.
		IsolatedStorageFile.GetUserStoreForApplication().Remove();
	}
	public void data_readFile(CyrerioString filename, int start, int len, sbyte[] dest)
	{
		// start is both the offset skipped in the file and the offset written to in dest, so dest
		// must hold start + len bytes.
		p_data_istream = null == p_bi_free(p_data_istream) ? data_createFileInput(filename, start) : null;
		bi_getBytes(p_data_istream, dest, start, len);
		p_data_istream = p_bi_free(p_data_istream);
	}
	public sbyte[] p_getFile_byte(int group, int filepos, int filesize, sbyte[] bytetable)
	{
		if(bytetable == null)
		{
			bytetable = new sbyte[filesize];
		}
		// Reads filesize bytes starting at filepos of file "b" plus the group number, allocating
		// the table when none is passed in.
		p_data_istream = null == p_bi_free(p_data_istream) ? data_createFileInput("b" + group, filepos) : null;
		bi_getBytes(p_data_istream, bytetable, 0, filesize);
		p_data_istream = p_bi_free(p_data_istream);
		return bytetable;
	}
	public int[] p_getFile_int(int group, int filepos, int filesize, int[] inttable)
	{
		if(inttable == null)
		{
			// filesize counts bytes, four per int, and any remainder is ignored. A value that
			// cannot be read in full becomes -1.
			inttable = new int[filesize >> 2];
		}
		p_data_istream = null == p_bi_free(p_data_istream) ? data_createFileInput("b" + group, filepos) : null;
		for(int i = 0; i < filesize >> 2; ++i)
		{
			inttable[i] = (p_data_istream.pos += 4) <= p_data_istream.limit || p_bi_fillbuf_rev(p_data_istream, 4) ? p_data_istream.buf[p_data_istream.pos - 4] << 24 | (p_data_istream.buf[p_data_istream.pos - 3] & 255) << 16 | (p_data_istream.buf[p_data_istream.pos - 2] & 255) << 8 | p_data_istream.buf[p_data_istream.pos - 1] & 255 : -1;
		}
		p_data_istream = p_bi_free(p_data_istream);
		return inttable;
	}
	public short[] p_getFile_short(int group, int filepos, int filesize, short[] shorttable)
	{
		if(shorttable == null)
		{
			// Two bytes per short, big-endian, with the same -1 fallback as p_getFile_int.
			shorttable = new short[filesize >> 1];
		}
		p_data_istream = null == p_bi_free(p_data_istream) ? data_createFileInput("b" + group, filepos) : null;
		for(int i = 0; i < filesize >> 1; ++i)
		{
			shorttable[i] = (short)((p_data_istream.pos += 2) <= p_data_istream.limit || p_bi_fillbuf_rev(p_data_istream, 2) ? (short)(p_data_istream.buf[p_data_istream.pos - 2] << 8 | p_data_istream.buf[p_data_istream.pos - 1] & 255) : -1);
		}
		p_data_istream = p_bi_free(p_data_istream);
		return shorttable;
	}

	public void be_newArray()
	{
		if(p_binaryWriter != null) 
		{
			be_close();
		}
		// Starts a fresh in-memory writer, closing any previous one so only one array is built at
		// a time.
		p_binaryWriter = new BinaryWriter(new MemoryStream(1024), System.Text.Encoding.UTF8);
	}

	public void be_writeInt(int value)
	{
		// Writes the most significant byte first; each cast to byte keeps the low eight bits of
		// the shift.
		this.p_binaryWriter.Write((byte)(value >> 24));
		this.p_binaryWriter.Write((byte)(value >> 16));
		this.p_binaryWriter.Write((byte)(value >> 8));
		this.p_binaryWriter.Write((byte)(value));
	}
	public void be_writeShort(int value)
	{
		this.p_binaryWriter.Write((byte)((value >> 8) & 0xFF));
		this.p_binaryWriter.Write((byte)(value & 0xFF));
	}
	public void be_writeByte(int value)
	{
		this.p_binaryWriter.Write((byte)value);
	}
	public void be_writeBoolean(bool value)
	{
		this.p_binaryWriter.Write((byte)(value ? 1 : 0));
	}
	public void be_writeString(CyrerioString str)
	{
		// Writes a 16-bit byte count, then a modified UTF-8 encoding that bi_getString decodes.
		// Chars 1..127 take one byte, 0 and values up to 2047 take two, and higher values take
		// three, so 'é' (0xE9) becomes 0xC3 0xA9.
		int len = str.length();
		int len_u8 = 0;
		for (int i = 0; i < len; ++i)
		{
			char c = str.charAt(i);
			if (1 <= c && c <= 127)
			{
				++len_u8;
			}
			else
			{
				if ((2047) < c)
				{
					len_u8 = len_u8 + 3;
				}
				else
				{
					len_u8 = len_u8 + 2;
				}
			}
		}
		be_writeShort((short)len_u8);
		for (int i = 0; i < len; ++i)
		{
			char c;
			c = str.charAt(i);
			if (1 <= c && c <= 127)
			{
				p_binaryWriter.Write((byte)c);
				continue;
			}
			if ((2047) < c)
			{
				p_binaryWriter.Write((byte)(224 | ((c >> 12) & 0xf)));
				p_binaryWriter.Write((byte)(128 | ((c >> 6) & 0x3f)));
				p_binaryWriter.Write((byte)(128 | (c & 0x3f)));
				continue;
			}
			// Two-byte form, also used for char 0, so no zero byte appears: 0 becomes 0xC0 0x80.
			p_binaryWriter.Write((byte)(192 | ((c >> 6) & 0x1f)));
			p_binaryWriter.Write((byte)(128 | (c & 0x3f)));
		}
	}

	public sbyte[] be_getByteArray()
	{
		// Closing still leaves the MemoryStream readable by ToArray. The writer field stays set
		// until be_newArray or be_close.
		this.p_binaryWriter.Close();
		byte[] bytes = ((MemoryStream)this.p_binaryWriter.BaseStream).ToArray();
		sbyte[] result = new sbyte[bytes.Length];
		Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
		return result;
	}
	public void be_close()
	{
		p_binaryWriter.Close();
		p_binaryWriter.Dispose();
		p_binaryWriter = null;
	}
	public ByteInput byte_array_createInput(sbyte[] a)
	{
		// Wraps an array as an input that is already full: limit is the array length, so reads
		// never need a refill.
		ByteInput bi = new ByteInput();
		bi.buf = a;
		bi.pos = 0;
		bi.flags = 0;
		bi.limit = a.Length;
		return bi;
	}
	public void p_changeLanguage(sbyte languageIndex)
	{
		// Reloads every text group whose first entry is loaded. Clearing that entry first gets
		// past the already-loaded check in txt_loadGroup, and the reload overwrites the group's
		// other entries.
		p_options[3] = languageIndex;
		for(int i=0; i<4; ++i)
		{
			if(p_allTexts[p_indexTable2[1351+i]] != null)
			{
				p_allTexts[p_indexTable2[1351+i]] = null;
				txt_loadGroup(i);
			}
		}
	}
	public void p_setPhoneLanguage()
	{
		CyrerioString phonelang = new CyrerioString(CultureInfo.CurrentUICulture.ToString());
		debug_text((CyrerioString)"phone locale: [" + phonelang + (CyrerioString)"]");
		// Picks the first of the seven locale prefixes that starts the uppercased UI culture name,
		// and falls back to index 0.
		for(sbyte i=0; i<7; ++i)
			if(phonelang.toUpperCase().startsWith(p_localelist[i]))
			{
				p_options[3] = i;
				return;
			}
		p_options[3] = 0;
	}

	public void txt_unloadGroup(int groupIndex)
	{
		debug_text("unload text group: " + groupIndex);
		// Group g owns texts from p_indexTable2[1351 + g] up to, but not including,
		// p_indexTable2[1352 + g].
		for(int i = this.p_indexTable2[1351 + groupIndex]; i < this.p_indexTable2[1351 + (groupIndex + 1)]; ++i)
			this.p_allTexts[i] = null;
	}

	public void txt_loadGroup(int groupIndex)
	{
		debug_text("load text group: " + groupIndex);
		// A non-null first entry marks the whole group as loaded.
		if(this.p_allTexts[this.p_indexTable2[1351 + groupIndex]] != null)
		{
			debug_text("textgroup already loaded " + groupIndex + ". not p_loading");
			return;
		}
		try
		{
			// p_indexTable3 holds four group offsets per language in file "l", so group 2 in
			// language 1 reads from entry 6. Strings are read in order, one per text slot, and any
			// exception ends loading silently, keeping the texts read so far.
			this.p_data_istream = null == p_bi_free(this.p_data_istream) ? data_createFileInput("l", this.p_indexTable3[groupIndex + this.p_options[3] * 4]) : null;
			for(int i = this.p_indexTable2[1351 + groupIndex]; i < this.p_indexTable2[1351 + (groupIndex + 1)]; ++i)
			{
				this.p_allTexts[i] = bi_getString(this.p_data_istream);
				debug_text((CyrerioString)("text[" + i + "] loaded: ") + this.p_allTexts[i]);
			}
			this.p_data_istream = p_bi_free(this.p_data_istream);
		}
		catch(Exception)
		{

		}
	}

	public CyrerioString txt_stringParam(CyrerioString s, CyrerioString p1, int n)
	{
		// Replaces only the first %n with p1. s is returned unchanged when it lacks the
		// placeholder.
		CyrerioString placeholder = "%" + n;
		int index = s.indexOf(placeholder);
		if(index == -1)
		{
			return s;
		}
		return s.substring(0, index) + p1 + s.substring(index + placeholder.length(), s.length());
	}
	public CyrerioString txt_stringParam(CyrerioString s, CyrerioString[] strings)
	{
		for(int i=0; i<strings.Length; i++)
		{
			// Fills %1, %2 and so on in order: "%1 of %2" with {"3", "5"} gives "3 of 5".
			s = txt_stringParam(s, strings[i], i+1);
		}
		return s;
	}

	// Keypressing events
	public void cyrerio_resetKeys()
	{
		debug_text("cyrerio_resetKeys()");
		// Drops queued events and clears all 80 held-key flags.
		p_keyCounter = 0;
		for(int i=0; i<80; i++)
		{
			p_keys[i] = false;
		}
	}

	public void keyPressed(int keyCode)
	{
		if(p_inDisabledOrientation)
		{
			return;
		}
		// Accepts codes -10 to 69, which map to slots 0 to 79 after the +10 offset. Other codes
		// are ignored, and so is every key while the orientation is unsupported.
		if(keyCode+10 >= 80 || keyCode < -10) 
		{
			return;
		}
		p_newKeyEvent = true;
		// At most 19 events are queued. When the queue is full, it is cleared along with held
		// keys, and everything pending is lost.
		if(p_keyCounter >= 19)
		{
			cyrerio_resetKeys();
		}
		keyCode+=10; // offsets all the keys into the array to account for negative key values possible
		p_keyBuffer[p_keyCounter] = keyCode;
		p_keyTypeBuffer[p_keyCounter] = true; // true == pressed, false == released
		p_keyCounter++;
	}
	public void keyReleased(int keyCode)
	{
		if(p_inDisabledOrientation)
		{
			return;
		}
		// Same range and queue rules as keyPressed, but the event is queued as a release.
		if(keyCode+10 >= 80 || keyCode < -10) 
		{
			return;
		}
		p_newKeyEvent = true;

		if(p_keyCounter >= 19)
		{
			cyrerio_resetKeys();
		}
		keyCode+=10; // offsets all the keys into the array to account for negative key values possible
		p_keyBuffer[p_keyCounter] = keyCode;
		p_keyTypeBuffer[p_keyCounter] = false; // true == pressed, false == released
		p_keyCounter++;
	}

	public void p_runKeyEvents()
	{
		// Replays queued events in arrival order. A press sets the held flag, then goes to the
		// text box when its input flags are set, then to p_eg_keyPressed. It reaches menu or game
		// only if neither consumed it.
		for(int i = 0; i < p_keyCounter; i++)
		{
			int key = p_keyBuffer[i];
			if(p_keyTypeBuffer[i])
			{
				p_keys[key] = true;
				if(p_tb_inputHandleFlags == 0 || (p_tb_inputHandleFlags != 0 && !p_tb_keyPressed(key)))
				{ 
					if(!p_eg_keyPressed(key))
					{
						if(!p_gameDisplay)
						{
							menu_keyPressed(key);
						}
						else
						{
							game_keyPressed(key);
						}
					}
				}
			}
			else
			{
				// A release is passed on only while the key is held, so repeated releases are
				// dropped. Releases skip the text box.
				if(p_keys[key])
				{
					p_keys[key] = false;
					if(!p_eg_keyReleased(key))
					{					
						if(!p_gameDisplay)
						{
							menu_keyReleased(key);
						}
						else
						{
							game_keyReleased(key);
						}
					}
				}
			}
		}
		// Each queued event is handled once.
		p_keyCounter = 0;
	}
	public bool cyrerio_isKey(int gameKeyCode)
	{
		// Values of 65536 or more pack a count in the high 16 bits and a start index into
		// p_indexTable2 in the low 16 bits, so 0x30005 checks the three keys listed from index 5.
		if(gameKeyCode >= 65536)
		{
			for(int i=0; i < (gameKeyCode >> 16); i++)
			{
				int key = p_indexTable2[(gameKeyCode & 0xFFFF)+i];
				if(key < 80)
				{
					if(p_keys[key])
						return true;
				}
			}
		}
		else
		{
			if(gameKeyCode < 80)
			{
				return p_keys[gameKeyCode];
			}
			debug_text("ERROR cyrerio_isKey(int gameKeyCode) out of bounds");
		}
		return false;
	}

	public bool cyrerio_isKey(int keyCode, int gameKeyCode)
	{
		// Uses the same packing as cyrerio_isKey(int). The result is true when keyCode is among
		// the listed keys, or when it equals a plain gameKeyCode.
		if(gameKeyCode >= 65536)
		{
			for(int i=0; i < (gameKeyCode >> 16); i++)
			{
				if(p_indexTable2[(gameKeyCode & 0xFFFF)+i] == keyCode)
				{
					return true;
				}
			}
		}
		else
		{
			if(keyCode == gameKeyCode)
			{
				return true;
			}
		}
		return false;
	}

	public void mrp_multitouch_reset()
	{
		p_mt_first = 0;
		p_mt_secondary = 0;
		p_mt_last = 0;
		p_mt_last_if_down = 0;
		p_mt_count = 0;

		// Clears the nine touch slots, 0 to 8, setting times, positions and touch ids to -1 and
		// state to 0.
		for(int i=0;i<=8;i++)
		{
			p_touchdata[i].dnt = p_touchdata[i].upt = p_touchdata[i].dnx = p_touchdata[i].dny = p_touchdata[i].upx = p_touchdata[i].upy = p_touchdata[i].tid = -1;
			p_touchdata[i].state = 0;
		}
	}
}

}//end of namespace
