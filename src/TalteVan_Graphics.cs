/*
 * Loads numbered image groups from a data stream, packs each group into one or more power-of-two
 * textures, and draws those images and flat-coloured shapes through the XNA graphics device.
 * gfx_loadGroup drives loading: loadImage reads each image header and pixels, p_getImage turns
 * them into packed 32-bit pixels, and a row-based packer places images, uploads them with a
 * one-pixel border, and records texture coordinates. Drawing maps points through the shared
 * Transform fields and reuses xnagame.vertices, so each draw call overwrites the previous call's
 * vertices. gfx_setColorExt fills cFgColor, which shapes use and images use when the blend mode
 * has bit 16 set. p_setSubClip saves the current clip and p_resumeClip restores it, so they must
 * be called in pairs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Phone;
using System.IO.IsolatedStorage;

namespace TalteVan
{
    public partial class TalteVan
    {
		/// <summary>
		/// The group's image range comes from two neighbouring entries of p_indexTable2 starting at
		/// 1356: if entries index and index+1 hold 40 and 52, images 40 to 51 are read.
		/// p_loadGlobalPalettes runs first because p_getImage needs the palettes to convert palette
		/// images.
		/// </summary>
		public void gfx_loadGroup(int index)
        {
            p_loadGlobalPalettes();
			
			debug_text("gfx_loadGroup " + index);
			int startImg = p_indexTable2[1356 + index];
			int countImg = p_indexTable2[1356 + index + 1] - startImg;
			
			try
			{
				// If p_bi_free on the current stream returns null, an input is opened on the file
				// named "g" followed by the group index, and the images are read from it in order.
				p_data_istream = p_bi_free(p_data_istream) == null ? data_createFileInput("g" + index, 0) : null;
				for (int i = 0; i < countImg; i++)
				{
                    cyrerio_loading(2, startImg);
					loadImage(startImg++);
				}
				p_data_istream = p_bi_free(p_data_istream);
			}
			catch (Exception ex)
			{
			}
			
			// The group's entries are copied so that placed images can be nulled here without
			// clearing p_allImages. Array.Sort uses Image's own comparison, which sets the order
			// in which images are packed.
			Image[] subImages = new Image[countImg];
			Array.Copy(p_allImages, p_indexTable2[1356 + index], subImages, 0, subImages.Length);
			Array.Sort(subImages);
			
			// Holds one entry per row of a 2048-row area: the x where free space on that row
			// begins. Placing an image moves that x to the right on every row the image covers.
			int[] widthTable = new int[2048];

			bool allPlaced = false;
			// Each pass builds one texture from the images still unplaced. Placed images are
			// nulled at the end of the pass, so a following pass only tries the rest.
			do
			{
				int w = 0;
				int h = 0;
				Array.Clear(widthTable, 0, widthTable.Length);
				
				for(int i=0; i < subImages.Length; i++)
				{
					Image subImg = subImages[i];
					if(subImg != null)
					{
						// Each image reserves a one-pixel border on every side, so a 30x20 image
						// takes a 32x22 cell.
						int W = subImg.width + 2;
						int H = subImg.height + 2;
						int X = 0;
						// Rows are scanned from the top, starting at row 1, so row 0 is never
						// used.
						int Y = 1;
						int limit = 2048 - W;
						// An image goes at the first row whose free x leaves room for its cell
						// width and whose next H-1 rows share that same free x, so the cell sits
						// on an even edge.
						while (Y < 2046)
						{
							X = widthTable[Y];
							if(X < limit)
							{
								bool blocked = false;
								for (int j = 1; j < H; j++)
								{
									int nextY = Y + j;
									// When a lower row has a different free x, or the cell would
									// run past row 2046, scanning resumes at that row. The
									// continue below skips the Y++ step.
									if ((nextY >= 2046) || (widthTable[nextY] != X))
									{
										Y = nextY;
										blocked = true;
										break;
									}
								}

								if (blocked)
								{
									continue;
								}

								subImg.x = X;
								subImg.y = Y;
								// Marks the image as placed in this pass. Unplaced images leave
								// allPlaced false and wait for the next texture.
								subImg.gp = true;

								X += W;
								for (int j = 0; j < H; j++)
								{
									widthTable[Y + j] = X;
								}

								// w and h track the far edges of all cells placed in this pass and
								// set the texture size.
								if (w < X)
								{
									w = X;
								}

								if (h < Y + H)
								{
									h = Y + H;
								}

								break;
							}
							Y++;
						}
					}
				}
				

				// Rounds to a power of two strictly greater than the used extent: for w = 300,
				// log2 is about 8.23, the floor is 8, and the result is 2^9 = 512.
				w = (int)Math.Pow(2.0, 1 + Math.Floor(Math.Log(w, 2)));
				h = (int)Math.Pow(2.0, 1 + Math.Floor(Math.Log(h, 2)));

                p_pow2_texture = true;
			
				Texture2D texture = new Texture2D(xnagame.graphics.GraphicsDevice, w, h);
			    
				// Every texture gets a 2x2 block of opaque white pixels in its bottom-right
				// corner.
				uint[] white = new uint[] { uint.MaxValue, uint.MaxValue, uint.MaxValue, uint.MaxValue };
				texture.SetData<uint>(0, new Rectangle(w - 2, h - 2, 2, 2), white, 0, 4);
								
				// Set to false below as soon as any remaining image was not placed in this pass,
				// which forces another pass and another texture.
				allPlaced = true;
				
				for (int i = 0; i < subImages.Length; i++)
                {
					Image subImg = subImages[i];
                    if (subImg != null)
                    {
                        if (subImg.gp)
                        {
                            cyrerio_loading(2, startImg);

							// Writes the pixels inside the border, then copies the first row into
							// the border row above and the last row into the border row below. For
							// a 10x4 image the last row begins at offset 10 * 3 = 30.
							texture.SetData<uint>(0, new Rectangle(subImg.x+1, subImg.y + 1, subImg.width, subImg.height), subImg.data, 0, subImg.data.Length);
							texture.SetData<uint>(0, new Rectangle(subImg.x+1, subImg.y, subImg.width, 1), subImg.data, 0, subImg.width);
							texture.SetData<uint>(0, new Rectangle(subImg.x+1, subImg.y+1+subImg.height, subImg.width, 1), subImg.data, subImg.width * (subImg.height-1), subImg.width);
							
							// Side border columns are built from the first and last pixel of each
							// row, with the two ends repeating the nearest edge pixel. For a
							// 10-wide image, k takes 0, 10, 20, 30 for the left column and 9, 19,
							// 29, 39 for the right. Sampling just outside the image therefore
							// returns the image's own edge colours, not a neighbour's pixels.
							uint[] sidedata = new uint[subImg.height+2];
							
							for(int j=1, k=0; j<=subImg.height; j++,k+=subImg.width)
							{
								sidedata[j] = subImg.data[k];
							}
							sidedata[0] = sidedata[1];
							sidedata[sidedata.Length-1] = sidedata[sidedata.Length-2];
							
							texture.SetData<uint>(0, new Rectangle(subImg.x, subImg.y, 1, subImg.height + 2), sidedata, 0, sidedata.Length);

							for(int j=1, k=subImg.width-1; j<=subImg.height; j++,k+=subImg.width)
							{
								sidedata[j] = subImg.data[k];
							}
							sidedata[0] = sidedata[1];
							sidedata[sidedata.Length-1] = sidedata[sidedata.Length-2];
							
							texture.SetData<uint>(0, new Rectangle(subImg.x+1 + subImg.width, subImg.y, 1, subImg.height + 2), sidedata, 0, sidedata.Length);
							
							
							// Every image placed in one pass shares this texture object.
							subImg.tex = texture;

							// t1 is the UV of the image's top-left pixel inside its border and t2
							// that of its bottom-right corner. An image at x = 0, y = 1 in a
							// 512x256 texture gets t1 = (1/512, 2/256).
							subImg.t1 = new Vector2((subImg.x + 1) / (float)w, (subImg.y + 1) / (float)h);
							subImg.t2 = new Vector2(subImg.width / (float)w, subImg.height / (float)h);
							subImg.t2 = subImg.t2 + subImg.t1;

							// The pixel array is dropped once uploaded, so an image's data only
							// exists between loadImage and its packing pass.
							subImg.data = null;
							
							subImages[i] = null;
						}
                        else
                        {
                            allPlaced = false;
                        }
                    }
                }
            } while (!allPlaced);
        
			
			GC.Collect();
		}
		
		
		/// <summary>
		/// Uses the same p_indexTable2 range as gfx_loadGroup. Images in a group share the textures
		/// made for them, so one texture object can receive Dispose more than once in this loop.
		/// Every slot in the range is set to null.
		/// </summary>
		public void gfx_unloadGroup(int index)
		{
			int startImg = p_indexTable2[1356 + index];
			int countImg = p_indexTable2[1356 + index + 1] - startImg;
			
			for (int i = 0; i < countImg; i++)
            {
				if(p_allImages[startImg] != null)
				{
					if(p_allImages[startImg].tex != null)
					{
						p_allImages[startImg].tex.Dispose();
                    	p_allImages[startImg].tex = null;
					}
                    p_allImages[startImg] = null;
				}
				startImg++;
			}
			
			GC.Collect();
		}

        /// <summary>
        /// Reads one record: a 2-byte big-endian width, a 2-byte big-endian height, a 1-byte
        /// palette number, then the pixel bytes. There is one byte per pixel for palette images, or
        /// four bytes per pixel when the palette number is 255. A 16x8 image reads 128 pixel bytes
        /// with a palette and 512 with palette 255. The do-while runs exactly once, because cond is
        /// never cleared.
        /// </summary>
        public void loadImage(int index)
        {
            int length;
            int width;
            int height;
            int pal;
            sbyte[] data;
            bool @cond = true;
            do
            {
                // pos is advanced first. If it passes limit, p_bi_fillbuf_rev is asked for the
                // bytes, and when that returns false the value becomes -1.
                width = (p_data_istream.pos = p_data_istream.pos + 2) <= p_data_istream.limit || p_bi_fillbuf_rev(p_data_istream, 2) ? (p_data_istream.buf[p_data_istream.pos - 2] & 0xFF) << 8 | (p_data_istream.buf[p_data_istream.pos - 1] & 0xFF) : -1;
                height = (p_data_istream.pos = p_data_istream.pos + 2) <= p_data_istream.limit || p_bi_fillbuf_rev(p_data_istream, 2) ? (p_data_istream.buf[p_data_istream.pos - 2] & 0xFF) << 8 | (p_data_istream.buf[p_data_istream.pos - 1] & 0xFF) : -1;
                pal = (p_data_istream.pos = p_data_istream.pos + 1) <= p_data_istream.limit || p_bi_fillbuf_rev(p_data_istream, 1) ? p_data_istream.buf[p_data_istream.pos - 1] & 0xFF : -1;
                length = (pal == 255 ? width * 4 : width) * height;
				data = new sbyte[length];
                bi_getBytes(p_data_istream, data, 0, length);

				Image img = p_getImage(data, width, height, pal);
				p_allImages[index] = img;
            } while (!@cond);
			
            // One byte after each record is skipped.
            p_data_istream.pos++;
        }
		
		/// <summary>
		/// Turns raw bytes into one uint per pixel. The &amp; 0xFF step turns a signed byte such as
		/// -1 into index 255. Position and texture fields stay unset until gfx_loadGroup packs the
		/// image.
		/// </summary>
		public Image p_getImage(sbyte[] data, int w, int h, int pal)
		{
			Image img = new Image();
			img.width = w;
			img.height = h;
			img.size = w * h;
			if (pal != 255)
            {
				uint[] newdata = new uint[data.Length];
				for(int i=0; i < data.Length; i++)
				{
					newdata[i] = (uint)p_globalPalettes[pal][data[i] & 0xFF];
				}
				img.data = newdata;
			}
			
			if(pal == 255)
			{
				uint[] newdata = new uint[data.Length/4];
				
				for(int i=0, j=0; i < newdata.Length; i++, j+=4)
				{
					uint r = (uint)(data[j] & 0xFF);
					uint g = (uint)(data[j+1] & 0xFF);
					uint b = (uint)(data[j+2] & 0xFF);
					uint a = (uint)(data[j+3] & 0xFF);
					
					// Colour channels are premultiplied by alpha with integer division: r = 200
					// with a = 128 gives 25600 / 255 = 100.
					b = b * a / 0xFF;
					g = g * a / 0xFF;
					r = r * a / 0xFF;

					// Stored as ABGR in one uint, the texture's order, as the palettes are.
					newdata[i] = (a << 24) | (b << 16) | (g << 8) | r;
				}
				
				img.data = newdata;
			}
			
			return img;
		}
		
		/// <summary>
		/// Aligns the rectangle and skips it when it lies wholly outside the 480x800 area.
		/// Otherwise it clips to the rectangle, intersected with the current clip, and draws the
		/// whole image shifted by (xp, yp), so that image pixel (xp, yp) lands at the rectangle's
		/// corner. The clip is restored afterwards.
		/// </summary>
		public void gfx_drawSubImage(int index, int x, int y, int align, int xsize, int ysize, int xp, int yp)
        {
            x -= gfx_getAlignX(align, xsize);
            y -= gfx_getAlignY(align, ysize);
			
			if(x < 480 && y < 800 && x + xsize >= 0 && y + ysize >= 0)
			{
				p_setSubClip(x, y, xsize, ysize);
            	gfx_drawImage(index, x - xp, y - yp, 0, 0);
				p_resumeClip();
			}
        }
		
		
		/// <summary>
		/// The image's inner rectangle, without its border, is drawn into dest through SpriteBatch
		/// with LinearWrap sampling. This path does not use the Transform fields. A width or height
		/// of zero or less falls back to the image's own size.
		/// </summary>
		public void gfx_drawImageTiled(int imageindex, int x, int y, int width, int height, int align, int trans)
		{
			imageindex = getTransImageNum(imageindex);
            Texture2D texture = p_allImages[imageindex].tex;
			Image img_info = p_allImages[imageindex];

			if(width <= 0)
			{
				width = img_info.width;
			}
			
			if(height <= 0)
			{
				height = img_info.height;
			}
			

            Rectangle source = new Rectangle(img_info.x+1, img_info.y+1, img_info.width, img_info.height);

            float rot = 0f;
			SpriteEffects effect = SpriteEffects.None;
			// Trans 1 to 3 rotate by a quarter, half and three-quarter turn in radians, 4 and 5
			// flip, and 6 and 7 combine a quarter turn with a flip. Rotation is about the top-left
			// origin, Vector2.Zero. Other values draw unchanged.
			switch (trans)
			{
				case 0:
                    break;
				case 1:
                    rot = 1.5707964f;
					break;
				case 2:
                    rot = 3.1415927f;
					break;
				case 3:
                    rot = 4.712389f;
					break;
				case 4:
                    effect = SpriteEffects.FlipHorizontally;
					break;
				case 5:
					effect = SpriteEffects.FlipVertically;
					break;
				case 6:
                    rot = 1.5707964f;
					effect = SpriteEffects.FlipHorizontally;
					break;
				case 7:
                    rot = 1.5707964f;
					effect = SpriteEffects.FlipVertically;
					break;
			}
			Rectangle dest;
			int align_i = align;
			// Alignment 36 raises dest by the image height; every other alignment draws at (x, y).
			if (align_i != 20)
            {
					if(align_i != 36)
					{
						dest = new Rectangle(x, y, width, height);
					}else{
						dest = new Rectangle(x, y - img_info.height, width, height);
					}
            }else{
					dest = new Rectangle(x, y, width, height);
			}
			
			xnagame.spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearWrap, DepthStencilState.Default, xnagame.rasterizerState);
			xnagame.spriteBatch.Draw(texture, dest, source, Microsoft.Xna.Framework.Color.White, rot, Vector2.Zero, effect, 0);
			xnagame.spriteBatch.End();

		}

		/// <summary>
		/// Draws a textured quad through the Transform fields. A null image slot draws nothing.
		/// </summary>
		public void gfx_drawImage(int imageindex, int x, int y, int align, int trans)
		{
			imageindex = getTransImageNum(imageindex);
			if (p_allImages[imageindex] == null)
			{
				return;
			}

			Image img = p_allImages[imageindex];
			Texture2D texture = img.tex;
			int w;
			int h;
			// A quarter turn (trans 1, 3, 6 and 7) swaps the width and height that the quad
			// covers.
			switch (trans)
			{
				case 1:
				case 3:
				case 6:
				case 7:
					w = img.height;
					h = img.width;
					break;
				default:
					w = img.width;
					h = img.height;
					break;
			}

			// The point maps through the affine transform: x * Xx + y * Xy + X1. The alignment
			// offset is then subtracted along the u and v axes. With Xx = Xu = 1, Xy = Xv = X1 =
			// 0, x = 100 and an x offset of 20, x1 is 80.
			float x1 = x * TransformXx + y * TransformXy + TransformX1 - (gfx_getAlignX(align, w) * TransformXu + gfx_getAlignY(align, h) * TransformXv);
			float y1 = x * TransformYx + y * TransformYy + TransformY1 - (gfx_getAlignX(align, w) * TransformYu + gfx_getAlignY(align, h) * TransformYv);
			xnagame.vertices[0].Position.X = x1;
			xnagame.vertices[0].Position.Y = y1;
			// The quad is skipped when its first corner lies past 480x800 or its opposite corner
			// lies before 0.
			if (x1 >= 480 || y1 >= 800)
			{
				return;
			}

			float dx = w * TransformXu + h * TransformXv;
			float dy = w * TransformYu + h * TransformYv;
			if (x1 + dx < 0 || y1 + dy < 0)
			{
				return;
			}

			// Vertex 1 lies along the width axis, vertex 2 along the height axis, and vertex 3 at
			// the far corner, which is the order a two-triangle strip needs.
			xnagame.vertices[1].Position.X = x1 + w * TransformXu + 0 * TransformXv;
			xnagame.vertices[1].Position.Y = y1 + w * TransformYu + 0 * TransformYv;
			xnagame.vertices[2].Position.X = x1 + 0 * TransformXu + h * TransformXv;
			xnagame.vertices[2].Position.Y = y1 + 0 * TransformYu + h * TransformYv;
			xnagame.vertices[3].Position.X = x1 + w * TransformXu + h * TransformXv;
			xnagame.vertices[3].Position.Y = y1 + w * TransformYu + h * TransformYv;

			float u1 = img.t1.X;
			float v1 = img.t1.Y;
			float u2 = img.t2.X;
			float v2 = img.t2.Y;
			// Each case gives the corners swapped UVs to match the trans codes used for size. The
			// default maps u1 to u2 left to right and v1 to v2 top to bottom, case 2 reverses both
			// for a half turn, and case 4 reverses only u.
			switch (trans)
			{
				case 1:
					xnagame.vertices[0].TextureCoordinate = new Vector2(u1, v2);
					xnagame.vertices[1].TextureCoordinate = new Vector2(u1, v1);
					xnagame.vertices[2].TextureCoordinate = new Vector2(u2, v2);
					xnagame.vertices[3].TextureCoordinate = new Vector2(u2, v1);
					break;
				case 2:
					xnagame.vertices[0].TextureCoordinate = new Vector2(u2, v2);
					xnagame.vertices[1].TextureCoordinate = new Vector2(u1, v2);
					xnagame.vertices[2].TextureCoordinate = new Vector2(u2, v1);
					xnagame.vertices[3].TextureCoordinate = new Vector2(u1, v1);
					break;
				case 3:
					xnagame.vertices[0].TextureCoordinate = new Vector2(u2, v1);
					xnagame.vertices[1].TextureCoordinate = new Vector2(u2, v2);
					xnagame.vertices[2].TextureCoordinate = new Vector2(u1, v1);
					xnagame.vertices[3].TextureCoordinate = new Vector2(u1, v2);
					break;
				case 4:
					xnagame.vertices[0].TextureCoordinate = new Vector2(u2, v1);
					xnagame.vertices[1].TextureCoordinate = new Vector2(u1, v1);
					xnagame.vertices[2].TextureCoordinate = new Vector2(u2, v2);
					xnagame.vertices[3].TextureCoordinate = new Vector2(u1, v2);
					break;
				case 5:
					xnagame.vertices[0].TextureCoordinate = new Vector2(u1, v2);
					xnagame.vertices[1].TextureCoordinate = new Vector2(u2, v2);
					xnagame.vertices[2].TextureCoordinate = new Vector2(u1, v1);
					xnagame.vertices[3].TextureCoordinate = new Vector2(u2, v1);
					break;
				case 6:
					xnagame.vertices[0].TextureCoordinate = new Vector2(u1, v1);
					xnagame.vertices[1].TextureCoordinate = new Vector2(u1, v2);
					xnagame.vertices[2].TextureCoordinate = new Vector2(u2, v1);
					xnagame.vertices[3].TextureCoordinate = new Vector2(u2, v2);
					break;
				case 7:
					xnagame.vertices[0].TextureCoordinate = new Vector2(u2, v2);
					xnagame.vertices[1].TextureCoordinate = new Vector2(u2, v1);
					xnagame.vertices[2].TextureCoordinate = new Vector2(u1, v2);
					xnagame.vertices[3].TextureCoordinate = new Vector2(u1, v1);
					break;
				default:
					xnagame.vertices[0].TextureCoordinate = new Vector2(u1, v1);
					xnagame.vertices[1].TextureCoordinate = new Vector2(u2, v1);
					xnagame.vertices[2].TextureCoordinate = new Vector2(u1, v2);
					xnagame.vertices[3].TextureCoordinate = new Vector2(u2, v2);
					break;
			}

			xnagame.graphics.GraphicsDevice.Textures[0] = texture;
			// Bit 16 of the blend mode tints the image with cFgColor; gfx_setColorExt sets it for
			// modes 17 and 18.
			Microsoft.Xna.Framework.Color color = (p_blendmode & 16) != 0 ? cFgColor : Microsoft.Xna.Framework.Color.White;
			for(int i=0;i<4;i++)
			{
				xnagame.vertices[i].Color = color;
			}
			xnagame.graphics.GraphicsDevice.DrawUserPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleStrip, xnagame.vertices, 0, 2);
		}

        public int gfx_getFontHeight(int font)
        {
            // Fonts whose low 7 bits are 0 to 2 have no table entry and give height 0. Font 5
            // reads p_indexTable1[3872].
            int index = (font & 127) - 3;

            if (index >= 0)
            {
                return p_indexTable1[3870 + index];
            }

            return 0;
        }

        public int gfx_stringWidth(int font, CyrerioString str)
        {
            int result;
			
            // Bit 8192 asks for the string in upper case, and the flag is cleared before the font
            // number is used.
            if ((font & 8192) != 0)
            {
                font &= ~8192;
                str = str.toUpperCase();
            }

            if ((font & 127) >= 3)
            {
                result = p_bmfont_stringWidth(font & 127, str);
            }
            else
            {
                result = 0;
            }
            return result;
        }

        public void gfx_drawString(int font, CyrerioString str, int x, int y, int align)
        {
            if (str == null || str.toString() == null)
                return;
			
			if ((font & 8192) != 0)
            {
                font &= ~8192;
                str = str.toUpperCase();
            }
			
			// Alignment uses the width and height of the already upper-cased string, so the flag
			// is not applied twice. Fonts below 3 draw nothing.
			x -= gfx_getAlignX(align, gfx_stringWidth(font, str));
			y -= gfx_getAlignY(align, gfx_getFontHeight(font));

            if ((font & 127) >= 3)
            {
                p_bmfont_drawString(font & 127, str, x, y);
            }
        }
		
		
		public int gfx_getClipX()
		{
			return xnagame.clipRectangle.X;
		}
		
		public int gfx_getClipY()
		{
			return xnagame.clipRectangle.Y;
		}
	
		public int gfx_getClipW()
		{
			return xnagame.clipRectangle.Width;
		}
		
		public int gfx_getClipH()
		{
			return xnagame.clipRectangle.Height;
		}
		
		/// <summary>
		/// The rectangle is stored in xnagame.clipRectangle, which the clip getters read, and is
		/// also passed on to xnagame.gfx_setClip.
		/// </summary>
		public void gfx_setClip(int x0, int y0, int dx, int dy)
		{
			xnagame.clipRectangle.X = x0;
			xnagame.clipRectangle.Y = y0;
			xnagame.clipRectangle.Width = dx;
			xnagame.clipRectangle.Height = dy;
			
			xnagame.gfx_setClip(x0, y0, dx, dy);
		}
		
		/// <summary>
		/// Saves the current clip in the p_temp fields, then clips to its intersection with the
		/// given rectangle. With a current clip of (0, 0, 480, 800), the rectangle (-10, 20, 50,
		/// 30) becomes (0, 20, 40, 30). When the two do not overlap, the width or height comes out
		/// zero or negative and is passed on as is.
		/// </summary>
		public void p_setSubClip(int x, int y, int width, int height)
        {
            this.p_tempClipX = this.gfx_getClipX();
            this.p_tempClipY = this.gfx_getClipY();
            this.p_tempClipWidth = this.gfx_getClipW();
            this.p_tempClipHeight = this.gfx_getClipH();
            int clipLeft = this.p_tempClipX;
			int clipTop = this.p_tempClipY;
			int clipWidth  = this.p_tempClipWidth;
			int clipHeight = this.p_tempClipHeight;

            int clipRight = x + width;
            int clipBottom = y + height;
            if (x < clipLeft) x = clipLeft;
            if (y < clipTop) y = clipTop;
            if (clipRight > clipWidth + clipLeft) clipRight = clipWidth + clipLeft;
            if (clipBottom > clipHeight + clipTop) clipBottom = clipHeight + clipTop;
            this.gfx_setClip(x, y, clipRight - x, clipBottom - y);
        }

        /// <summary>
        /// Only one saved clip exists, so a second p_setSubClip before this call overwrites the
        /// first saved clip.
        /// </summary>
        public void p_resumeClip()
        {
			this.gfx_setClip(this.p_tempClipX, this.p_tempClipY, this.p_tempClipWidth, this.p_tempClipHeight);
        }
		

        /**
         * Fills a rectangle of width w and height h at (x,y) with the current color.
         */
        public void gfx_fillRect(int x, int y, int w, int h)
        {
			// The corners come from the same transform as gfx_drawImage, in triangle-strip order.
			// Each vertex samples xnagame.tex at UV (1, 1) and is coloured with cFgColor.
			ref Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture v0 = ref xnagame.vertices[0];
			ref Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture v1 = ref xnagame.vertices[1];
			ref Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture v2 = ref xnagame.vertices[2];
			ref Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture v3 = ref xnagame.vertices[3];
			
			float x1 = x * TransformXx + y * TransformXy + TransformX1;
			float y1 = x * TransformYx + y * TransformYy + TransformY1;
			
			v0.Position.X = x1;
			v0.Position.Y = y1;
			v1.Position.X = x1 + w * TransformXu + 0 * TransformXv;
			v1.Position.Y = y1 + w * TransformYu + 0 * TransformYv;
			v2.Position.X = x1 + 0 * TransformXu + h * TransformXv;
			v2.Position.Y = y1 + 0 * TransformYu + h * TransformYv;
			v3.Position.X = x1 + w * TransformXu + h * TransformXv;
			v3.Position.Y = y1 + w * TransformYu + h * TransformYv;
			xnagame.graphics.GraphicsDevice.Textures[0] = xnagame.tex;
			
			for(int i=0;i<4;i++)
			{
				xnagame.vertices[i].Color = cFgColor;
				xnagame.vertices[i].TextureCoordinate = Microsoft.Xna.Framework.Vector2.One;
			}
			xnagame.graphics.GraphicsDevice.DrawUserPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleStrip, xnagame.vertices, 0, 2);
			
        }
		
		/// <summary>
		/// c1 colours the top edge (vertices 0 and 1) and c2 the bottom edge, so the device blends
		/// between them along the height. Colours are 0xRRGGBB with alpha forced to 255: 0xFF8000
		/// gives (255, 128, 0).
		/// </summary>
		public void gfx_fillRectGradiant(int x, int y, int w, int h, int c1, int c2)
		{

			ref Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture v0 = ref xnagame.vertices[0];
			ref Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture v1 = ref xnagame.vertices[1];
			ref Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture v2 = ref xnagame.vertices[2];
			ref Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture v3 = ref xnagame.vertices[3];
			
			float x1 = x * TransformXx + y * TransformXy + TransformX1;
			float y1 = x * TransformYx + y * TransformYy + TransformY1;
			
			v0.Position.X = x1;
			v0.Position.Y = y1;
			v1.Position.X = x1 + w * TransformXu + 0 * TransformXv;
			v1.Position.Y = y1 + w * TransformYu + 0 * TransformYv;
			v2.Position.X = x1 + 0 * TransformXu + h * TransformXv;
			v2.Position.Y = y1 + 0 * TransformYu + h * TransformYv;
			v3.Position.X = x1 + w * TransformXu + h * TransformXv;
			v3.Position.Y = y1 + w * TransformYu + h * TransformYv;

            xnagame.graphics.GraphicsDevice.Textures[0] = xnagame.tex;
            
            v0.Color = v1.Color = new Microsoft.Xna.Framework.Color(((c1 >> 16) & 0xFF), ((c1 >> 8) & 0xFF), (c1 & 0xFF), 255);
            v2.Color = v3.Color = new Microsoft.Xna.Framework.Color(((c2 >> 16) & 0xFF), ((c2 >> 8) & 0xFF), (c2 & 0xFF), 255);
			
			for(int i=0;i<4;i++)
			{
				xnagame.vertices[i].TextureCoordinate = Microsoft.Xna.Framework.Vector2.One;
			}
			xnagame.graphics.GraphicsDevice.DrawUserPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleStrip, xnagame.vertices, 0, 2);
		}

        public void gfx_drawHLine(int x1, int y, int x2)
        {
            // The width is x2 - x1, so x2 itself is not covered: 10 to 20 fills 10 pixels.
            // gfx_drawVLine works the same way in y.
            gfx_fillRect(x1, y, x2 - x1, 1);
        }

        public void gfx_drawVLine(int x, int y1, int y2)
        {
            gfx_fillRect(x, y1, 1, y2 - y1);
        }

        public void gfx_drawRect(int x, int y, int w, int h)
        {
			// Uses five vertices, so xnagame.vertices must hold at least five. Vertex 4 repeats
			// vertex 0 to close the outline. Vertex 2 is the far corner here, unlike in the fill
			// methods, because a line strip walks the corners in order.
			ref Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture v0 = ref xnagame.vertices[0];
			ref Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture v1 = ref xnagame.vertices[1];
			ref Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture v2 = ref xnagame.vertices[2];
			ref Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture v3 = ref xnagame.vertices[3];
			ref Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture v4 = ref xnagame.vertices[4];
			
			float x1 = x * TransformXx + y * TransformXy + TransformX1;
			float y1 = x * TransformYx + y * TransformYy + TransformY1;
			
			v0.Position.X = v4.Position.X = x1;
			v0.Position.Y = v4.Position.Y = y1;
			v1.Position.X = x1 + w * TransformXu + 0 * TransformXv;
			v1.Position.Y = y1 + w * TransformYu + 0 * TransformYv;
			v2.Position.X = x1 + w * TransformXu + h * TransformXv;
			v2.Position.Y = y1 + w * TransformYu + h * TransformYv;
			v3.Position.X = x1 + 0 * TransformXu + h * TransformXv;
			v3.Position.Y = y1 + 0 * TransformYu + h * TransformYv;
            
			xnagame.graphics.GraphicsDevice.Textures[0] = xnagame.tex;
            for(int i=0;i<5;i++)
			{
				xnagame.vertices[i].Color = cFgColor;
				xnagame.vertices[i].TextureCoordinate = Microsoft.Xna.Framework.Vector2.One;
			}
			xnagame.graphics.GraphicsDevice.DrawUserPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.LineStrip, xnagame.vertices, 0, 4);
        }
		
		/// <summary>
		/// The raw colour and blend mode are kept for gfx_getColor and gfx_drawImage. A blend mode
		/// not listed leaves sourceColor at 0, which is transparent black.
		/// </summary>
		public void gfx_setColorExt(int alphacolor, int blendmode)
        {
            this.p_blendmode = blendmode;
            this.fgColor = alphacolor;
			
			uint c = (uint)alphacolor;
			uint sourceColor = 0;

            switch (blendmode)
            {
                case 0:
                    sourceColor = c | 0xFF000000;
                    break;
                case 2:
                case 18:
                    // Premultiplies by alpha using a + 1, so that >> 8 divides: 0x80FF0000 gives a
                    // = 129 and becomes 0x80800000, with red and alpha near 128. The 0x00FF0000
                    // term carries alpha through the same multiply.
                    uint a = ((c >> 24) & 0xFF) + 1;
                    sourceColor =
                        (((c & 0x00FF00FF) * a >> 8) & 0x00FF00FF) |
                        (((((c >> 8) & 0x000000FF) | 0x00FF0000) * a) & 0xFF00FF00);
                    break;
                case 1:
                case 17:
                    sourceColor = c;
                    break;
                case 3:
                    // Inverts the RGB channels and sets alpha to 0xFF.
                    sourceColor = 0xFFFFFFFF - (c & 0x00FFFFFF);
                    break;
            }

            // Swaps bytes 0 and 2 (blue and red) to turn ARGB into the ABGR layout of
            // Color.PackedValue: 0x80800000 becomes 0x80000080.
            cFgColor.PackedValue = sourceColor ^ ((sourceColor ^ (sourceColor >> 16)) & 0xFF) * 65537;
        }
		
		public void gfx_setColor(int color)
        {
            // Forces alpha to 0xFF and uses blend mode 0, so the colour is always opaque.
            gfx_setColorExt(color | unchecked((int)0xFF000000), 0);
        }

        public int gfx_getColor()
        {
            return fgColor;
        }

        public void gfx_setBackgroundColor(int color)
        {
        }
		
		
		/// <summary>
		/// Draws one segment between the two transformed points in cFgColor.
		/// </summary>
		public void gfx_drawLine(int x0, int y0, int x1, int y1)
		{
			xnagame.vertices[0].Position.X = x0 * TransformXx + y0 * TransformXy + TransformX1;
			xnagame.vertices[0].Position.Y = x0 * TransformYx + y0 * TransformYy + TransformY1;
			xnagame.vertices[1].Position.X = x1 * TransformXx + y1 * TransformXy + TransformX1;
			xnagame.vertices[1].Position.Y = x1 * TransformYx + y1 * TransformYy + TransformY1;
			xnagame.graphics.GraphicsDevice.Textures[0] = xnagame.tex;
			for(int i=0;i<2;i++)
			{
				xnagame.vertices[i].Color = cFgColor;
				xnagame.vertices[i].TextureCoordinate = Microsoft.Xna.Framework.Vector2.One;
			}
			xnagame.graphics.GraphicsDevice.DrawUserPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.LineList, xnagame.vertices, 0, 1);
		}

        public void gfx_drawArc(int x, int y, int width, int height, int angle1, int angle2)
        {
        }

        public void gfx_fillArc(int x, int y, int width, int height, int angle1, int angle2)
        {
        }
			

        /// <summary>
        /// Draws one triangle from the three transformed points in cFgColor.
        /// </summary>
        public void gfx_fillTriangle(int x0, int y0, int x1, int y1, int x2, int y2)
        {
			xnagame.vertices[0].Position.X = x0 * TransformXx + y0 * TransformXy + TransformX1;
			xnagame.vertices[0].Position.Y = x0 * TransformYx + y0 * TransformYy + TransformY1;
			xnagame.vertices[1].Position.X = x1 * TransformXx + y1 * TransformXy + TransformX1;
			xnagame.vertices[1].Position.Y = x1 * TransformYx + y1 * TransformYy + TransformY1;
			xnagame.vertices[2].Position.X = x2 * TransformXx + y2 * TransformXy + TransformX1;
			xnagame.vertices[2].Position.Y = x2 * TransformYx + y2 * TransformYy + TransformY1;
			xnagame.graphics.GraphicsDevice.Textures[0] = xnagame.tex;
			for(int i=0;i<3;i++)
			{
				xnagame.vertices[i].Color = cFgColor;
				xnagame.vertices[i].TextureCoordinate = Microsoft.Xna.Framework.Vector2.One;
			}
			xnagame.graphics.GraphicsDevice.DrawUserPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, xnagame.vertices, 0, 1);
        }
    }
}
