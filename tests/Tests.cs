/*
 * Drives the demo's LoginForm through IUIRPA and IUIRPAElement and checks the results on the form
 * itself. One form, started once on its own UI thread, is shared by every test. On runs a function
 * on the form's thread through Invoke, and Until polls a condition there for up to five seconds,
 * because posted and simulated input is handled later by that thread.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Demo;
using Xunit;

namespace UIRPACore.Tests
{
    public class Tests
    {
        /// <summary>
        /// Opening of a selector; callers append further levels and the closing bracket.
        /// </summary>
        private const string Window = "[{'ClassName':'LoginForm'}";
        private static readonly LoginForm Form = LoginForm.Start();
        private readonly IUIRPA _rpa = new UIRPA();

        private IUIRPAElement Find(string id) => _rpa.FindElement(Window + ",{'AutomationId':'" + id + "'}]");
        private static T On<T>(Func<T> f) => (T)Form.Invoke(f);
        private static void Until(Func<bool> done) => CommonMethod.Wait(() => On(done), 5000);
        private static Rectangle Screen(Control c) => On(() => c.RectangleToScreen(c.ClientRectangle));

        [Fact]
        public void FindOrTimeOut()
        {
            // The third level has only index, so it picks the third descendant of the list, "Item
            // 30"; an unknown class times out after 300 ms.
            Assert.Equal("Item 30", _rpa.UiElementFind(Window + ",{'AutomationId':'lstItems'},{'index':2}]").TextGet());
            Assert.Throws<TimeoutException>(() => _rpa.FindElement("[{'ClassName':'None'}]", 300));
        }

        [Fact]
        public void FindAllExistsChildrenAndHandles()
        {
            var item = _rpa.UiElementFindAll(Window + ",{'AutomationId':'lstItems'},{'ControlType':'ListItem'}]")[1];
            // The list entry has no handle of its own, so GetValidHandle returns the list box's
            // handle, which resolves back to lstItems.
            Assert.Equal("Item 20 lstItems", item.TextGet() + " " + _rpa.UiElementFromHandle(item.GetValidHandle()).UiElementGetAttribute("AutomationId"));
            // A one-level selector searches only top-level windows, so a control id there matches
            // nothing.
            Assert.False(_rpa.UiElementExists("[{'AutomationId':'btnOK'}]"));
            Assert.Contains("\"Name\":\"OK\",\"ClassName\":\"Button\",\"AutomationId\":\"btnOK\",\"ControlType\":\"Button\"", _rpa.FindElement(Window + "]").UiElementGetChildren());
        }

        [Fact]
        public void DataScrapReadsARecordPerChild()
        {
            // For "Item 20", n keeps the digits as a number, c rewrites ClassName ListItem to
            // ListRow, and s looks for a child of the entry, finds none and stays empty.
            Assert.Contains("{\"n\":20,\"c\":\"ListRow\",\"s\":\"\"}", _rpa.UiElementDataScrap(Window + ",{'AutomationId':'lstItems'}]",
                "{'n':{'reg':'\\\\d+','type':'number'},'c':{'attr':'ClassName','reg':'Item','replace':'Row'},'s':{'src':[{}]}}"));
        }

        [Fact]
        public void MouseMovesClicksWheelsAndDrags()
        {
            var list = Screen(Form.lstItems);
            _rpa.MouseMove(list.X, list.Y + 5);
            // A relative move: from list.Y + 5 down 30 more, hence the expected y of list.Y + 35.
            _rpa.MouseMove(20, 30, true);
            Assert.Equal($"{{\"x\":{list.X + 20},\"y\":{list.Y + 35}}}", _rpa.MouseGetPos());
            _rpa.MouseClick();
            _rpa.MouseWheel(-2, null);
            // The click selects the row under the cursor, index 2, and the wheel's negative count
            // scrolls the list down so TopIndex leaves 0.
            Until(() => Form.lstItems.SelectedIndex == 2 && Form.lstItems.TopIndex > 0);
            var at = Screen(Form).Location;
            // MouseUp reports client coordinates, so the drag from offset (250, 150) to (280, 200)
            // should release at (280, 200).
            Form.MouseUp += (s, e) => at = e.Location;
            _rpa.MouseDrag(at.X + 250, at.Y + 150, at.X + 280, at.Y + 200);
            Until(() => at == new Point(280, 200));
        }

        [Fact]
        public void KeyboardTypesAndPresses()
        {
            // Starts from an empty box, since other tests write to it.
            Find("txtUser").UiElementSetValue("");
            _rpa.KeyboardInput("Hi, A1!");
            // The backspace (virtual key 0x08) deletes the "!", and 0x42 with shift held types an
            // upper-case B.
            _rpa.KeyboardPress(0x08);
            _rpa.KeyboardPress(0x42, "press", "shift");
            Until(() => Form.txtUser.Text == "Hi, A1B");
        }

        [Fact]
        public void MouseActionInEveryMode()
        {
            int clicks = 0;
            Form.btnOK.Click += (s, e) => clicks++;
            // One click for each delivery mode, with the mode names in mixed case, so three Click
            // events are expected.
            foreach (var mode in new[] { "Simulate", "uia", "message" })
                Find("btnOK").MouseAction("left", "click", 1000, "{'sSimulate':'" + mode + "'}");
            Find("btnOK").MouseHover(1000, "{'sCursorPosition':'BottomLeft','iCursorOffsetX':3}");
            // BottomLeft puts the cursor on the last pixel row at the left edge, shifted right by
            // the offset of 3.
            Until(() => clicks == 3 && Cursor.Position == new Point(Screen(Form.btnOK).X + 3, Screen(Form.btnOK).Bottom - 1));
        }

        [Fact]
        public void KeyboardInputTextInEveryMode()
        {
            var user = Find("txtUser");
            user.KeyboardInputText("ab", true);
            Until(() => Form.txtUser.Text == "ab");
            user.KeyboardInputText("c", false, 10, 1000, "{'sSimulate':'uia'}");
            // End (0x23), sent as messages, moves the caret past "abc", so the posted characters
            // that follow land after it wherever the caret was left.
            user.KeyboardPressKey(0x23, 10, 1000, "{'sSimulate':'message'}");
            user.KeyboardInputText("d!", false, 10, 1000, "{'sSimulate':'message'}");
            Until(() => Form.txtUser.Text == "abcd!");
        }

        [Fact]
        public void TextFindsByRuleOccurrenceAndFont()
        {
            On(() => Form.lblStatus.Text = "ab12 ab34");
            var status = Find("lblStatus");
            // The second literal "ab" and the case-insensitive regex AB followed by 3 both pick
            // the "ab" of "ab34", so their rects match; black text passes the colour filter.
            Assert.Equal(status.TextFind("ab", "instr", 2), status.TextFind("AB(?=3)", "regex", 1, 1000, "{'font':{'ignore_case':true,'color':'#000000'}}"));
            // "equal" needs the whole text to be "ab", and no font has size 99, so both searches
            // time out into false.
            Assert.False(status.TextExists("ab", "equal", 1, 200) || status.TextExists("ab", "instr", 1, 200, "{'font':{'size':99}}"));
            status.TextHover("ab34");
            status.TextClick("ab12");
            // Hover and click move the real cursor onto the label without changing its text.
            Assert.True(Screen(Form.lblStatus).Contains(Cursor.Position) && status.TextGet() == "ab12 ab34");
        }

        [Fact]
        public void CheckAndSelect()
        {
            // A control added at run time; its Name is what the selector matches.
            var radio = new RadioButton { Name = "rbDomain", Top = 40, Left = 170 };
            On(() => { Form.Controls.Add(radio); return 0; });
            Find("chkRemember").UiElementSetCheck(false);
            Find("rbDomain").UiElementSetCheck();
            Find("lstItems").UiElementSetSelect("['Item 20','Item 40']");
            Find("cboRole").UiElementSetSelect("2", "index");
            // Item 20 and Item 40 sit at list indices 1 and 3, and combo index 2 is Guest.
            Assert.Equal("[1,3][\"Guest\"]", Find("lstItems").UiElementGetSelect("index") + Find("cboRole").UiElementGetSelect());
            Assert.False(Find("chkRemember").UiElementGetCheck() || !Find("rbDomain").UiElementGetCheck() || !radio.Checked);
        }

        [Fact]
        public void AttributesValueAndRect()
        {
            Find("txtUser").UiElementSetAttribute("Value", "bob");
            Assert.Equal("bob Edit", Find("txtUser").UiElementGetValue() + " " + Find("txtUser").UiElementGetAttribute("ControlType"));
            // Measured from the form: the button's Location (170, 100) and the default 75 by 23
            // button size.
            Assert.Equal("{\"left\":170,\"top\":100,\"width\":75,\"height\":23}", Find("btnOK").UiElementGetRect("parent"));
            Assert.Throws<NotSupportedException>(() => Find("txtUser").UiElementSetAttribute("Name", "x"));
        }

        [Fact]
        public void ScreenShotsSaveElementOrScreen()
        {
            var r = Screen(Form.btnOK);
            var ok = Find("btnOK");
            ok.UiElementScreenShot("content.png", "content", "{'bSetForeground':false}");
            ok.Shot(r.Y, r.X, r.Width, r.Height, "shot.png");
            ok.UiElementScreenShot("screen.jpg", "highlight");
            // Row 10 of the element capture must equal row 10 of Shot over the same screen rect,
            // and the highlight capture must be strongly red at the element's left edge.
            using (Bitmap content = new Bitmap("content.png"), shot = new Bitmap("shot.png"), screen = new Bitmap("screen.jpg"))
                Assert.True(Enumerable.Range(0, r.Width).All(x => content.GetPixel(x, 10) == shot.GetPixel(x, 10)) && screen.GetPixel(r.X, r.Y + 10).R - screen.GetPixel(r.X, r.Y + 10).G > 100);
        }

        [Fact]
        public void OptionsContinueOrTimeOutAndLog()
        {
            var args = new OptionalArgs("{'sSimulate':'UIA','sCursorPosition':4}");
            // Even unparseable JSON gives default options with bSetForeground on, and a number
            // picks a cursor position by enum value, 4 being BottomRight.
            Assert.True(new OptionalArgs("{").bSetForeground && args.sSimulate == 0 && (int)args.sCursorPosition == 4);
            On(() => Form.btnOK.Enabled = false);
            // A disabled button makes the enabled wait time out after 200 ms.
            Assert.Throws<TimeoutException>(() => Find("btnOK").MouseAction("left", "click", 200));
            // bContinueOnError turns the failure into a null result and a log entry carrying the
            // sDisplayName text.
            Assert.Null(Find("btnOK").TextGet(200, "{'bContinueOnError':true,'sDisplayName':'disabled OK'}"));
            string log = File.ReadAllText("logs/UIRPACore.log");
            // The assignment inside On returns true, so re-enabling the button for the other tests
            // also completes the condition.
            Assert.True(log.Contains("Method:Run ") && log.Contains("disabled OK The operation") && On(() => Form.btnOK.Enabled = true));
        }
    }
}
