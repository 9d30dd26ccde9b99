using System;
using System.Runtime.InteropServices;

namespace UIRPACore
{
    /// <summary>
    /// The Guid identifies this interface to COM clients. Because no DispIds are declared, dispatch
    /// ids depend on member order, so reordering the members changes them.
    /// </summary>
    [Guid("1DA6653D-32AB-49B7-9124-3317A1BD016D")]
    public interface IUIRPAElement
    {
        /// <summary>
        /// Mouse click/double click/press at element, option: {in_detail:}
        /// </summary>
        /// <param name="sButton"></param>
        /// <param name="sType"></param>
        /// <param name="iTimeOut"></param>
        /// <param name="option"></param>
        void MouseAction(string sButton = "left", string sType = "click", int iTimeOut = 30000, string option = null);
        /// <summary>
        /// Mouse hover at element
        /// </summary>
        /// <param name="iTimeOut"></param>
        /// <param name="option"></param>
        void MouseHover(int iTimeOut, string option = null);

        /// <summary>
        /// Keyboard input text at element
        /// </summary>
        /// <param name="strText">Text to input</param>
        /// <param name="bEmptyField">Clear this element before input? Boolean value</param>
        /// <param name="iDelayBetweenKeys">Interval time between keys input</param>
        /// <param name="iTimeOut">Timeout setting</param>
        void KeyboardInputText(string strText, bool bEmptyField,int iDelayBetweenKeys = 10, int iTimeOut = 30000, string option = null);
        /// <summary>
        /// Keyboard press key at element
        /// </summary>
        /// <param name="iKeyCode"></param>
        /// <param name="iDelayBetweenKeys"></param>
        /// <param name="iTimeOut"></param>
        /// <param name="option"></param>
        void KeyboardPressKey(int iKeyCode, int iDelayBetweenKeys = 10, int iTimeOut = 30000, string option = null);
        /// <summary>
        /// Click text at element, options: {font:{family:,size:,color:,ignore_case:}}
        /// </summary>
        /// <param name="strText"></param>
        /// <param name="sRule"></param>
        /// <param name="iOccurrence"></param>
        /// <param name="sButton"></param>
        /// <param name="sType"></param>
        /// <param name="iTimeOut"></param>
        /// <param name="option"></param>
        void TextClick(string strText, string sRule = "instr", int iOccurrence = 1, string sButton = "left", string sType = "click", int iTimeOut = 30000, string option = null);
        /// <summary>
        /// Mouse hover text at element, options: {font:{family:,size:,color:,ignore_case:}}
        /// </summary>
        /// <param name="strText"></param>
        /// <param name="sRule"></param>
        /// <param name="iOccurrence"></param>
        /// <param name="iTimeOut"></param>
        /// <param name="option"></param>
        void TextHover(string strText, string sRule = "instr", int iOccurrence = 1, int iTimeOut = 30000, string option = null);
        /// <summary>
        /// Return a json string is relative Rect, options: {font:{family:,size:,color:,ignore_case:}}
        /// </summary>
        /// <param name="strText"></param>
        /// <param name="sRule"></param>
        /// <param name="iOccurrence"></param>
        /// <param name="iTimeOut"></param>
        /// <param name="option"></param>
        string TextFind(string strText,string sRule = "instr", int iOccurrence = 1, int iTimeOut = 30000, string option = null);
        /// <summary>
        /// Text exists at element ? true or false, options: {font:{family:,size:,color:,ignore_case:}}
        /// </summary>
        /// <param name="strText"></param>
        /// <param name="sRule"></param>
        /// <param name="iOccurrence"></param>
        /// <param name="iTimeOut"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        bool TextExists(string strText, string sRule = "instr", int iOccurrence = 1, int iTimeOut = 30000, string option = null);
        /// <summary>
        /// Get text from element
        /// </summary>
        /// <param name="iTimeOut"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        string TextGet(int iTimeOut = 30000, string option = null);

        /// <summary>
        /// Get element children, return a json array
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        string UiElementGetChildren(string option = null);
        /// <summary>
        /// Get check state, return true or false
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        bool UiElementGetCheck(string option = null);
        /// <summary>
        /// Set check on or off
        /// </summary>
        /// <param name="bCheck"></param>
        /// <param name="option"></param>
        void UiElementSetCheck(bool bCheck = true, string option = null);
        /// <summary>
        /// Get select state, input mode: str/int, return str
        /// </summary>
        /// <param name="sMode"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        string UiElementGetSelect(string sMode = "text",string option = null);
        /// <summary>
        /// Select item action, input mode: str/int, input str: selected item's value
        /// </summary>
        /// <param name="sMode"></param>
        /// <param name="arrItem"></param>
        /// <param name="option"></param>
        void UiElementSetSelect(string arrItem, string sMode = "text", string option = null);
        
        /// <summary>
        /// Get unified UIA attribute of this element
        /// </summary>
        /// <param name="sAttribute"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        string UiElementGetAttribute(string sAttribute, string option = null);

        /// <summary>
        /// Set unified UIA attribute of this element
        /// </summary>
        /// <param name="sAttribute"></param>
        /// <param name="sValue"></param>
        /// <param name="option"></param>
        void UiElementSetAttribute(string sAttribute, string sValue, string option = null);
        /// <summary>
        /// Get value of this element
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        string UiElementGetValue(string option = null);
        /// <summary>
        /// Set value of this element
        /// </summary>
        /// <param name="sValue"></param>
        /// <param name="option"></param>
        void UiElementSetValue(string sValue, string option = null);
        /// <summary>
        /// Get the position info(build-in Rect type of COM) of this element, return json string (left:,top:,width:,height:)
        /// </summary>
        /// <param name="sRelative"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        string UiElementGetRect(string sRelative = "parent", string option = null);

        /// <summary>
        /// Do screen shot of this element and save as image (png/jpg/bmp/gif), mode: content(Screen shot only this element and it's children)/highlight(desktop screen shot and highlight this element)
        /// </summary>
        /// <param name="sFile"></param>
        /// <param name="sMode"></param>
        /// <param name="option"></param>
        void UiElementScreenShot(string sFile, string sMode = "content", string option =null);

        /// <summary>
        /// DataScrap for element
        /// </summary>
        /// <param name="objExtractMetaData"></param>
        /// <param name="option"></param>
        /// <returns></returns>
        string UiElementDataScrap(string objExtractMetaData, string option = null);

        /// <summary>
        /// The parameters are in top, left, width, height order, not the left, top order that the
        /// Rect json uses; callers must pass them in this order.
        /// </summary>
        void Shot(int iTop, int iLeft,int  iWidth, int iHeight, string imagePath);

        /// <summary>
        /// Returns a window handle as a 32-bit int, matching the int handle taken by
        /// UiElementFromHandle.
        /// </summary>
        int GetValidHandle();
    }
}
