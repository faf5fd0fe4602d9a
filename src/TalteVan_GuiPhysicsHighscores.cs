/*
 * Runs a per-step scroll simulation for a tree of GUI elements and routes input between the
 * pointer and key controllers. It also dispatches element events up the parent chain, offers
 * scroll helpers (bounds, snapping, modular selection), keeps a 20-row highscore table and holds
 * text-box smooth-scroll state. Each element keeps its scroll state in its scrollParams int array,
 * mostly in fixed point with 8 fractional bits. p_eg_physicsStep reads that array, sums forces,
 * writes position and velocity back and then recurses into the children; snap changes raise event
 * 1 << 16 through p_eg_event, which bubbles up to a listening ancestor. hs_data_int holds five
 * 20-slot columns (score, rank, extra, time, session) and hs_data_string holds two (name,
 * checksum); hs_addScore calls hs_load first when another table or no data is loaded.
 */
using System;
namespace TalteVan
{
    public partial class TalteVan
    {
        /// <summary>
        /// Advances one element by one step and then recurses, so one call on a root updates the
        /// whole subtree. Velocity is never stored as such: it is the current position ([0],[1])
        /// minus the previous one ([2],[3]), and the step ends by moving the current position into
        /// the previous slots. Elements without scrollParams skip the simulation but still visit
        /// their children.
        /// </summary>
        public void p_eg_physicsStep(GuiElement el)
        {
            if (el.scrollParams != null)
            {
                int col_l = el.scrollParams[0];
                int col_u = el.scrollParams[1];
                int touch_l = el.scrollParams[6];
                int touch_u = el.scrollParams[7];
                int touch_l_i = el.scrollParams[4];
                int touch_u_i = el.scrollParams[5];
                // Bounds are stored max-first: [8] is max X, [9] min X, [10] max Y and [11] min Y,
                // all in whole pixels, unlike the fixed-point positions.
                int boundMinX = el.scrollParams[9];
                int boundMaxX = el.scrollParams[8];
                int boundMinY = el.scrollParams[11];
                int boundMaxY = el.scrollParams[10];
                int col_x = el.scrollParams[2];
                int col_y = el.scrollParams[3];
                // A key-scroll target of int.MinValue means no target is pending on that axis; the
                // target is cleared again once it is reached.
                int keyScrollX = el.scrollParams[28];
                int keyScrollY = el.scrollParams[29];
                int touchGainX = el.scrollParams[12];
                int scrollGX = el.scrollParams[13];
                int scrollGY = el.scrollParams[14];
                int scrollGY_multiplier = el.scrollParams[15];
                int scroll_damper = el.scrollParams[16];
                int scroll_damper_y = el.scrollParams[17];
                int scroll_damper_mod = el.scrollParams[18];
                int gravityX = el.scrollParams[22];
                int gravityY = el.scrollParams[23];
                int divider_preferred = el.scrollParams[27];
                // [30] and [31] hold the scroll position in whole pixels, captured by p_eg_event
                // when event 1 << 7 or 1 << 12 fires. The shift puts them in the same fixed-point
                // scale as col_l and col_u, so the two can be compared.
                int scrollStartX = (el.scrollParams[30] << 8);
                int scrollStartY = (el.scrollParams[31] << 8);
                // Flag bits 0x100 and 0x200 switch the bound force on for X and Y; while a bit is
                // clear, that axis gets no bound force at all.
                bool boundYActive = (el.flags & 0x200) != 0;
                bool boundXActive = (el.flags & 0x100) != 0;
                int col_ox = col_l;
                int col_oy = col_u;
                // Difference between the touch values in [6]/[7] and [4]/[5]. It feeds a drag
                // force, and while it is nonzero that axis also gets the stronger damping.
                int t_vis_x = touch_l - touch_l_i;
                int t_vis_y = touch_u - touch_u_i;
                int scrollForceX = 0;
                int scrollForceY = 0;
                scrollForceX = p_eg_computeBoundForceX(el, col_l);
                scrollForceY = p_eg_computeBoundForceY(el, col_u);
                if (!boundYActive)
                {
                    scrollForceY = 0;
                }
                if (!boundXActive)
                {
                    scrollForceX = 0;
                }
                // Implicit velocity: how far the position moved during the last step, in 1/256
                // pixel.
                int velocity_x = col_l - col_x;
                int velocity_y = col_u - col_y;
                // The gains pair with their inputs crosswise to their names: [15] scales the Y
                // bound force, [12] the X touch offset, [14] (scrollGY) the X bound force and [13]
                // (scrollGX) the Y touch offset. The divisors used for the overshoot check use the
                // same pairs.
                long force_yf = scrollGY_multiplier * scrollForceY;
                long force_xf = touchGainX * t_vis_x;
                long force_x = scrollGY * scrollForceX;
                long force_y = scrollGX * t_vis_y;
                // [21] picks the snap mode: 1 pulls toward a child element at an anchor point, 2
                // toward a grid on X, 3 toward a grid on Y, and 0 turns snapping off.
                int snapMode = el.scrollParams[21];
                bool snapping = snapMode != 0;
                int so_x = 0;
                int so_y = 0;
                if (snapping)
                {
                    int snapAnchorY = el.scrollParams[26];
                    int snapAnchorX = el.scrollParams[25];
                    // Estimates how far the content will still coast under a constant deceleration
                    // of one damper per step, keeping the sign of the velocity: about v² /
                    // (2·damper). Example: v = 2560 (10 px per step), damper 256 gives s2 = 2304,
                    // then 2304² / 256 = 20736, halved to 10368, about 40.5 px.
                    long velocity_x_s2 = velocity_x - ((velocity_x == 0) ? 0 : ((velocity_x < 0) ? -1 : 1)) * scroll_damper;
                    long velocity_y_s2 = velocity_y - ((velocity_y == 0) ? 0 : ((velocity_y < 0) ? -1 : 1)) * scroll_damper_y;
                    long sqr_dx = ((velocity_x == 0) ? 0 : ((velocity_x < 0) ? -1 : 1)) * (velocity_x_s2 * velocity_x_s2 / scroll_damper) >> 1;
                    long sqr_dy = ((velocity_y == 0) ? 0 : ((velocity_y < 0) ? -1 : 1)) * (velocity_y_s2 * velocity_y_s2 / scroll_damper_y) >> 1;
                    int dampDivX = 0;
                    int dampDivY = 0;
                    // Biases the snap probe further in the direction the content has moved since
                    // the scroll started, by [32] pixels on X and [33] on Y. This lets a short
                    // swipe reach the next slot. Example: moved +5 px with [32] = 20 makes
                    // dampDivX = -5120, and mode 2 then probes at col_l + 20 px.
                    if ((col_l - scrollStartX) > 0)
                    {
                        dampDivX = -el.scrollParams[32] << 8;
                    }
                    if ((col_l - scrollStartX) < 0)
                    {
                        dampDivX = el.scrollParams[32] << 8;
                    }
                    if ((col_u - scrollStartY) > 0)
                    {
                        dampDivY = -el.scrollParams[33] << 8;
                    }
                    if ((col_u - scrollStartY) < 0)
                    {
                        dampDivY = el.scrollParams[33] << 8;
                    }
                    // nearestA is searched at the anchor shifted by the predicted coasting
                    // distance plus the bias, and nearestB at the anchor shifted only by the bias.
                    // The pull acts only when both searches return the same element, so no pull
                    // fights motion that is predicted to carry the content on to another element.
                    if (snapMode == 1)
                    {
                        int dampDestX2 = (snapAnchorX << 8) - (int)sqr_dx;
                        int dampDestY2 = (snapAnchorY << 8) - (int)sqr_dy;
                        int snapAlign = el.scrollParams[24];
                        int nearestA = p_eg_findNearestElement(el.handle, (dampDivX + dampDestX2) >> 8, (dampDivY + dampDestY2) >> 8, snapAlign);
                        int nearestB = p_eg_findNearestElement(el.handle, (dampDivX >> 8) + snapAnchorX, (dampDivY >> 8) + snapAnchorY, snapAlign);
                        if (nearestA != -1 && nearestB != -1 && nearestA == nearestB)
                        {
                            GuiElement nearestElement = p_eg_elementContainer[p_eg_getContainerId(nearestA)];
                            // [27] remembers the last reported element, so event 1 << 16, with
                            // event param 0 set to the element handle, fires once for each change
                            // and not on every step.
                            if (divider_preferred != nearestB)
                            {
                                p_eg_setEventParam(0, nearestA);
                                el.scrollParams[27] = nearestB;
                                p_eg_event(el.handle, 1 << 16);
                                divider_preferred = nearestB;
                            }
                            // The pull is applied only in states 0 and 1; in other states so_x and
                            // so_y stay 0.
                            if (el.state == 0 || el.state == 1)
                            {
                                // Turns the element's position plus the current scroll (in pixels)
                                // into its aligned point. Bit 1 adds half the width and bit 8 the
                                // full width; bits 2 and 32 do the same with the height. so_x and
                                // so_y are then the fixed-point distances that would put that
                                // point on the anchor. Example: anchor 160, x 100, w 40, scroll 0,
                                // bit 1 gives snapX 120 and so_x = 40 << 8 = 10240.
                                int snapX = nearestElement.x + (col_l >> 8);
                                int snapY = nearestElement.y + (col_u >> 8);
                                if ((snapAlign & 1) != 0)
                                {
                                    snapX = snapX + (nearestElement.w >> 1);
                                }
                                if ((snapAlign & 8) != 0)
                                {
                                    snapX = snapX + nearestElement.w;
                                }
                                if ((snapAlign & 2) != 0)
                                {
                                    snapY = snapY + (nearestElement.h >> 1);
                                }
                                if ((snapAlign & 32) != 0)
                                {
                                    snapY = snapY + nearestElement.h;
                                }
                                so_x = (snapAnchorX - snapX) << 8;
                                so_y = (snapAnchorY - snapY) << 8;
                            }
                        }
                    }
                    if (snapMode == 2 || snapMode == 3)
                    {
                        // In modes 2 and 3, [24] is the grid spacing; in mode 1 the same slot
                        // holds the alignment bits.
                        int snapSpacing = el.scrollParams[24];
                        if (snapMode == 2)
                        {
                            sqr_dx = 0;
                            long divCom_x_a = eg_nearestDivisible(-dampDivX + col_l + (int)sqr_dx, snapSpacing);
                            long divCom_x_b = eg_nearestDivisible(-dampDivX + col_l, snapSpacing);
                            // Grid candidates are fixed point, but they are compared with the
                            // bounds in pixels and clamped back to fixed point, so a snap target
                            // never lies outside the scroll bounds.
                            if ((divCom_x_a >> 8) < boundMinX)
                            {
                                divCom_x_a = boundMinX << 8;
                            }
                            if ((divCom_x_b >> 8) < boundMinX)
                            {
                                divCom_x_b = boundMinX << 8;
                            }
                            if ((divCom_x_a >> 8) > boundMaxX)
                            {
                                divCom_x_a = boundMaxX << 8;
                            }
                            if ((divCom_x_b >> 8) > boundMaxX)
                            {
                                divCom_x_b = boundMaxX << 8;
                            }
                            // The current slot is rounded to the nearest pixel, (a + 128) >> 8,
                            // and compared with [27]. The event param is the slot index rounded to
                            // the nearest spacing: (a + spacing/2) / spacing.
                            if (divider_preferred != (int)((divCom_x_a + 128) >> 8))
                            {
                                p_eg_setEventParam(0, (int)((divCom_x_a + (snapSpacing / 2)) / snapSpacing));
                                p_eg_event(el.handle, 1 << 16);
                                divider_preferred = (int)((divCom_x_a + 128) >> 8);
                            }
                            // The pull is set only when both probes land in the same grid slot. It
                            // is then the fixed-point distance from the current position to that
                            // slot.
                            if (divCom_x_a == divCom_x_b)
                            {
                                if (el.state == 0 || el.state == 1)
                                {
                                    so_x = (int)divCom_x_a - col_l;
                                }
                            }
                        }
                        if (snapMode == 3)
                        {
                            // The Y grid mirrors X but probes with the coasting estimate sqr_dy,
                            // and it uses truncation rather than rounding for both the reported
                            // slot index and the value stored in [27].
                            long divCom_y_a = eg_nearestDivisible(-dampDivY + col_u + (int)sqr_dy, snapSpacing);
                            long divCom_y_b = eg_nearestDivisible(-dampDivY + col_u, snapSpacing);
                            if ((divCom_y_a >> 8) < boundMinY)
                            {
                                divCom_y_a = boundMinY << 8;
                            }
                            if ((divCom_y_b >> 8) < boundMinY)
                            {
                                divCom_y_b = boundMinY << 8;
                            }
                            if ((divCom_y_a >> 8) > boundMaxY)
                            {
                                divCom_y_a = boundMaxY << 8;
                            }
                            if ((divCom_y_b >> 8) > boundMaxY)
                            {
                                divCom_y_b = boundMaxY << 8;
                            }
                            if (divider_preferred != (int)(divCom_y_a >> 8))
                            {
                                p_eg_setEventParam(0, (int)(divCom_y_a / snapSpacing));
                                p_eg_event(el.handle, 1 << 16);
                                divider_preferred = (int)(divCom_y_a >> 8);
                            }
                            if (divCom_y_a == divCom_y_b)
                            {
                                if (el.state == 0 || el.state == 1)
                                {
                                    so_y = (int)divCom_y_a - col_u;
                                }
                            }
                        }
                    }
                }
                // cpold_x and cpold_y are the remaining distances to a key-scroll target. The
                // target is cleared once the remainder's whole-pixel part is zero. Because >>
                // rounds toward negative infinity, only remainders from 0 to 255 qualify; -1 >> 8
                // is -1, so the target stays. The remainder still pulls during this step.
                int cpold_x = 0;
                int cpold_y = 0;
                if (keyScrollX != int.MinValue)
                {
                    cpold_x = keyScrollX - col_l;
                    if ((cpold_x >> 8) == 0)
                    {
                        el.scrollParams[28] = int.MinValue;
                    }
                }
                if (keyScrollY != int.MinValue)
                {
                    cpold_y = keyScrollY - col_u;
                    if ((cpold_y >> 8) == 0)
                    {
                        el.scrollParams[29] = int.MinValue;
                    }
                }
                // A pending key target overrides the snap pull on its axis, so the two never pull
                // at once.
                if (cpold_x != 0)
                {
                    so_x = 0;
                }
                if (cpold_y != 0)
                {
                    so_y = 0;
                }
                // The gravity gains ([22], [23]) scale both the snap pull and the key-target pull.
                long dir_g_x = gravityX * so_x;
                long dir_g_y = gravityY * so_y;
                long ko_force_x = gravityX * cpold_x;
                long ko_force_y = gravityY * cpold_y;
                // Weighted forces are shifted down by 8 bits to give this step's acceleration.
                // Example: touch gain 64 with a touch offset of 512 (2 px) gives 32768 >> 8 = 128,
                // half a pixel per step.
                int xVelocity = (int)((force_x + force_xf + dir_g_x + ko_force_x) >> 8);
                int yVelocity = (int)((force_y + force_yf + dir_g_y + ko_force_y) >> 8);
                // The speed caps are 35 times [19] and [20] in fixed-point units per step, and
                // they apply to both the acceleration and, further down, the final velocity.
                int maxSpeed = 35 * el.scrollParams[19];
                int maxSpeedY = 35 * el.scrollParams[20];
                if (xVelocity > maxSpeed)
                {
                    xVelocity = maxSpeed;
                }
                if (xVelocity < -maxSpeed)
                {
                    xVelocity = -maxSpeed;
                }
                if (yVelocity > maxSpeedY)
                {
                    yVelocity = maxSpeedY;
                }
                if (yVelocity < -maxSpeedY)
                {
                    yVelocity = -maxSpeedY;
                }
                int newVelocityX = (col_l - col_x) + xVelocity;
                int newVelocityY = (col_u - col_y) + yVelocity;
                // Friction is [16] or [17] per step, multiplied by [18] while a bound force or a
                // touch offset is active on that axis. It acts against the velocity and is capped
                // at the velocity's size, so it stops the motion but never reverses it. Example: v
                // = 100 with friction 40 gives 60; v = 30 gives 0.
                int scrollVel_x = scroll_damper;
                int scrollVel_y = scroll_damper_y;
                if (scrollForceX != 0 || t_vis_x != 0)
                {
                    scrollVel_x *= scroll_damper_mod;
                }
                if (scrollForceY != 0 || t_vis_y != 0)
                {
                    scrollVel_y *= scroll_damper_mod;
                }
                scrollVel_x *= -((newVelocityX == 0) ? 0 : ((newVelocityX < 0) ? -1 : 1));
                scrollVel_y *= -((newVelocityY == 0) ? 0 : ((newVelocityY < 0) ? -1 : 1));
                if (Math.Abs((double)scrollVel_x) > Math.Abs((double)newVelocityX))
                {
                    scrollVel_x = -newVelocityX;
                }
                if (Math.Abs((double)scrollVel_y) > Math.Abs((double)newVelocityY))
                {
                    scrollVel_y = -newVelocityY;
                }
                newVelocityX += scrollVel_x;
                newVelocityY += scrollVel_y;
                // Dividing the weighted forces by the sum of the active gains gives the combined
                // offset the forces pull toward. If the coming step, velocity plus half the
                // acceleration, heads that way but is longer than that offset, the acceleration
                // and the velocity are both scaled by offset/step and then halved, so the content
                // does not overshoot the rest point.
                int totalAccelY = (int)((dir_g_y + ko_force_y + force_yf + force_y) / ((scrollForceY != 0 ? scrollGY_multiplier : 0) + scrollGX + (so_y != 0 ? gravityY : 0) + (cpold_y != 0 ? gravityY : 0)));
                if (yVelocity != 0)
                {
                    int directionVelocity = ((newVelocityY + (yVelocity >> 1)) == 0) ? 0 : ((newVelocityY + (yVelocity >> 1)) < 0) ? -1 : 1;
                    if (directionVelocity == (totalAccelY == 0 ? 0 : totalAccelY < 0 ? -1 : 1))
                    {
                        int o_force = Math.Abs(totalAccelY);
                        int y_force = Math.Abs(newVelocityY + (yVelocity >> 1));
                        if (o_force < y_force)
                        {
                            int denom_y = Math.Abs(newVelocityY + (yVelocity >> 1));
                            if (denom_y > 0)
                            {
                                // Example: o_force 100, yVelocity 100, newVelocityY 300, step 350.
                                // Then yVelocity = ((10000 >> 8) << 8) / 350 >> 1 = 14 and
                                // newVelocityY = 29952 / 350 >> 1 = 42, which gives a new step of
                                // 49, below 100.
                                yVelocity = (int)((((long)(int)(((long)o_force * yVelocity) >> 8)) << 8) / denom_y) >> 1;
                                newVelocityY = (int)((((long)(int)(((long)o_force * newVelocityY) >> 8)) << 8) / denom_y) >> 1;
                            }

                        }
                    }
                }
                // Same balance check as for Y. The divisor always contains touchGainX, so it is
                // nonzero only while touchGainX, or one of the active gains, keeps the sum away from
                // zero.
                int totalAccelX = (int)((ko_force_x + dir_g_x + force_x + force_xf) / ((scrollForceX != 0 ? scrollGY : 0) + touchGainX + (so_x != 0 ? gravityX : 0) + (cpold_x != 0 ? gravityX : 0)));
                // Same overshoot scaling as on Y, using xVelocity, newVelocityX and totalAccelX.
                if (xVelocity != 0)
                {
                    int directionVelocity = ((newVelocityX + (xVelocity >> 1)) == 0) ? 0 : ((newVelocityX + (xVelocity >> 1)) < 0) ? -1 : 1;
                    if (directionVelocity == (totalAccelX == 0 ? 0 : totalAccelX < 0 ? -1 : 1))
                    {
                        int o_force = Math.Abs(totalAccelX);
                        int x_force = Math.Abs(newVelocityX + (xVelocity >> 1));
                        if (o_force < x_force)
                        {
                            int denom_x = Math.Abs(newVelocityX + (xVelocity >> 1));
                            if (denom_x > 0)
                            {
                                xVelocity = (int)((((long)(int)(((long)o_force * xVelocity) >> 8)) << 8) / denom_x) >> 1;
                                newVelocityX = (int)((((long)(int)(((long)o_force * newVelocityX) >> 8)) << 8) / denom_x) >> 1;
                            }
                        }
                    }
                }

                // Clamps the velocity again after friction and scaling, then moves the position by
                // velocity plus half the acceleration (a midpoint step).
                newVelocityX = newVelocityX < -maxSpeed ? -maxSpeed : newVelocityX > maxSpeed ? maxSpeed : newVelocityX;
                newVelocityY = newVelocityY < -maxSpeedY ? -maxSpeedY : newVelocityY > maxSpeedY ? maxSpeedY : newVelocityY;
                int cVelX = newVelocityX + (xVelocity >> 1);
                int cVelY = newVelocityY + (yVelocity >> 1);
                // The applied per-step displacement is saved in [34] and [35], where
                // eg_getCurrentScrollVelocityX and eg_getCurrentScrollVelocityY read it.
                el.scrollParams[34] = cVelX;
                el.scrollParams[35] = cVelY;
                col_l = col_l + cVelX;
                col_u = col_u + cVelY;
                // The previous position becomes the position from the start of this step, so on
                // the next step col_l - col_x equals the displacement just applied.
                col_x = col_ox;
                col_y = col_oy;
                el.scrollParams[2] = col_x;
                el.scrollParams[3] = col_y;
                el.scrollParams[6] = touch_l;
                el.scrollParams[7] = touch_u;
                el.scrollParams[0] = col_l;
                el.scrollParams[1] = col_u;
                // Stores the last reported snap target so the snap-change event is not raised
                // again for the same target.
                el.scrollParams[27] = divider_preferred;
            }

            // Children are stepped after their parent, depth first, through childHandles up to
            // childHandles_size.
            for (int i = 0; i < el.childHandles_size; i++)
            {
                int childHandle = el.childHandles[i];
                p_eg_physicsStep(p_eg_elementContainer[p_eg_getContainerId(childHandle)]);
            }
        }
        public int eg_getCurrentScrollVelocityX(int el)
        {
            return p_eg_elementContainer[p_eg_getContainerId(el)].scrollParams[34];
        }
        public int eg_getCurrentScrollVelocityY(int el)
        {
            return p_eg_elementContainer[p_eg_getContainerId(el)].scrollParams[35];
        }
        /// <summary>
        /// A null child array counts as zero children whatever childHandles_size holds.
        /// </summary>
        public int eg_getAmountOfChildElements(int element)
        {
            GuiElement me = p_eg_elementContainer[p_eg_getContainerId(element)];
            if (me.childHandles == null)
            {
                return 0;
            }
            return me.childHandles_size;
        }
        /// <summary>
        /// When the controller changes away from 2, the element still marked as hovered is
        /// unhovered if it still exists. When it changes away from 1, the key element is cleared
        /// with -1.
        /// </summary>
        public void p_eg_setController(int ctrlId)
        {
            if (ctrlId == 1) ;
            else if (ctrlId != p_eg_controller)
            {
                int oldCtrl = p_eg_controller;
                p_eg_controller = ctrlId;
                if (oldCtrl == 2)
                {
                    if (p_eg_pointerPrevHoverElement != -1)
                    {
                        if (eg_elementExists(p_eg_pointerPrevHoverElement))
                        {
                            p_eg_unhoverElement(p_eg_pointerPrevHoverElement);
                        }
                    }
                }
                if (oldCtrl == 1)
                {
                    p_eg_setKeyElement(-1);
                }
            }
        }
        /// <summary>
        /// Per-step dispatch: controller 2 runs pointer physics, 1 runs key physics, and any other
        /// value runs neither.
        /// </summary>
        public void p_eg_controllerPhysics()
        {
            if (p_eg_controller == 2)
            {
                p_eg_pointerPhysics();
            }
            else
            {
                if (p_eg_controller == 1)
                {
                    p_eg_keyPhysics();
                }
            }
        }
        public void p_eg_controllerLogic()
        {
            if (p_eg_controller == 2)
            {
                p_eg_pointerLogic();
            }
        }
        /// <summary>
        /// Setting the controller to 0 first makes the following switch to 2 count as a change.
        /// Since the old value is 0, neither of the cleanup branches for leaving 2 or 1 runs.
        /// </summary>
        public void p_eg_resetControllers()
        {
            p_eg_controller = 0;
            p_eg_resetPointer();
            p_eg_initKeys();
            p_eg_setController(2);
        }
        /// <summary>
        /// Walks up the parent chain to the first element whose listenEvents contains every bit of
        /// eventMask, and returns -1 once the handle is -1. Example: mask 0x41 needs both bit 0 and
        /// bit 6 on the same element.
        /// </summary>
        public int p_eg_getElementListeningEvents(int elementHandle, int eventMask)
        {
            if (elementHandle == -1)
            {
                return -1;
            }
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elementHandle)];
            if ((el.listenEvents & eventMask) == eventMask)
            {
                return el.handle;
            }
            return p_eg_getElementListeningEvents(el.parentHandle, eventMask);
        }
        public int p_eg_getElementListeningEventsAt(int eventMask, int x, int y)
        {
            int elementAtCoor = p_eg_getElementAt(x, y);
            return p_eg_getElementListeningEvents(elementAtCoor, eventMask);
        }
        /// <summary>
        /// Event params are shared global slots. They are written just before p_eg_event so the
        /// handler can read them back with eg_getEventParam, and the next event may overwrite them.
        /// </summary>
        public void p_eg_setEventParam(int paramId, int value)
        {
            p_eg_eventParams[paramId] = value;
        }
        public bool eg_isScrollable(int elementId)
        {
            return p_eg_elementContainer[p_eg_getContainerId(elementId)].scrollParams != null;
        }
        public int eg_getEventParam(int paramId)
        {
            return p_eg_eventParams[paramId];
        }
        /// <summary>
        /// Returns false only for a disabled element; any other action code, including ones it does
        /// not handle, returns true. Focus takes effect only under controller 1. Tap puts the
        /// element's centre into params 2 and 3 and raises event 1 &lt;&lt; 6.
        /// </summary>
        public bool eg_doAction(int element, int action)
        {
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(element)];
            if (p_eg_isElementDisabled(element))
            {
                return false;
            }
            switch (action)
            {
                case 0:  //focus
                    if (eg_getActiveController() == 1)
                    {
                        p_eg_setKeyElement(element);
                    }
                    break;
                case 1:  //tap
                    p_eg_setEventParam(2, eg_getElementWidth(element) >> 1);
                    p_eg_setEventParam(3, eg_getElementHeight(element) >> 1);
                    p_eg_event(element, 1 << 6);
                    break;
                default:
                    break;
            }
            return true;
        }
        /// <summary>
        /// Delivers to the nearest element, starting at elementHandle, whose listenEvents shares
        /// any bit with eventId. This differs from p_eg_getElementListeningEvents, which needs
        /// every bit. The event does nothing before the system is initialized or once the chain
        /// passes the top.
        /// </summary>
        public void p_eg_event(int elementHandle, int eventId)
        {
            if (!p_eg_initialized)
            {
                return;
            }
            if (elementHandle == -1)
            {
                return;
            }
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(elementHandle)];
            if ((eventId & el.listenEvents) == 0)
            {
                p_eg_event(el.parentHandle, eventId);
                return;
            }
            int ecnt = 0;
            int loopEventId = eventId;
            // Records smoothtime for each of the low 24 bits set in eventId. Example: eventId 0x44
            // stamps slots 2 and 6.
            while (ecnt < 24)
            {
                if ((loopEventId & 1) == 1)
                {
                    el.eventTimeList[ecnt] = smoothtime;
                }
                loopEventId >>= 1;
                ecnt++;
            }
            // Only the exact events 1 << 7 and 1 << 12 capture the current scroll position into
            // [30] and [31]. These are the start values the snap bias in p_eg_physicsStep measures
            // against.
            if (eventId == 1 << 7)
            {
                el.scrollParams[30] = eg_getScrollX(elementHandle);
            }
            if (eventId == 1 << 12)
            {
                el.scrollParams[31] = eg_getScrollY(elementHandle);
            }
            if (eventId == (1 << 2) || eventId == (1 << 4))
            {
                if ((el.flags & 2048) != 0)
                {
                    eg_riseElement(el.handle);
                }
            }
            // Handlers run in order: keypad, then element-type handler (skipped for elType 0),
            // then the user callback. p_eg_insideCallback is true only while egi_event runs.
            p_eg_keypad_event(elementHandle, eventId);
            if (el.elType != 0)
            {
                p_eg_el_event(elementHandle, eventId);
            }
            p_eg_insideCallback = true;
            egi_event(elementHandle, el.user, eventId);
            p_eg_insideCallback = false;
        }
        /// <summary>
        /// A key that cyrerio_isKey matches against 57 is turned into a pointer press: control goes
        /// to the pointer, the press is processed and pending removals are carried out. Other keys
        /// return false.
        /// </summary>
        public bool p_eg_keyPressed(int keyCode)
        {
            if (cyrerio_isKey(keyCode, 57))
            {
                p_eg_setController(2);
                bool ret = p_eg_pointerPressed();
                p_eg_removeRequested();
                return ret;
            }
            return false;
        }
        public bool p_eg_keyReleased(int keyCode)
        {
            if (cyrerio_isKey(keyCode, 57))
            {
                p_eg_setController(2);
                bool ret = p_eg_pointerReleased();
                p_eg_removeRequested();
                return ret;
            }
            return false;
        }
        /// <summary>
        /// The key event (1 for press, 2 for release) with the key code in param 0 goes to the
        /// current key element. p_eg_keyEvent runs only if controller 1 was already active before
        /// this call; otherwise consumed stays 0.
        /// </summary>
        public bool p_eg_processKeyEvent(int keyCode, bool pressed)
        {
            int oldkeyel = p_eg_keyElement;
            int oldctrl = eg_getActiveController();
            p_eg_setController(1);
            p_eg_setEventParam(0, keyCode);
            p_eg_event(p_eg_keyElement, pressed ? 1 : 2);
            int consumed = 0;
            if (oldctrl == 1)
            {
                consumed = p_eg_keyEvent(keyCode, pressed, false);
            }
            bool oldel_control_disabled = false;
            if (oldkeyel != -1 && eg_elementExists(oldkeyel))
            {
                oldel_control_disabled = (p_eg_elementContainer[p_eg_getContainerId(oldkeyel)].flags & 1024) != 0;
            }
            p_eg_removeRequested();
            // Result: consumed == 1 always returns true. Otherwise it returns false when consumed
            // is 3 or the previous key element has flag 1024, and true in any other case.
            bool ret = consumed != 3 && !oldel_control_disabled || consumed == 1;
            return ret;
        }
        /// <summary>
        /// Scroll bounds from the children's bounding box. Overhang on the left or top raises the
        /// max; overflow on the right or bottom lowers the min; margin widens both ends. Example:
        /// width 200 with the box spanning -10..350 gives maxX = 10 + margin and minX = -150 -
        /// margin. Content that fits gives ±margin.
        /// </summary>
        public void eg_util_setScrollBoundsAuto(int element, int margin)
        {
            eg_computeBoundingBox(element);
            int h = eg_getElementHeight(element);
            int w = eg_getElementWidth(element);
            int topOverhang = -eg_bbox_y_min;
            int bottomRoom = h - eg_bbox_y_max;
            int leftOverhang = -eg_bbox_x_min;
            int rightRoom = w - eg_bbox_x_max;
            int maxX = leftOverhang > 0 ? leftOverhang + margin : margin;
            int maxY = topOverhang > 0 ? topOverhang + margin : margin;
            int minX = rightRoom < 0 ? rightRoom - margin : -margin;
            int minY = bottomRoom < 0 ? bottomRoom - margin : -margin;
            eg_setScrollBounds(element, minX, minY, maxX, maxY);
        }
        /// <summary>
        /// Lets every child's centre be scrolled onto the element's centre and makes that centre
        /// the snap anchor: snap mode 1 with alignment 3 (bits 1 and 2, centring on both axes).
        /// </summary>
        public void eg_util_setSliderScrollParams(int element)
        {
            int minx = int.MaxValue;
            int miny = int.MaxValue;
            int maxx = int.MinValue;
            int maxy = int.MinValue;
            int i = 0;
            int el;
            if (p_eg_elementContainer[p_eg_getContainerId(element)].childHandles_size <= 0)
            {
                el = -1;
            }
            else
            {
                el = p_eg_elementContainer[p_eg_getContainerId(element)].childHandles[0];
            }
            while (i < p_eg_elementContainer[p_eg_getContainerId(element)].childHandles_size)
            {
                int x = eg_getElementLocalX(el) + (eg_getElementWidth(el) >> 1);
                int y = eg_getElementLocalY(el) + (eg_getElementHeight(el) >> 1);
                if (x < minx)
                {
                    minx = x;
                }
                if (x > maxx)
                {
                    maxx = x;
                }
                if (y < miny)
                {
                    miny = y;
                }
                if (y > maxy)
                {
                    maxy = y;
                }
                // The index is increased before the modulo, so after the last child it wraps to
                // child 0. The loop condition ends on that same increment, so the wrapped handle
                // is never measured.
                el = p_eg_elementContainer[p_eg_getContainerId(element)].childHandles[((i = i + 1)) % p_eg_elementContainer[p_eg_getContainerId(element)].childHandles_size];
            }
            int hw = eg_getElementWidth(element) >> 1;
            int hh = eg_getElementHeight(element) >> 1;
            // Example: width 200 (half 100) with child centres from x 30 to 270 gives max X 70 and
            // min X -170. The bounds are passed as min X, min Y, max X, max Y, the same order as
            // in eg_util_setScrollBoundsAuto.
            int topoff = hh - miny;
            int btmoff = hh - maxy;
            int leftoff = hw - minx;
            int rgthoff = hw - maxx;
            int rightb = leftoff > 0 ? leftoff : 0;
            int topb = topoff > 0 ? topoff : 0;
            int leftb = rgthoff < 0 ? rgthoff : 0;
            int btmb = btmoff < 0 ? btmoff : 0;
            eg_setScrollBounds(element, leftb, btmb, rightb, topb);
            eg_setScrollParameter(element, 21, 1);
            eg_setScrollParameter(element, 24, 3);
            eg_setScrollParameter(element, 25, eg_getElementWidth(element) >> 1);
            eg_setScrollParameter(element, 26, eg_getElementHeight(element) >> 1);
        }
        public void eg_util_scrollModularSelectionX(int element, int sel, int mod)
        {
            p_eg_util_scrollModularSelection(element, sel, mod, true);
        }
        public void eg_util_scrollModularSelectionY(int element, int sel, int mod)
        {
            p_eg_util_scrollModularSelection(element, sel, mod, false);
        }
        /// <summary>
        /// Scrolls along a cyclic axis so that the position modulo mod equals sel modulo mod,
        /// taking the shortest of three moves: direct, one period up, or one period down.
        /// int.MinValue is passed for the axis that is left alone.
        /// </summary>
        public void p_eg_util_scrollModularSelection(int element, int sel, int mod, bool horiz)
        {
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(element)];
            int scrollPos = el.scrollParams[horiz ? 0 : 1] >> 8;
            // Floored modulo, so negative values map into 0..mod-1. Example with mod 5: sel -1
            // gives -1 - 5·(0 - 1) = 4, and -5 gives 0.
            int modSel = sel >= 0 ? sel % mod : sel - mod * ((sel + 1) / mod - 1);
            int modScroll = scrollPos >= 0 ? scrollPos % mod : scrollPos - mod * ((scrollPos + 1) / mod - 1);
            int dif = modSel - modScroll;
            int dif2 = modSel - modScroll + mod;
            int dif3 = modSel - modScroll - mod;
            // Example: modSel 4, modScroll 1, mod 5 gives dif 3, dif2 8 and dif3 -2, so the scroll
            // moves by -2. When two sizes are equal, the later candidate wins.
            if (Math.Abs(dif) < Math.Abs(dif2))
            {
                if (Math.Abs(dif) < Math.Abs(dif3))
                {
                    eg_scrollTo(element, horiz ? scrollPos + dif : int.MinValue, horiz ? int.MinValue : scrollPos + dif);
                    return;
                }
            }
            if (Math.Abs(dif2) < Math.Abs(dif3))
            {
                eg_scrollTo(element, horiz ? scrollPos + dif2 : int.MinValue, horiz ? int.MinValue : scrollPos + dif2);
                return;
            }
            eg_scrollTo(element, horiz ? scrollPos + dif3 : int.MinValue, horiz ? int.MinValue : scrollPos + dif3);
        }
        /// <summary>
        /// Scrolls the parent so that the element's aligned point lands on (x, y). The element's
        /// position at the parent's current scroll is compared with the target, and the difference
        /// is added to that scroll offset.
        /// </summary>
        public void eg_util_scrollElementTo(int element, int x, int y, int align)
        {
            GuiElement el = p_eg_elementContainer[p_eg_getContainerId(element)];
            GuiElement parent = p_eg_elementContainer[p_eg_getContainerId(el.parentHandle)];
            int moveBackX2 = p_eg_getScrollOffsetX(element, eg_getScrollX(el.parentHandle));
            int moveBackY2 = p_eg_getScrollOffsetY(element, eg_getScrollY(el.parentHandle));
            int thisSXL = el.x + moveBackX2;
            int thisSYL = el.y + moveBackY2;
            int wdt = eg_getElementWidth(element);
            int hgt = eg_getElementHeight(element);
            // Only exact bit patterns align. Horizontally, bit 1 alone means centre and bit 8
            // alone means far edge; any other mix of 1, 4 and 8 uses the left edge. Vertically,
            // bits 2, 16 and 32 work the same way.
            if ((align & (1 | 8 | 4)) == 1)
            {
                thisSXL += wdt >> 1;
            }
            if ((align & (1 | 8 | 4)) == 8)
            {
                thisSXL += wdt;
            }
            if ((align & (32 | 16 | 2)) == 2)
            {
                thisSYL += hgt >> 1;
            }
            if ((align & (32 | 16 | 2)) == 32)
            {
                thisSYL += hgt;
            }
            int difX = x - thisSXL;
            int difY = y - thisSYL;
            eg_scrollTo(el.parentHandle, moveBackX2 + difX, moveBackY2 + difY);
        }
        /// <summary>
        /// Mode 1 and any unlisted mode navigate from the current snap element in the given
        /// direction. When eg_isChildOf accepts the destination, it is scrolled onto the anchor
        /// ([25], [26]) with alignment [24]. Modes 2 and 3 move the scroll by one step, read as
        /// parameter 32792, against the sign of dx or dy, and return whether that axis was nonzero.
        /// </summary>
        public bool eg_util_scrollToDirection(int element, int dx, int dy)
        {
            int prefsnap = eg_getScrollParameter(element, 21);
            switch (prefsnap)
            {
                case 1:
                default:
                    int destel = eg_navigate(eg_getSnapValue(element), dx << 8, dy << 8, false);
                    if (destel != -1 && eg_isChildOf(element, destel))
                    {
                        eg_util_scrollElementTo(destel, eg_getScrollParameter(element, 25), eg_getScrollParameter(element, 26), eg_getScrollParameter(element, 24));
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                case 2:
                    if (dx > 0)
                    {
                        eg_scrollTo(element, eg_getScrollX(element) - eg_getScrollParameter(element, 32792), eg_getScrollY(element));
                    }
                    else
                    {
                        if (dx < 0)
                        {
                            eg_scrollTo(element, eg_getScrollX(element) + eg_getScrollParameter(element, 32792), eg_getScrollY(element));
                        }
                    }
                    return dx != 0;
                case 3:
                    if (dy > 0)
                    {
                        eg_scrollTo(element, eg_getScrollX(element), eg_getScrollY(element) - eg_getScrollParameter(element, 32792));
                    }
                    else
                    {
                        if (dy < 0)
                        {
                            eg_scrollTo(element, eg_getScrollX(element), eg_getScrollY(element) + eg_getScrollParameter(element, 32792));
                        }
                    }
                    return dy != 0;
            }
        }
        /// <summary>
        /// Resizes the element to cover its children's far edges plus margin while passing its
        /// current screen position unchanged. Example: children spanning 10..60 and 70..100 on X
        /// with margin 8 give width 108.
        /// </summary>
        public void eg_util_adjustElementSizeForChilds(int handle, int margin)
        {
            int extentX = 0;
            int extentY = 0;
            int i = 0;
            int el;
            if (p_eg_elementContainer[p_eg_getContainerId(handle)].childHandles_size <= 0)
            {
                el = -1;
            }
            else
            {
                el = p_eg_elementContainer[p_eg_getContainerId(handle)].childHandles[0];
            }
            while (i < p_eg_elementContainer[p_eg_getContainerId(handle)].childHandles_size)
            {
                int x = eg_getElementLocalX(el);
                int y = eg_getElementLocalY(el);
                int w = eg_getElementWidth(el);
                int h = eg_getElementHeight(el);
                extentX = (extentX > (x + w)) ? extentX : (x + w);
                extentY = (extentY > (y + h)) ? extentY : (y + h);
                // Only the largest far edges are kept. extentX and extentY start at 0, so negative
                // child offsets are ignored.
                el = p_eg_elementContainer[p_eg_getContainerId(handle)].childHandles[((i = i + 1)) % p_eg_elementContainer[p_eg_getContainerId(handle)].childHandles_size];
            }
            eg_setElementDimensions(handle, eg_getElementScreenX(handle), eg_getElementScreenY(handle), extentX + margin, extentY + margin);
        }
        /// <summary>
        /// Returns the rank (0 to 19) a score would take on the leaderboard, or -1 when the network
        /// or board is not ready. Ranks are checked in order, and the player's own entry is checked
        /// before the score comparison. So if the player already holds a rank at or above the
        /// insert point with an equal or better score, the result is -1.
        /// </summary>
        public int hs_queryPlace(int table, int score)
        {
            if (!cyrerio_isNetworkAvailable() || !xbla_leaderboard_isReady(table))
            {
                return -1;
            }
            CyrerioString id = xbla_getPlayerId();
            for (int i = 0; i < 20; i++)
            {
                int currScore = (int)xbla_leaderboard_getScore(table, i);
                if (currScore != 0)
                {
                    CyrerioString alias = xbla_leaderboard_getAlias(table, i);
                    if (alias.equals(id))
                    {
                        if (score <= currScore)
                        {
                            return -1;
                        }
                    }
                }
                // A zero score is treated as an empty row: its alias is not checked, and any
                // positive score takes that rank.
                if (score > currScore)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Inserts the score at the first row it beats. With sessionID 0, rows from there down
        /// shift one place and the last row drops off. With a session, an existing row from the
        /// same session (the last match found) is replaced. If that row is already better placed,
        /// nothing changes and -1 is returned.
        /// </summary>
        public int hs_addScore(int table, CyrerioString name, int score, int extra, int sessionID, CyrerioString checksum)
        {
            debug_text("hs_addScore(" + table + ", " + ((name == null) ? "null" : name) + ", " + score + ", " + extra + ", " + sessionID + " " + ((checksum == null) ? "null" : checksum) + ")");
            if (hs_currentTable != table || hs_data_int == null)
            {
                hs_load(table);
            }
            int newplacement = -1;
            for (int a = 0; a < 20; a++)
            {
                if (score <= hs_data_int[a])
                {
                    continue;
                }
                if (sessionID == 0)
                {
                    // Shifting a row moves all five int columns and both string columns (stride
                    // 20), so every row stays consistent across the columns.
                    for (int i = 18; i >= a; i--)
                    {
                        for (int j = 0; j < 5; j++)
                        {
                            hs_data_int[i + 1 + 20 * j] = hs_data_int[i + 20 * j];
                        }
                        for (int j = 0; j < 2; j++)
                        {
                            hs_data_string[i + 1 + 20 * j] = hs_data_string[i + 20 * j];
                        }
                    }
                }
                else
                {
                    int oldplace = -1;
                    for (int j = 0; j < 20; j++)
                    {
                        if (hs_data_int[j + 80] == sessionID)
                        {
                            oldplace = j;
                        }
                    }
                    if (oldplace == -1)
                    {
                        for (int i = 18; i >= a; i--)
                        {
                            for (int j = 0; j < 5; j++)
                            {
                                hs_data_int[i + 1 + 20 * j] = hs_data_int[i + 20 * j];
                            }
                            for (int j = 0; j < 2; j++)
                            {
                                hs_data_string[i + 1 + 20 * j] = hs_data_string[i + 20 * j];
                            }
                        }
                    }
                    else
                    {
                        if (oldplace < a)
                        {
                            break;
                        }
                        // The rows between the new place and the session's old row move down one
                        // place, overwriting the old row; when the old row is exactly at the new
                        // place it is overwritten directly.
                        if (oldplace > a)
                        {
                            for (int i = oldplace - 1; i >= a; i--)
                            {
                                for (int j = 0; j < 5; j++)
                                {
                                    hs_data_int[i + 1 + 20 * j] = hs_data_int[i + 20 * j];
                                }
                                for (int j = 0; j < 2; j++)
                                {
                                    hs_data_string[i + 1 + 20 * j] = hs_data_string[i + 20 * j];
                                }
                            }
                        }
                    }
                }
                hs_data_int[a] = score;
                hs_data_int[a + 20] = a;
                hs_data_int[a + 40] = extra;
                hs_data_int[a + 60] = p_xna_getCalendarTime() / 1;
                hs_data_int[a + 80] = sessionID;
                hs_data_string[a] = name;
                hs_data_string[a + 20] = (checksum == null) ? "" : checksum;
                newplacement = a;
                break;
            }
            if (newplacement < 0)
            {
                return -1;
            }
            // Renumbers the 1-based ranks. An equal score shares the previous rank only when that
            // row has a nonzero session. Example: 500, 500 (with a session), 400 gives ranks 1, 1,
            // 3.
            int prev = 1;
            int prevScore = -1;
            for (int i = 0; i < 20; i++)
            {
                if (hs_data_int[i] == prevScore && hs_data_int[i + 80] != 0)
                {
                    hs_data_int[i + 20] = prev;
                    continue;
                }
                else
                {
                    hs_data_int[i + 20] = i + 1;
                    prev = i + 1;
                    prevScore = hs_data_int[i];
                }
            }
            hs_save();
            return newplacement;
        }
        /// <summary>
        /// Creates the arrays on first use and makes the table current. It returns true only when
        /// the load request is accepted and the board already reports ready.
        /// </summary>
        public bool hs_load(int table)
        {
            debug_text("highscores: hs_load(" + table + ")");
            if (hs_data_int == null)
            {
                hs_data_int = new int[100];
                hs_data_string = new CyrerioString[40];
            }
            hs_currentTable = table;
            int retval = xbla_leaderboard_load(table, false, 0, 20, 0, 0);
            if (retval >= 0)
            {
                if (xbla_leaderboard_isReady(table))
                {
                    return true;
                }
            }
            return false;
        }
        public bool hs_save()
        {
            return true;
        }
        /// <summary>
        /// Each p_hs_reset call changes hs_currentTable, so the earlier value is saved and restored
        /// around the loop over tables 0 to 4.
        /// </summary>
        public void p_hs_resetAll()
        {
            int oldt = hs_currentTable;
            for (int i = 0; i < 5; i++)
            {
                p_hs_reset(i);
            }
            hs_currentTable = oldt;
        }
        /// <summary>
        /// Fills all 20 rows with the game's defaults for this table: rank i+1, session 0, time in
        /// seconds from the current ms counter, and an empty checksum.
        /// </summary>
        public void p_hs_reset(int table)
        {
            debug_text("hs_reset(" + table + ")");
            debug_text("highscores: hs_reset(" + table + ")");
            debug_text("datasize: " + 100);
            if (hs_data_int == null)
            {
                hs_data_int = new int[100];
                hs_data_string = new CyrerioString[40];
            }
            hs_currentTable = table;
            debug_text("hs_reset.2");
            debug_text("hs_reset.3");
            for (int i = 0; i < 20; i++)
            {
                debug_text("hs.reset loop: " + i);
                hs_data_int[i + 20] = i + 1;
                hs_data_int[i] = game_hs_defaultscore(table, i);
                hs_data_int[i + 40] = game_hs_defaultextra(table, i);
                hs_data_string[i] = "" + game_hs_defaultname(table, i);
                hs_data_int[i + 80] = 0;
                hs_data_int[i + 60] = p_xna_getCurrentMS() / 1000;
                hs_data_string[i + 20] = "";
            }
            debug_text("hs_reset.4");
            hs_save();
            debug_text("hs_reset.5");
        }
        /// <summary>
        /// After this call hs_data_int is null, so the next hs_addScore reloads through hs_load.
        /// </summary>
        public void hs_unload()
        {
            if (hs_data_int != null)
            {
                for (int i = 0; i < 40; i++)
                {
                    hs_data_string[i] = null;
                }
                hs_data_int = null;
                hs_data_string = null;
            }
        }
        /// <summary>
        /// Whole seconds, so two calls within the same second return the same ID.
        /// </summary>
        public int hs_generateSessionID()
        {
            return p_xna_getCurrentMS() / 1000;
        }
        /// <summary>
        /// Builds the table text from the leaderboard. An error returns text 31, and an error of -3
        /// first triggers a new load. Up to 50 waits of 100 ms (about 5 s) report loading progress
        /// until the board is ready.
        /// </summary>
        public CyrerioString hs_getHighscore_text(int table)
        {
            debug_text("hsgettext");
            if (hs_currentTable != table)
            {
                hs_load(table);
            }
            StringBuffer returnvalue = new StringBuffer();
            if (xbla_leaderboard_getError(table) == -3)
            {
                xbla_leaderboard_load(table, false, 0, 20, 0, 0);
            }
            if (xbla_leaderboard_getError(table) != 0)
            {
                returnvalue.append(p_allTexts[31]);
                return returnvalue.toString();
            }
            for (int i = 0; i < 50; i++)
            {
                if (xbla_leaderboard_isReady(table))
                {
                    break;
                }
                cyrerio_loading(3, i);
                System.Threading.Thread.Sleep(100);
            }
            if (!xbla_leaderboard_isReady(table) || xbla_leaderboard_getError(table) != 0)
            {
                returnvalue.append(p_allTexts[31]);
                return returnvalue.toString();
            }
            for (int i = 0; i < 20; i++)
            {
                returnvalue.append('\u0014');
                returnvalue.append(i + 1);
                int curscore = (int)xbla_leaderboard_getScore(table, i);
                if (curscore <= 0)
                {
                    returnvalue.append('\n');
                    continue;
                }
                CyrerioString curgt = xbla_leaderboard_getAlias(table, i);
                returnvalue.append(' ');
                returnvalue.append(curgt);
                returnvalue.append('\u0015');
                returnvalue.append(curscore);
            }
            return returnvalue.toString();
        }
        /// <summary>
        /// True until scrollTime ticks have passed since the last p_tb_initSmoothScroll, measured
        /// against smoothtime.
        /// </summary>
        public bool p_tb_isScrolling()
        {
            return p_tb_changeTime + p_tb_scrollTime > smoothtime;
        }
        /// <summary>
        /// Starts a timed scroll of scrollHeight from the current position and clears the velocity
        /// gathered by p_tb_addVelocity.
        /// </summary>
        public void p_tb_initSmoothScroll(int time, int scrollHeight)
        {
            p_tb_origScroll = p_tb_scroll;
            p_tb_changeTime = smoothtime;
            p_tb_scrollHeight = scrollHeight;
            p_tb_scrollTime = time;
            p_tb_scrollVelocity = 0;
        }
        /// <summary>
        /// Velocity accumulates across calls until p_tb_initSmoothScroll clears it; the timed
        /// scroll height is dropped at the same time.
        /// </summary>
        public void p_tb_addVelocity(int velocity)
        {
            p_tb_scrollVelocity += velocity;
            p_tb_scrollHeight = 0;
        }
        /// <summary>
        /// The scroll is clamped before it is copied into p_tb_origScroll, so the origin always
        /// holds the clamped value.
        /// </summary>
        public void p_tb_setScroll(int scroll)
        {
            p_tb_scroll = scroll;
            p_tb_clampScroll();
            p_tb_origScroll = p_tb_scroll;
            p_tb_scrollHeight = 0;
        }
    }
}
