using System;

namespace TalteVan
{
	public partial class TalteVan
	{
		// The text box engine. One box at a time: p_tb2_make lays its text out, p_tb_makeBordered
		// places it, tb_drawEx draws it and the rest scrolls it.
		//
		// Text codes: '\n' ends a line; char 20 left-aligns and char 22 centres the lines that
		// follow (each ends a line that has something on it); char 21 puts the rest of the line
		// flush right; char 23, a number, ':' changes the font (tbi_getFont); char 24, a number,
		// ':' the colour (tbi_getFontColor); char 25, a number, ':' is an inline image
		// (tbi_getImageSize / tbi_drawImage).
		//
		// p_tb_stuff holds 6 shorts an item, in text order: type (0 text, 1 image), text start or
		// p_tb_images index, text end, x within the box, y from the top of the text, and the
		// font (0 = the box font) | (colour id + 1) << 8 (0 = the colour the caller set).
		// p_tb_images holds 4 shorts an image: id, width, height, line.
		// p_tb_lines holds the scroll stops in pixels, one for each line that can be at the top
		// of the box, the last one being the end of the text; p_tb_lineCount counts them.
		// p_tb_realLineCount counts the text lines.
		//
		// Input flags: 1 up/down keys scroll by lines, 2 the pointer drags the text.

		public void p_tb_handleInput(int flags, bool backup)
		{
			p_tb_inputHandleFlags = flags;
			if (backup)
			{
				p_tbBackupHandleFlags = flags;
			}
			p_tb_pointerPressedInside = false;
			p_tb_pointerHandleRelease = false;
		}

		/// <summary>
		/// Runs each frame while input flags are set. A press that began inside the box drags the
		/// text once it has moved more than 5 px, mostly up or down; on release the last frame's
		/// movement carries on as velocity.
		/// </summary>
		public void p_tb_inputHandlerLogic()
		{
			if ((p_tb_inputHandleFlags & 2) == 0 || !p_tb_pointerPressedInside)
			{
				return;
			}
			EmergeTouch touch = p_touchdata[p_mt_last];
			if (touch.state == 1)
			{
				int dy = touch.dny - touch.upy;
				if (!p_tb_pointerHandleRelease && abs(dy) > 5 && abs(dy) > abs(touch.dnx - touch.upx))
				{
					p_tb_pointerHandleRelease = true;
				}
				if (p_tb_pointerHandleRelease)
				{
					p_tb_setScroll(p_tb_pointerOrigScroll + (dy << 10));
					// Marks the gesture as a scroll, so its release is not taken as a tap.
					p_em_scrolled = true;
				}
				p_tb_pointerLastYSpeed = p_tb_pointerLastY - touch.upy;
				p_tb_pointerLastY = touch.upy;
			}
			else
			{
				if (p_tb_pointerHandleRelease && p_tb_pointerLastYSpeed != 0)
				{
					p_tb_addVelocity((p_tb_pointerLastYSpeed << 10) / (timedelta > 0 ? timedelta : 1));
				}
				p_tb_pointerPressedInside = false;
				p_tb_pointerHandleRelease = false;
			}
		}

		/// <summary>
		/// The pointer key (57) is noted but never consumed, so the GUI still sees the press. The
		/// up and down keys are consumed when they move the text.
		/// </summary>
		public bool p_tb_keyPressed(int key)
		{
			if (key == 57)
			{
				if ((p_tb_inputHandleFlags & 2) != 0)
				{
					int px = p_touchdata[p_mt_last].dnx;
					int py = p_touchdata[p_mt_last].dny;
					p_tb_pointerPressedInside = px >= p_tbBorderX && px < p_tbBorderX + p_tbBorderWidth && py >= p_tbBorderY && py < p_tbBorderY + p_tbBorderHeight;
					p_tb_pointerHandleRelease = false;
					if (p_tb_pointerPressedInside)
					{
						p_tb_pointerOrigScroll = p_tb_scroll;
						p_tb_pointerLastY = py;
						p_tb_pointerLastYSpeed = 0;
						p_tb_scrollVelocity = 0;
					}
				}
				return false;
			}
			if ((p_tb_inputHandleFlags & 1) != 0)
			{
				if (cyrerio_isKey(key, 131074))
				{
					return p_tb_changeLine(2);
				}
				if (cyrerio_isKey(key, 131072))
				{
					return p_tb_changeLine(4);
				}
			}
			return false;
		}

		/// <summary>
		/// Keeps p_tb_scroll between 0 and the last scroll stop; hitting an end stops the velocity.
		/// </summary>
		public void p_tb_clampScroll()
		{
			int max = p_tb_lineCount > 0 ? p_tb_lines[p_tb_lineCount - 1] << 10 : 0;
			if (p_tb_scroll > max)
			{
				p_tb_scroll = max;
				p_tb_scrollVelocity = 0;
			}
			if (p_tb_scroll < 0)
			{
				p_tb_scroll = 0;
				p_tb_scrollVelocity = 0;
			}
		}

		/// <summary>
		/// A height-based scroll eases out from p_tb_origScroll to p_tb_origScroll +
		/// p_tb_scrollHeight over p_tb_scrollTime ms. Velocity is in 1/1024 px per ms and loses
		/// its speed over about 200 ms.
		/// </summary>
		public void p_tb_updateSmoothScroll()
		{
			if (p_tb_scrollHeight != 0)
			{
				int t = smoothtime - p_tb_changeTime;
				if (t >= p_tb_scrollTime)
				{
					p_tb_scroll = p_tb_origScroll + p_tb_scrollHeight;
					p_tb_scrollHeight = 0;
					p_tb_timeLeft = 0;
				}
				else
				{
					p_tb_timeLeft = p_tb_scrollTime - t;
					p_tb_scroll = p_tb_origScroll + p_tb_scrollHeight - (int)((long)p_tb_scrollHeight * p_tb_timeLeft * p_tb_timeLeft / ((long)p_tb_scrollTime * p_tb_scrollTime));
				}
				p_tb_clampScroll();
			}
			if (p_tb_scrollVelocity != 0)
			{
				int dt = timedelta > 200 ? 200 : timedelta;
				p_tb_scroll += p_tb_scrollVelocity * dt;
				p_tb_scrollVelocity -= p_tb_scrollVelocity * dt / 200;
				if (abs(p_tb_scrollVelocity) < 32)
				{
					p_tb_scrollVelocity = 0;
				}
				p_tb_clampScroll();
			}
		}

		/// <summary>
		/// dir 2 scrolls to the next line stop, 4 to the previous one. A press during a scroll
		/// goes on from where that scroll is heading. Returns false when there is nowhere to go.
		/// </summary>
		public bool p_tb_changeLine(int dir)
		{
			int from = p_tb_isScrolling() && p_tb_scrollHeight != 0 ? p_tb_origScroll + p_tb_scrollHeight : p_tb_scroll;
			int px = from >> 10;
			int k;
			if (dir == 2)
			{
				k = 0;
				while (k < p_tb_lineCount && p_tb_lines[k] <= px)
				{
					k++;
				}
			}
			else
			{
				k = p_tb_lineCount - 1;
				while (k >= 0 && p_tb_lines[k] >= px)
				{
					k--;
				}
			}
			if (k < 0 || k >= p_tb_lineCount)
			{
				return false;
			}
			p_tbCurrentLine = k;
			p_tb_initSmoothScroll(150, (p_tb_lines[k] << 10) - p_tb_scroll);
			return true;
		}

		/// <summary>
		/// dir 1 scrolls down a box height, 3 up, landing on a line stop: down to the last stop
		/// within a box height (the line cut by the bottom edge comes to the top), up to the
		/// first stop within a box height; at least one stop either way.
		/// </summary>
		public bool p_tb_changePage(int dir)
		{
			int from = p_tb_isScrolling() && p_tb_scrollHeight != 0 ? p_tb_origScroll + p_tb_scrollHeight : p_tb_scroll;
			int px = from >> 10;
			int target = -1;
			for (int k = 0; k < p_tb_lineCount; k++)
			{
				int s = p_tb_lines[k];
				if (dir == 1)
				{
					if (s > px && (target == -1 || s <= px + p_tb_boxSizeHeight))
					{
						target = s;
						p_tbCurrentLine = k;
					}
				}
				else if (s < px && s >= px - p_tb_boxSizeHeight)
				{
					target = s;
					p_tbCurrentLine = k;
					break;
				}
				else if (s < px)
				{
					target = s;
					p_tbCurrentLine = k;
				}
			}
			if (target == -1)
			{
				return false;
			}
			p_tb_initSmoothScroll(300, (target << 10) - p_tb_scroll);
			return true;
		}

		/// <summary>
		/// Lays the text out in a w wide box (p_tb2_make), then places it at x, y with the text
		/// inset by borderW, borderH. Crop bit 8 shrinks the border to the height the text takes,
		/// up to h.
		/// </summary>
		public void p_tb_makeBordered(int font, CyrerioString text, int x, int y, int w, int h, int borderW, int borderH, int crop, bool backup)
		{
			p_tb2_make(0, font, text, w - 2 * borderW, h - 2 * borderH, backup, false);
			p_tbBorderX = x;
			p_tbBorderY = y;
			p_tbBorderWidth = w;
			p_tbBorderHeight = (crop & 8) != 0 ? p_tb_boxSizeHeight + 2 * borderH : h;
			p_tbTextX = x + borderW;
			p_tbTextY = y + borderH;
			if (backup)
			{
				p_tbBackupBorderX = p_tbBorderX;
				p_tbBackupBorderY = p_tbBorderY;
				p_tbBackupBorderWidth = p_tbBorderWidth;
				p_tbBackupBorderHeight = p_tbBorderHeight;
				p_tbBackupTextX = p_tbTextX;
				p_tbBackupTextY = p_tbTextY;
			}
		}

		/// <summary>
		/// Word-wraps the text into lines no wider than w (a word wider than w alone is broken
		/// between characters; an image wider than w stands alone, centred), fills p_tb_stuff,
		/// p_tb_images and p_tb_lines, and sets the box height to the text height, at most h.
		/// With emulateOld the text scrolls on until its last line is at the top.
		/// </summary>
		public void p_tb2_make(int id, int font, CyrerioString text, int w, int h, bool backup, bool emulateOld)
		{
			if (backup)
			{
				p_tbBackupId = id;
				p_tbBackupFont = font;
				p_tbBackupString = text;
				p_tbBackupWidth = w;
				p_tbBackupHeight = h;
				p_tbBackupEmulateOld = emulateOld;
			}
			p_tb_currentBoxId = id;
			p_tbFont = font;
			p_tb_text = text;
			p_tb_oldBehavior = emulateOld;
			p_tb_stuffCount = 0;
			p_tb_imageCount = 0;
			p_tb_realLineCount = 0;
			p_tbMaxLineWidth = 0;
			p_tbCurrentLine = 0;
			int len = text.length();
			int i = 0;
			int y = 0;
			int align = 0;
			int curFont = 0;
			int curColour = 0;
			bool wrapped = false;
			bool rightCarry = false;
			while (i < len && p_tb_realLineCount < 299)
			{
				int lineFirst = p_tb_stuffCount;
				int rightFirst = rightCarry ? lineFirst : -1;
				int x = 0;
				int lineH = 0;
				int runStart = -1;
				int runEnd = 0;
				int runX = 0;
				int f = curFont == 0 ? font : curFont;
				if (wrapped)
				{
					while (i < len && text.charAt(i) == ' ')
					{
						i++;
					}
				}
				wrapped = false;
				while (i < len)
				{
					char c = text.charAt(i);
					bool content = x > 0 || runStart >= 0 || p_tb_stuffCount > lineFirst;
					if (c == '\n')
					{
						i++;
						break;
					}
					if (c == (char)20 || c == (char)22)
					{
						if (content)
						{
							break;
						}
						align = c == (char)22 ? 1 : 0;
						i++;
						continue;
					}
					if (c == (char)21)
					{
						if (runStart >= 0)
						{
							p_tb_addStuff(0, runStart, runEnd, runX, curFont | (curColour << 8));
							runStart = -1;
						}
						rightFirst = p_tb_stuffCount;
						i++;
						continue;
					}
					if (c >= (char)23 && c <= (char)25)
					{
						int j = i + 1;
						int code = 0;
						while (j < len && text.charAt(j) != ':')
						{
							code = code * 10 + (text.charAt(j) - '0');
							j++;
						}
						if (c == (char)25)
						{
							int size = tbi_getImageSize(id, code);
							int iw = size >> 16;
							int ih = size & 65535;
							if (x + iw > w && content)
							{
								wrapped = true;
								break;
							}
							if (runStart >= 0)
							{
								p_tb_addStuff(0, runStart, runEnd, runX, curFont | (curColour << 8));
								runStart = -1;
							}
							if (p_tb_imageCount < 20)
							{
								p_tb_images[p_tb_imageCount * 4] = (short)code;
								p_tb_images[p_tb_imageCount * 4 + 1] = (short)iw;
								p_tb_images[p_tb_imageCount * 4 + 2] = (short)ih;
								p_tb_images[p_tb_imageCount * 4 + 3] = (short)p_tb_realLineCount;
								if (p_tb_addStuff(1, p_tb_imageCount, 0, x, 0))
								{
									p_tb_imageCount++;
								}
							}
							x += iw;
							if (ih > lineH)
							{
								lineH = ih;
							}
						}
						else
						{
							if (runStart >= 0)
							{
								p_tb_addStuff(0, runStart, runEnd, runX, curFont | (curColour << 8));
								runStart = -1;
							}
							if (c == (char)23)
							{
								curFont = tbi_getFont(id, code);
								f = curFont;
							}
							else
							{
								curColour = code + 1;
							}
						}
						i = j + 1;
						continue;
					}
					if (c == ' ')
					{
						if (runStart < 0)
						{
							runStart = i;
							runX = x;
						}
						i++;
						runEnd = i;
						x = runX + gfx_stringWidth(f, text.substring(runStart, runEnd));
						continue;
					}
					if (c < ' ')
					{
						i++;
						continue;
					}
					int end = i;
					while (end < len && text.charAt(end) > ' ')
					{
						end++;
					}
					int from = runStart >= 0 ? runStart : i;
					int fromX = runStart >= 0 ? runX : x;
					int ww = fromX + gfx_stringWidth(f, text.substring(from, end));
					if (ww <= w || content)
					{
						if (ww > w)
						{
							// The word goes on the next line.
							wrapped = true;
							break;
						}
						runStart = from;
						runX = fromX;
						runEnd = end;
						x = ww;
						i = end;
						if (gfx_getFontHeight(f) > lineH)
						{
							lineH = gfx_getFontHeight(f);
						}
						continue;
					}
					// A word wider than the box on its own: as many characters as fit, at least one.
					int k = end;
					while (k > i + 1 && gfx_stringWidth(f, text.substring(i, k)) > w)
					{
						k--;
					}
					runStart = i;
					runX = x;
					runEnd = k;
					i = k;
					if (gfx_getFontHeight(f) > lineH)
					{
						lineH = gfx_getFontHeight(f);
					}
					wrapped = true;
					break;
				}
				if (runStart >= 0)
				{
					while (runEnd > runStart && text.charAt(runEnd - 1) == ' ')
					{
						runEnd--;
					}
					x = runX + (runEnd > runStart ? gfx_stringWidth(f, text.substring(runStart, runEnd)) : 0);
					if (runEnd > runStart)
					{
						p_tb_addStuff(0, runStart, runEnd, runX, curFont | (curColour << 8));
					}
				}
				if (lineH == 0)
				{
					lineH = gfx_getFontHeight(f);
				}
				int off = align == 1 || x > w ? (w - x) >> 1 : 0;
				for (int k = lineFirst; k < p_tb_stuffCount; k++)
				{
					int b = k * 6;
					int itemFont = p_tb_stuff[b + 5] & 255;
					int ih = p_tb_stuff[b] == 0 ? gfx_getFontHeight(itemFont == 0 ? font : itemFont) : p_tb_images[p_tb_stuff[b + 1] * 4 + 2];
					p_tb_stuff[b + 3] += (short)(rightFirst >= 0 && k >= rightFirst ? w - x : off);
					// Items sit on the bottom of their line.
					p_tb_stuff[b + 4] = (short)(y + lineH - ih);
				}
				if (x > p_tbMaxLineWidth)
				{
					p_tbMaxLineWidth = x;
				}
				p_tb_lines[p_tb_realLineCount] = (short)y;
				p_tb_realLineCount++;
				y += lineH;
				rightCarry = wrapped && rightFirst >= 0;
			}
			p_tb_stuffHeight = y;
			p_tb_boxSizeHeight = y < h ? y : h;
			int maxScroll = y - p_tb_boxSizeHeight;
			if (emulateOld)
			{
				maxScroll = p_tb_realLineCount > 0 ? p_tb_lines[p_tb_realLineCount - 1] : 0;
			}
			int n = 0;
			while (n < p_tb_realLineCount && p_tb_lines[n] < maxScroll)
			{
				n++;
			}
			p_tb_lines[n] = (short)maxScroll;
			p_tb_lineCount = n + 1;
			tb_numLines = p_tb_realLineCount;
			tb_maxLines = gfx_getFontHeight(font) > 0 ? p_tb_boxSizeHeight / gfx_getFontHeight(font) : 0;
			tb_numPages = p_tb_boxSizeHeight > 0 ? (y + p_tb_boxSizeHeight - 1) / p_tb_boxSizeHeight : 1;
			p_tb_avgLinesPerPage = p_tb_realLineCount / tb_numPages;
			p_tb_initSmoothScroll(0, 0);
			p_tb_setScroll(0);
		}

		/// <summary>
		/// Adds one item to p_tb_stuff; false when the table (300 items) is full.
		/// </summary>
		public bool p_tb_addStuff(int type, int startOrImage, int end, int x, int fontColour)
		{
			if (p_tb_stuffCount >= 300)
			{
				return false;
			}
			int s = p_tb_stuffCount * 6;
			p_tb_stuff[s] = (short)type;
			p_tb_stuff[s + 1] = (short)startOrImage;
			p_tb_stuff[s + 2] = (short)end;
			p_tb_stuff[s + 3] = (short)x;
			p_tb_stuff[s + 4] = 0;
			p_tb_stuff[s + 5] = (short)fontColour;
			p_tb_stuffCount++;
			return true;
		}

		/// <summary>
		/// Draws the items that show in the box's p_tb_boxSizeHeight rows starting at y, with the
		/// text scrolled up by scrollPx. The clip is narrowed to those rows and put back after.
		/// Text without a colour code keeps the colour the caller set.
		/// </summary>
		public void tb_drawEx(int font, int x, int y, int scrollPx)
		{
			int clipX = gfx_getClipX();
			int clipY = gfx_getClipY();
			int clipW = gfx_getClipW();
			int clipH = gfx_getClipH();
			int top = y > clipY ? y : clipY;
			int bottom = y + p_tb_boxSizeHeight < clipY + clipH ? y + p_tb_boxSizeHeight : clipY + clipH;
			if (bottom <= top)
			{
				return;
			}
			gfx_setClip(clipX, top, clipW, bottom - top);
			for (int k = 0; k < p_tb_stuffCount; k++)
			{
				int b = k * 6;
				int itemY = y + p_tb_stuff[b + 4] - scrollPx;
				if (itemY >= y + p_tb_boxSizeHeight)
				{
					break;
				}
				if (p_tb_stuff[b] == 0)
				{
					int itemFont = p_tb_stuff[b + 5] & 255;
					if (itemFont == 0)
					{
						itemFont = font;
					}
					if (itemY + gfx_getFontHeight(itemFont) <= y)
					{
						continue;
					}
					int colour = p_tb_stuff[b + 5] >> 8;
					if (colour != 0)
					{
						gfx_setColor(tbi_getFontColor(p_tb_currentBoxId, colour - 1));
					}
					gfx_drawString(itemFont, p_tb_text.substring(p_tb_stuff[b + 1], p_tb_stuff[b + 2]), x + p_tb_stuff[b + 3], itemY, 20);
				}
				else
				{
					int img = p_tb_stuff[b + 1] * 4;
					if (itemY + p_tb_images[img + 2] <= y)
					{
						continue;
					}
					tbi_drawImage(p_tb_currentBoxId, p_tb_images[img], x + p_tb_stuff[b + 3], itemY);
				}
			}
			gfx_setClip(clipX, clipY, clipW, clipH);
		}
	}
}
