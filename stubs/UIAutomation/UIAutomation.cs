// Stand-in for Windows UI Automation on Mono: this process's Windows Forms windows, with only the members src/ calls.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace System.Windows.Automation
{
    public enum TreeScope { Children, Descendants }
    public enum ToggleState { Off, On, Indeterminate }
    public enum TextPatternRangeEndpoint { Start, End }
    public enum TextUnit { Character }
    public class Condition { public static readonly Condition TrueCondition = new Condition(); }
    public class AutomationPattern { }
    public class AutomationTextAttribute { }
    public class ControlType { public string ProgrammaticName { get; internal set; } }
    public class AutomationElementCollection : List<AutomationElement> { }

    public class AutomationElement
    {
        internal Control Control;
        internal int Item = -1;
        internal static T On<T>(Control c, Func<T> f) => c != null && c.InvokeRequired ? (T)c.Invoke(f) : f();
        internal static Rect Rect(Rectangle r) => new Rect(r.X, r.Y, r.Width, r.Height);
        internal IList Items => Control is ListBox l ? l.Items : (IList)((ComboBox)Control).Items;

        /// <summary>
        /// Its children here are only this process's open forms, where Windows UI Automation lists
        /// every top-level window on the desktop.
        /// </summary>
        public static AutomationElement RootElement { get; } = new AutomationElement();
        public static AutomationElement FromHandle(IntPtr hwnd) => new AutomationElement { Control = Control.FromHandle(hwnd) };
        public AutomationElementInformation Current => new AutomationElementInformation { E = this };
        public void SetFocus() => On(Control, () => { Application.DoEvents(); return Control.Focus(); });

        /// <summary>
        /// The condition is ignored and every element returned, unlike the real FindAll, which
        /// filters by it.
        /// </summary>
        public AutomationElementCollection FindAll(TreeScope scope, Condition condition)
        {
            var all = new AutomationElementCollection();
            all.AddRange(Control == null ? Application.OpenForms.Cast<Control>().Select(c => new AutomationElement { Control = c })
                : On(Control, () => Item >= 0 ? all : Control is ListBox || Control is ComboBox
                    ? Enumerable.Range(0, Items.Count).Select(i => new AutomationElement { Control = Control, Item = i }).ToList()
                    : Control.Controls.Cast<Control>().Select(c => new AutomationElement { Control = c }).ToList()));
            if (scope == TreeScope.Descendants) all.ToList().ForEach(c => all.InsertRange(all.IndexOf(c) + 1, c.FindAll(scope, condition)));
            return all;
        }

        public object GetCurrentPattern(AutomationPattern pattern) =>
            TryGetCurrentPattern(pattern, out object p) ? p : throw new InvalidOperationException();

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            var c = Item >= 0 ? null : Control;
            var p = pattern == ValuePattern.Pattern && (c is TextBoxBase || c is ComboBox) ? new ValuePattern()
                : pattern == InvokePattern.Pattern && c is IButtonControl ? new InvokePattern()
                : pattern == TogglePattern.Pattern && c is CheckBox ? new TogglePattern()
                : pattern == SelectionItemPattern.Pattern && (c is RadioButton || Item >= 0) ? new SelectionItemPattern()
                : pattern == TextPattern.Pattern && (c is TextBoxBase || c is Label) ? (BasePattern)new TextPattern() : null;
            if (p != null) p.E = this;
            patternObject = p;
            return p != null;
        }

        public class AutomationElementInformation : BasePattern
        {
            public string Name => On(() => E.Item >= 0 ? ((ListControl)C).GetItemText(E.Items[E.Item]) : C.AccessibleName ?? C.Text);
            /// <summary>
            /// Gives the .NET type name, where UI Automation reports a Win32 control's native
            /// window class.
            /// </summary>
            public string ClassName => E.Item >= 0 ? "ListItem" : C.GetType().Name;
            public string AutomationId => E.Item >= 0 ? "" : C.Name;
            public int NativeWindowHandle => E.Item >= 0 ? 0 : On(() => (int)C.Handle);
            public bool IsEnabled => On(() => C.Enabled);
            public bool IsKeyboardFocusable => On(() => C.CanFocus);
            /// <summary>
            /// List and combo entries get the whole control's rectangle here, not their own row as
            /// in UI Automation.
            /// </summary>
            public Rect BoundingRectangle => Rect(C == null ? Screen.PrimaryScreen.Bounds : On(() => C.Parent?.RectangleToScreen(C.Bounds) ?? C.Bounds));
            public ControlType ControlType => new ControlType { ProgrammaticName = "ControlType." + (E.Item >= 0 ? "ListItem" : C is Form ? "Window"
                : C is TextBoxBase ? "Edit" : C is ListBox ? "List" : C is Label ? "Text" : C is ButtonBase || C is ComboBox ? C.GetType().Name : "Pane") };
        }
    }

    public class TreeWalker
    {
        public static readonly TreeWalker RawViewWalker = new TreeWalker();
        public AutomationElement GetParent(AutomationElement e) => e.Control == null ? null
            : new AutomationElement { Control = e.Item >= 0 ? e.Control : AutomationElement.On(e.Control, () => e.Control.Parent) };
    }

    public class BasePattern
    {
        internal AutomationElement E;
        internal Control C => E.Control;
        internal T On<T>(Func<T> f) => AutomationElement.On(C, f);
    }

    public class ValuePattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();
        public ValuePattern Current => this;
        public string Value => On(() => C.Text);
        public void SetValue(string value) => On(() => C.Text = value);
    }

    public class InvokePattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();
        public void Invoke() => On(() => { ((IButtonControl)C).PerformClick(); return 0; });
    }

    public class TogglePattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();
        public TogglePattern Current => this;
        public ToggleState ToggleState => On(() => (ToggleState)((CheckBox)C).CheckState);
        public void Toggle() => On(() => ((CheckBox)C).Checked = !((CheckBox)C).Checked);
    }

    public class SelectionItemPattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();
        public SelectionItemPattern Current => this;
        public bool IsSelected => On(() => C is RadioButton r ? r.Checked : C is ListBox l ? l.GetSelected(E.Item) : ((ComboBox)C).SelectedIndex == E.Item);
        public void Select() => Set(true);
        public void AddToSelection() => Set(false);

        private void Set(bool only) => On(() =>
        {
            if (C is RadioButton r) r.Checked = true;
            else if (C is ComboBox c) c.SelectedIndex = E.Item;
            else if (C is ListBox l)
            {
                if (only) l.ClearSelected();
                l.SetSelected(E.Item, true);
            }
            return 0;
        });
    }

    public class TextPattern : BasePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();
        public static readonly AutomationTextAttribute FontNameAttribute = new AutomationTextAttribute(),
            FontSizeAttribute = new AutomationTextAttribute(), ForegroundColorAttribute = new AutomationTextAttribute();
        public TextPatternRange DocumentRange => new TextPatternRange { E = E, End = On(() => C.Text.Length) };
    }

    public class TextPatternRange : BasePattern
    {
        internal int Start, End;
        /// <summary>
        /// maxLength is ignored, whereas the real GetText cuts the text to it when it is not -1.
        /// </summary>
        public string GetText(int maxLength) => On(() => C.Text.Substring(Start, End - Start));

        /// <summary>
        /// The unit is ignored and the full count always reported, while the real method returns
        /// how far it actually moved.
        /// </summary>
        public int MoveEndpointByUnit(TextPatternRangeEndpoint endpoint, TextUnit unit, int count)
        {
            if (endpoint == TextPatternRangeEndpoint.Start) Start += count;
            else End += count;
            return count;
        }

        public Rect[] GetBoundingRectangles() =>
            On(() => new[] { AutomationElement.Rect(C.RectangleToScreen(new Rectangle(Measure(0, Start).Width, 0, Measure(Start, End).Width, C.Font.Height))) });

        private Drawing.Size Measure(int start, int end) => TextRenderer.MeasureText(C.Text.Substring(start, end - start), C.Font, Drawing.Size.Empty, TextFormatFlags.NoPadding);

        public object GetAttributeValue(AutomationTextAttribute attribute) => On(() => attribute == TextPattern.FontNameAttribute ? C.Font.Name
            : attribute == TextPattern.FontSizeAttribute ? (object)(double)C.Font.SizeInPoints : C.ForeColor.R | C.ForeColor.G << 8 | C.ForeColor.B << 16);
    }
}
