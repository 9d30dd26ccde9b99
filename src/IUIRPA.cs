using System;
using System.Runtime.InteropServices;
namespace UIRPACore
{
    /// <summary>
    /// The Guid and the DispIds make up the COM contract for late-bound callers; changing either
    /// one breaks clients that are already bound to them.
    /// </summary>
    [Guid("49A4D4A2-3BA2-426E-A2B7-9F2B8BB3277C")]
    public interface IUIRPA
    {
        /// <summary>
        /// Find element (with given ElementSelector expression)
        /// </summary>
        /// <param name="selector">ElementSelector Expression</param>
        /// <param name="timeout">Timeout setting</param>
        /// <returns></returns>
        [DispId(1)]
        IUIRPAElement FindElement(string selector, int timeout = 30000);

        /// <summary>
        /// UiElement.Find
        /// </summary>
        /// <param name="objUiElement"></param>
        /// <param name="dictOption"></param>
        /// <returns></returns>
        [DispId(2)]
        IUIRPAElement UiElementFind(string objUiElement, string dictOption = null);
        /// <summary>
        /// UiElement.FindAll
        /// </summary>
        /// <param name="arrElement"></param>
        /// <param name="dictOption"></param>
        /// <returns></returns>
        [DispId(3)]
        IUIRPAElement[] UiElementFindAll(string arrElement, string dictOption = null);

        /// <summary>
        /// UiElement.Exists
        /// </summary>
        /// <param name="objUiElement"></param>
        /// <param name="dictOption"></param>
        /// <returns></returns>
        [DispId(4)]
        bool UiElementExists(string objUiElement, string dictOption = null);

        /// <summary>
        /// UiElement.FromHandle
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        [DispId(5)]
        IUIRPAElement UiElementFromHandle(int handle);

        /// <summary>
        /// UiElement.DataScrap
        /// </summary>
        /// <param name="objUiElement">IUIRPAElement</param>
        /// <param name="objExtractMetaData">json string{ name:{attr:, src:, reg:, type:, option:, replace:}}</param>
        /// <param name="dictOption"></param>
        /// <returns></returns>
        [DispId(6)]
        string UiElementDataScrap(string objUiElement, string objExtractMetaData, string dictOption = null);
        /// <summary>
        /// Mouse.get_position
        /// </summary>
        /// <returns></returns>
        [DispId(7)]
        string MouseGetPos();

        /// <summary>
        /// Mouse.move_to
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="bRelative"></param>
        [DispId(8)]
        void MouseMove(int x, int y, bool bRelative = false);

        /// <summary>
        /// Mouse.click
        /// </summary>
        /// <param name="sButton"></param>
        /// <param name="sAction"></param>
        /// <param name="sKeyModifiers"></param>
        [DispId(9)]
        void MouseClick(string sButton = "left", string sAction = "click", string sKeyModifiers = null);

        /// <summary>
        /// Mouse.drag
        /// </summary>
        /// <param name="sx"></param>
        /// <param name="sy"></param>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <param name="sButton"></param>
        /// <param name="sKeyModifiers"></param>
        [DispId(10)]
        void MouseDrag(int sx, int sy, int dx, int dy, string sButton = "left", string sKeyModifiers = null);
        
        /// <summary>
        /// Mouse.wheel
        /// </summary>
        /// <param name="iCount"></param>
        /// <param name="sKeyModifiers"></param>
        [DispId(11)]
        void MouseWheel(int iCount, string sKeyModifiers);

        /// <summary>
        /// Keyboard.press
        /// </summary>
        /// <param name="iKeyCode"></param>
        /// <param name="sAction"></param>
        /// <param name="sKeyModifiers"></param>
        [DispId(12)]
        void KeyboardPress(int iKeyCode,string sAction = "press",string sKeyModifiers = null);

        /// <summary>
        /// Keyboard.input
        /// </summary>
        /// <param name="sText"></param>
        [DispId(13)]
        void KeyboardInput(string sText);
    }
}
