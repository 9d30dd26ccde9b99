/*
 * Wraps one UI Automation element and carries out actions and queries on it for COM clients. Every
 * public method passes through Act, which runs under CommonMethod's Run with the option string,
 * may wait for the element to be enabled, may bring its window forward, and holds any modifier
 * keys during the action. sSimulate picks how input arrives: real cursor and keyboard input, UI
 * Automation patterns, or window messages posted to the nearest element with a native handle. The
 * Text methods share FindText, which regex-matches the element's text and maps a match to screen
 * pixels; results come back as compact JSON strings.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Automation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static UIRPACore.Common;
using static UIRPACore.CommonMethod;
using Rect = System.Windows.Rect;

namespace UIRPACore
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class UIRPAElement : IUIRPAElement
    {
        private readonly AutomationElement _element;

        public UIRPAElement(AutomationElement element)
        {
            _element = element;
        }

        /// <summary>
        /// "Value" is read through ValuePattern, and any other name is read by reflection from
        /// Current, so a name with no such property throws. A ControlType loses its 12-character
        /// "ControlType." prefix, so ControlType.Edit becomes "Edit"; other values become text, and
        /// null stays null.
        /// </summary>
        internal static string Attribute(AutomationElement element, string name)
        {
            if (name == "Value") return ((ValuePattern)element.GetCurrentPattern(ValuePattern.Pattern)).Current.Value;
            object value = typeof(AutomationElement.AutomationElementInformation).GetProperty(name).GetValue(element.Current);
            return value is ControlType type ? type.ProgrammaticName.Substring(12) : value?.ToString();
        }

        private AutomationElement[] Children => _element.FindAll(TreeScope.Children, Condition.TrueCondition).Cast<AutomationElement>().ToArray();
        private ValuePattern Value => (ValuePattern)_element.GetCurrentPattern(ValuePattern.Pattern);
        private static SelectionItemPattern Selection(AutomationElement e) => (SelectionItemPattern)e.GetCurrentPattern(SelectionItemPattern.Pattern);
        /// <summary>
        /// This is the native handle of this element or of its nearest ancestor that has one;
        /// message mode and foregrounding both need a real window.
        /// </summary>
        private IntPtr Handle => new IntPtr(GetValidHandle());
        private Rect Bounds => _element.Current.BoundingRectangle;

        // Waits for the element to be enabled (unless timeout < 0), then applies bSetForeground and sKeyModifiers.
        private T Act<T>(string option, Func<OptionalArgs, T> action, int timeout = -1) => Run(option, a =>
        {
            // The default timeout of -1 skips the enabled wait, as the getters and setters below
            // do; the input and text methods pass their iTimeOut.
            if (timeout >= 0) Wait(() => _element.Current.IsEnabled, timeout);
            if (a.bSetForeground)
            {
                SetForegroundWindow(Handle);
                if (_element.Current.IsKeyboardFocusable) _element.SetFocus();
            }
            // The action runs inside Hold's callback, so its result is captured in a local and
            // returned once Hold finishes.
            T result = default(T);
            Hold(a.sKeyModifiers, () => result = action(a));
            return result;
        });

        private void Act(string option, Action<OptionalArgs> action, int timeout = -1) => Act<object>(option, a => { action(a); return null; }, timeout);

        /// <summary>
        /// The point comes from the name of sCursorPosition: a name ending in Left takes the left
        /// edge, Right takes the last pixel column inside (Right - 1), and any other name takes the
        /// middle; Top and Bottom pick y the same way, then the offsets are added. For bounds at x
        /// 170 with BottomLeft and iCursorOffsetX 3, x is 173 and y is Bottom - 1.
        /// </summary>
        private Point CursorPoint(OptionalArgs a)
        {
            string at = a.sCursorPosition.ToString();
            Rect r = Bounds;
            return new Point((int)(at.EndsWith("Left") ? r.Left : at.EndsWith("Right") ? r.Right - 1 : r.Left + r.Width / 2) + a.iCursorOffsetX,
                (int)(at.StartsWith("Top") ? r.Top : at.StartsWith("Bottom") ? r.Bottom - 1 : r.Top + r.Height / 2) + a.iCursorOffsetY);
        }

        private static void MoveTo(Point p) => SetCursorPos(p.X, p.Y);

        /// <summary>
        /// Centre of a rectangle, used to aim at text matches.
        /// </summary>
        private static void MoveTo(Rect r) => SetCursorPos((int)(r.Left + r.Width / 2), (int)(r.Top + r.Height / 2));

        /// <summary>
        /// Posts a mouse message whose lParam holds the point relative to the handle window's
        /// top-left corner, y in the high 16 bits and x in the low 16 bits. A point at (150, 130)
        /// in a window at (100, 100) gives 30 &lt;&lt; 16 | 50.
        /// </summary>
        private void Post(OptionalArgs a, int message)
        {
            IntPtr handle = Handle;
            Rect window = AutomationElement.FromHandle(handle).Current.BoundingRectangle;
            Point p = CursorPoint(a);
            PostMessage(handle, (uint)message, IntPtr.Zero, new IntPtr((p.Y - (int)window.Top) << 16 | (p.X - (int)window.Left) & 0xFFFF));
        }

        /// <summary>
        /// Integer JSON of r, with left and top measured from origin; an empty Rect as origin
        /// leaves screen coordinates.
        /// </summary>
        private static string RectJson(Rect r, Rect origin) => $"{{\"left\":{(int)(r.Left - origin.Left)},\"top\":{(int)(r.Top - origin.Top)},\"width\":{(int)r.Width},\"height\":{(int)r.Height}}}";

        public void MouseAction(string sButton, string sType, int iTimeOut, string option) =>
            Act(option, a =>
            {
                // Message mode posts Win32 button messages: 0x201 is left-button down and +1 its
                // up, and each further button number from Click adds 3 (0x204 right, 0x207
                // middle). Any mode other than Message or Simulate presses through patterns:
                // Invoke first, then Toggle, else SelectionItem Select.
                if (a.sSimulate == SimulateModel.Message) Click(sButton, sType, (button, down) => Post(a, 0x201 + 3 * button + (down ? 0 : 1)));
                else if (a.sSimulate == SimulateModel.Simulate)
                {
                    MoveTo(CursorPoint(a));
                    Click(sButton, sType);
                }
                else if (_element.TryGetCurrentPattern(InvokePattern.Pattern, out object p)) ((InvokePattern)p).Invoke();
                else if (_element.TryGetCurrentPattern(TogglePattern.Pattern, out p)) ((TogglePattern)p).Toggle();
                else Selection(_element).Select();
            }, iTimeOut);

        public void MouseHover(int iTimeOut, string option) => Act(option, a => MoveTo(CursorPoint(a)), iTimeOut);

        public void KeyboardInputText(string strText, bool bEmptyField, int iDelayBetweenKeys, int iTimeOut, string option) =>
            Act(option, a =>
            {
                // Clearing always goes through ValuePattern, whatever the mode, so bEmptyField
                // needs an element with that pattern.
                if (bEmptyField) Value.SetValue("");
                // UIA mode appends by setting the old value plus strText.
                if (a.sSimulate == SimulateModel.UIA) Value.SetValue(Value.Current.Value + strText);
                else if (a.sSimulate == SimulateModel.Simulate) Type(strText, iDelayBetweenKeys);
                else
                {
                    IntPtr handle = Handle;
                    foreach (char c in strText)
                    {
                        // 0x102 is WM_CHAR, posted once per character, with the delay after each
                        // one.
                        PostMessage(handle, 0x102, new IntPtr(c), IntPtr.Zero);
                        Thread.Sleep(iDelayBetweenKeys);
                    }
                }
            }, iTimeOut);

        public void KeyboardPressKey(int iKeyCode, int iDelayBetweenKeys, int iTimeOut, string option) =>
            Act(option, a =>
            {
                // Outside message mode the key goes through the global input helper; message mode
                // posts WM_KEYDOWN (0x100) and then WM_KEYUP (0x101) with iKeyCode as the virtual
                // key.
                if (a.sSimulate != SimulateModel.Message) Key(iKeyCode, "press");
                else foreach (uint message in new[] { 0x100u, 0x101u }) PostMessage(Handle, message, new IntPtr(iKeyCode), IntPtr.Zero);
                Thread.Sleep(iDelayBetweenKeys);
            }, iTimeOut);

        // The screen rect of the iOccurrence-th match whose range passes the font option.
        private Rect FindText(string strText, string sRule, int iOccurrence, int iTimeOut, JToken font)
        {
            // "regex" uses strText as a pattern, "equal" anchors the escaped text to the whole
            // string with \A and \z, and any other rule finds it as a literal substring.
            string regex = sRule == "regex" ? strText : sRule == "equal" ? "\\A" + Regex.Escape(strText) + "\\z" : Regex.Escape(strText);
            var pattern = (TextPattern)_element.GetCurrentPattern(TextPattern.Pattern);
            TextPatternRange[] found = null;
            // Each poll rereads the text and succeeds once at least iOccurrence matches pass the
            // font filter; otherwise Wait times out.
            Wait(() =>
            {
                string text = pattern.DocumentRange.GetText(-1);
                // ignore_case in the font option changes the regex itself. The other font keys,
                // when present, must equal the range's family, size and #RRGGBB colour ignoring
                // case, and a null font option lets every match through.
                found = Regex.Matches(text, regex, (bool?)font?["ignore_case"] == true ? RegexOptions.IgnoreCase : 0).Cast<Match>().Select(m =>
                {
                    var range = pattern.DocumentRange;
                    // Narrows a whole-document range to the match: the start moves forward by the
                    // index and the end moves back by the remaining length. In "ab12 ab34" (9
                    // characters), a match of ab at 5 moves the start by 5 and the end by 5 + 2 -
                    // 9 = -2, leaving characters 5 to 7.
                    range.MoveEndpointByUnit(TextPatternRangeEndpoint.Start, TextUnit.Character, m.Index);
                    range.MoveEndpointByUnit(TextPatternRangeEndpoint.End, TextUnit.Character, m.Index + m.Length - text.Length);
                    return range;
                }).Where(r => font == null || Same(font["family"], r.GetAttributeValue(TextPattern.FontNameAttribute)) && Same(font["size"], r.GetAttributeValue(TextPattern.FontSizeAttribute))
                    && Same(font["color"], Color((int)r.GetAttributeValue(TextPattern.ForegroundColorAttribute)))).ToArray();
                return found.Length >= iOccurrence;
            }, iTimeOut);
            // iOccurrence counts from 1; the first bounding rectangle of that range is returned in
            // screen pixels.
            return found[iOccurrence - 1].GetBoundingRectangles()[0];
        }

        /// <summary>
        /// A key missing from the font option counts as a match.
        /// </summary>
        private static bool Same(JToken wanted, object value) => wanted == null || wanted.ToString().ToLower() == value.ToString().ToLower();

        /// <summary>
        /// A Win32 COLORREF keeps red in the low byte, so the bytes are reordered into #RRGGBB;
        /// 0x0000FF gives #FF0000.
        /// </summary>
        private static string Color(int colorRef) => $"#{colorRef & 0xFF:X2}{colorRef >> 8 & 0xFF:X2}{colorRef >> 16 & 0xFF:X2}";

        public void TextClick(string strText, string sRule, int iOccurrence, string sButton, string sType, int iTimeOut, string option) =>
            Act(option, a =>
            {
                // Moves to the centre of the match, then clicks there while the modifiers are
                // held.
                MoveTo(FindText(strText, sRule, iOccurrence, iTimeOut, a.font));
                Click(sButton, sType);
            }, iTimeOut);

        public void TextHover(string strText, string sRule, int iOccurrence, int iTimeOut, string option) =>
            Act(option, a => MoveTo(FindText(strText, sRule, iOccurrence, iTimeOut, a.font)), iTimeOut);

        public string TextFind(string strText, string sRule, int iOccurrence, int iTimeOut, string option) =>
            Act(option, a =>
            {
                // The rect is relative to the element's own bounds; a timeout becomes an empty
                // string, which TextExists reads as false.
                try { return RectJson(FindText(strText, sRule, iOccurrence, iTimeOut, a.font), Bounds); }
                catch (TimeoutException) { return ""; }
            }, iTimeOut);

        public bool TextExists(string strText, string sRule, int iOccurrence, int iTimeOut, string option) =>
            TextFind(strText, sRule, iOccurrence, iTimeOut, option) != "";

        /// <summary>
        /// Falls back from the text pattern to the value pattern, then to the element's Name.
        /// </summary>
        public string TextGet(int iTimeOut, string option) =>
            Act(option, a => _element.TryGetCurrentPattern(TextPattern.Pattern, out object p) ? ((TextPattern)p).DocumentRange.GetText(-1)
                : _element.TryGetCurrentPattern(ValuePattern.Pattern, out p) ? ((ValuePattern)p).Current.Value : _element.Current.Name, iTimeOut);

        /// <summary>
        /// Lists only direct children, each with Name, ClassName, AutomationId and ControlType.
        /// </summary>
        public string UiElementGetChildren(string option) =>
            Act(option, a => new JArray(Children.Select(c =>
                new JObject(new[] { "Name", "ClassName", "AutomationId", "ControlType" }.Select(n => new JProperty(n, Attribute(c, n)))))).ToString(Formatting.None));

        /// <summary>
        /// A toggle state of On counts as checked; elements without TogglePattern are asked whether
        /// they are selected.
        /// </summary>
        public bool UiElementGetCheck(string option) =>
            Act(option, a => _element.TryGetCurrentPattern(TogglePattern.Pattern, out object p)
                ? ((TogglePattern)p).Current.ToggleState == ToggleState.On : Selection(_element).Current.IsSelected);

        public void UiElementSetCheck(bool bCheck, string option) =>
            Act(option, a =>
            {
                // Toggles until the state matches, which also steps past an Indeterminate state. A
                // selection item such as a radio button can only be selected, so a bCheck of false
                // leaves it unchanged.
                if (_element.TryGetCurrentPattern(TogglePattern.Pattern, out object p))
                    while ((((TogglePattern)p).Current.ToggleState == ToggleState.On) != bCheck) ((TogglePattern)p).Toggle();
                else if (bCheck) Selection(_element).Select();
            });

        /// <summary>
        /// Returns a JSON array holding the selected children's positions among all children (sMode
        /// "index") or their names.
        /// </summary>
        public string UiElementGetSelect(string sMode, string option) =>
            Act(option, a => new JArray(Children.Select((c, i) => new { c, i })
                .Where(x => Selection(x.c).Current.IsSelected)
                .Select(x => sMode == "index" ? (object)x.i : x.c.Current.Name)).ToString(Formatting.None));

        public void UiElementSetSelect(string arrItem, string sMode, string option) =>
            Act(option, a =>
            {
                var children = Children;
                // arrItem is either a JSON array or one bare item; the first item replaces the
                // selection and later ones are added. In the demo list, ['Item 20','Item 40']
                // yields indices [1,3]. In index mode each item is parsed as a child position.
                var items = arrItem.StartsWith("[") ? JArray.Parse(arrItem).Select(t => (string)t).ToArray() : new[] { arrItem };
                for (int i = 0; i < items.Length; i++)
                {
                    var item = Selection(sMode == "index" ? children[int.Parse(items[i])] : children.First(c => c.Current.Name == items[i]));
                    if (i == 0) item.Select();
                    else item.AddToSelection();
                }
            });

        public string UiElementGetAttribute(string sAttribute, string option) => Act(option, a => Attribute(_element, sAttribute));

        /// <summary>
        /// Only Value can be set; any other name throws NotSupportedException before anything is
        /// written.
        /// </summary>
        public void UiElementSetAttribute(string sAttribute, string sValue, string option) =>
            Act(option, a => (sAttribute == "Value" ? Value : throw new NotSupportedException(sAttribute + " can't be set")).SetValue(sValue));

        public string UiElementGetValue(string option) => Act(option, a => Value.Current.Value);

        public void UiElementSetValue(string sValue, string option) => Act(option, a => Value.SetValue(sValue));

        /// <summary>
        /// "parent" measures from the raw-view parent's bounds; anything else gives screen
        /// coordinates.
        /// </summary>
        public string UiElementGetRect(string sRelative, string option) =>
            Act(option, a => RectJson(Bounds, sRelative == "parent" ? TreeWalker.RawViewWalker.GetParent(_element).Current.BoundingRectangle : new Rect()));

        /// <summary>
        /// Highlight mode captures the whole root element's area and passes the element's bounds as
        /// Capture's third argument; any other mode captures only the element.
        /// </summary>
        public void UiElementScreenShot(string sFile, string sMode, string option) =>
            Act(option, a => Capture(sMode == "highlight" ? AutomationElement.RootElement.Current.BoundingRectangle : Bounds, sFile, sMode == "highlight" ? Bounds : new Rect()));

        /// <summary>
        /// Builds one JSON record per direct child. Each column of objExtractMetaData may give src
        /// (a selector resolved below that child), attr (default Name), reg with an optional
        /// replace, and type "number".
        /// </summary>
        public string UiElementDataScrap(string objExtractMetaData, string option) =>
            Act(option, a => new JArray(Children.Select(child => new JObject(JObject.Parse(objExtractMetaData).Properties().Select(column =>
            {
                JToken meta = column.Value;
                // The selector's first level is matched among the child's own children; no match
                // gives an empty value.
                var element = meta["src"] == null ? child : UIRPA.Find(meta["src"].ToString(), false, child).FirstOrDefault();
                string value = element == null ? "" : Attribute(element, (string)meta["attr"] ?? "Name"), reg = (string)meta["reg"];
                // Without replace, the first regex match is kept, or empty text if there is none;
                // "Item 20" with \d+ and type number becomes 20.
                if (reg != null) value = meta["replace"] != null ? Regex.Replace(value, reg, (string)meta["replace"]) : Regex.Match(value, reg).Value;
                return new JProperty(column.Name, (string)meta["type"] == "number" ? JToken.Parse(value) : value);
            })))).ToString(Formatting.None));

        /// <summary>
        /// The arguments arrive top first, but Rect takes left first.
        /// </summary>
        public void Shot(int iTop, int iLeft, int iWidth, int iHeight, string imagePath) => Capture(new Rect(iLeft, iTop, iWidth, iHeight), imagePath);

        public int GetValidHandle()
        {
            // Climbs raw-view parents until one has a native window handle, so a list entry yields
            // its list box's handle.
            var element = _element;
            while (element.Current.NativeWindowHandle == 0) element = TreeWalker.RawViewWalker.GetParent(element);
            return element.Current.NativeWindowHandle;
        }
    }
}
