/*
 * Runs a pooled GUI element system: up to 250 GuiElement slots are reused through a free-slot
 * stack, and a lookup maps each handle to its slot. Elements form a tree through parent handles
 * and child handle arrays. The order of the child arrays is changed when an element rises, and
 * p_eg_setElementState turns each state change into events. Sliders, checkboxes and captions are
 * element kinds with their own handlers. They keep their settings in the per-element priv slots.
 * Sliders and checkboxes also read and write the shared p_options array. Scroll positions are kept
 * in 24.8 fixed point and blended by the physics counter. Coordinates are converted by walking up
 * the parent chain.
 */
using System;

namespace TalteVan;

using static Utils;

public partial class TalteVan
{
    #region SLIDER
    /// <summary>
    /// Turns the slider's scroll position into a value. Priv 1 and 2 hold the range, priv 4 selects
    /// the vertical axis, and scrollParams[24] is the fixed-point scroll length of one step. Adding
    /// half a step before dividing rounds to the nearest step. Example: step 5120 and scroll 12800
    /// give (12800 + 2560) / 5120 = 3. With rangeFrom 10 and rangeTo 12 the sum 13 is then clamped
    /// to 12.
    /// </summary>
    public int p_eg_el_slider_getValueFromScroll(int handle)
    {
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];

        int retval;
        {
            int rangeFrom = p_eg_getPriv(handle, 1);
            int rangeTo = p_eg_getPriv(handle, 2);
            // No guard here, so scrollParams must already be allocated when this runs.
            int step = el.scrollParams[24];
            if (0 == p_eg_getPriv(handle, 4))
            {
                retval = (eg_getScrollXFP(handle) + (step >> 1)) / step;
            }
            else
            {
                retval = (eg_getScrollYFP(handle) + (step >> 1)) / step;
            }
            // The clamp lives only here, so eg_el_slider_setValue may scroll past the range and
            // reads still stay inside [rangeFrom, rangeTo].
            retval = (retval + rangeFrom) < rangeFrom ? rangeFrom : (retval + rangeFrom) > rangeTo ? rangeTo : (retval + rangeFrom);
        }
        return retval;

    }

    /// <summary>
    /// Priv 3 caches the last reported value. The change event fires only when the scroll-derived
    /// value differs from it, with the old value in event parameter 0. Calling this every tick
    /// therefore raises no extra events while the slider is still.
    /// </summary>
    public void p_eg_el_slider_updateValue(int handle)
    {
        int oldValue = p_eg_getPriv(handle, 3);
        int newValue = p_eg_el_slider_getValueFromScroll(handle);
        if (oldValue != newValue)
        {
            p_eg_setPriv(handle, 3, newValue);
            p_eg_setEventParam(0, oldValue);
            p_eg_event(handle, 4194304);
        }
    }

    /// <summary>
    /// Re-reads the value each tick, so scrolling by any means (drag, momentum, setValue) ends up
    /// in priv 3.
    /// </summary>
    public void p_eg_el_slider_logic(int handle)
    {
        p_eg_el_slider_updateValue(handle);
    }

    public void p_eg_el_slider_event(int handle, int eventId)
    {
        int state = eg_getElementState(handle);

        // This is the same event id that p_eg_el_slider_updateValue raises. A negative option
        // index in priv 0 means the slider is not bound to an option. The value is narrowed to
        // sbyte to fit p_options.
        if (4194304 == eventId)
        {
            int optionIndex = p_eg_getPriv(handle, 0);
            sbyte newValue = (sbyte)(eg_el_slider_getValue(handle));
            if (optionIndex >= 0)
            {
                p_options[optionIndex] = newValue;
                emi_optionNotify(optionIndex);
            }
        }

        // The value is refreshed on this event only when the state is not 3.
        if (65536 == eventId)
        {
            if (3 != state)
            {
                p_eg_el_slider_updateValue(handle);
            }
        }
        else if (256 == eventId || 8192 == eventId)
        {
            p_eg_el_slider_updateValue(handle);
        }

        // Event parameters 0 and 1 carry a movement delta. The delta only counts when it mostly
        // follows the slider's axis. Up (negative dy) increments a vertical slider, and right
        // (positive dx) increments a horizontal one. The step size is priv 5.
        if (2097152 == eventId)
        {
            int dx = eg_getEventParam(0);
            int dy = eg_getEventParam(1);
            bool increment = false;
            bool decrement = false;


            // When abs(dx) equals abs(dy), neither branch sets a flag and the value stays the
            // same.
            if (0 != p_eg_getPriv(handle, 4))
            {
                if (Abs(dx) < Abs(dy))
                {
                    if (dy < 0) increment = true;
                    if (dy > 0) decrement = true;
                }
            }
            else
            {
                if (Abs(dx) > Abs(dy))
                {
                    if (dx > 0) increment = true;
                    if (dx < 0) decrement = true;
                }
            }

            int changeValue = p_eg_getPriv(handle, 5);

            if (increment)
            {
                eg_el_slider_setValue(handle, p_eg_el_slider_getValueFromScroll(handle) + changeValue);
            }
            if (decrement)
            {
                eg_el_slider_setValue(handle, p_eg_el_slider_getValueFromScroll(handle) - changeValue);
            }
        }
        // Maps the pointer to a value only when the active controller is 2. valueCount counts both
        // ends of the range. Example: range 0..9, width 200, pointer at px 100 gives 0 + (10 *
        // 100) / 200 = 5.
        if (64 == eventId)
        {
            int from = p_eg_getPriv(handle, 1);
            int to = p_eg_getPriv(handle, 2);
            int w = eg_getElementWidth(handle);
            int h = eg_getElementHeight(handle);

            int valueCount = to - from + 1;

            if (2 == eg_getActiveController())
            {
                int gx = p_eg_getGlobalX(handle, 0);
                int gy = p_eg_getGlobalY(handle, 0);

                int px = p_eg_getPointerX() - gx;
                int py = p_eg_getPointerY() - gy;

                int newValue;
                if (0 != p_eg_getPriv(handle, 4))
                {
                    newValue = from + ((valueCount * py) / h);
                    // Integer division makes this correction zero whenever the element is longer
                    // than valueCount + 1 pixels.
                    newValue -= ((valueCount + 1) / h) >> 1;
                }
                else
                {
                    newValue = from + ((valueCount * px) / w);
                    newValue -= ((valueCount + 1) / w) >> 1;
                }

                eg_el_slider_setValue(handle, newValue);
            }


        }
    }

    /// <summary>
    /// Takes a value in slider units and scrolls to its position at once. diff is measured from
    /// rangeFrom, so value 13 with rangeFrom 10 scrolls to 3 steps. No clamping is done here.
    /// p_eg_el_slider_getValueFromScroll clamps when it reads the value back.
    /// </summary>
    public void eg_el_slider_setValue(int handle, int value)
    {
        debug_text("Set slider value: " + p_eg_el_slider_getValueFromScroll(handle) + " -> " + value);
        int fromValue = p_eg_getPriv(handle, 1);
        int toValue = p_eg_getPriv(handle, 2);
        int diff = (value - fromValue);

        int w = eg_getElementWidth(handle);
        int h = eg_getElementHeight(handle);

        bool vertical = p_eg_getPriv(handle, 4) != 0;

        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];
        // The step is in 24.8 fixed point, so diff * step >> 8 gives whole pixels. Only the slider's
        // own axis changes; the other axis keeps its current scroll.
        int step = el.scrollParams[24];
        if (vertical)
        {
            // Example: step 5120 and diff 3 give (3 * 5120) >> 8 = 60 pixels. Reading back, 60
            // pixels is 15360 in fixed point, and 15360 / 5120 = 3.
            eg_scrollToImmediately(handle, eg_getScrollX(handle), (diff * step) >> 8);
        }
        else
        {
            eg_scrollToImmediately(handle, ((diff * step) >> 8), eg_getScrollY(handle));
        }



    }

    /// <summary>
    /// For request 2 the slider claims a drag by returning its own handle, but only when the drag
    /// mostly follows its axis. Every other case returns int.MinValue, which p_egi_paramCallback
    /// treats as not handled and passes on to the client callback.
    /// </summary>
    public int p_eg_el_slider_paramCallback(int handle, int paramRequest, int[] _params)
    {
        bool vertical = p_eg_getPriv(handle, 4) != 0;
        if (2 == paramRequest)
        {
            int dx = _params[0];
            int dy = _params[1];

            if (vertical)
            {
                if (Abs(dx) < Abs(dy)) return handle;
            }
            else
            {
                if (Abs(dx) > Abs(dy)) return handle;
            }
        }
        return int.MinValue;
    }

    #endregion

    #region CHECKBOX

    /// <summary>
    /// Builds the checkbox on a frame with element type 3. Priv 0 holds the bound option index, and
    /// a negative index means unbound. Priv 1 holds the checked flag as 0 or 1. It starts from the
    /// option's current value, so any nonzero option byte counts as checked.
    /// </summary>
    public int eg_el_checkbox_add(int id, int parentHandle, int optionIndex, int x, int y, int w, int h)
    {
        int handle = eg_addFrame(id, parentHandle, x, y, w, h, true);
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];
        el.elType = 3;
        p_eg_setPriv(handle, 0, optionIndex);
        int initValue = false ? 1 : 0;
        if (optionIndex >= 0) initValue = p_options[optionIndex] == 0 ? 0 : 1;
        p_eg_setPriv(handle, 1, initValue);
        return handle;
    }

    /// <summary>
    /// Re-syncs from the options on every tick, so an option changed elsewhere shows up here. A
    /// negative index means no option, as in add and setValue.
    /// </summary>
    public void p_eg_el_checkbox_logic(int handle)
    {
        int optionIndex = p_eg_getPriv(handle, 0);

        if (optionIndex >= 0)
        {
            // Because setValue does nothing when the value is unchanged, this per-tick sync raises
            // no events and saves nothing while the option is stable.
            eg_el_checkbox_setValue(handle, p_options[optionIndex] != 0);
        }
    }

    public bool eg_el_checkbox_getValue(int handle)
    {
        return p_eg_getPriv(handle, 1) != 0;
    }

    /// <summary>
    /// All side effects happen only on a real change, in this order: store the flag, raise event
    /// 4194304, then write the bound option. Option 1 triggers cyrerio_vibrate(100) only when it
    /// turns on. After that the option change is announced and the options are saved.
    /// </summary>
    public void eg_el_checkbox_setValue(int handle, bool value)
    {
        int newValue = value ? 1 : 0;
        int oldValue = p_eg_getPriv(handle, 1);
        if (newValue != oldValue)
        {
            p_eg_setPriv(handle, 1, newValue);

            p_eg_event(handle, 4194304);
            int optionIndex = p_eg_getPriv(handle, 0);
            if (optionIndex >= 0)
            {
                p_options[optionIndex] = (sbyte)newValue;
                if (optionIndex == 1 && newValue > 0) cyrerio_vibrate(100);
                emi_optionNotify(optionIndex);
                cyrerio_saveOptions();
            }
        }
    }

    public void eg_el_checkbox_toggle(int handle)
    {
        eg_el_checkbox_setValue(handle, !eg_el_checkbox_getValue(handle));
    }

    /// <summary>
    /// Draws a black box with a white border. When checked it adds two diagonals that form an X
    /// across the box.
    /// </summary>
    public void p_eg_el_checkbox_paint(int handle, int pass, int x, int y, int w, int h)
    {
        gfx_setColor(0x000000);
        gfx_fillRect(x, y, w, h);
        gfx_setColor(0xffffff);
        gfx_drawRect(x, y, w, h);
        if (true == eg_el_checkbox_getValue(handle))
        {
            gfx_drawLine(x, y, x + w, y + h);
            gfx_drawLine(x + w, y, x, y + h);
        }
    }

    public void p_eg_el_checkbox_event(int handle, int eventId)
    {
        // Event 64 toggles the flag, with the same effect as eg_el_checkbox_toggle.
        if (64 == eventId)
        {
            eg_el_checkbox_setValue(handle, !eg_el_checkbox_getValue(handle));
        }
    }

    public int p_eg_el_checkbox_getData(int handle, int valRequest)
    {
        return 0;
    }

    public int p_eg_el_checkbox_paramCallback(int handle, int paramRequest, int[] _params)
    {
        return int.MinValue;
    }

    #endregion

    #region CAPTION

    /// <summary>
    /// The caption's size comes from the font's metrics for the text. The anchor bits then move the
    /// origin. Bit 8 puts x at the right edge, bit 1 centres x, bit 32 puts y at the bottom, and
    /// bit 2 centres y. Bit 8 wins over bit 1, and bit 32 wins over bit 2. Example: width 40 with
    /// bit 1 moves x left by 20.
    /// </summary>
    public int eg_el_caption_add(int parentHandle, int font,
            CyrerioString txt, int x, int y, int align)
    {
        int w = gfx_stringWidth(font, txt);
        int h = gfx_getFontHeight(font);
        if (0 != (8 & align))
        {
            x -= w;
        }
        else if (0 != (1 & align))
        {
            x -= w >> 1;
        }

        if (0 != (32 & align))
        {
            y -= h;
        }
        else if (0 != (2 & align))
        {
            y -= h >> 1;
        }

        // The caption's frame is given int.MinValue as its id. Its font is stored in priv 0 for
        // painting.
        int handle = eg_addFrame(int.MinValue, parentHandle, x, y, w, h, true);
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];
        el.elType = 2;
        eg_setCaption(handle, txt);
        p_eg_setPriv(handle, 0, font);

        return handle;
    }

    public void p_eg_el_caption_paint(int handle, int pass, int x, int y, int w, int h)
    {
        // Text is drawn only in pass 0. Other passes draw nothing.
        if (0 == pass)
        {
            gfx_drawString(p_eg_getPriv(handle, 0), eg_getCaption(handle), x, y, 20);
        }
    }

    public void p_eg_el_caption_event(int handle, int eventId)
    {
    }

    public void p_eg_el_caption_logic(int handle)
    {
    }

    public int p_eg_el_caption_getData(int handle, int valRequest)
    {
        return 0;
    }

    public int p_eg_el_caption_paramCallback(int handle, int paramRequest, int[] _params)
    {
        return int.MinValue;
    }
    #endregion

    #region PUBLIC
    /// <summary>
    /// Attributes are bit flags, so several can be combined in one mask and set or cleared
    /// together.
    /// </summary>
    public void eg_setAttribute(int elHandle, int attrib, bool enable)
    {
        if (enable) eg_enableAttrib(elHandle, attrib);
        else eg_disableAttrib(elHandle, attrib);
    }

    public void eg_enableAttrib(int elHandle, int attrib)
    {
        GuiElement cnt = p_eg_elementContainer[p_eg_getContainerId(elHandle)];

        cnt.flags |= attrib;
    }

    public void eg_disableAttrib(int elHandle, int attrib)
    {
        GuiElement cnt = p_eg_elementContainer[p_eg_getContainerId(elHandle)];

        cnt.flags &= ~attrib;
    }

    public void eg_setEvent(int elHandle, int eventId, bool enable)
    {
        if (enable) eg_enableEvent(elHandle, eventId);
        else eg_disableEvent(elHandle, eventId);
    }

    public void eg_disableEvent(int elHandle, int eventId)
    {
        GuiElement cnt = p_eg_elementContainer[p_eg_getContainerId(elHandle)];

        cnt.listenEvents &= ~eventId;
    }

    /// <summary>
    /// Enabling any event in the scroll mask first allocates the element's scroll parameters. The
    /// scroll getters and the slider code depend on them being there. Enabling an event never frees
    /// them.
    /// </summary>
    public void eg_enableEvent(int elHandle, int eventId)
    {
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];
        const int scrollEvents = 29568;

        if (0 != (eventId & scrollEvents))
        {
            p_eg_initScrollParams(el);
        }

        el.listenEvents |= eventId;
    }

    public void eg_removeElement(int elHandle)
    {
        p_eg_removeElement(elHandle, false);
    }

    /// <summary>
    /// Scans all 250 slots instead of the child list. The index % 250 only keeps the read after the
    /// last step inside the array. Only direct children are matched, but eg_requestRemoval marks
    /// each child's own subtree as removed too.
    /// </summary>
    public void eg_requestChildrenRemoval(int elHandle, int removeTime)
    {
        int index = 0;
        int tmpHandle = p_eg_elementContainer[index % 250].handle;

        while (index < 250)
        {
            if (!p_eg_elementContainer[index].removed)
            {
                GuiElement tmp = p_eg_elementContainer[p_eg_getContainerId(tmpHandle)];
                if (tmp.parentHandle == elHandle)
                {
                    eg_requestRemoval(tmpHandle, removeTime);
                }
            }
            index++;
            tmpHandle = p_eg_elementContainer[index % 250].handle;
        }
    }

    public void eg_requestChildrenRemoval(int elHandle)
    {
        int index = 0;
        int tmpHandle = p_eg_elementContainer[index % 250].handle;

        while (index < 250)
        {
            if (!p_eg_elementContainer[index].removed)
            {
                GuiElement tmp = p_eg_elementContainer[p_eg_getContainerId(tmpHandle)];
                if (tmp.parentHandle == elHandle)
                {
                    eg_requestRemoval(tmpHandle);
                }
            }
            index++;
            tmpHandle = p_eg_elementContainer[index % 250].handle;
        }
    }

    /// <summary>
    /// Removes the direct children at once. Scanning the slots, rather than the parent's child
    /// array, stays valid while p_eg_removeElement shifts that array.
    /// </summary>
    public void eg_removeChildren(int elHandle)
    {
        int index = 0;
        int tmpHandle = p_eg_elementContainer[index % 250].handle;

        while (index < 250)
        {
            if (!p_eg_elementContainer[index].removed)
            {
                GuiElement tmp = p_eg_elementContainer[p_eg_getContainerId(tmpHandle)];
                if (tmp.parentHandle == elHandle)
                {
                    eg_removeElement(tmpHandle);
                }
            }
            index++;
            tmpHandle = p_eg_elementContainer[index % 250].handle;
        }
    }

    /// <summary>
    /// In this file 2 means caption, 3 means checkbox, and 0 is the default set in
    /// p_eg_addDummyElement.
    /// </summary>
    public int eg_getElementType(int elHandle)
    {
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];
        return el.elType;
    }
    #endregion

    #region PEGI_ELEMENT

    /// <summary>
    /// Raises event 131072 first, while the element is still whole. Children are removed depth
    /// first with removingParent set, so they skip editing the child array that this loop is
    /// walking.
    /// </summary>
    public void p_eg_removeElement(int elHandle, bool removingParent)
    {
        p_eg_event(elHandle, 131072);

        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];

        for (int i = 0; i < el.childHandles_size; i++)
        {
            p_eg_removeElement(el.childHandles[i], true);
        }

        // If the key element goes away, key focus moves up to the nearest ancestor with flag 128.
        // If there is none, it falls back to the root handle 0.
        if (p_eg_keyElement == elHandle)
        {
            int findHandle = p_eg_keyElement;
            if (findHandle != 0)
            {
                do
                {
                    findHandle = p_eg_elementContainer[p_eg_getContainerId(findHandle)].parentHandle;
                } while (findHandle != 0 && 0 == (p_eg_elementContainer[p_eg_getContainerId(findHandle)].flags & 128));
            }
            p_eg_setKeyElement(findHandle);
        }

        GuiElement parent = p_eg_elementContainer[p_eg_getContainerId(el.parentHandle)];

        // Only the top of the removed subtree is unlinked from its parent. Later entries shift
        // down one place, which keeps the remaining order.
        if (el.parentHandle != -1 && !removingParent)
        {
            for (int i = 0; i < parent.childHandles_size; i++)
            {
                if (parent.childHandles[i] == elHandle)
                {
                    for (int k = i; k < parent.childHandles_size - 1; k++)
                    {
                        parent.childHandles[k] = parent.childHandles[k + 1];
                    }

                    parent.childHandles_size--;
                    break;
                }
            }
        }

        // The slot goes back on the free stack and its handle is unmapped before its arrays are
        // released. After this, p_eg_handleExists reports false for the handle.
        p_eg_freeSlots[p_eg_freeSlots_size] = p_eg_getContainerId(elHandle);
        p_eg_freeSlots_size++;


        p_eg_setContainerIdLookUp(elHandle, -1);
        p_eg_freeElement(el);


        p_eg_elementAmount--;
    }

    public bool p_eg_handleExists(int handle)
    {
        return -1 != p_eg_getContainerId(handle);
    }

    public int p_eg_getChildContainerId(GuiElement el, int child)
    {
        return p_eg_getContainerId(el.childHandles[child]);
    }

    public void p_eg_preinit()
    {
        p_eg_initialized = false;
    }

    /// <summary>
    /// Must run before any element is added. It allocates all 250 slots, marks every lookup entry
    /// unmapped with -1, and starts the free stack empty. The handle counter starts at 1, which
    /// leaves 0 for the root forced in p_eg_addDummyElement.
    /// </summary>
    public void p_eg_init()
    {
        p_eg_insideCallback = false;
        p_eg_initialized = true;

        p_eg_elementContainer = new GuiElement[250];
        p_eg_paramArray = new int[2];

        for (int i = 0; i < 250; i++)
        {
            p_eg_elementContainer[i] = new GuiElement();
        }

        p_eg_containerIdLookUp = new int[250];
        for (int i = 0; i < 250; i++)
        {
            p_eg_containerIdLookUp[i] = -1;
        }

        p_eg_freeSlots = new int[250];

        p_eg_freeSlots_size = 0;

        p_eg_eventParams = new int[4];


        p_eg_allocKeys();

        p_eg_currentHandle = 1;

        p_eg_initPointer();

        eg_reset();
    }

    /// <summary>
    /// The element is reordered only when its layer goes up. Lowering a layer leaves the sibling
    /// order as it is.
    /// </summary>
    public void eg_setLayer(int elHandle, int layer)
    {
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];
        bool wasLower = layer > el.layer;
        el.layer = layer;

        if (wasLower) eg_riseElement(elHandle);
    }

    /// <summary>
    /// Moves the element toward the front of its parent's child array, stopping just after the last
    /// earlier sibling with a strictly higher layer. Example: sibling layers [5, 2, 2, el=2] become
    /// [5, el, 2, 2]. It then does the same for the parent, so the whole ancestor chain rises.
    /// </summary>
    public void eg_riseElement(int handle)
    {
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];

        if (-1 == el.parentHandle) return;

        GuiElement parent = p_eg_elementContainer[p_eg_getContainerId(el.parentHandle)];

        int elIndex = -1;

        for (int i = 0; i < parent.childHandles_size; i++)
        {
            if (parent.childHandles[i] == el.handle)
            {
                elIndex = i;
                break;
            }
        }

        int newIndex = -1;

        for (int i = elIndex; i >= 0; i--)
        {
            if (i == 0 || p_eg_elementContainer[p_eg_getContainerId(parent.childHandles[i - 1])].layer > el.layer)
            {
                newIndex = i;
                break;
            }
        }

        for (int i = elIndex; i > newIndex; i--)
        {
            parent.childHandles[i] = parent.childHandles[i - 1];
        }

        parent.childHandles[newIndex] = el.handle;


        if (-1 != el.parentHandle)
        {
            eg_riseElement(el.parentHandle);
        }
    }

    /// <summary>
    /// The event id is a single bit, and its bit position indexes eventTimeList. Example: 16 gives
    /// index 4. The id must be nonzero, or the loop never ends. The result is the time since that
    /// event was recorded.
    /// </summary>
    public int eg_getTimeEventOccurred(int handle, int eventId)
    {
        int i = 0;
        while ((eventId & 0x1) == 0)
        {
            i++;
            eventId >>= 1;
        }

        GuiElement cnt = p_eg_elementContainer[p_eg_getContainerId(handle)];
        return smoothtime - cnt.eventTimeList[i];
    }

    /// <summary>
    /// Allocates once. Later calls keep the existing values. Indices that are not listed stay 0,
    /// and that includes 24, the slider's step. The array has 37 entries so that index 36 can hold
    /// the snap value stored when an element enters state 3.
    /// </summary>
    public void p_eg_initScrollParams(GuiElement el)
    {
        if (null == el.scrollParams)
        {
            el.scrollParams = new int[36 + 1];
            el.scrollParams[0] = el.scrollParams[1] = 0;
            el.scrollParams[2] = el.scrollParams[3] = 0;

            el.scrollParams[4] = el.scrollParams[5] = 0;
            el.scrollParams[6] = el.scrollParams[7] = 0;

            el.scrollParams[11] = el.scrollParams[9] = int.MinValue;
            el.scrollParams[10] = el.scrollParams[8] = int.MaxValue;

            el.scrollParams[28] = el.scrollParams[29] = int.MinValue;

            el.scrollParams[12] = 1 << 10;
            el.scrollParams[13] = 1 << 10;

            el.scrollParams[32] = 0;
            el.scrollParams[33] = 0;

            el.scrollParams[14] = 256;
            el.scrollParams[15] = 256;
            el.scrollParams[16] = 256;
            el.scrollParams[17] = 256;
            el.scrollParams[18] = 256;
            el.scrollParams[19] = 1 << 10;
            el.scrollParams[20] = 1 << 10;
            el.scrollParams[21] = 0;

            el.scrollParams[22] = 256;
            el.scrollParams[23] = 256;
        }
    }

    /// <summary>
    /// Sets the child's parent handle and appends it last, which puts it at the back of the sibling
    /// order. The array is grown with p_vec_dbl when it is missing or full.
    /// </summary>
    public void p_eg_attachChild(GuiElement el, GuiElement child)
    {
        child.parentHandle = el.handle;

        if (null == el.childHandles || el.childHandles_size >= el.childHandles.Length)
        {
            el.childHandles = p_vec_dbl(el.childHandles);
        }
        el.childHandles[el.childHandles_size] = child.handle;
        el.childHandles_size++;
    }

    /// <summary>
    /// The parent is set before its children. A node already in state 4 ignores the call, but its
    /// children are still visited.
    /// </summary>
    public void p_eg_setStateRecursively(int handle, int state)
    {
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];
        p_eg_setElementState(handle, state);
        for (int i = 0; i < el.childHandles_size; i++)
        {
            p_eg_setStateRecursively(el.childHandles[i], state);
        }
    }

    public void eg_requestRemoval(int handle)
    {
        eg_requestRemoval(handle, -2);
    }

    /// <summary>
    /// A delay of -2 leaves no request timestamp. Any other delay records smoothtime. In both cases
    /// the whole subtree moves to state 4 and stays there. Unknown handles are ignored.
    /// </summary>
    public void eg_requestRemoval(int handle, int delay)
    {
        if (-1 == p_eg_getContainerId(handle))
            return;

        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];
        el.removalDelay = delay;
        if (-2 != delay)
        {
            el.removalRequestTime = smoothtime;
        }
        else
        {
            el.removalRequestTime = -2;
        }

        p_eg_setStateRecursively(handle, 4);
    }

    /// <summary>
    /// Disabling puts the subtree into state 5. Enabling acts only when the element itself is in
    /// state 5, and then sets the subtree to 0. Children in state 4 stay removed.
    /// </summary>
    public void eg_setEnabled(int element, bool enabled)
    {
        if (!enabled)
        {
            p_eg_setStateRecursively(element, 5);
            return;
        }

        if (5 == eg_getElementState(element))
        {
            p_eg_setStateRecursively(element, 0);
        }
    }

    public void eg_setRemovalTime(int elementHandle, int t)
    {
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elementHandle)];
        el.removalDelay = t;
    }

    public GuiElement p_eg_addDummyElement(int id, int parentHandle)
    {
        return p_eg_addDummyElement(id, parentHandle, -1 == (parentHandle));
    }

    /// <summary>
    /// Needs at least one free slot, because it pops the top of the free stack. Every field is
    /// reset, because slots are reused. The user array starts with the id as its first entry, and
    /// it is later handed to the client callback.
    /// </summary>
    public GuiElement p_eg_addDummyElement(int id, int parentHandle, bool forceRootHandle)
    {

        int contId = p_eg_freeSlots[p_eg_freeSlots_size - 1];
        p_eg_freeSlots_size--;

        GuiElement el = p_eg_elementContainer[contId];
        el.removed = false;

        if (forceRootHandle)
        {
            el.handle = 0;
        }
        else
        {
            el.handle = p_eg_getNextHandle();
        }

        p_eg_setContainerIdLookUp(el.handle, contId);

        el.parentHandle = parentHandle;

        el.user = null;
        el.user_size = 0;
        el.priv = null;
        el.priv_size = 0;

        if (null == el.user || el.user_size >= el.user.Length)
        {
            el.user = p_vec_dbl(el.user);
        }
        el.user[el.user_size] = id;
        el.user_size++;


        el.elType = 0;
        el.caption = null;
        el.x = el.y = el.w = el.h = el.layer = 0;
        el.removalDelay = 0;
        el.flags = 831;

        el.listenEvents = 12520575;

        el.removalRequestTime = -1;
        el.scrollParams = null;
        el.privFlags = 0;
        el.childHandles = null;

        el.childHandles_size = 0;

        el.eventTimeList = new int[24];

        p_eg_elementAmount++;

        // State is set to -1 first so that the change to 0 always counts as a change. That raises
        // the state-change event with -1 as the old state.
        el.state = -1;
        p_eg_setElementState(el.handle, 0);

        if (parentHandle != -1)
            p_eg_attachChild(p_eg_elementContainer[p_eg_getContainerId(parentHandle)], p_eg_elementContainer[p_eg_getContainerId(el.handle)]);

        // Event 1024 fires only after the element is linked to its parent.
        p_eg_event(el.handle, 1024);

        return el;
    }

    /// <summary>
    /// Returns the direct child whose anchor point is closest to (localX, localY), using the same
    /// align bits as captions. Distances are squared in long to avoid overflow. Because the test is
    /// strict, the first child wins a tie. It returns -1 when there are no children. The parent's
    /// scrollParams must be allocated.
    /// </summary>
    public int p_eg_findNearestElement(int parent, int localX, int localY, int align)
    {
        GuiElement p = p_eg_elementContainer[p_eg_getContainerId(parent)];
        // Get movement.
        int xOffset = (p.scrollParams[0] >> 8);
        int yOffset = (p.scrollParams[1] >> 8);

        long dist = Int32.MaxValue;
        int foundHandle = -1;

        for (int i = 0; i < p.childHandles_size; i++)
        {
            GuiElement child = p_eg_elementContainer[p_eg_getContainerId(p.childHandles[i])];
            int ex = child.x + p_eg_getScrollOffsetX(child.handle, xOffset);
            int ey = child.y + p_eg_getScrollOffsetY(child.handle, yOffset);

            if (0 != (align & 1))
            {
                ex = ex + (child.w >> 1);
            }
            if (0 != (align & 8))
            {
                ex = ex + child.w;
            }

            if (0 != (align & 2))
            {
                ey = ey + (child.h >> 1);
            }
            if (0 != (align & 32))
            {
                ey = ey + child.h;
            }

            long xdst = ex - localX;
            long ydst = ey - localY;

            long d = (xdst * xdst) + (ydst * ydst);
            if (d < dist)
            {
                dist = d;
                foundHandle = child.handle;
            }
        }

        return foundHandle;
    }

    /// <summary>
    /// Handle -1 is ignored, and state 4 can never be left. Transition events fire before the new
    /// state is stored. Entering 4 raises 2048. Entering 5 raises 524288 and leaving 5 raises
    /// 262144. Entering 2 also raises the element.
    /// </summary>
    public void p_eg_setElementState(int elHandle, int state)
    {
        if (elHandle == -1)
            return;


        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];

        // Special case : REMOVED may not be overriden.
        if (4 == el.state) return;

        if (el.state != state)
        {
            int oldState = el.state;

            if (4 == state) p_eg_event(elHandle, 2048);

            if (5 == state)
            {
                p_eg_event(elHandle, 524288);
            }
            else if (5 == el.state)
            {
                p_eg_event(elHandle, 262144);
            }

            // On entering state 3 the snap value is saved into entry 36, but only if scroll
            // parameter 21 is nonzero. Leaving state 3 raises none of the transition events for
            // states 0, 1 and 2 below.
            if (state == 3)
            {
                if (0 != eg_getScrollParameter(el.handle, 21))
                {
                    el.scrollParams[36] = eg_getSnapValue(el.handle);
                }
            }
            else if (el.state != 3)
            {
                if (el.state == 2)
                {
                    if (state == 0)
                    {
                        p_eg_event(elHandle, 32);
                    }
                }
                else if (el.state == 0)
                {
                    if (state == 1)
                    {
                        p_eg_event(elHandle, 4);
                    }
                    else if (state == 2)
                    {
                        p_eg_event(elHandle, 16);
                    }
                }
                else if (el.state == 1)
                {
                    if (state == 0)
                    {
                        p_eg_event(elHandle, 8);
                    }
                    else if (state == 2)
                    {
                        p_eg_event(elHandle, 16);
                    }
                }
            }

            if (state == 2)
            {
                eg_riseElement(el.handle);
            }

            // The timestamp feeds eg_getElementStateTime. The final change event carries the old
            // and new states and is sent only while the handle still exists.
            el.state = state;
            el.stateTime = smoothtime;

            if (eg_elementExists(elHandle))
            {
                p_eg_setEventParam(0, oldState);
                p_eg_setEventParam(1, state);
                p_eg_event(elHandle, 1048576);
            }
        }
    }

    public int eg_getElementStateTime(int handle)
    {
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];
        return smoothtime - el.stateTime;
    }

    public int eg_getElementState(int elHandle)
    {
        if (elHandle == -1)
            return -1;

        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];
        return el.state;
    }

    public int eg_getParentHandle(int elHandle)
    {
        if (elHandle == -1)
            return 0;

        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];
        return el.parentHandle;
    }

    public int eg_getElementLocalX(int elHandle)
    {

        if (elHandle == -1)
            return 0;

        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];
        return el.x;
    }

    public int eg_getElementLocalY(int elHandle)
    {

        if (elHandle == -1)
            return 0;

        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];
        return el.y;
    }

    public int eg_getElementWidth(int elHandle)
    {

        if (elHandle == -1)
            return 0;

        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];
        return el.w;
    }

    public int eg_getElementHeight(int elHandle)
    {
        if (elHandle == -1)
            return 0;

        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];
        return el.h;
    }

    public void eg_setElementDimensions(int handle, int x, int y, int w, int h)
    {
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(handle)];
        el.x = x;
        el.y = y;
        el.w = w;
        el.h = h;
    }

    /// <summary>
    /// Puts p0 and p1 into the shared two-entry p_eg_paramArray. p_eg_insideCallback is set for the
    /// whole call and cleared afterwards.
    /// </summary>
    public int p_egi_paramCallback(int handle, int paramRequest, int p0, int p1)
    {
        if (handle == -1)
            return -1;

        p_eg_paramArray[0] = p0; p_eg_paramArray[1] = p1;
        int retval = 0;
        p_eg_insideCallback = true;
        retval = p_egi_paramCallback(handle, paramRequest, p_eg_paramArray);
        p_eg_insideCallback = false;
        return retval;
    }

    /// <summary>
    /// The element type's own callback is asked first. Only an int.MinValue answer goes on to the
    /// client callback, which also gets the element's user array. Handle -1 returns -1 before
    /// anything else.
    /// </summary>
    public int p_egi_paramCallback(int handle, int paramRequest, int[] _params)
    {
        if (handle == -1)
            return -1;

        int retval = int.MinValue;
        retval = p_eg_el_paramCallback(handle, paramRequest, _params);

        // Is value still minimum then retrieve it from client.
        if (int.MinValue == retval)
        {
            p_eg_insideCallback = true;
            retval = egi_paramCallback(handle, p_eg_elementContainer[p_eg_getContainerId(handle)].user, paramRequest, _params);
            p_eg_insideCallback = false;
        }
        return retval;
    }

    /// <summary>
    /// Request 0 lets a callback replace the given scroll offset. An int.MinValue answer leaves the
    /// given offset unchanged.
    /// </summary>
    public int p_eg_getScrollOffsetX(int elHandle, int x)
    {
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];

        int g = (p_eg_physicsCounter << 8) / 16;
        {
            int retval = 0;
            p_eg_insideCallback = true;
            retval = p_egi_paramCallback(elHandle, 0, null);
            p_eg_insideCallback = false;
            if (int.MinValue != retval)
                x = retval;
        }

        return x;
    }

    public int p_eg_getScrollOffsetY(int elHandle, int y)
    {
        // Unlike the X version, an unknown handle returns -1 here before any lookup.
        if (-1 == p_eg_getContainerId(elHandle)) return -1;

        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];

        int g = (p_eg_physicsCounter << 8) / 16;
        {
            int retval = 0;
            p_eg_insideCallback = true;
            retval = p_egi_paramCallback(elHandle, 1, null);
            p_eg_insideCallback = false;
            if (int.MinValue != retval)
                y = retval;
        }

        return y;
    }

    // Returns fixed point
    public int eg_getScrollXFP(int elHandle)
    {
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];

        if (null == el.scrollParams) return 0;

        // g = counter * 256 / 16, so counter 16 gives g = 256 and the result is entry 0 alone.
        // Counter 8 weights entries 0 and 2 half each. Example: entries 2560 and 0 at counter 8
        // give (2560 * 128) >> 8 = 1280. The long math keeps the products from overflowing.
        long g = ((long)p_eg_physicsCounter << 8) / 16;
        return (int)((el.scrollParams[0] * g + el.scrollParams[2] * (256 - g)) >> 8);
    }

    public int eg_getScrollX(int elHandle)
    {
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];

        if (null == el.scrollParams) return 0;

        long g = ((long)p_eg_physicsCounter << 8) / 16;
        // The same blend as the FP getter, but shifted by 16, which drops the 8 fractional bits
        // and gives whole pixels.
        return (int)((el.scrollParams[0] * g + el.scrollParams[2] * (256 - g)) >> 16);
    }

    // Returns fixed point
    public int eg_getScrollYFP(int elHandle)
    {
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];

        if (null == el.scrollParams) return 0;

        long g = ((long)p_eg_physicsCounter << 8) / 16;
        return (int)((el.scrollParams[1] * g + el.scrollParams[3] * (256 - g)) >> 8);
    }

    public int eg_getScrollY(int elHandle)
    {
        GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elHandle)];

        if (null == el.scrollParams) return 0;

        long g = ((long)p_eg_physicsCounter << 8) / 16;
        return (int)((el.scrollParams[1] * g + el.scrollParams[3] * (256 - g)) >> 16);
    }

    /**
    * Gets element onScreen coordinates. 
    */
    public int eg_getElementScreenX(int elHandle)
    {
        return p_eg_getElementScreenX(elHandle, 0);
    }

    /// <summary>
    /// Adds the element's local position and its scroll offset at each level, walking up until
    /// handle -1. The offset is based on the parent's scroll, so the root, which has no parent,
    /// adds only its own x.
    /// </summary>
    public int p_eg_getElementScreenX(int elHandle, int x)
    {
        if (elHandle == -1)
        {
            return x;
        }

        GuiElement cnt = p_eg_elementContainer[p_eg_getContainerId(elHandle)];
        int scrollX = 0;
        if (cnt.parentHandle != -1)
        {
            scrollX = p_eg_getScrollOffsetX(cnt.handle, eg_getScrollX(cnt.parentHandle));
        }
        return p_eg_getElementScreenX(cnt.parentHandle, x + cnt.x + scrollX);
    }

    public int eg_getElementScreenY(int elHandle)
    {
        return p_eg_getElementScreenY(elHandle, 0);
    }

    public int p_eg_getElementScreenY(int elHandle, int y)
    {
        if (elHandle == -1)
        {
            return y;
        }

        GuiElement cnt = p_eg_elementContainer[p_eg_getContainerId(elHandle)];
        int scrollY = 0;
        if (cnt.parentHandle != -1)
        {
            scrollY = p_eg_getScrollOffsetY(cnt.handle, eg_getScrollY(cnt.parentHandle));
        }
        return p_eg_getElementScreenY(cnt.parentHandle, y + cnt.y + scrollY);
    }

    /// <summary>
    /// Works the other way from the screen getters. It subtracts each element's own scroll (entry
    /// 0, without blending) and its x, starting from this element and ending after the root.
    /// </summary>
    public int p_eg_screenToElementX(int elHandle, int scrX)
    {
        GuiElement cnt = p_eg_elementContainer[p_eg_getContainerId(elHandle)];

        if (null != cnt.scrollParams)
        {
            scrX -= (cnt.scrollParams[0] >> 8);
        }

        scrX -= cnt.x;

        if (cnt.parentHandle != -1)
        {
            return p_eg_screenToElementX(cnt.parentHandle, scrX);
        }


        return scrX;

    }

    public int p_eg_screenToElementY(int elHandle, int scrY)
    {
        GuiElement cnt = p_eg_elementContainer[p_eg_getContainerId(elHandle)];

        if (null != cnt.scrollParams)
        {
            scrY -= (cnt.scrollParams[1] >> 8);
        }

        scrY -= cnt.y;

        if (cnt.parentHandle != -1)
        {
            return p_eg_screenToElementY(cnt.parentHandle, scrY);
        }


        return scrY;
    }

    /// <summary>
    /// Parent -1 forces handle 0 in p_eg_addDummyElement. The root is 480 by 800 pixels, with
    /// attribute 1024 and the caption "ROOT".
    /// </summary>
    public void p_eg_createRootElement()
    {
        GuiElement root = p_eg_addDummyElement(0, -1);
        root.handle = 0;
        root.x = root.y = 0;
        root.w = 480;
        root.h = 800;
        eg_setAttribute(0, 1024, true);
        eg_setCaption(0, "ROOT");
    }


    /// <summary>
    /// Drops every array and marks the slot removed. The slot object itself stays in the pool so it
    /// can be reused.
    /// </summary>
    public void p_eg_freeElement(GuiElement el)
    {
        if (null != el.childHandles)
            el.childHandles = null;
        if (null != el.user)
        {
            el.user = null;
            el.user_size = 0;
        }
        if (null != el.priv)
        {
            el.priv = null;
            el.priv_size = 0;
        }
        if (null != el.eventTimeList)
            el.eventTimeList = null;
        if (null != el.scrollParams)
            el.scrollParams = null;
        if (el.caption != null)
            el.caption = null;

        el.removed = true;
    }

    /// <summary>
    /// Frees key data and every slot, then nulls all pools. p_eg_init must run again before the
    /// system is used.
    /// </summary>
    public void p_eg_free()
    {
        p_eg_freeKeys();
        for (int i = 0; i < 250; i++)
        {
            p_eg_freeElement(p_eg_elementContainer[i]);
            p_eg_elementContainer[i] = null;
        }

        p_eg_paramArray = null;
        p_eg_elementContainer = null;
        p_eg_freeSlots = null;
        p_eg_eventParams = null;
        p_eg_containerIdLookUp = null;
    }
    #endregion

}
