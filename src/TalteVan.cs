/*
 * Runs a stack-based menu system whose layouts live in the shared p_indexTable2 array. Entries
 * from 2733 map a menu id to an offset into the block at 2569, which holds a type word, a topic, a
 * slot count and then element ids; four-value element records start at 2763. Pushes and pops move
 * along p_em_menuStack and both end in p_em_initCurrentMenuEx, which rebuilds the visible list,
 * the scroll and the cursor, and dispatches a menu event. Touch releases are hit-tested against
 * the bottom softkey band and turned into key codes for mrp_keyPressed. Painting helpers, an XNA
 * marketplace purchase flow that switches element visibility, and integer math helpers share the
 * class.
 */
using System;namespace TalteVan
{public partial class TalteVan{public void menu_keyReleased
 (int k){emi_keyReleased(p_game_menuInited && p_em_stackPos >= 0 ?p_em_menuStack[p_em_stackPos] : 0,k);
 // A release counts only when the touch did not scroll the menu and the key matches code 57;
 // p_em_scrolled is cleared at the end so the next release starts fresh. Softkey hits need this
 // frame's softkey paint and a release y inside the band below 799 minus the font height. With
 // font height 30 the band is y above 769: x under 210 sends 62, x over 270 sends 63, and the
 // 60-pixel middle goes to the arrow checks. Outside the band, a type 4 menu not confirming sends
 // p_indexTable2[18] minus 10.
 if(!p_em_scrolled && cyrerio_isKey(k,57))
 {debug_text("POINTER RELEASED");if(p_em_softkeysPaintedInThisFrame){if(p_touchdata[p_mt_last].upy > 799 - gfx_getFontHeight
(3)){if(p_touchdata[p_mt_last].upx < 240 - gfx_getFontHeight(3))
{debug_text("TRIGGER 1d");mrp_keyPressed(62);}else if(p_touchdata[p_mt_last].upx > 240 + gfx_getFontHeight(3)){debug_text("TRIGGER 2d");mrp_keyPressed(63);}if(p_tb_inputHandleFlags == 0 && p_em_currentMenuType != 2)
{if(p_em_isPointerOnArrow(1))
{debug_text("TRIGGER 3e");mrp_keyPressed(61);}if(p_em_isPointerOnArrow(0))
{debug_text("TRIGGER 4e");mrp_keyPressed(60);}if(p_em_isPointerOnArrow(2))
{debug_text("TRIGGER 5e");mrp_keyPressed(58);}if(p_em_isPointerOnArrow(3))
{debug_text("TRIGGER 6e");mrp_keyPressed(59);}}}else if(p_em_isPointerOnArrow(1))
{debug_text("TRIGGER 3f");mrp_keyPressed(61);}else if(p_em_isPointerOnArrow(0))
{debug_text("TRIGGER 4f");mrp_keyPressed(60);}else if(!p_em_confirming && p_em_currentMenuType == 4){mrp_keyPressed(p_indexTable2[18]-10);}}}p_em_scrolled = false;}
/// <summary>
/// A position of -1 marks an empty stack; the repeated current-menu expression in this class then
/// yields menu 0.
/// </summary>
public void em_resetStack (){p_em_stackPos = -1;
}public int em_getMenuType (int menuId){int menuOffset = p_indexTable2[2733 +menuId];
// Bit 15 (0x8000) of the type word is the customization flag read by em_isCustomizationActive;
// masking with -32769 clears only that bit, so a stored 0x8005 gives type 5.
return(short)(p_indexTable2[2569 +menuOffset] & -32769);}public bool em_isCustomizationActive (){int menuOffset;
// The stack top is used only once menus are initialised and the stack is non-empty; otherwise menu
// 0 is tested.
menuOffset = p_indexTable2[2733 +(p_game_menuInited && p_em_stackPos >= 0 ?p_em_menuStack[p_em_stackPos] : 0)];
// Customization text is returned only when the flag is set and customization_getText gives
// non-null; otherwise the text box string built by p_em_initCurrentMenuEx is used.
return((p_indexTable2[2569 +menuOffset] & 32768) != 0);}public TalteVan.CyrerioString em_getCurrentMenuText (){if(em_isCustomizationActive())
{TalteVan.CyrerioString l_text;l_text = customization_getText();if(l_text != null)
{return l_text;}}return p_em_currentMenuTextboxString;}public int em_getAmountOfVisibleElements (int menuId){int menuOffset;menuOffset = p_indexTable2[2733 +menuId];
// Only types 0 and 5 report a count. Slots run from offset+3 for the length stored at offset+2. A
// slot counts when it is not -1 and field 2 of its record, at 2763 + id*4 + 2, is not 2, the same
// test list building uses to drop elements.
if((p_indexTable2[2569 +menuOffset] & -32769) != 5 && (p_indexTable2[2569 +menuOffset] & -32769) != 0)return 0;int l_count;l_count = 0;for(int i = 3;i < p_indexTable2[2569 +(menuOffset + 2)] + 3;i++)
{int l_id;l_id = p_indexTable2[2569 +(menuOffset + i)];
if(l_id != -1 && p_indexTable2[2763 +(l_id * 4 + 2)] != 2)
{l_count++;}}return l_count;}public int em_getMenuTopic (int menuId){int menuOffset;menuOffset = p_indexTable2[2733 +menuId];
// The topic is the text index stored right after the type word; p_em_initCurrentMenuEx copies it
// for em_drawTopic.
return p_indexTable2[2569 +(menuOffset + 1)];}public int em_getVisibleMenuElement (int menuId,int n){int menuOffset
;menuOffset = p_indexTable2[2733 +menuId];{int l_count;l_count = 0;
// Returns the n-th visible element, counting from 0, or -1 when fewer than n+1 are visible.
// Example: slots [5, -1, 8 with field 2 = 2, 9] and n = 1 skip -1 and 8, so 9 is returned.
for(int i = 3;i < p_indexTable2[2569 +(menuOffset + 2)] + 3;i++){int l_id;l_id = p_indexTable2[2569 +(menuOffset + i)];if(l_id != -1 && p_indexTable2[2763 +(l_id * 4 + 2)] != 2)
{if(l_count == n)return l_id;l_count++;}}return-1;}}public void p_em_resolutionChanged (){if(!p_mainGroupsLoaded)return;p_em_initCurrentMenuEx(true);
}public void p_em_initCurrentMenu (){p_em_initCurrentMenuEx(false);}public void p_em_initCurrentMenuEx (bool resolutionChanged){int l_menuId;
// Reads the stack top without a bounds check, so p_em_stackPos must be at least 0. The view holds
// 531 / line height rows, with a height of 15 before the main groups load. If the kept pointer
// lies beyond that, p_em_scroll is preset in 10-bit fixed point: height 30 and pointer 20 give
// maxLines 17 and (4*30)<<10 = 122880. The row scroll is then clamped to 4 so the pointer stays in
// view.
l_menuId = p_em_menuStack[p_em_stackPos];int menuOffset;menuOffset = p_indexTable2[2733 +l_menuId];p_em_currentMenuType = (short)
(p_indexTable2[2569 +menuOffset] & -32769);p_em_currentMenuTopic = p_indexTable2[2569 +(menuOffset + 1
)];p_em_currentMenuLength = 0;p_em_currentMenuScroll = 0;debug_text("init 0");p_tb_handleInput(0, false);int l_height
;l_height = p_mainGroupsLoaded ?gfx_getFontHeight(3) : 15;if(l_height != 0){p_em_maxLines = 531 /l_height;}p_em_scroll = p_em_origScroll = 0;p_em_scrolled = false;if(p_em_currentMenuPointer >= p_em_maxLines)
{l_height = p_mainGroupsLoaded ?gfx_getFontHeight(3) : 15;p_em_scroll = ((p_em_currentMenuPointer-p_em_maxLines+1)*l_height)<<10;
}if(p_em_currentMenuScroll > p_em_currentMenuPointer)p_em_currentMenuScroll = p_em_currentMenuPointer;if(p_em_currentMenuScroll <= p_em_currentMenuPointer-p_em_maxLines)
{p_em_currentMenuScroll = p_em_currentMenuPointer-p_em_maxLines + 1;}if(!customization_isUnlocked()){if(
(p_game_menuInited && p_em_stackPos >= 0 ?p_em_menuStack[p_em_stackPos] : 0) == 0){p_indexTable2[2765]=2;}}if(customization_isUnlocked())
{p_indexTable2[2853]=2;debug_text("XBLA_ACHIEVEMENTS: active");p_indexTable2[2861]=0;p_indexTable2[2857]=0;}else
{p_indexTable2[2853]=0;debug_text("XBLA_ACHIEVEMENTS: hidden");p_indexTable2[2861]=2;p_indexTable2[2857]=2;}
// The visibility fields above sit at 2763 + id*4 + 2. When unlocked, 2853 (element 22, which
// customization_doAction turns into a purchase) is set to 2 and 2857 and 2861 (elements 23 and 24)
// to 0; when locked the reverse applies, and menu 0 also hides element 0. For type 0 menus the
// visible ids fill p_em_currentMenuElements in slot order, so p_em_currentMenuPointer indexes
// visible rows.
debug_text("initcurrentmenu: menuid=" + l_menuId +", index=" +menuOffset);if(p_em_currentMenuType == 0)
{{int lastSelectable;lastSelectable = -1;for(int i = 3;i < p_indexTable2[2569 +(menuOffset + 2)] + 3;i++){int l_id;
// Same visibility filter as em_getAmountOfVisibleElements; lastSelectable notes the first visible
// row whose field 2 is 0.
l_id = p_indexTable2[2569 +(menuOffset + i)];if(l_id != -1 && p_indexTable2[2763 +(l_id * 4 + 2)] != 2)
{p_em_currentMenuElements[p_em_currentMenuLength]=l_id;if(lastSelectable == -1 && p_indexTable2[2763 +(l_id * 4 + 2)] == 0)
{lastSelectable = p_em_currentMenuLength;}p_em_currentMenuLength++;}}}}else if(p_em_currentMenuType == 1)
{{TalteVan.CyrerioString l_textBoxString;l_textBoxString = "";int tb_source;int tb_index;tb_source = p_indexTable2[2569 +(menuOffset + 2)];
// Text box menus store a source at offset+2 and an index at offset+3. Source 1 reads p_allTexts, 2
// a highscore text and 3 emi_getTextBoxText. For sources 2 and 3 an index of 256 or more leaves
// the empty string, as does any other source.
tb_index = p_indexTable2[2569 +(menuOffset + 3)];switch(tb_source){case(1):{{l_textBoxString = p_allTexts[tb_index];
// Menu 7 gets p_allTexts[64] added after a blank line. A text box counts as one list entry. Event
// 4 is sent when called from p_em_resolutionChanged and event 0 otherwise, except in intro or
// confirmation mode.
if(l_menuId == 7){l_textBoxString+=(TalteVan.CyrerioString)"\n\n" +p_allTexts[64];}break;}}case(2):{{if(tb_index < 256)
{l_textBoxString = hs_getHighscore_text(tb_index);}break;}}case(3):{{if(tb_index < 256)
{l_textBoxString = emi_getTextBoxText(tb_index);}break;}}}p_em_currentMenuTextboxString = l_textBoxString;p_em_textboxCurrentLine = 0;p_em_currentMenuLength++;}}if(!p_em_introMode && !p_em_confirming)
{if(resolutionChanged){p_em_dispatchEvent(l_menuId,4,0);}else{p_em_dispatchEvent(l_menuId,0
,0);}}p_em_updateCursorY();}public void em_storeActiveElement (int id){if(p_em_stackPos >= 0)p_em_pointerStack[p_em_stackPos] = id;
}public void em_pushMenu (int menuid){if(p_em_stackPos >= 0)p_em_dispatchEvent(p_game_menuInited && p_em_stackPos >= 0 ?p_em_menuStack[p_em_stackPos] : 0,1,0);
// The outgoing menu gets event 1 before the push. The pointer restarts at 0 and is not saved, so
// em_popMenu later restores whatever em_storeActiveElement last wrote at the lower level. The
// first 17 p_options values are then copied into p_options_multioption, which em_getSelectWidth
// reads for type 6 elements.
debug_text("push menu: " +menuid);p_em_stackPos++;p_em_menuStack[p_em_stackPos] = menuid;p_em_currentMenuPointer = 0;p_em_initCurrentMenu();for(int i = 0;i < 17;i++)p_options_multioption[i] = p_options[i];
}public void em_selectItem (int elId){if(em_isCustomizationActive())
{if(customization_continueRequested()){return;}}em_doAction(elId, 1);
}public void em_back (){if(em_isCustomizationActive())
{if(customization_backRequested()){return;}}if(p_em_stackPos > 0)em_popMenu();else if(!p_inGame)em_doAction(4, 1);
else p_em_gotoGame = true;}public void em_popMenu (){debug_text(
"********************* em_popMenu()");p_em_dispatchEvent(p_game_menuInited && p_em_stackPos >= 0 ?p_em_menuStack[p_em_stackPos] : 0,1,0);
// Event 1 goes to the menu being left, then the stack drops one level; em_back pops only when
// p_em_stackPos is above 0, which keeps the p_em_pointerStack index valid.
p_em_stackPos--;p_em_currentMenuPointer = p_em_pointerStack[p_em_stackPos];p_em_initCurrentMenu();}public int em_getElementPosition (int menuid,
int elementid){int menuOffset;int i;for(menuOffset = p_indexTable2[2733 +menuid],i = 0;i < p_indexTable2[2569 +(menuOffset + 2)];
i++){if(p_indexTable2[2569 +(menuOffset + 3 + i)] == elementid){return i;}}debug_text("error menuelement " +elementid+" not found from menu "+menuid);
// Positions are raw slot indexes that include -1 and hidden slots, unlike
// em_getVisibleMenuElement. em_getElementPosition returns -1 when the id is absent. When the slot
// after afterElement is empty, em_addElement searches for -1, so the new id lands in the first
// empty slot. Inserts and removals leave the count at offset+2 unchanged.
return-1;}public int em_getElementAmount (int menuid){return p_indexTable2[2569 +(p_indexTable2[2733 +menuid] + 2)];}public int em_getElementIdAtPos
 (int menuid,int pos){int menuOffset;menuOffset = p_indexTable2[2733 +menuid];return p_indexTable2[2569 +(menuOffset +pos+3)];
}public void em_insertElementToPosition (int menuid,int elementid,int pos){int menuOffset;debug_text("*******em_insertElementAtPosition:"+menuid+","+elementid+","+pos);
// Shifts slots pos to count-2 one step right and writes the id at pos. The last slot is
// overwritten, so a spare -1 at the end is needed to keep every element: [a, b, c, -1] with pos 1
// becomes [a, x, b, c]. em_addElement inserts before the id that follows afterElement.
// em_removeElement shifts left and writes -1 into the last slot.
menuOffset = p_indexTable2[2733 +menuid];for(int i = p_indexTable2[2569 +(menuOffset + 2)]-1;i > pos;i--)
{p_indexTable2[2569 +(menuOffset+i+3)] = p_indexTable2[2569 +(menuOffset+i+2)];}p_indexTable2[2569 +(menuOffset
 +pos+3)] = (short)elementid;}public void em_insertElement (int menuid,int elementid,int beforeElement){debug_text(
("*******em_insertElement:"+menuid+","+elementid+","+beforeElement));em_insertElementToPosition(menuid, elementid, em_getElementPosition(menuid,beforeElement)
);}public void em_addElement (int menuid,int elementid,int afterElement){debug_text(("*******em_addElement:"+menuid+","
+elementid+","+afterElement));int pos;pos = em_getElementPosition(menuid,afterElement);int menuOffset;menuOffset
 = p_indexTable2[2733 +menuid];debug_text("*******new beforeElement pos:"+(menuOffset + 4 +pos));em_insertElement(menuid,elementid,p_indexTable2[2569 +(menuOffset + 4+pos)]);
}public void em_replaceElement (int menuId,int newId,int oldId){int pos = em_getElementPosition(menuId,oldId);p_indexTable2[2569 +(p_indexTable2[2733 +menuId] + 3+pos)]
 = (short)newId;}public void em_removeElement (int menuid,int elementid){int pos = em_getElementPosition(menuid,elementid);int menuOffset
;menuOffset = p_indexTable2[2733 +menuid];int len = p_indexTable2[2569 +(menuOffset + 2)];{int i = pos;while(i < len - 1)
{p_indexTable2[2569 +(menuOffset + i + 3)] = p_indexTable2[2569 +(menuOffset + i + 4)];i++;}}p_indexTable2[2569
 +(menuOffset + len + 2)] = -1;}public int em_getCurrentMenuElementHeight (){if(p_em_currentMenuType != 0)
{return 0;}int h = p_mainGroupsLoaded ?gfx_getFontHeight(3) : 15;return h;}public int em_getCurrentMenuHeight (
){if(p_em_currentMenuType != 0){return 0;}int h = p_mainGroupsLoaded ?gfx_getFontHeight(3) : 15;int height;height = p_em_currentMenuLength*h;
// Height is rows times line height, capped at the same 531 pixels used for p_em_maxLines; with
// height 30, 20 rows give 600, which is reported as 531. em_getCurrentMenuWidth moves
// p_em_currentMenuPointer for a while because em_getSelectWidth measures the row under the
// pointer, then restores it.
if(height > 531){height = 531;}return height;}public int em_getCurrentMenuWidth (){if(p_em_currentMenuType != 0)
{return 0;}int savedPointer = p_em_currentMenuPointer;int l_width = 0;for(int i = 0;i < p_em_currentMenuLength;i++){p_em_currentMenuPointer = 
i;int width = em_getSelectWidth(3);if(width > l_width){l_width = width;}}p_em_currentMenuPointer = savedPointer;return l_width;
}public int em_getSelectWidth (int font){int width = 0;int offset = p_em_currentMenuElements[p_em_currentMenuPointer] * 4;int optionIndex = p_indexTable2[2763
 +(offset + 1)];TalteVan.StringBuffer label = new TalteVan.StringBuffer();label.append(p_allTexts[p_indexTable2[2763 +(offset + 3)]]);switch(p_indexTable2
[2763 +offset]){case(4):{{label.append(" : ");label.append(p_options[optionIndex] != 0 ?p_allTexts[11] : p_allTexts[12]);
width = gfx_stringWidth(font,label.toString());break;}}case(6):{{label.append(" : ");label.append(p_em_getMultiOptionText
(p_em_currentMenuElements[p_em_currentMenuPointer],p_options_multioption[optionIndex]));width = gfx_stringWidth(font,label.toString());break;}}default
:{width = gfx_stringWidth(font,label.toString());break;}}label=null;return width;}public TalteVan.CyrerioString p_em_getMultiOptionText (int elementid,
 int value){return"";}public void p_em_setMultiOption (int elementid,int optionIndex,int value){}public bool p_em_isPointerOnArrow
 (int n){bool left = false;bool right = false;bool top = false;bool bottom = false;if(p_touchdata[p_mt_last].upy > 799 - gfx_getFontHeight(3))if(p_touchdata[p_mt_last].upx > 240-((p_mainGroupsLoaded ? gfx_getFontHeight(3) : 15)>>1))
if(p_touchdata[p_mt_last].upx < 240 +((p_mainGroupsLoaded ? gfx_getFontHeight(3) : 15)>>1))
{if(p_touchdata[p_mt_last].upy < 799 - gfx_getFontHeight(3) + ((p_mainGroupsLoaded ? gfx_getFontHeight
(3) : 15)>>1)){top = true;}if(p_touchdata[p_mt_last].upy > 799 - gfx_getFontHeight(3) + ((p_mainGroupsLoaded ? gfx_getFontHeight(3) : 15)>>1)){bottom = true;}}if(n == 0){if(left){return 
true;}}if(n == 1){if(right){return true;}}if(n == 2){if(top){return true;}}if(n == 3){if(bottom){return true;}}return false;}public void 
customization_preinit (){customization_menuid = -1;customization_initialStartElementTextIndex = -1;customization_preinitUnlock();}public 
bool customization_isKeyPressed (int k,int menuid){return false;}public bool customization_doAction (int elementid,int action){{if(action
 == 1){if(elementid == 22){{customization_launchPurchase(p_game_menuInited && p_em_stackPos >= 0 ?p_em_menuStack[p_em_stackPos] : 0);
// For action 1, element 22 opens the purchase flow and returns false; every other case returns
// true. In the splash handler, code 69 calls p_tb_changeLine(2) while p_tb_scroll is below the
// last line start shifted left 10, and code 68 calls p_tb_changeLine(4) while the scroll is above
// 0. Code 262166 returns at once and 262162 starts the purchase.
return false;}}else{return true;}}return true;}}public void customization_keyPressedPurchaseSplash (int k,int menuId){debug_text((TalteVan
.CyrerioString)("customization_keyPressedPurchaseSplash k:"+k));if(cyrerio_isKey(k, 69))
{if(p_tb_lineCount > 0 && p_tb_scroll < (p_tb_lines[p_tb_lineCount-1])<<10){p_tb_changeLine(2);return;}}else if(cyrerio_isKey(k, 68))
{{if(p_tb_scroll > 0){p_tb_changeLine(4);return;}}}else if(cyrerio_isKey(k,262166))
{return;}else if(cyrerio_isKey(k,262162))
{customization_launchPurchase(menuId);}}public void customization_launchPurchase (int menuId){Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(Microsoft.Xna.Framework.PlayerIndex.One);
while(Microsoft.Xna.Framework.GamerServices.Guide.IsVisible){System.Threading.Thread.Sleep(500);}p_isUnlocked = !Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;
// The overlay loop sleeps in 500 ms steps until Guide.IsVisible is false, so the call blocks until
// the marketplace closes. p_isUnlocked comes from Guide.IsTrialMode. Running p_em_initCurrentMenu
// again applies the element visibility switch before customization_gameUnlocked runs.
p_em_initCurrentMenu();if(this.p_isUnlocked){customization_gameUnlocked();}}public void customization_init (){}public bool customization_isMakeSplash
 (int menuid){customization_menuid = menuid;return false;}public bool customization_isDrawSplash (int menuid){return false;}public TalteVan.CyrerioString
 customization_stripQuotes (TalteVan.CyrerioString url){for(int i = 0;i < url.length();i++){if(url.charAt(i) == '\"'){url = url.substring(0, i) 
+ url.substring(i+1, url.length());i--;}}return url;}public void customization_paintSoftkeys (int back_text_index,int select_text_index){
// The painted flag is set before the fill-screen return, so menu_keyReleased still hit-tests the
// softkey band. Labels are drawn in colour 0 at x 7 (select) and x 473 (back), on the row at 799
// minus the font height; an index of -1 skips a label.
p_em_softkeysPaintedInThisFrame = true;if(p_lb_fillScreen)return;gfx_setColor(0);if(select_text_index != -1)gfx_drawString(3
,p_allTexts[select_text_index],7,799 - gfx_getFontHeight(3),20);gfx_setColor(0);if(back_text_index != -1)gfx_drawString(3,p_allTexts[back_text_index],473,799 - gfx_getFontHeight(3),24);}public bool customization_isCustomizationMenu (int currentMenuId){return false;}public void p_customizationStuff ()
{debug_text((TalteVan.CyrerioString)"******************* p_customizationStuff()");customization_unlockInit();if(!customization_isUnlocked(
)){p_indexTable2[2770]=23;}else{debug_text((TalteVan.CyrerioString)"******************* resetting start element label");p_indexTable2[2770
]=customization_initialStartElementTextIndex;}{customization_init();}if(!customization_isUnlocked()){return;}debug_text((TalteVan.CyrerioString)
"******************* activating disabled start element");p_indexTable2[2769]=0;}public void p_customizationUnlockMenus (){p_indexTable2
[2770]=customization_initialStartElementTextIndex;}public TalteVan.CyrerioString customization_getText (){{return null;}}public int customization_getContinueKeyHint
 (){return-2;}public int customization_getBackKeyHint (
){return-2;}public void customization_menuEvent
 (int menuId,int eventId,int eventParam){switch(eventId){case(0):case(4):{customization_isMakeSplash(menuId);
// The customization hint getters below return -2, which em_getContinueKeyHint and
// em_getBackKeyHint take as no override and fall through to their own choice by mode and stack
// depth. p_em_updateCursorY puts the cursor at y 217 plus (pointer minus scroll) rows: pointer 5,
// scroll 2 and height 30 give 307. It uses -1 to hide the cursor for non-list menus and during
// confirmation.
break;}}}public void customization_paint (int menuId){customization_isDrawSplash(menuId);}public void customization_logic (){}public 
bool customization_continueRequested (){if(customization_isKeyPressed(4,(p_game_menuInited && p_em_stackPos >= 0 ?p_em_menuStack[p_em_stackPos] : 0)))
{return true;}return false;}public bool customization_backRequested (){if(customization_isKeyPressed(10,(p_game_menuInited && p_em_stackPos>=0 ?p_em_menuStack[p_em_stackPos]:0)))
{return true;}return false;}public void customization_confirmedYes (){}public void customization_confirmedNo (){}public void p_em_updateCursorY 
(){if(p_em_currentMenuType == 0){int l_lineHeight;if(p_mainGroupsLoaded)l_lineHeight=gfx_getFontHeight(3);else l_lineHeight
=15;p_em_cursorY=217+(p_em_currentMenuPointer-p_em_currentMenuScroll)*l_lineHeight;}else p_em_cursorY=-1;if(p_em_confirming)
{p_em_cursorY=-1;}}public int em_getContinueKeyHint (){return em_getContinueKeyHint(-1);}public int em_getContinueKeyHint (int selectedMenuElemntId
){if(em_isCustomizationActive()){int l_hint=customization_getContinueKeyHint();if(l_hint != -2)return l_hint;}if(!p_mainGroupsLoaded){return
 -1;}if(p_em_introMode){return 192;}if(p_em_confirming){return 3
;}return 6;}public int em_getBackKeyHint (){return em_getBackKeyHint(-1);}public int em_getBackKeyHint (int selectedMenuElement
){if(em_isCustomizationActive()){int l_hint=customization_getBackKeyHint();if(l_hint != -2)return l_hint;}if(!p_mainGroupsLoaded){return 
-1;}if(p_em_confirming){return 4;}if(p_em_stackPos > 0){return 7
;}if(p_inGame){return 10;}return 9;}public void em_paintScrollArrows (bool up,bool down
){if(p_lb_fillScreen)return;int margin = (800 - (799 - gfx_getFontHeight(3)
))>>1;int arrows_y = 800-margin;int arrows_x = 240;int arrows_ta = margin;gfx_setColor(0);if(up)
{{gfx_fillTriangle(arrows_x-arrows_ta,arrows_y-1,arrows_x,arrows_y-margin-1,arrows_x+arrows_ta,arrows_y-1);}}if(down){gfx_fillTriangle(arrows_x-arrows_ta
,arrows_y+1,arrows_x,arrows_y+margin+1,arrows_x+arrows_ta,arrows_y+1);}++arrows_x;--arrows_y;bool top;bool bottom;top = p_em_isPointerOnArrow(2);
bottom = p_em_isPointerOnArrow(3);if(top){gfx_setColor(16777215);}else{gfx_setColor(11184810);}if(up){gfx_fillTriangle(arrows_x
-arrows_ta,arrows_y-1,arrows_x,arrows_y-margin-1,arrows_x+arrows_ta,arrows_y-1);}if(bottom){gfx_setColor(16777215);}else{gfx_setColor
(11184810);}if(down){gfx_fillTriangle(arrows_x-arrows_ta,arrows_y+1,arrows_x,arrows_y+margin+1,arrows_x+arrows_ta,arrows_y+1);}}public 
void em_paintSideScrollArrows (bool left,bool right,int gap,int y){if(p_lb_fillScreen)return;int arrows_y = y + ((p_mainGroupsLoaded ? gfx_getFontHeight(3
) : 15)>>1);int arrows_ta = (p_mainGroupsLoaded ? gfx_getFontHeight(3) : 15)>>1;int hw=gap>>1;int begin_x=240-hw;
// Each arrow spans half a line above and below its tip and reaches about arrows_x pixels, which is
// arrows_ta rounded up to odd: height 30 gives 15 and 15, and height 28 gives 14 and 15. The
// arrows sit just outside a gap of width gap centred on x 240.
int end_x=240+hw;int arrows_x = (arrows_ta & 1) != 0?arrows_ta : arrows_ta + 1;bool arrow_highlight = false;if(begin_x - arrows_x < 0){
// An arrow that would leave the 480-pixel screen is clamped inside it and sets arrow_highlight,
// and then both arrows draw only while cursorBlink is true. Example: gap 460 puts begin_x at 10,
// below 15, so it moves to 15.
begin_x = arrows_x;arrow_highlight = true;}if(end_x + arrows_x >= 480)
{end_x = 480 - arrows_x;arrow_highlight = true;}if((!arrow_highlight) || (cursorBlink))
{if(p_em_isPointerOnArrow(0)){gfx_setColor(16777215);}else{gfx_setColor(11184810);}if(left){gfx_fillTriangle(begin_x-1,arrows_y-arrows_ta,begin_x
-arrows_x,arrows_y,begin_x-1,arrows_y+arrows_ta);}if(p_em_isPointerOnArrow(1)){gfx_setColor(16777215);}else{gfx_setColor(11184810
);}if(right){gfx_fillTriangle(end_x+1,arrows_y-arrows_ta,end_x+arrows_x,arrows_y,end_x+1,arrows_y+arrows_ta);}}}public void em_paintScrollbar 
(int value,int visible,int maximum){int barHeight;gfx_setColor(6974058);barHeight = 511;int offset = (barHeight*value)/maximum;int length = (barHeight*visible)/maximum+(((barHeight*visible)%maximum)==0?0:1);gfx_fillArc(456,
217 + offset,20,20,0, (360));gfx_fillArc(456,
217 + offset + length,20,20,0, (360));gfx_fillRect(456,
217 + offset + 10,20,length);}public void em_paintSoftkeys 
(int back_text_index,int select_text_index){if(p_lb_fillScreen)return;p_em_softkeysPaintedInThisFrame = true;gfx_setBackgroundColor(0
);bool leftHighlight;bool rightHighlight;leftHighlight = false;rightHighlight = false;if(p_touchdata[p_mt_last].upy > 799 - gfx_getFontHeight(3)&& p_touchdata[p_mt_last].upy < 800)
{if(p_touchdata[p_mt_last].upx < 240 - gfx_getFontHeight(3)){leftHighlight = true;}else if(p_touchdata[p_mt_last].upx > 240 + gfx_getFontHeight(3)){rightHighlight = true;}}gfx_setColor(11184810);if(leftHighlight)gfx_setColor(16777215);if(select_text_index != -1)gfx_drawString(p_mainGroupsLoaded
 ? 3 : 0,p_allTexts[select_text_index],7,799 - gfx_getFontHeight(3),20);gfx_setColor(11184810);if(rightHighlight)gfx_setColor(16777215
);if(back_text_index != -1)gfx_drawString(p_mainGroupsLoaded ? 3 : 0,p_allTexts[back_text_index
],473,799 - gfx_getFontHeight(3),24);}public void em_drawTopic (){gfx_setBackgroundColor(0);gfx_setColor(16711680);gfx_drawString(p_mainGroupsLoaded
 ?1 : 0,p_allTexts[p_em_currentMenuTopic],240,50,17);}public void menu_paint (){p_em_softkeysPaintedInThisFrame = false;gfx_setClip(0,0,480,800);if(p_em_confirming)
{emi_paint(p_game_menuInited && p_em_stackPos >= 0 ?p_em_menuStack[p_em_stackPos] : 0);}else if(p_em_introMode){emi_introPaint();}else 
{emi_paint(p_game_menuInited && p_em_stackPos >= 0 ?p_em_menuStack[p_em_stackPos] : 0);{customization_paint(p_game_menuInited && p_em_stackPos
 >= 0 ?p_em_menuStack[p_em_stackPos] : 0);}}}public int IntSqrt (int input){int nextGuess;int guess;int prec = 1 << 8;guess
 = input;while(true){if(guess == 0)guess = 1;nextGuess = (guess +(input<<8)/guess)>>1;if(guess - nextGuess
 < prec && nextGuess - guess < prec)break;guess = nextGuess;}return nextGuess;}public bool p_queue_contains 
(int[] q,int begin,int end,int value){for(int i = begin;i != end;++i, i%=q.Length){if(q[i] == value)return true;}return false;}public int[] p_vec_dbl
 (int[] a){int[] grown;if(a != null){int size = a.Length;grown = new int[size<<1];for(int i = 0;i < size;i++){grown[i]=a[i];}a=null;}else{grown=
new int[2<<2];}return grown;}public int eg_nearestDivisible (int val,int divisor){int r=(val >= 0)?val%divisor:val - divisor * (((val+1)/divisor)
-1);return((2*r) < divisor)?val - r:val - r + divisor;}public int eg_perp (int a,int b,int t,int t0){if(t < 0)return a;if(t > t0)return b;
// Outside 0 to t0 the matching end value is returned. The weight t*(2 - t/t0), with t/t0 in 8-bit
// fixed point, eases out. For a 0, b 100, t 5 and t0 10: (5<<8)/10 = 128, 512 - 128 = 384,
// 5*384>>8 = 7, so the result is (0*3 + 100*7)/10 = 70. The result is clamped between a and b, and
// t0 must be non-zero.
int result = (a*(t0-(t*(-((t<<8)/t0)+(2 << 8))>>8))+b*(t*(-((t<<8)/t0)+(2 << 8))>>8))/t0;{if(result < ((a < b)?a : b)){result = ((a < b)?a : b)
;}}{if(result > ((a > b)?a : b)){result = ((a > b)?a : b);}}return result;}public void p_eg_arrayMoveFront (int[] array,int from){int temp=array[from];
{int i = from;while(i > 0){array[i] = array[i-1];i--;}}array[0] = temp;}public void eg_intersectClip (int x,int y,int w,int h){int tx;int 
ty;int tx2;int ty2;tx = gfx_getClipX();ty = gfx_getClipY();tx2 = tx +gfx_getClipW();ty2 = ty +gfx_getClipH();int nx;int ny;int nx2;int ny2
;nx = x;ny = y;nx2 = x +w;ny2 = y +h;if(nx < tx)nx = tx;if(nx2 > tx2)nx2 = tx2;if(ny < ty)ny = ty;if(ny2 > ty2)ny2 = ty2;gfx_setClip(nx,ny,
nx2-nx,ny2-ny);}public int FixedSqrt (int value){int sqrtval = 0;int shift = 0;int testdiv;while(value >= (1 << 15)){value >>= 2;shift++;}{
// Values of 32768 or more are first divided by 4 per step, with the shift counted, because
// sqrt(4^s * v) = 2^s * sqrt(v). Bits 15 down to 0 are then tried, each kept while its square
// stays within the value. For 100, 8 and then 10 are kept and 11 fails, giving 10. For 65536, one
// step leaves 16384, whose root 128 shifted left by 1 gives 256.
int i = 15;while(i >= 0){testdiv = sqrtval|(1 << i);if(testdiv*testdiv <= value){sqrtval|=testdiv;}i--;}}return sqrtval<<shift;}public TalteVan
.CyrerioString p_eg_bitString (int t){TalteVan.CyrerioString s = "";bool ored = false;for(int i = 0;i < 32  ;i++){if((t & 1) == 1)
{if(ored){s+=(TalteVan.CyrerioString)"|";}s+=(TalteVan.CyrerioString)i;ored = true;}t>>=1;}return s;}public int p_eg_getContainerIdLookUp (int handle)
{int normalized;normalized = handle >= 250?handle%(
(250-1))+1
 : handle;return p_eg_containerIdLookUp[normalized];}}
}
