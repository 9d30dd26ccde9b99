/*
 * Gives COM clients a UI Automation robot: Find resolves a JSON selector into elements, and the
 * element methods wrap each hit in a UIRPAElement. Calls that take a dictOption string run through
 * CommonMethod's Run with that string. The mouse and keyboard methods act on the whole desktop
 * through the global cursor and input helpers, holding any modifier keys named in sKeyModifiers
 * while they run.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Automation;
using Newtonsoft.Json.Linq;
using static UIRPACore.CommonMethod;

namespace UIRPACore
{
    [ComVisible(true)]
    [Guid("1143F1D8-2F1B-4F81-B348-0D0DD04D5B98")]
    [ProgId("UIRPACore.UIRPA")]
    [ClassInterface(ClassInterfaceType.None)]
    public class UIRPA : IUIRPA
    {
        // Level 1 matches among root's children, each further level among the descendants of the last match.
        internal static AutomationElement[] Find(string selector, bool all = false, AutomationElement root = null)
        {
            root = root ?? AutomationElement.RootElement;
            var levels = JArray.Parse(selector);
            var found = new AutomationElement[0];
            // The loop stops early once a level matches nothing, leaving found empty; an empty
            // selector returns an empty array.
            for (int i = 0; i < levels.Count && root != null; i++)
            {
                var level = (JObject)levels[i];
                // A candidate passes when each key other than index equals its Attribute text
                // exactly, so {} matches every element.
                found = root.FindAll(i == 0 ? TreeScope.Children : TreeScope.Descendants, Condition.TrueCondition).Cast<AutomationElement>()
                    .Where(e => level.Properties().All(p => p.Name == "index" || UIRPAElement.Attribute(e, p.Name) == (string)p.Value)).ToArray();
                // Intermediate levels, and the last unless all is set, keep only the index-th
                // match (0 when absent);
                // [{'ClassName':'LoginForm'},{'AutomationId':'lstItems'},{'index':2}] ends at the
                // third list entry. With all, the last level returns every match and ignores
                // index.
                if (!all || i < levels.Count - 1) found = found.Skip((int?)level["index"] ?? 0).Take(1).ToArray();
                root = found.FirstOrDefault();
            }
            return found;
        }

        public IUIRPAElement FindElement(string selector, int timeout)
        {
            AutomationElement found = null;
            // Polls Find until it yields an element; past timeout milliseconds the call ends in
            // the TimeoutException the tests expect.
            Wait(() => (found = Find(selector).FirstOrDefault()) != null, timeout);
            return new UIRPAElement(found);
        }

        /// <summary>
        /// Uses a fixed 30-second wait, while UiElementFindAll and UiElementExists check once
        /// without waiting.
        /// </summary>
        public IUIRPAElement UiElementFind(string objUiElement, string dictOption) => Run(dictOption, a => FindElement(objUiElement, 30000));

        public IUIRPAElement[] UiElementFindAll(string arrElement, string dictOption) =>
            Run(dictOption, a => Find(arrElement, true).Select(e => (IUIRPAElement)new UIRPAElement(e)).ToArray());

        public bool UiElementExists(string objUiElement, string dictOption) => Run(dictOption, a => Find(objUiElement).Any());

        public IUIRPAElement UiElementFromHandle(int handle) => new UIRPAElement(AutomationElement.FromHandle(new IntPtr(handle)));

        public string UiElementDataScrap(string objUiElement, string objExtractMetaData, string dictOption) =>
            Run(dictOption, a => FindElement(objUiElement, 30000).UiElementDataScrap(objExtractMetaData));

        public string MouseGetPos()
        {
            GetCursorPos(out Point point);
            return $"{{\"x\":{point.X},\"y\":{point.Y}}}";
        }

        public void MouseMove(int x, int y, bool bRelative)
        {
            GetCursorPos(out Point point);
            // With bRelative, x and y are offsets from the current cursor position; otherwise they
            // are screen coordinates.
            SetCursorPos(bRelative ? point.X + x : x, bRelative ? point.Y + y : y);
        }

        public void MouseClick(string sButton, string sAction, string sKeyModifiers) => Hold(sKeyModifiers, () => Click(sButton, sAction));

        public void MouseDrag(int sx, int sy, int dx, int dy, string sButton, string sKeyModifiers) =>
            Hold(sKeyModifiers, () =>
            {
                // Press at the start, move, release at the end, all while the modifiers are held.
                SetCursorPos(sx, sy);
                Click(sButton, "down");
                SetCursorPos(dx, dy);
                Click(sButton, "up");
            });

        /// <summary>
        /// 0x800 is the Win32 wheel flag and 120 is one notch, so an iCount of -2 scrolls two
        /// notches toward the user.
        /// </summary>
        public void MouseWheel(int iCount, string sKeyModifiers) => Hold(sKeyModifiers, () => mouse_event(0x800, 0, 0, iCount * 120, IntPtr.Zero));

        public void KeyboardPress(int iKeyCode, string sAction, string sKeyModifiers) => Hold(sKeyModifiers, () => Key(iKeyCode, sAction));

        /// <summary>
        /// Types at a fixed 10 ms between keys into whatever has keyboard focus.
        /// </summary>
        public void KeyboardInput(string sText) => Type(sText, 10);
    }
}
