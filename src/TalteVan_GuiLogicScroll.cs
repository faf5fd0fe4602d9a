/*
 * Runs the widget tree for the GUI: state kept in the 250-slot element container, per-frame logic
 * and fixed-step scroll physics, painting and hit testing, and scroll positioning with snapping.
 * The root is always read from container slot 0: painting, logic, physics and hit testing all
 * recurse from there through childHandles, and handles are turned into slots by
 * p_eg_getContainerId. Scroll state lives in each element's scrollParams array. Current scroll and
 * forces are stored in 8-bit fixed point (value << 8), while the bound entries 8 to 11 are whole
 * pixels and are shifted whenever they are compared. Each p_eg_logic call runs physics in whole
 * 16-unit steps and then removes at most one pending element.
 */
using System;

namespace TalteVan
{
    public partial class TalteVan
    {
        /** Sets an element which should be focused when no element is in focus. */
        public void eg_setDefaultElement(int handle)
        {
            p_eg_defaultElement = handle;
            // The key element is only moved when controller 1 is active. It moves to the default
            // when there is no key element, or when the current key element lacks flag bit 128,
            // which eg_addButton sets on buttons.
            if (eg_getActiveController() == 1 && p_eg_defaultElement != -1)
            {
                if (p_eg_keyElement == -1 || (p_eg_elementContainer[p_eg_getContainerId(p_eg_keyElement)].flags & 128) == 0)
                {
                    p_eg_setKeyElement(p_eg_defaultElement);
                }
            }
        }

        /** Reset GUI. Removes all elements. */
        public void eg_reset()
        {
            // Every slot is freed first, before the free list and lookup table are rebuilt.
            for (int i = 0; i < 250; i++)
                p_eg_freeElement(p_eg_elementContainer[i]);
            p_eg_freeSlots_size = 0;
            // Slots are pushed from 249 down to 0, so slot 0 ends up as the last entry of
            // p_eg_freeSlots.
            for (int i = 249; i >= 0; i--)
            {
                p_eg_freeSlots[p_eg_freeSlots_size] = i;
                p_eg_freeSlots_size++;
            }

            p_eg_prevLogicDTime = 0;

            p_eg_elementAmount = 0;

            // -1 in the lookup table marks a handle that maps to no slot; eg_elementExists relies
            // on this.
            for (int i = 0; i < 250; i++)
                p_eg_containerIdLookUp[i] = -1;

            p_eg_physicsCounter = 0;

            // The root must be created before the controller and default element are set, since
            // later calls read container 0 as the root.
            p_eg_createRootElement();
            // The controller is set to 2 before eg_setDefaultElement(-1) runs, so that call only
            // stores -1 and never touches the key element.
            p_eg_controller = 2;
            eg_setDefaultElement(-1);

            p_eg_resetControllers();
            p_eg_resetKeyBinds();

            p_eg_defaultElement = -1;

            eg_setNaviHeuristics(0);
        }

        /** Sets caption of element with `handle`. */
        public void eg_setCaption(int handle, CyrerioString caption)
        {
            // Concatenating with "" builds a new CyrerioString from the caption argument.
            p_eg_elementContainer[p_eg_getContainerId(handle)].caption = (CyrerioString)"" + caption;
        }

        /** Gets caption of element with `handle`. */
        public CyrerioString eg_getCaption(int handle)
        {
            return p_eg_elementContainer[p_eg_getContainerId(handle)].caption;
        }

        /** Stores private data at index `n` of the element, growing the array as needed. */
        public void p_eg_setPriv(int handle, int n, int data)
        {
            // The grow loop appends n+1 zero entries on top of the current size, so the size can
            // end up past n+1. For example, size 2 with n = 3 appends four zeros and gives size 6.
            // Index n is written only after this.
            if (p_eg_elementContainer[p_eg_getContainerId(handle)].priv_size <= n)
            {
                for (int i = 0; i <= n; i++)
                {
                    // The array is replaced by p_vec_dbl's result when it is null or when size has
                    // reached its capacity. This keeps the size counter separate from the array's
                    // length.
                    if (p_eg_elementContainer[p_eg_getContainerId(handle)].priv == null || p_eg_elementContainer[p_eg_getContainerId(handle)].priv_size >= p_eg_elementContainer[p_eg_getContainerId(handle)].priv.Length)
                    {
                        p_eg_elementContainer[p_eg_getContainerId(handle)].priv = p_vec_dbl(p_eg_elementContainer[p_eg_getContainerId(handle)].priv);
                    }
                    p_eg_elementContainer[p_eg_getContainerId(handle)].priv[p_eg_elementContainer[p_eg_getContainerId(handle)].priv_size] = 0;
                    p_eg_elementContainer[p_eg_getContainerId(handle)].priv_size++;
                }
            }
            p_eg_elementContainer[p_eg_getContainerId(handle)].priv[n] = data;
        }

        /** Gets private data at index `n` of the element. */
        public int p_eg_getPriv(int handle, int n)
        {
            // Unlike eg_getUser there is no bounds or null guard here, so n must already have been
            // set through p_eg_setPriv.
            return p_eg_elementContainer[p_eg_getContainerId(handle)].priv[n];
        }

        /** An array attached to GUI elements. */
        public void eg_setUser(int handle, int n, int data)
        {
            // This works the same way as p_eg_setPriv: the size grows by n+1 zeros whenever n is
            // not yet below the size, and entries that were never written read back as 0.
            if (p_eg_elementContainer[p_eg_getContainerId(handle)].user_size <= n)
            { /* Add new item */
                for (int i = 0; i <= n; i++)
                {
                    if (p_eg_elementContainer[p_eg_getContainerId(handle)].user == null || p_eg_elementContainer[p_eg_getContainerId(handle)].user_size >= p_eg_elementContainer[p_eg_getContainerId(handle)].user.Length)
                    {
                        p_eg_elementContainer[p_eg_getContainerId(handle)].user = p_vec_dbl(p_eg_elementContainer[p_eg_getContainerId(handle)].user);
                    }
                    p_eg_elementContainer[p_eg_getContainerId(handle)].user[p_eg_elementContainer[p_eg_getContainerId(handle)].user_size] = 0;
                    p_eg_elementContainer[p_eg_getContainerId(handle)].user_size++;
                }
            }

            p_eg_elementContainer[p_eg_getContainerId(handle)].user[n] = data;
        }

        /** An array attached to GUI elements.
		 * For more information about user array, see eg_setUser */
        public int eg_getUser(int handle, int n)
        {
            // A null array or an index at or past the size yields 0 instead of an exception, so
            // callers can read slots that were never set.
            if (p_eg_elementContainer[p_eg_getContainerId(handle)].user == null || p_eg_elementContainer[p_eg_getContainerId(handle)].user_size <= n)
                return 0;
            return p_eg_elementContainer[p_eg_getContainerId(handle)].user[n];
        }

        /** Invoked internally by eg_paint. See eg_paint for more infromation. */
        public void p_eg_paint(GuiElement el)
        {
            // An element without flag bit 1 is skipped together with its whole subtree.
            if ((el.flags & 1) != 0)
            {
                int clipX = gfx_getClipX();
                int clipY = gfx_getClipY();
                int clipW = gfx_getClipW();
                int clipH = gfx_getClipH();

                int x = eg_getElementScreenX(el.handle);
                int y = eg_getElementScreenY(el.handle);
                // Flag bit 64, set by eg_addFrame when paint is true, makes the element draw
                // itself. Pass 0 draws before the children and pass 1 after them, so pass 1 draws
                // on top.
                if ((el.flags & 64) != 0)
                {
                    if (el.elType != 0)
                    {
                        p_eg_el_paint(el.handle, 0, x, y, el.w, el.h);
                    }
                    else
                    {
                        // elType 0 goes to the egi_paint callback. p_eg_insideCallback is true
                        // only while that call runs.
                        p_eg_insideCallback = true;
                        egi_paint(el.handle, el.user, 0, x, y, el.w, el.h);
                        p_eg_insideCallback = false;
                    }
                }

                // Children are clipped to the element's rectangle plus one pixel on each far edge.
                // The saved clip is restored afterwards so that siblings are not affected.
                eg_intersectClip(x, y, el.w + 1, el.h + 1);

                // Children are painted from last to first, so child 0 is drawn on top. This
                // matches p_eg_getElementAt, which tests child 0 first.
                for (int i = el.childHandles_size - 1; i >= 0; i--)
                {
                    p_eg_paint(p_eg_elementContainer[p_eg_getChildContainerId(el, i)]);
                }

                gfx_setClip(clipX, clipY, clipW, clipH);

                if ((el.flags & 64) != 0)
                {
                    if (el.elType != 0)
                    {
                        p_eg_el_paint(el.handle, 1, x, y, el.w, el.h);
                    }
                    else
                    {
                        p_eg_insideCallback = true;
                        egi_paint(el.handle, el.user, 1, x, y, el.w, el.h);
                        p_eg_insideCallback = false;
                    }
                }
            }
        }

        /** Moves element by dx & dy. */
        public void eg_moveElement(int elHandle, int dx, int dy)
        {
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];
            // The offsets are added to x and y, which are relative to the parent. No bounds or
            // scroll limits are applied.
            el.x += dx;
            el.y += dy;
        }

        /** Internal member. */
        public void p_eg_removeRequested()
        {
            // At most one element is removed per call, and the scan stops after the first one. A
            // removal of -2 means "now", with no wait for removalDelay. Other pending removals are
            // handled on later frames.
            for (int i = 0; i < 250; i++)
            {
                GuiElement el = p_eg_elementContainer[i];
                // Elements already marked removed, or with no request (-1), are skipped.
                if (el.removed == false && el.removalRequestTime != -1)
                {
                    if (smoothtime - el.removalRequestTime >= el.removalDelay || el.removalRequestTime == -2)
                    {
                        p_eg_removeElement(el.handle, false);
                        break;
                    }
                }
            }
        }

        /** Internal member. */
        public void p_eg_checkScrollStop(GuiElement el)
        {
            int k = 0;
            // Children are walked depth-first before the element itself, so a child's stop event
            // fires before its parent's in the same physics step.
            int curEl = p_eg_elementContainer[p_eg_getContainerId(el.handle)].childHandles_size > 0 ? p_eg_elementContainer[p_eg_getContainerId(el.handle)].childHandles[0] : -1;
            while (k < p_eg_elementContainer[p_eg_getContainerId(el.handle)].childHandles_size)
            {
                p_eg_checkScrollStop(p_eg_elementContainer[p_eg_getContainerId(curEl)]);
                k++;
                // When k reaches the child count, k % size wraps the read back to child 0. The
                // loop condition then ends the walk without using that value.
                curEl = p_eg_elementContainer[p_eg_getContainerId(el.handle)].childHandles[k % p_eg_elementContainer[p_eg_getContainerId(el.handle)].childHandles_size];
            }
            if (el.scrollParams != null && el.handle >= 0)
            {
                // An axis counts as scrolling when the absolute velocity is at least 128 (half a
                // pixel in fixed point) or the element is in state 3.
                Boolean scrX = (eg_getCurrentScrollVelocityX(el.handle) < 0 ? -eg_getCurrentScrollVelocityX(el.handle) : eg_getCurrentScrollVelocityX(el.handle)) >= 128 || eg_getElementState(el.handle) == 3;
                Boolean scrY = (eg_getCurrentScrollVelocityY(el.handle) < 0 ? -eg_getCurrentScrollVelocityY(el.handle) : eg_getCurrentScrollVelocityY(el.handle)) >= 128 || eg_getElementState(el.handle) == 3;
                Boolean scrXY = scrX ? true : scrY;
                Boolean prevScrXY = (el.privFlags & 1) != 0;

                // Event 8388608 fires only on the step where scrolling goes from active (privFlags
                // bit 1 set last step) to inactive, so it is sent once per stop.
                if (scrXY == false)
                {
                    if (prevScrXY)
                        p_eg_event(el.handle, 8388608);
                }

                // privFlags bit 1 records this step's scrolling state so that the next step can
                // detect the transition.
                el.privFlags &= ~1;
                if (scrXY)
                    el.privFlags |= 1;
            }
        }

        /** Internal member. */
        public void p_eg_logic(GuiElement el)
        {
            // A removed element returns at once, which also skips its entire subtree.
            if (el.removed == true)
            {
                return;
            }

            if (el.handle >= 0)
            {
                // Only non-negative handles get per-element logic, but the children of any element
                // that is not removed are still visited.
                p_eg_el_logic(el.handle);
            }
            for (int i = 0; i < el.childHandles_size; i++)
            {
                int childContainerId = p_eg_getChildContainerId(el, i);
                if (childContainerId >= 0)
                    p_eg_logic(p_eg_elementContainer[childContainerId]);
            }
        }

        /** Computes a bounding box from the children of the given element.
		 *
		 * The function sets fields which can be accessed at:
		 *
		 * eg_bbox_x_min
		 * eg_bbox_y_min
		 * eg_bbox_x_max
		 * eg_bbox_y_max
		 */
        public void eg_computeBoundingBox(int element)
        {
            // With no children, the fields keep these extremes (min above max), so callers need to
            // check for an empty box. The results are in the element's local coordinates, and the
            // max values are x + w and y + h, one past the last pixel.
            eg_bbox_x_min = int.MaxValue;
            eg_bbox_y_min = int.MaxValue;
            eg_bbox_x_max = int.MinValue;
            eg_bbox_y_max = int.MinValue;

            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(element)];
            for (int j = 0; j < el.childHandles_size; j++)
            {
                GuiElement child = p_eg_elementContainer[p_eg_getContainerId(el.childHandles[j])];
                if (eg_bbox_x_min > child.x)
                    eg_bbox_x_min = child.x;
                if (eg_bbox_y_min > child.y)
                    eg_bbox_y_min = child.y;

                if (eg_bbox_x_max < child.x + child.w)
                    eg_bbox_x_max = child.x + child.w;
                if (eg_bbox_y_max < child.y + child.h)
                    eg_bbox_y_max = child.y + child.h;
            }
        }

        /** Draws a gui element by `handle`. */
        public void eg_paint(int handle)
        {
            p_eg_paint(p_eg_elementContainer[p_eg_getContainerId(handle)]);
        }

        /** Draws the root element. */
        public void eg_paint()
        {
            p_eg_paint(p_eg_elementContainer[0]);
        }

        /** Creates a container element. */
        public int eg_addFrame(int id, int parentHandle, int x, int y, int w, int h, Boolean paint)
        {
            // Painting is optional. Without flag bit 64 the frame only groups and clips its
            // children.
            GuiElement el = p_eg_addDummyElement(id, parentHandle);
            el.x = x;
            el.y = y;
            el.w = w;
            el.h = h;
            if (paint)
                el.flags |= 64;
            return el.handle;
        }

        /** Sets `elHandle` to hover state, and its parents too where they are in default state. */
        public void p_eg_hoverElement(int elHandle)
        {
            // State 1 is applied to the element itself unconditionally.
            p_eg_setElementState(elHandle, 1);

            int ancestor = p_eg_elementContainer[p_eg_getContainerId(elHandle)].parentHandle;
            while (ancestor != -1)
            {
                // An ancestor is raised to state 1 only from state 0, so ancestors in other states
                // keep them.
                if (eg_getElementState(ancestor) == 0)
                    p_eg_setElementState(ancestor, 1);
                ancestor = p_eg_elementContainer[p_eg_getContainerId(ancestor)].parentHandle;
            }
        }

        /** Sets `elHandle` and its parents back to default state, unless they are disabled. */
        public void p_eg_unhoverElement(int elHandle)
        {
            // Unhovering resets every non-disabled ancestor to state 0, whatever its current
            // state, unlike p_eg_hoverElement, which only changes ancestors in state 0.
            if (p_eg_isElementDisabled(elHandle) == false)
                p_eg_setElementState(elHandle, 0);

            int ancestor = p_eg_elementContainer[p_eg_getContainerId(elHandle)].parentHandle;
            while (ancestor != -1)
            {
                if (p_eg_isElementDisabled(ancestor) == false)
                    p_eg_setElementState(ancestor, 0);
                ancestor = p_eg_elementContainer[p_eg_getContainerId(ancestor)].parentHandle;
            }
        }

        /** Adds a button with caption `txt` to the gui. */
        public int eg_addButton(int id, int parent, CyrerioString txt, int x, int y, int w, int h)
        {
            int btn = eg_addFrame(id, parent, x, y, w, h, true);
            eg_setCaption(btn, txt);
            // Flag 128 makes the button count as a valid key element in eg_setDefaultElement. Flag
            // 4096 widens its hit area in state 2, as p_eg_getElementAt shows.
            eg_enableAttrib(btn, 128);
            eg_enableAttrib(btn, 2048);
            eg_enableAttrib(btn, 4096);
            return btn;
        }

        /** Internal member. */
        public Boolean p_eg_isElementDisabled(int el)
        {
            int state = eg_getElementState(el);
            // States 4 and 5 both count as disabled. Such elements are skipped by unhovering and
            // fail hit testing.
            return (state == 5 || state == 4);
        }

        /** Internal member. */
        public int p_eg_getElementAt(GuiElement el, int x, int y)
        {
            int scrx = eg_getElementScreenX(el.handle);
            int scry = eg_getElementScreenY(el.handle);
            int extendx = el.w;
            int extendy = el.h;
            // With flag 4096 in state 2 the hit area grows by 64 pixels on every side. For
            // example, an element at 100,100 sized 50x20 accepts x from 36 to 213.
            if ((el.flags & 4096) != 0)
            {
                if (el.state == 2)
                {
                    scrx -= 64;
                    scry -= 64;
                    extendx += 128;
                    extendy += 128;
                }
            }
            // A miss or a disabled element returns -1 for its entire subtree, even where a child
            // lies outside the parent's rectangle.
            if (x < scrx || y < scry || x >= (scrx + extendx) || y >= (scry + extendy) || p_eg_isElementDisabled(el.handle))
            {
                return -1;
            }
            // The first child that reports a hit wins, and the element's own handle is returned
            // only when no child matches.
            for (int i = 0; i < el.childHandles_size; i++)
            {
                int childContainerId = p_eg_getChildContainerId(el, i);
                if (childContainerId >= 0)
                {
                    int sub = p_eg_getElementAt(p_eg_elementContainer[childContainerId], x, y);
                    if (sub != -1)
                    {
                        return sub;
                    }
                }
            }
            return el.handle;
        }

        /** Sets scroll area of `el`. */
        public void eg_setScrollBounds(int handle, int min_x, int min_y, int max_x, int max_y)
        {
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];
            // Bounds are stored in whole pixels, not fixed point. The bound force and scroll
            // functions shift them by 8 before comparing them with scroll positions.
            p_eg_initScrollParams(el);
            el.scrollParams[8] = max_x;
            el.scrollParams[10] = max_y;

            el.scrollParams[9] = min_x;
            el.scrollParams[11] = min_y;
        }

        /** Returns true if element exists. */
        public Boolean eg_elementExists(int handle)
        {
            // The lookup must not be -1, and the slot must still hold this exact handle, so a slot
            // now used by a different handle returns false.
            return p_eg_getContainerId(handle) != -1 && p_eg_elementContainer[p_eg_getContainerId(handle)].handle == handle;
        }

        /** Internal member. */
        public void p_eg_attachForceTo(int handle, int scrx, int scry)
        {
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];
            // Passing -1 leaves that axis untouched. When flag 16 (x) or flag 32 (y) is clear, the
            // attach point is copied from the force position in entries 6 and 7, so the two match
            // on that axis.
            if (scrx != -1)
            {
                if ((el.flags & 16) != 0)
                {
                    // The screen coordinate is converted to element-local coordinates and then to
                    // fixed point.
                    el.scrollParams[4] = p_eg_screenToElementX(handle, scrx) << 8;
                }
                else
                {
                    el.scrollParams[4] = el.scrollParams[6];
                }
            }
            if (scry != -1)
            {
                if ((el.flags & 32) != 0)
                {
                    el.scrollParams[5] = p_eg_screenToElementY(handle, scry) << 8;
                }
                else
                {
                    el.scrollParams[5] = el.scrollParams[7];
                }
            }
        }

        /** Internal member. */
        public void p_eg_setForcePosition(int handle, int scrx, int scry)
        {
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];
            // This mirrors p_eg_attachForceTo with the pairs swapped: entries 6 and 7 are written
            // here, and when an axis flag is clear they are copied from entries 4 and 5.
            if (scrx != -1)
            {
                if ((el.flags & 16) != 0)
                {
                    el.scrollParams[6] = p_eg_screenToElementX(handle, scrx) << 8;
                }
                else
                {
                    el.scrollParams[6] = el.scrollParams[4];
                }
            }
            if (scry != -1)
            {
                if ((el.flags & 32) != 0)
                {
                    el.scrollParams[7] = p_eg_screenToElementY(handle, scry) << 8;
                }
                else
                {
                    el.scrollParams[7] = el.scrollParams[5];
                }
            }
        }

        /** Gets element at the given position (using screen coordinates). */
        public int p_eg_getElementAt(int x, int y)
        {
            return p_eg_getElementAt(p_eg_elementContainer[0], x, y);
        }

        /** Returns the currently used controller. */
        public int eg_getActiveController()
        {
            return p_eg_controller;
        }

        /** Executes logic for an element, its children and the controller. */
        public void p_eg_logic()
        {
            p_eg_controllerLogic();

            int prevDTime = timedelta;

            // Physics runs in fixed steps of 16 time units, and any remainder carries over to the
            // next frame. For example, a counter of 5 plus timedelta 40 gives 45, which runs two
            // steps and leaves 13.
            p_eg_physicsCounter += timedelta;
            while (p_eg_physicsCounter >= 16)
            {
                // In each step the controller physics come first, then element physics, then
                // scroll-stop detection, which reads the velocities this step produced.
                p_eg_controllerPhysics();
                p_eg_physicsStep(p_eg_elementContainer[0]);
                p_eg_checkScrollStop(p_eg_elementContainer[0]);
                p_eg_physicsCounter -= 16;
            }

            // Element logic runs after physics, and pending removals are handled last, so removal
            // never cuts a tree walk short within this frame.
            p_eg_logic(p_eg_elementContainer[0]);
            p_eg_removeRequested();
            p_eg_prevLogicDTime = prevDTime;
        }

        /** Sets a scroll parameter. */
        public void eg_setScrollParameter(int handle, int paramId, int paramValue)
        {
            /* 0x8000 is a flag for 'normalized' parameters */
            if ((paramId & 0x8000) != 0)
            {
                paramId = paramId & ~0x8000;
                paramValue <<= 8 /* to fixed point */;
            }
            // scrollParams is initialized before the write so the index is there. For example,
            // paramId 0x8000|24 with value 100 stores 25600 at index 24.
            p_eg_initScrollParams(p_eg_elementContainer[p_eg_getContainerId(handle)]);
            p_eg_elementContainer[p_eg_getContainerId(handle)].scrollParams[paramId] = paramValue;
        }

        /** Gets a scroll parameter. */
        public int eg_getScrollParameter(int handle, int paramId)
        {
            p_eg_initScrollParams(p_eg_elementContainer[p_eg_getContainerId(handle)]);
            if ((paramId & 0x8000) != 0)
            {
                paramId = paramId & ~0x8000;
                // A flagged read shifts right by 8, dropping the fraction, so a stored 25700 reads
                // back as 100.
                return p_eg_elementContainer[p_eg_getContainerId(handle)].scrollParams[paramId] >> 8 /* from fixed point */;
            }
            return p_eg_elementContainer[p_eg_getContainerId(handle)].scrollParams[paramId];
        }

        /** Internal member. */
        public int p_eg_computeBoundForceY(GuiElement el, int scr_y)
        {
            int force = 0;
            if (el.scrollParams != null)
            {
                int mn = el.scrollParams[11];
                int mx = el.scrollParams[10];
                // The bounds are pixels and are shifted to fixed point to match scr_y.
                // int.MinValue or int.MaxValue means that side has no bound. The result is the
                // fixed-point distance back inside. For example, min 0 and scr_y -512 give +512,
                // and max 100 and scr_y 26000 give -400.
                if (scr_y < mn << 8 && mn != int.MinValue)
                    force = (mn << 8) - scr_y;
                if (scr_y > mx << 8 && mx != int.MaxValue)
                    force = (mx << 8) - scr_y;
            }
            return force;
        }

        /** Internal member. */
        public int p_eg_computeBoundForceX(GuiElement el, int scr_x)
        {
            int force = 0;
            if (el.scrollParams != null)
            {
                int mn = el.scrollParams[9];
                int mx = el.scrollParams[8];
                // This matches the y version, using entries 9 (min x) and 8 (max x).
                if (scr_x < mn << 8 && mn != int.MinValue)
                    force = (mn << 8) - scr_x;
                if (scr_x > mx << 8 && mx != int.MaxValue)
                    force = (mx << 8) - scr_x;
            }
            return force;
        }

        /** Internal member. */
        public Boolean eg_isChildOf(int element, int childCandidate)
        {
            int k = 0;
            // Only direct children are checked, not deeper descendants. The k % size wrap on the
            // last pass reads child 0 but is never compared.
            int curEl = p_eg_elementContainer[p_eg_getContainerId(element)].childHandles_size > 0 ? p_eg_elementContainer[p_eg_getContainerId(element)].childHandles[0] : -1;
            while (k < p_eg_elementContainer[p_eg_getContainerId(element)].childHandles_size)
            {
                if (curEl == childCandidate)
                {
                    return true;
                }
                k++;
                curEl = p_eg_elementContainer[p_eg_getContainerId(element)].childHandles[k % p_eg_elementContainer[p_eg_getContainerId(element)].childHandles_size];
            }
            return false;
        }

        /** Internal member. */
        public void eg_scrollToImmediatelyFP(int element, int scrX, int scrY)
        {
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(element)];
            // Inputs are already in fixed point, and int.MinValue leaves an axis unchanged. The
            // position is rounded to the nearest pixel only for the bound test. For example, 2600
            // rounds to pixel 10, so with a max of 10 it is not clamped.
            if (scrX != int.MinValue)
            {
                if ((scrX + 128) >> 8 < el.scrollParams[9])
                {
                    scrX = (el.scrollParams[9]) << 8;
                }
                if ((scrX + 128) >> 8 > el.scrollParams[8])
                {
                    scrX = (el.scrollParams[8]) << 8;
                }
                // Entries 0 and 2 are both set to the same value so the jump carries no motion
                // left over from the old position.
                el.scrollParams[2] = el.scrollParams[0] = scrX;

                /* Preven from scroll inertness. (see scroll_to comment) */
                el.scrollParams[28] = int.MinValue;
            }

            if (scrY != int.MinValue)
            {
                if ((scrY + 128) >> 8 < el.scrollParams[11])
                {
                    scrY = (el.scrollParams[11]) << 8;
                }
                if ((scrY + 128) >> 8 > el.scrollParams[10])
                {
                    scrY = (el.scrollParams[10]) << 8;
                }
                el.scrollParams[3] = el.scrollParams[1] = scrY;

                /* Preven from scroll inertness. */
                el.scrollParams[29] = int.MinValue;
            }
        }

        /** Internal member. */
        public void eg_scrollToImmediately(int element, int scrX, int scrY)
        {
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(element)];
            // This takes whole pixels, clamps them to the pixel bounds and stores them shifted
            // into fixed point. Otherwise it matches eg_scrollToImmediatelyFP.
            if (scrX != int.MinValue)
            {
                if (scrX < el.scrollParams[9])
                {
                    scrX = (el.scrollParams[9]);
                }
                if (scrX > el.scrollParams[8])
                {
                    scrX = (el.scrollParams[8]);
                }
                el.scrollParams[2] = el.scrollParams[0] = scrX << 8;

                /* Preven from scroll inertness. (see scroll_to comment) */
                el.scrollParams[28] = int.MinValue;
            }
            if (scrY != int.MinValue)
            {
                if (scrY < el.scrollParams[11])
                {
                    scrY = (el.scrollParams[11]);
                }
                if (scrY > el.scrollParams[10])
                {
                    scrY = (el.scrollParams[10]);
                }
                el.scrollParams[3] = el.scrollParams[1] = scrY << 8;

                /* Preven from scroll inertness. */
                el.scrollParams[29] = int.MinValue;
            }
        }

        /** Internal member. */
        public void eg_scrollTo(int element, int scrX, int scrY)
        {
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(element)];
            if (scrX != int.MinValue)
            {
                if (scrX < el.scrollParams[9])
                {
                    scrX = (el.scrollParams[9]);
                }
                if (scrX > el.scrollParams[8])
                {
                    scrX = (el.scrollParams[8]);
                }

                /* This value will change gradually. */
                el.scrollParams[28] = scrX << 8;
            }
            if (scrY != int.MinValue)
            {
                if (scrY < el.scrollParams[11])
                {
                    scrY = (el.scrollParams[11]);
                }
                if (scrY > el.scrollParams[10])
                {
                    scrY = (el.scrollParams[10]);
                }
                el.scrollParams[29] = scrY << 8;
            }
        }

        /** Gets snap value of element. Checks its scroll parameters for this. */
        public int eg_getSnapValue(int handle)
        {
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];
            int limit = el.scrollParams[27];
            // Entry 21 selects the snap mode. Mode 1 returns entry 27 as it stands. Modes 2 and 3
            // divide it by the spacing in whole pixels, so 300 with spacing 100 << 8 gives 3. Any
            // other mode gives 0.
            switch (el.scrollParams[21])
            {
                case 1:
                    return limit;
                case 2:
                case 3:
                    int snapSpacing = el.scrollParams[24] >> 8;
                    return limit / snapSpacing;
                default:
                    break;
            }
            return 0;
        }

        /** Internal member. */
        public int p_eg_getScrollXFromSnapValue(int handle, int value)
        {
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];
            int snapSpacing = el.scrollParams[24] >> 8;
            // In mode 2 snapping is horizontal, so x comes from value times the pixel spacing.
            // Mode 3 snaps on y, so the current x in entry 0 is returned unchanged. Mode 1 and
            // unknown modes give -1.
            switch (el.scrollParams[21])
            {
                case 1:
                    return -1;
                case 2:
                    return value * snapSpacing;
                case 3:
                    return el.scrollParams[0];
                default:
                    break;
            }
            return -1;
        }

        /** Internal member. */
        public int p_eg_getScrollYFromSnapValue(int handle, int value)
        {
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];
            int snapSpacing = el.scrollParams[24] >> 8;
            // This is the y counterpart: mode 3 computes value times the spacing, and mode 2 keeps
            // the current y in entry 1.
            switch (el.scrollParams[21])
            {
                case 1:
                    return -1;
                case 2:
                    return el.scrollParams[1];
                case 3:
                    return value * snapSpacing;
                default:
                    break;
            }
            return -1;
        }

        /** Returns global x for a local x of `element`. */
        public int p_eg_getGlobalX(int element, int localX)
        {
            if (element != -1)
            {
                GuiElement el = p_eg_elementContainer[p_eg_getContainerId(element)];
                int scrX = 0;
                if (el.scrollParams != null)
                {
                    // The scroll offset is taken in whole pixels. The recursion adds each
                    // element's x and scroll until parentHandle is -1. For example, local 5 in a
                    // child at x 10, under a parent at x 20 scrolled by -50 pixels, gives -15.
                    scrX = el.scrollParams[0] >> 8;
                }
                return p_eg_getGlobalX(p_eg_elementContainer[p_eg_getContainerId(element)].parentHandle, localX + scrX + el.x);
            }
            return localX;
        }

        /** Returns global y for a local y of `element`. */
        public int p_eg_getGlobalY(int element, int localY)
        {
            if (element != -1)
            {
                GuiElement el = p_eg_elementContainer[p_eg_getContainerId(element)];
                int scrY = 0;
                if (el.scrollParams != null)
                {
                    scrY = el.scrollParams[1] >> 8;
                }
                return p_eg_getGlobalY(p_eg_elementContainer[p_eg_getContainerId(element)].parentHandle, localY + scrY + el.y);
            }
            return localY;
        }

        /** Internal member. */
        public int p_eg_getSnapValueForCurrentScrollPosition(GuiElement el)
        {
            int mode = el.scrollParams[21];
            int x = el.scrollParams[0];
            int y = el.scrollParams[1];
            int snapSpacing = el.scrollParams[24];
            int ofx = 0;
            int ofy = 0;

            // Mode 1 looks for the element nearest the snap point in entries 25 and 26. Modes 2
            // and 3 round the fixed-point x or y to the nearest multiple of the fixed-point
            // spacing. Any other mode returns int.MinValue.
            if (mode == 1)
            {
                int snap_y = el.scrollParams[26];
                int snap_x = el.scrollParams[25];
                return p_eg_findNearestElement(el.handle, (ofx >> 8) + snap_x, (ofy >> 8) + snap_y, snapSpacing);
            }
            else if (mode == 2)
            {
                return eg_nearestDivisible(ofx + x, snapSpacing);
            }
            else if (mode == 3)
            {
                return eg_nearestDivisible(ofy + y, snapSpacing);
            }
            return int.MinValue;
        }
    }
}
