/*
 * Handles pointer, keypad and key-bind input for the GUI element tree held in the partial TalteVan
 * class, along with handle-to-slot lookup and dispatch to built-in element types such as the
 * slider. Each frame, p_eg_pointerLogic reads the last touch point, smooths its velocity and
 * updates hover. Through p_eg_pointerCheckDrags it turns a press (state 2) into a drag (state 3)
 * once the pointer moves far enough. p_eg_setPointerState runs every enter and leave side effect
 * and records where and when the state changed. Key presses go to p_eg_keyEvent, which fires
 * matching key binds first and otherwise moves the key-focus element using eg_navigate and the
 * tracing routines.
 */
using Microsoft.Devices;

namespace TalteVan {
    public partial class TalteVan {

        #region GuiElement
        /// <summary>
        /// Records which container slot holds a handle. Handles below 250 index the lookup table
        /// directly, and larger ones fold into indices 1..249 by handle % 249 + 1. For example, 250
        /// gives 250 % 249 + 1 = 2 and 498 gives 0 + 1 = 1, so handle 250 shares lookup index 2
        /// with handle 2.
        /// </summary>
        public void p_eg_setContainerIdLookUp(int handle, int slot)
        {
            int lookupIndex;
            if(handle >= 250)
            {
                lookupIndex = handle % 249 + 1;
            }else
            {
                lookupIndex = handle;
            }
            p_eg_containerIdLookUp[lookupIndex] = slot;
        }

        /// <summary>
        /// Mirrors the folding in p_eg_setContainerIdLookUp so a handle reads back the slot stored
        /// for it. Any negative handle, including -1, yields -1 without touching the table.
        /// </summary>
        public int p_eg_getContainerId(int handle)
        {
            if (handle >= 0)
            {
                if (handle < 250)
                {
                    return p_eg_containerIdLookUp[handle];
                }
                else
                {
                    return p_eg_containerIdLookUp[handle % 249 + 1];
                }
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Advances p_eg_currentHandle until p_eg_getContainerId reports -1 for it, meaning its
        /// folded lookup index holds no slot. The handle it returns is also left in
        /// p_eg_currentHandle, so the next search starts after it.
        /// </summary>
        public int p_eg_getNextHandle()
        {
            int safety = 0;
            do
            {
                p_eg_currentHandle++;
                safety++;
            } while (p_eg_getContainerId(p_eg_currentHandle) != -1);
            return p_eg_currentHandle;
        }
        #endregion

        #region POINTER_GESTURE
        /// <summary>
        /// The sample velocity is dx * 1000 / timedelta, computed with 10 extra fraction bits that
        /// are shifted back out. Then an exponential filter whose weight grows with frame time
        /// blends it into the stored velocity. Example: dx=5 and timedelta=20 give a sample of 250
        /// and Falpha=(20&lt;&lt;16)/50=26214 (about 0.4). From a stored 0, the new velocity is
        /// 26214*250&gt;&gt;16 = 99. At timedelta 50 or more the weight clamps to 1.0 and the
        /// sample replaces the old value. It must run before p_eg_pointerPrevX/Y are overwritten.
        /// </summary>
        public void p_eg_computePointerVelocity()
        {
            int dx = p_eg_getPointerX() - p_eg_pointerPrevX;
            int dy = p_eg_getPointerY() - p_eg_pointerPrevY;
            int sampleVX = timedelta > 0 ? ((dx * 1000 << (16 - 6)) / timedelta >> (16 - 6)) : 0; //* 1000 / timedelta
            int sampleVY = timedelta > 0 ? ((dy * 1000 << (16 - 6)) / timedelta >> (16 - 6)) : 0; //* 1000 / timedelta
            int Falpha = (timedelta << 16) / 50;
            if (Falpha > 65536) Falpha = 65536;
            int Falphainv = 65536 - Falpha;
            p_eg_pointerVX = (Falpha * sampleVX >> 16) + (Falphainv * p_eg_pointerVX >> 16);
            p_eg_pointerVY = (Falpha * sampleVY >> 16) + (Falphainv * p_eg_pointerVY >> 16);
        }

        /// <summary>
        /// While dragging, this keeps the force anchor of each dragged element on the pointer, but
        /// only along that drag's axis. The -1 argument leaves the other axis alone.
        /// </summary>
        public void p_eg_pointerPhysics()
        {
             if (p_eg_pointerState == 3) {
                if (p_eg_pointerDraggingHoriz != -1) {
                    p_eg_setForcePosition(p_eg_pointerDraggingHoriz, p_eg_getPointerX(), -1);
                }
                if (p_eg_pointerDraggingVert != -1) {
                    p_eg_setForcePosition(p_eg_pointerDraggingVert, -1, p_eg_getPointerY());
                }
            }
        }

        /// <summary>
        /// Before a drag starts on an axis, that axis counts as moved only once the pointer is more
        /// than 15 px from where the pointer state last changed. Once a drag is active, any nonzero
        /// frame delta counts. A new drag starts only if an element listens for the axis's event
        /// mask at the previous pointer position and its state is not 5.
        /// </summary>
        public void p_eg_pointerCheckDrags()
        {
            int dx = p_eg_getPointerX() - p_eg_pointerPrevX;
            bool hasMovedHoriz = (p_eg_pointerDraggingHoriz == -1 ? (((p_eg_getPointerX() - p_eg_pointerXOnStateChange) < 0 ? -(p_eg_getPointerX() - p_eg_pointerXOnStateChange) : (p_eg_getPointerX() - p_eg_pointerXOnStateChange)) > 15) : (dx != 0));
            int dy = p_eg_getPointerY() - p_eg_pointerPrevY;
            bool hasMovedVert = (p_eg_pointerDraggingVert == -1 ? (((p_eg_getPointerY() - p_eg_pointerYOnStateChange) < 0 ? -(p_eg_getPointerY() - p_eg_pointerYOnStateChange) : (p_eg_getPointerY() - p_eg_pointerYOnStateChange)) > 15) : (dy != 0));
            if (hasMovedHoriz) {
                // The hit test uses the previous pointer position, which is where the movement
                // began.
                int listenerH = p_eg_getElementListeningEventsAt(896, p_eg_pointerPrevX, p_eg_pointerPrevY);
                if ((p_eg_pointerDraggingHoriz == -1) && (listenerH != -1) &&
                    (eg_getElementState(listenerH) != 5))
                {
                    // If the state really changes here, p_eg_setPointerState overwrites
                    // p_eg_pointerPrevX with the current pointer X, so the attach call below uses
                    // the current position. dx was computed earlier, so it still holds this
                    // frame's delta.
                    p_eg_setPointerState(3);
                    p_eg_pointerDraggingHoriz = listenerH;
                    p_eg_setElementState(p_eg_pointerDraggingHoriz, 3);
                    p_eg_attachForceTo(p_eg_pointerDraggingHoriz, p_eg_pointerPrevX, -1);
                    p_eg_setEventParam(0, dx);
                    // Params 2 and 3 carry the pointer position relative to the element's screen
                    // origin. The release path in p_eg_setPointerState uses the same convention.
                    p_eg_setEventParam(2, p_eg_getPointerX() - eg_getElementScreenX(p_eg_pointerDraggingHoriz));
                    p_eg_setEventParam(3, p_eg_getPointerY() - eg_getElementScreenY(p_eg_pointerDraggingHoriz));
                    p_eg_event(p_eg_pointerDraggingHoriz, 512);
                    p_eg_setForcePosition(p_eg_pointerDraggingHoriz, p_eg_getPointerX(), -1);
                    p_eg_event(p_eg_pointerDraggingHoriz, 128);
                }
                // This runs on every qualifying frame and goes to whatever handle
                // p_eg_pointerDraggingHoriz holds. When a drag has just started, the element
                // therefore receives event 512 twice in this call.
                p_eg_setEventParam(0, dx);
                p_eg_event(p_eg_pointerDraggingHoriz, 512);
            }
            if (hasMovedVert) {
                // The vertical path mirrors the horizontal one, but uses mask 28672, param 1 for
                // dy, and events 16384, 4096 and 8192. It also drops the drag if the looked-up
                // element no longer exists.
                int listenerV = p_eg_getElementListeningEventsAt(28672, p_eg_pointerPrevX, p_eg_pointerPrevY);
                if ((p_eg_pointerDraggingVert == -1) && (listenerV != -1) &&
                    (eg_getElementState(listenerV) != 5)) {
                    p_eg_setPointerState(3);
                    p_eg_pointerDraggingVert = p_eg_getElementListeningEventsAt(28672, p_eg_pointerPrevX, p_eg_pointerPrevY);
                    p_eg_setElementState(p_eg_pointerDraggingVert, 3);
                    if (!eg_elementExists(p_eg_pointerDraggingVert))
                    {
                        p_eg_pointerDraggingVert = -1;
                    }
                    else
                    {
                        p_eg_attachForceTo(p_eg_pointerDraggingVert, -1, p_eg_pointerPrevY);
                        p_eg_setEventParam(1, dy);
                        p_eg_setEventParam(2, p_eg_getPointerX() - eg_getElementScreenX(p_eg_pointerDraggingVert));
                        p_eg_setEventParam(3, p_eg_getPointerY() - eg_getElementScreenY(p_eg_pointerDraggingVert));
                        p_eg_event(p_eg_pointerDraggingVert, 16384);
                        p_eg_setForcePosition(p_eg_pointerDraggingVert, -1, p_eg_getPointerY());
                        p_eg_event(p_eg_pointerDraggingVert, 4096);
                    }
                }
                p_eg_setEventParam(1, dy);
                p_eg_event(p_eg_pointerDraggingVert, 16384);
            }
        }

        /// <summary>
        /// Runs once per frame. It computes velocity from the previous position, updates hover,
        /// advances the press and drag logic for the current state, and only at the end stores this
        /// frame's pointer position and hover element for the next call.
        /// </summary>
        public void p_eg_pointerLogic()
        {
            int phover = p_eg_getPointerHoverElement();
            int px = p_eg_getPointerX();
            int py = p_eg_getPointerY();
            p_eg_computePointerVelocity();
            // A hover handle from the previous frame may have been deleted since then, so it is
            // forgotten before any unhover call uses it.
            if (!p_eg_handleExists(p_eg_pointerPrevHoverElement)) {
                p_eg_pointerPrevHoverElement = -1;
            }
            if ((phover == -1) && (p_eg_pointerPrevHoverElement != -1)) {
                p_eg_unhoverElement(p_eg_pointerPrevHoverElement);
                p_eg_pointerPrevHoverElement = -1;
            }
            switch (p_eg_pointerState) {
                case 3:
                case 1: {
                    if (p_eg_pointerState == 3) {
                        p_eg_getElementListeningEventsAt(29568, p_eg_getPointerX(), p_eg_getPointerY());
                        p_eg_pointerCheckDrags();
                    }
                    // The previously hovered element keeps its highlight while it is the one being
                    // dragged (element state 3).
                    if ((p_eg_pointerPrevHoverElement != phover) && (p_eg_pointerPrevHoverElement != -1)) {
                        if (eg_getElementState(p_eg_pointerPrevHoverElement) != 3) {
                            p_eg_unhoverElement(p_eg_pointerPrevHoverElement);
                        }
                    }
                    if (!eg_elementExists(phover)) {
                        phover = -1;
                    }
                    else if ((eg_getElementState(phover) != 1) && (eg_getElementState(phover) != 3)) {
                        p_eg_hoverElement(phover);
                    }
                    break;
                }
                case 2: {
                    // Once a pressed pointer slides off the element it pressed, that element goes
                    // back to state 0. Because it is then no longer in state 2, the release in
                    // p_eg_setPointerState sends it no event 64.
                    if (phover != p_eg_pointerPrevHoverElement) {
                        p_eg_setElementState(p_eg_pointerPrevHoverElement, 0);
                    }
                    // A press can become a drag here, which moves the state to 3.
                    p_eg_pointerCheckDrags();
                    break;
                }
            }
            p_eg_pointerPrevX = p_eg_getPointerX();
            p_eg_pointerPrevY = p_eg_getPointerY();
            p_eg_pointerPrevHoverElement = phover;
        }

        /// <summary>
        /// Assigns state 1 directly, so none of the transition effects in p_eg_setPointerState run.
        /// p_eg_initPointer goes through p_eg_setPointerState and does run them if the state
        /// differs.
        /// </summary>
        public void p_eg_resetPointer()
        {
            p_eg_pointerState = 1;
            p_eg_pointerPrevHoverElement = -1;
            p_eg_pointerVX = p_eg_pointerVY = 0;
            p_eg_pointerDraggingHoriz = -1;
            p_eg_pointerDraggingVert = -1;
        }

        public void p_eg_initPointer()
        {
            p_eg_setPointerState(1);
            p_eg_pointerPrevHoverElement = -1;
            p_eg_pointerVX = p_eg_pointerVY = 0;
            p_eg_pointerDraggingHoriz = -1;
            p_eg_pointerDraggingVert = -1;
        }

        /// <summary>
        /// Does nothing when the state is unchanged. Otherwise the order matters. Entering state 2
        /// marks the element under the pointer. Leaving state 2 for anything but a drag sends event
        /// 64 if the pointer is still over an element in state 2. Leaving state 3 releases every
        /// active drag axis. Finally the position and time of the change are recorded, and
        /// p_eg_pointerCheckDrags measures its 15 px threshold from that position.
        /// </summary>
        public void p_eg_setPointerState(int state)
        {
            if (state != p_eg_pointerState) {
                if (state == 2) {
                    p_eg_setElementState(p_eg_getPointerHoverElement(), 2);
                }
                if (p_eg_pointerState == 2) {
                    int phover = p_eg_getPointerHoverElement();
                    if ((state != 3) && (eg_getElementState(phover) == 2)) {
                        p_eg_setEventParam(2, p_eg_getPointerX() - eg_getElementScreenX(phover));
                        p_eg_setEventParam(3, p_eg_getPointerY() - eg_getElementScreenY(phover));
                        p_eg_event(phover, 64);
                    }
                }
                if (p_eg_pointerState == 3) {
                    if (p_eg_pointerDraggingHoriz != -1) {
                        // Clears the force anchor and attachment before the element is reset to
                        // state 0 and told the drag ended, using event 256 here and 8192 for the
                        // vertical axis.
                        p_eg_setForcePosition(p_eg_pointerDraggingHoriz, 0, 0);
                        p_eg_attachForceTo(p_eg_pointerDraggingHoriz, 0, 0);
                        p_eg_setElementState(p_eg_pointerDraggingHoriz, 0);
                        p_eg_setEventParam(2, p_eg_getPointerX() - eg_getElementScreenX(p_eg_pointerDraggingHoriz));
                        p_eg_setEventParam(3, p_eg_getPointerY() - eg_getElementScreenY(p_eg_pointerDraggingHoriz));
                        p_eg_event(p_eg_pointerDraggingHoriz, 256);
                        p_eg_pointerDraggingHoriz = -1;
                    }
                    if (p_eg_pointerDraggingVert != -1) {
                        p_eg_setForcePosition(p_eg_pointerDraggingVert, 0, 0);
                        p_eg_attachForceTo(p_eg_pointerDraggingVert, 0, 0);
                        p_eg_setElementState(p_eg_pointerDraggingVert, 0);
                        p_eg_setEventParam(2, p_eg_getPointerX() - eg_getElementScreenX(p_eg_pointerDraggingVert));
                        p_eg_setEventParam(3, p_eg_getPointerY() - eg_getElementScreenY(p_eg_pointerDraggingVert));
                        p_eg_event(p_eg_pointerDraggingVert, 8192);
                        p_eg_pointerDraggingVert = -1;
                    }
                }
                p_eg_pointerPrevX = p_eg_pointerXOnStateChange = p_eg_getPointerX();
                p_eg_pointerPrevY = p_eg_pointerYOnStateChange = p_eg_getPointerY();
                p_eg_pointerStateTime = smoothtime;
                p_eg_pointerState = state;
            }
        }

        public int p_eg_getPointerHoverElement()
        {
            return p_eg_getElementAt(p_eg_getPointerX(), p_eg_getPointerY());
        }

        /// <summary>
        /// Pointer coordinates come from the touch slot indexed by p_mt_last, so every pointer
        /// routine follows that one touch.
        /// </summary>
        public int p_eg_getPointerX()
        {
            return p_touchdata[p_mt_last].upx;
        }

        public int p_eg_getPointerY()
        {
            return p_touchdata[p_mt_last].upy;
        }

        /// <summary>
        /// Resetting the previous position and velocity makes the first velocity sample after a
        /// press start from the press point rather than from the last release. The press event goes
        /// out before the state becomes 2. The return value is true for any handle other than 0.
        /// </summary>
        public bool p_eg_pointerPressed()
        {
            p_eg_pointerPrevX = p_eg_getPointerX();
            p_eg_pointerPrevY = p_eg_getPointerY();
            p_eg_pointerVX = p_eg_pointerVY = 0;
            int listener = p_eg_getElementAt(p_eg_getPointerX(), p_eg_getPointerY());
            p_eg_setEventParam(0, 57);
            p_eg_event(listener, 1);
            p_eg_setPointerState(2);
            return (listener != 0);
        }

        /// <summary>
        /// Moving to state 1 ends the press or drag. Through p_eg_setPointerState that can fire
        /// event 64 or the drag-end events after event 2 has been sent.
        /// </summary>
        public bool p_eg_pointerReleased()
        {
            int listener = p_eg_getElementAt(p_eg_getPointerX(), p_eg_getPointerY());
            p_eg_setEventParam(0, 57);
            p_eg_event(listener, 2);
            p_eg_setPointerState(1);
            return (listener != 0);
        }
        #endregion

        #region KEYPAD
        public void eg_setNaviHeuristics(int naviHeur)
        {
            p_eg_naviHeuristics = naviHeur;
        }

        /// <summary>
        /// p_eg_keyElement is set to -1 first so p_eg_setKeyElement does not unhover a leftover
        /// handle. Element 0 then becomes the default focus.
        /// </summary>
        public void p_eg_initKeys()
        {
            p_eg_keyElement = -1;
            p_eg_setKeyElement(0); //default key listener
        }

        public void p_eg_allocKeys()
        {
            p_eg_initKeyBinds();
        }

        public void p_eg_freeKeys()
        {
            p_eg_freeKeyBinds();
        }

        /// <summary>
        /// The old focus is unhovered only if it still exists. The new one is highlighted only if
        /// it has flag 128 and is not disabled, but it becomes the focus either way. Its ancestors
        /// are then scrolled to reveal it.
        /// </summary>
        public void p_eg_setKeyElement(int el)
        {
            if (eg_elementExists(p_eg_keyElement) && (p_eg_keyElement != -1)) {
                p_eg_unhoverElement(p_eg_keyElement);
            }
            if (el != -1) {
                GuiElement e = p_eg_elementContainer[p_eg_getContainerId(el)];
                if (((e.flags & 128) != 0) && !p_eg_isElementDisabled(el)) {
                    p_eg_hoverElement(el);
                }
            }
            p_eg_keyElement = el;
            if (p_eg_keyElement != -1) {
                p_eg_ensureElementVisibility(p_eg_keyElement);
            }
        }

        public int eg_navigate(int handle, int dx, int dy, bool wrap) {
            return eg_navigate(handle, dx, dy, wrap, 0);
        }

        /// <summary>
        /// The search origin starts at the centre of the element, in its own coordinates. With
        /// heuristic 0 the search runs over the element's children, then adds each element's x and
        /// y to the origin and climbs to its parent, widening the search until a match is found or
        /// the parent is -1. With heuristic 1 there is a single flat trace. If nothing is found and
        /// wrap is set, the trace is repeated from the opposite side of root element 0.
        /// </summary>
        public int eg_navigate(int handle, int dx, int dy, bool wrap, int attribMask)
        {
            GuiElement e = p_eg_elementContainer[p_eg_getContainerId(handle)];
            int ox = e.w >> 1;
            int oy = e.h >> 1;
            int h = handle;
            int out_ = -1;
            if (p_eg_naviHeuristics == 0) {
                while ((out_ == -1) && (h != -1)) {
                    out_ = p_eg_naviTrace(h, ox, oy, dx, dy, attribMask, p_eg_naviHeuristics);
                    ox = ox + p_eg_elementContainer[p_eg_getContainerId(h)].x;
                    oy = oy + p_eg_elementContainer[p_eg_getContainerId(h)].y;
                    h = p_eg_elementContainer[p_eg_getContainerId(h)].parentHandle;
                }
            }
            else {
                out_ = p_eg_naviTrace(h, ox, oy, dx, dy, attribMask, p_eg_naviHeuristics);
            }

            if (wrap && (out_ == -1)) {
                GuiElement root = p_eg_elementContainer[p_eg_getContainerId(0)];
                int rdx = -dx;
                int rdy = -dy;
                int rox = ox;
                int roy = oy;
                // The origin moves to the root edge opposite the direction of travel, then is slid
                // along the travel line to that edge. Moving down with (dx,dy)=(0,256): rdy<0 puts
                // roy at root.y, and rox=(0*(roy-oy)+ox*256)/256 stays ox. The dx branch is
                // skipped because dx is 0.
                if (p_eg_naviHeuristics == 0) {
                    if (rdx < 0) {
                        rox = root.x;
                    }
                    if (rdx > 0) {
                        rox = root.x + root.w;
                    }
                    if (rdy < 0) {
                        roy = root.y;
                    }
                    if (rdy > 0) {
                        roy = root.y + root.h;
                    }
                    if (dy != 0) {
                        rox = ((dx * (roy - oy)) + (ox * dy)) / dy;
                    }
                    if (dx != 0) {
                        roy = ((dy * (rox - ox)) + (oy * dx)) / dx;
                    }
                }
                else {
                    // The simple trace ranks candidates only by distance along one axis. An origin
                    // 25600000 units behind the root's far side makes the farthest element in the
                    // travel direction the nearest candidate.
                    if (dy < 0) {
                        roy = 25600000;
                    }
                    if (dy > 0) {
                        roy = -25600000;
                    }
                    if (dx < 0) {
                        rox = 25600000;
                    }
                    if (dx > 0) {
                        rox = -25600000;
                    }
                }
                out_ = p_eg_naviTrace(0, rox, roy, dx, dy, attribMask, p_eg_naviHeuristics);
            }
            return out_;
        }

        /// <summary>
        /// The direction is scaled to length 256 by dividing each component by FixedSqrt of its
        /// squared length. Handlers then see event 2097152 with the scaled direction. A
        /// non-MinValue result from p_egi_paramCallback request 2 picks the next focus itself and
        /// skips navigation. Otherwise navigation wraps and accepts only targets that have flag
        /// 128.
        /// </summary>
        public void p_eg_moveKeyElement(int dx, int dy)
        {
            if (p_eg_keyElement == -1) {
                return;
            }
            int amt = FixedSqrt((dx * dx) + (dy * dy));
            dx = (dx << 8) / amt;
            dy = (dy << 8) / amt;
            GuiElement e = p_eg_elementContainer[p_eg_getContainerId(p_eg_keyElement)];
            p_eg_setEventParam(0, dx);
            p_eg_setEventParam(1, dy);
            p_eg_event(e.handle, 2097152);
            int hcback;
            if ((hcback = p_egi_paramCallback(p_eg_keyElement, 2, dx, dy)) != int.MinValue) {
                if (hcback != p_eg_keyElement) {
                    p_eg_setKeyElement(hcback);
                }
                return;
            }
            int out_ = eg_navigate(p_eg_keyElement, dx, dy, true, 128);
            if (out_ != -1) {
                p_eg_setKeyElement(out_);
            }
        }

        /// <summary>
        /// Scrolls the parent so that the element lies inside the parent's w by h area, then
        /// recurses upward. It stops at the first ancestor that has no parent or whose parent has
        /// no scrollParams. Example: p.w=100, e.x=150, e.w=30 and sx=0 give 180 &gt; 100, so the
        /// parent scrolls to 100-30-150=-80, putting the right edge at 100. int.MinValue is passed
        /// for the axis not being changed.
        /// </summary>
        public void p_eg_ensureElementVisibility(int handle)
        {
            GuiElement e = p_eg_elementContainer[p_eg_getContainerId(handle)];
            if (e.parentHandle == -1) {
                return;
            }
            GuiElement p = p_eg_elementContainer[p_eg_getContainerId(e.parentHandle)];
            if (p.scrollParams == null) {
                return;
            }
            int sx = p_eg_getScrollOffsetX(e.handle, p.scrollParams[0] >> 8);
            int sy = p_eg_getScrollOffsetY(e.handle, p.scrollParams[1] >> 8);
            if ((e.x + sx) < 0) {
                eg_scrollTo(e.parentHandle, -e.x, int.MinValue);
            } else
                if ((e.x + e.w + sx) > p.w) {
                    eg_scrollTo(e.parentHandle, p.w - e.w - e.x, int.MinValue);
                }
            if ((e.y + sy) < 0) {
                eg_scrollTo(e.parentHandle, int.MinValue, -e.y);
            } else
                if ((e.y + e.h + sy) > p.h) {
                    eg_scrollTo(e.parentHandle, int.MinValue, p.h - e.h - e.y);
                }
            p_eg_ensureElementVisibility(e.parentHandle);
        }

        /// <summary>
        /// This plain assignment falls back to element 0 when the focus element disappears. It
        /// skips p_eg_setKeyElement, so no hover or scrolling happens.
        /// </summary>
        public void p_eg_keyPhysics()
        {
            if (!eg_elementExists(p_eg_keyElement)) {
                p_eg_keyElement = 0;
            }
        }

        /// <summary>
        /// On event 131072, every key bind owned by the element is removed. i is decremented
        /// because p_eg_removeKeybind shifts the next bind into slot i, which must then be checked
        /// again.
        /// </summary>
        public void p_eg_keypad_event(int elementHandle, int eventId)
        {
            if (eventId == 131072) {
                for (int i = 0; i < p_eg_bindAmount; i++) {
                    if (p_eg_keyBinds[i].handle == elementHandle) {
                        p_eg_removeKeybind(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// The result is 0 if nothing happened. It is 2 when a bind fired for an existing element
        /// without flag 1024, and 3 when the bound element is gone or has flag 1024. It is 1 when a
        /// direction key moved focus, or 3 if both the old and new focus have flag 1024. Later
        /// binds overwrite earlier results. Direction handling runs only when no bind matched and
        /// switchingController is false.
        /// </summary>
        public int p_eg_keyEvent(int keyCode, bool pressed, bool switchingController) {
            int ev = 0;
            if (pressed) {
                bool listenerBond = false;
                int bondEl;
                int count = 0;
                // Each call fires only the count-th matching bind, so walking count up until -1
                // fires every match in bind order. The existence check happens after the bind's
                // action has run, so an action that removes its own element yields 3.
                do {
                    bondEl = p_eg_bindKeyPressed(keyCode, count);
                    if (bondEl != -1) {
                        listenerBond = true;
                        if (!eg_elementExists(bondEl) || ((p_eg_elementContainer[p_eg_getContainerId(bondEl)].flags & 1024) != 0)) {
                            ev = 3;
                        }
                        else {
                            ev = 2;
                        }
                    }
                    count++;
                } while (bondEl != -1);
                if (!listenerBond && !switchingController) {
                    bool movingKeyElement = false;
                    int oldKeyElement = p_eg_keyElement;

                    if (cyrerio_isKey(keyCode, 131074)) {
                        p_eg_moveKeyElement(0, 1);
                        movingKeyElement = true;
                    } else if (cyrerio_isKey(keyCode, 131072)) {
                        p_eg_moveKeyElement(0, -1);
                        movingKeyElement = true;
                    } else if (cyrerio_isKey(keyCode, 131076)) {
                        p_eg_moveKeyElement(-1, 0);
                        movingKeyElement = true;
                    } else if (cyrerio_isKey(keyCode, 131078)) {
                        p_eg_moveKeyElement(1, 0);
                        movingKeyElement = true;
                    } else if (cyrerio_isKey(keyCode, 196616)) {
                        // This key sends event 64 to the focus element, the same event id
                        // p_eg_setPointerState sends on release over a pressed element.
                        p_eg_event(p_eg_keyElement, 64);
                    }
                    if (movingKeyElement) {
                        // ev changes only if focus actually moved. A move blocked at an edge with
                        // no wrap target leaves ev at 0.
                        if (oldKeyElement != p_eg_keyElement) {
                            bool oldLocked = !(((p_eg_elementContainer[p_eg_getContainerId(oldKeyElement)].flags & 1024) == 0));
                            bool newLocked = !(((p_eg_elementContainer[p_eg_getContainerId(p_eg_keyElement)].flags & 1024) == 0));
                            if(oldLocked && newLocked)
                                ev = 3;
                            else
                                ev = 1;
                        }
                    }
                }
            }
            return ev;
        }
        #endregion

        #region NAVIGATION_TRACING

        /// <summary>
        /// p_eg_tracedElement is cleared and then filled by the chosen heuristic, which is why it
        /// is returned rather than the heuristic's own return value. Any heuristic other than 0 or
        /// 1 yields -1.
        /// </summary>
        public int p_eg_naviTrace(int handle, int ox, int oy, int dx, int dy, int attribMask, int naviHeuristics)
        {
            p_eg_tracedElement = -1;
            switch (naviHeuristics) {
                case 0: {
                    p_eg_naviTraceDistAngle(handle, ox, oy, dx, dy, attribMask, int.MinValue);
                    break;
                }
                case 1: {
                    p_eg_naviTraceSimple(handle, ox, oy, dx, dy, attribMask);
                    break;
                }
            }
            return p_eg_tracedElement;
        }

        /// <summary>
        /// Scans all 250 container slots, not just the children of handle. It skips removed slots,
        /// the origin element and elements missing any bit of attribMask. The axis is chosen by the
        /// larger direction component, and ties go vertical. A candidate's centre must lie strictly
        /// ahead of the origin on that axis, and the smallest axis distance wins, with ties keeping
        /// the earlier slot. It returns that distance, or int.MaxValue when nothing qualifies.
        /// </summary>
        public int p_eg_naviTraceSimple(int handle, int ox, int oy, int dx, int dy, int attribMask)
        {
            int lastd = int.MaxValue;
            int lastel = -1;
            int x = eg_getElementScreenX(handle);
            int y = eg_getElementScreenY(handle);
            x += ox;
            y += oy;
            bool traceHoriz = (((dx) < 0 ? -(dx) : (dx)) > ((dy) < 0 ? -(dy) : (dy)));
            int h;
            int idxRing = 0;
            int i = p_eg_elementContainer[idxRing % 250].handle;
            for (; idxRing < 250; )
                {
                    if (!p_eg_elementContainer[idxRing].removed && (i != (handle)) && (((p_eg_elementContainer[p_eg_getContainerId((h = i))].flags & (attribMask)) == (attribMask)))) {
                        if (traceHoriz) {
                            int ex = eg_getElementScreenX(h) + (eg_getElementWidth(h) >> 1);
                            if (((dx <= 0) || (ex > x)) && ((dx >= 0) || (ex < x)) && (((x - (ex)) < 0 ? -((x - (ex))) : ((x - (ex)))) < lastd)) {
                                lastd = (x - (ex)) < 0 ? -((x - (ex))) : ((x - (ex)));
                                lastel = h;
                            }
                        }
                        else {
                            int ey = eg_getElementScreenY(h) + (eg_getElementHeight(h) >> 1);
                            if (((dy <= 0) || (ey > y)) && ((dy >= 0) || (ey < y)) && (((y - (ey)) < 0 ? -((y - (ey))) : ((y - (ey)))) < lastd)) {
                                lastd = (y - (ey)) < 0 ? -((y - (ey))) : ((y - (ey)));
                                lastel = h;
                            }
                        }
                    }

                    idxRing++;
                    // The % 250 keeps this read inside the array after the last increment, when
                    // idxRing reaches 250 and the loop is about to exit.
                    i = p_eg_elementContainer[idxRing % 250].handle;}

            p_eg_tracedElement = lastel;
            return lastd;
        }

        /// <summary>
        /// Scores the children of handle, excluding the current focus and disabled elements, in
        /// handle's local coordinates. The best score found so far is threaded through the
        /// recursion in best, and p_eg_tracedElement is updated on each strict improvement, so ties
        /// keep the first element found.
        /// </summary>
        public int p_eg_naviTraceDistAngle(int handle, int ox, int oy, int dx, int dy, int attribMask, int best)
        {
            GuiElement e = p_eg_elementContainer[p_eg_getContainerId(handle)];
            if (e.scrollParams != null) {
                p_eg_getScrollOffsetX(handle, e.scrollParams[0] >> 8);
                p_eg_getScrollOffsetY(handle, e.scrollParams[1] >> 8);
            }
            for (int i = 0; i < e.childHandles_size; i++) {
                GuiElement o = p_eg_elementContainer[p_eg_getContainerId(e.childHandles[i])];
                if ((o.handle != p_eg_keyElement) && !p_eg_isElementDisabled(o.handle)) {
                    int rx0 = o.x;
                    int ry0 = o.y;
                    int w = o.w;
                    int h = o.h;
                    int rx1 = rx0 + w;
                    int ry1 = ry0 + h;
                    int rx = rx0 + (w >> 1);
                    int ry = ry0 + (h >> 1);
                    // A child missing any attribMask bit is not a target itself. Its own children
                    // are searched recursively, with the origin translated into the child's
                    // coordinates and shifted by its bounding-box edge on the axis of travel: the
                    // min edge when moving positively, the max edge when moving negatively.
                    if ((o.flags & attribMask) != attribMask) {
                        eg_computeBoundingBox(o.handle);
                        int unrichDx = 0;
                        int unrichDy = 0;
                        if (((dy) < 0 ? -(dy) : (dy)) > ((dx) < 0 ? -(dx) : (dx))) {
                            if (dy > 0) {
                                unrichDy += eg_bbox_y_min;
                            }
                            else {
                                unrichDy += eg_bbox_y_max;
                            }
                        }
                        else {
                            if (dx > 0) {
                                unrichDx += eg_bbox_x_min;
                            }
                            else {
                                unrichDx += eg_bbox_x_max;
                            }
                        }
                        best = p_eg_naviTraceDistAngle(o.handle, ox - rx0 + unrichDx, oy - ry0 + unrichDy, dx, dy, attribMask, best);
                    }
                    else {

                        int dx1 = ox - (rx);
                        int dy1 = oy - (ry);
                        if ((dx1 != 0) || (dy1 != 0)) {
                            int rdx0 = rx0 - (rx);
                            int rdx1 = rx1 - (rx);
                            int rdy0 = ry0 - (ry);
                            int rdy1 = ry1 - (ry);
                            // The two comparisons split the plane around the candidate's centre
                            // along lines through its corners. The candidate counts only if the
                            // origin lies in the sector opposite the travel direction. Example: a
                            // 20x20 rect moving down (dy>0) with the origin 5 right of and 30
                            // above its centre gives dx1=5, dy1=-30. 10*-30=-300 is below both -50
                            // and 50, so cross and crossNeg both hold and the rect is accepted.
                            bool cross = ((rdx1 * (dy1))) < ((rdy0 * (dx1)));
                            bool crossNeg = ((rdx1 * (dy1))) < -((rdy0 * (dx1)));
                            if (((cross) && (crossNeg) && (dy > 0))
                                || ((!(cross)) && (!(crossNeg)) && (dy < 0))
                                || ((cross) && (!(crossNeg)) && (dx > 0))
                                || ((!(cross)) && (crossNeg) && (dx < 0))) {
                                int rdxc = -(dx1);
                                int rdyc = -(dy1);
                                int norm = (rdxc * rdxc) + (rdyc * rdyc);
                                if (norm != 0) {
                                    // The score is the dot product of the direction with the
                                    // origin-to-centre vector, shifted left by 8 and divided by
                                    // that vector's squared length, so nearer and better-aligned
                                    // targets score higher. With direction (0,256) and vector
                                    // (-5,30): (7680<<8)/925 = 2125. A target straight 60 below
                                    // scores (15360<<8)/3600 = 1092, so the first wins.
                                    int scalar = (rdxc * dx) + (rdyc * dy);
                                    int score = (scalar << 8) / norm;
                                    if ((score >= 0) && (score > best)) {
                                        best = score;
                                        p_eg_tracedElement = o.handle;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return best;
        }
        #endregion
        #region KEYBINDS
        /// <summary>
        /// Capacity is fixed at 25 bind objects created up front. Binds are later overwritten in
        /// place and never reallocated.
        /// </summary>
        public void p_eg_initKeyBinds()
        {
            p_eg_keyBinds = new GuiKeyBind[25];
            for (int i = 0; i < 25; i++) {
                p_eg_keyBinds[i] = new GuiKeyBind();
            }
            p_eg_resetKeyBinds();
        }

        public void p_eg_freeKeyBinds()
        {
            for (int i = 0; i < 25; i++) {
                p_eg_keyBinds[i] = null;
            }
            p_eg_keyBinds = null;
        }

        public void p_eg_resetKeyBinds()
        {
            p_eg_bindAmount = 0;
        }

        /// <summary>
        /// Copying field by field keeps each slot its own object, so a later write to one slot
        /// cannot change another slot through a shared reference.
        /// </summary>
        public void p_eg_copyBind(int to, int from)
        {
            p_eg_keyBinds[to].key = p_eg_keyBinds[from].key;
            p_eg_keyBinds[to].handle = p_eg_keyBinds[from].handle;
            p_eg_keyBinds[to].action = p_eg_keyBinds[from].action;
            p_eg_keyBinds[to].bindTime = p_eg_keyBinds[from].bindTime;
        }

        /// <summary>
        /// Shifts every later bind down one place, keeping bind order, which p_eg_bindKeyPressed
        /// uses for its N-th match. The old last slot keeps a stale copy beyond p_eg_bindAmount.
        /// </summary>
        public void p_eg_removeKeybind(int bindId)
        {
            p_eg_bindAmount--;
            for (int j = bindId; j < p_eg_bindAmount; j++) {
                p_eg_copyBind(j, j + 1);
            }
        }

        /// <summary>
        /// The bind is stamped with the current smoothtime. p_eg_bindKeyPressed requires a strictly
        /// later time, so a bind added during this frame cannot fire until a later smoothtime.
        /// </summary>
        public void eg_bindKey(int elementHandle, int keyCode, int action)
        {
            p_eg_keyBinds[p_eg_bindAmount].key = keyCode;
            p_eg_keyBinds[p_eg_bindAmount].handle = elementHandle;
            p_eg_keyBinds[p_eg_bindAmount].action = action;
            p_eg_keyBinds[p_eg_bindAmount].bindTime = smoothtime;
            p_eg_bindAmount++;
        }

        /// <summary>
        /// Rescans all binds on each call and counts only those whose key matches, whose element
        /// exists and which were bound before the current smoothtime. Only the N-th such bind
        /// (counting from 0) has its action run. Its handle is returned, or -1 when fewer than N+1
        /// binds match.
        /// </summary>
        public int p_eg_bindKeyPressed(int keyCode, int N)
        {
            int firedHandle = -1;
            int count = 0;
            for (int i = 0; i < p_eg_bindAmount; i++) {
                bool keyMatches = cyrerio_isKey(keyCode, p_eg_keyBinds[i].key);
                int h = p_eg_keyBinds[i].handle;
                if (keyMatches && eg_elementExists(h)
                    && (smoothtime > p_eg_keyBinds[i].bindTime)) {
                    if (count == N) {
                        eg_doAction(p_eg_keyBinds[i].handle, p_eg_keyBinds[i].action);
                        firedHandle = p_eg_keyBinds[i].handle;
                    }
                    count++;
                }
            }
            return firedHandle;
        }
        #endregion

        #region MRELEMENTS
        /// <summary>
        /// Dispatches on elType: 1 is slider, 2 is caption, 3 is checkbox. Any other type is
        /// ignored here and in the logic and paint dispatchers.
        /// </summary>
        public void p_eg_el_event(int elementHandle, int eventId)
        {
            GuiElement e = p_eg_elementContainer[p_eg_getContainerId(elementHandle)];
            switch (e.elType) {
                case 3: p_eg_el_checkbox_event(elementHandle, eventId); break;
                case 1: p_eg_el_slider_event(elementHandle, eventId); break;
                case 2: p_eg_el_caption_event(elementHandle, eventId); break;
            }
        }

        public void p_eg_el_logic(int handle)
        {
            GuiElement e = p_eg_elementContainer[p_eg_getContainerId(handle)];
            switch (e.elType) {
                case 3: p_eg_el_checkbox_logic(handle); break;
                case 1: p_eg_el_slider_logic(handle); break;
                case 2: p_eg_el_caption_logic(handle); break;
            }
        }

        public void p_eg_el_paint(int handle, int pass, int x, int y, int w, int h)
        {
            // The egi_paint hook gets the element's user value first. The built-in painter runs
            // only when the hook returns false.
            if (!egi_paint(handle, p_eg_elementContainer[p_eg_getContainerId(handle)].user, pass, x, y, w, h)) {
                GuiElement e = p_eg_elementContainer[p_eg_getContainerId(handle)];
                switch (e.elType) {
                    case 3: p_eg_el_checkbox_paint(handle, pass, x, y, w, h); break;
                    case 1: p_eg_el_slider_paint(handle, pass, x, y, w, h); break;
                    case 2: p_eg_el_caption_paint(handle, pass, x, y, w, h); break;
                }
            }
        }

        /// <summary>
        /// Element types without built-in data return 0.
        /// </summary>
        public int eg_el_getData(int handle, int valRequest)
        {
            int output = 0;
            GuiElement e = p_eg_elementContainer[p_eg_getContainerId(handle)];
            switch (e.elType) {
                case 3: output = p_eg_el_checkbox_getData(handle, valRequest); break;
                case 1: output = p_eg_el_slider_getData(handle, valRequest); break;
                case 2: output = p_eg_el_caption_getData(handle, valRequest); break;
            }
            return output;
        }

        /// <summary>
        /// Element types without a built-in callback return int.MinValue.
        /// </summary>
        public int p_eg_el_paramCallback(int handle, int paramRequest, int[] _params)
        {
            int output = int.MinValue;
            GuiElement e = p_eg_elementContainer[p_eg_getContainerId(handle)];
            switch (e.elType) {
                case 3: output = p_eg_el_checkbox_paramCallback(handle, paramRequest, _params); break;
                case 1: output = p_eg_el_slider_paramCallback(handle, paramRequest, _params); break;
                case 2: output = p_eg_el_caption_paramCallback(handle, paramRequest, _params); break;
            }
            return output;
        }

        /// <summary>
        /// Request 0 returns the scroll offset along the slider's axis, chosen by priv slot 4 and
        /// clamped to 0 through the element's width or height. Request 1 returns the value. Any
        /// other request returns 0.
        /// </summary>
        public int p_eg_el_slider_getData(int handle, int valRequest)
        {
            switch(valRequest) {
                case 0: {
                    bool vertical = (p_eg_getPriv(handle, 4) != 0);
                    if (!vertical) {
                        if (eg_getScrollX(handle) >= 0) {
                            if (eg_getScrollX(handle) <= p_eg_elementContainer[p_eg_getContainerId(handle)].w) {
                                return eg_getScrollX(handle);
                            }
                            else {
                                return p_eg_elementContainer[p_eg_getContainerId(handle)].w;
                            }
                        }
                        else {
                            return 0;
                        }
                    }
                    else {
                        if (eg_getScrollY(handle) >= 0) {
                            if (eg_getScrollY(handle) <= p_eg_elementContainer[p_eg_getContainerId(handle)].h) {
                                return eg_getScrollY(handle);
                            }
                            else {
                                return p_eg_elementContainer[p_eg_getContainerId(handle)].h;
                            }
                        }
                        else {
                            return 0;
                        }
                    }
                }
                case 1: {
                    return eg_el_slider_getValue(handle);
                }
            }
            return 0;
        }

        public int eg_el_slider_add(int id, int parentHandle, int min_val, int max_val, int default_val, int optionIndex, bool vertical, int x, int y, int w, int h)
        {
            return eg_el_slider_add(id, parentHandle, min_val, max_val, default_val, 1, optionIndex, vertical, x, y, w, h);
        }

        /// <summary>
        /// Priv slots 0 to 5 hold optionIndex, min, max, default, the vertical flag and selStep, in
        /// that order, and the getters read them back by these indices. The drag event masks 896
        /// and 28672 enabled below are the same ones p_eg_pointerCheckDrags looks up to start
        /// horizontal and vertical drags.
        /// </summary>
        public int eg_el_slider_add(int id, int parentHandle, int min_val, int max_val, int default_val, int selStep, int optionIndex, bool vertical, int x, int y, int w, int h)
        {
            debug_text("Slider: min_val: " + min_val + ", max_val: " + max_val + ", selStep: " + selStep);
            int handle = eg_addFrame(id, parentHandle, x, y, w, h, true);
            GuiElement e = p_eg_elementContainer[p_eg_getContainerId(handle)];
            e.elType = 1;
            p_eg_setPriv(handle, 0, optionIndex);
            p_eg_setPriv(handle, 1, min_val);
            p_eg_setPriv(handle, 2, max_val);
            p_eg_setPriv(handle, 3, default_val);
            p_eg_setPriv(handle, 4, vertical ? 1 : 0);
            p_eg_setPriv(handle, 5, selStep);
            // valueCount counts the selectable values, so max_val must exceed min_val for the step below.
            int valueCount = ((max_val - min_val) + 1);
            debug_text("Slider: " + valueCount);
            if (!vertical) {
                eg_setScrollParameter(handle, 21, 2);
                // Scroll step per value in 8.8 fixed point: w=200 with values 0..10 gives
                // valueCount=11 and (200<<8)/10 = 5120, which is 20 px.
                eg_setScrollParameter(handle, 24, ((w << 8) / (valueCount - 1)));
                eg_setEvent(handle, 896, true);
                // Scroll bounds span 0 to w on the slider's own axis and are fixed at 0 on the
                // other, so the scroll offset moves along one axis only.
                eg_setScrollBounds(handle, 0, 0, w, 0);
            }
            else {
                eg_setScrollParameter(handle, 21, 3);
                eg_setScrollParameter(handle, 24, ((h << 8) / (valueCount - 1)));
                eg_setEvent(handle, 28672, true);
                eg_setScrollBounds(handle, 0, 0, 0, h);
            }
            eg_setEvent(handle, 4194304, true);
            // if an option is specified, updating the scroll request accordingly
            if (optionIndex != -1) {
                eg_el_slider_setValue(handle, p_options[optionIndex]);
            }
            return handle;
        }

        public void p_eg_el_slider_paint(int handle, int pass, int x, int y, int w, int h)
        {
            gfx_setColor(0xAAAAAA);
            gfx_fillRect(x, y, w, h);
            gfx_setColor(0xFFFFFF);
            // The full size is drawn grey first, then white up to the clamped scroll offset along
            // the slider's axis.
            if (p_eg_getPriv(handle, 4) != 0)
                gfx_fillRect(x, y, w, eg_el_getData(handle, 0));
            else
                gfx_fillRect(x, y, eg_el_getData(handle, 0), h);
        }

        /// <summary>
        /// Returns priv slot 3, which eg_el_slider_add fills with default_val.
        /// </summary>
        public int eg_el_slider_getValue(int handle)
        {
            GuiElement e = p_eg_elementContainer[p_eg_getContainerId(handle)];
            return p_eg_getPriv(handle, 3);
        }
        #endregion
    }
}
