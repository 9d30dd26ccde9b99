/*
 * Drives the desktop through user32 calls: it moves and clicks the mouse, presses keys, types text
 * and saves screen captures. Run wraps any such step with delays and an error policy parsed from
 * an option string, and Wait polls a condition until it holds or time runs out. Hold presses
 * modifier keys around another step, and Type uses it for characters that need Shift. Key reuses
 * Click's down/up sequencing by passing a keyboard sender in place of the mouse one.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using UIRPACore.Logger;
using Rect = System.Windows.Rect;

namespace UIRPACore
{
    /// <summary>
    /// Win32 accessibility object IDs; the negative IDs are stored as their uint two's-complement
    /// values, so OBJID_CLIENT is -4.
    /// </summary>
    public enum AccessibleObjectID : uint
    {
        OBJID_WINDOW = 0x00000000,
        OBJID_SOUND = 0xFFFFFFF5,
        OBJID_ALERT = 0xFFFFFFF6,
        OBJID_CURSOR = 0xFFFFFFF7,
        OBJID_CARET = 0xFFFFFFF8,
        OBJID_SIZEGRIP = 0xFFFFFFF9,
        OBJID_HSCROLL = 0xFFFFFFFA,
        OBJID_VSCROLL = 0xFFFFFFFB,
        OBJID_CLIENT = 0xFFFFFFFC,
        OBJID_MENU = 0xFFFFFFFD,
        OBJID_TITLEBAR = 0xFFFFFFFE,
        OBJID_SYSMENU = 0xFFFFFFFF,
    }

    public enum AccRoles
    {
        ROLE_SYSTEM_TITLEBAR = 0x1,
        ROLE_SYSTEM_MENUBAR = 0x2,
        ROLE_SYSTEM_SCROLLBAR = 0x3,
        ROLE_SYSTEM_GRIP = 0x4,
        ROLE_SYSTEM_SOUND = 0x5,
        ROLE_SYSTEM_CURSOR = 0x6,
        ROLE_SYSTEM_CARET = 0x7,
        ROLE_SYSTEM_ALERT = 0x8,

        ROLE_SYSTEM_WINDOW = 0x9,
        ROLE_SYSTEM_CLIENT = 0xa,
        ROLE_SYSTEM_MENUPOPUP = 0xb,
        ROLE_SYSTEM_MENUITEM = 0xc,
        ROLE_SYSTEM_TOOLTIP = 0xd,
        ROLE_SYSTEM_APPLICATION = 0xe,
        ROLE_SYSTEM_DOCUMENT = 0xf,
        ROLE_SYSTEM_PANE = 0x10,
        ROLE_SYSTEM_CHART = 0x11,
        ROLE_SYSTEM_DIALOG = 0x12,
        ROLE_SYSTEM_BORDER = 0x13,
        ROLE_SYSTEM_GROUPING = 0x14,
        ROLE_SYSTEM_SEPARATOR = 0x15,
        ROLE_SYSTEM_TOOLBAR = 0x16,
        ROLE_SYSTEM_STATUSBAR = 0x17,
        ROLE_SYSTEM_TABLE = 0x18,
        ROLE_SYSTEM_COLUMNHEADER = 0x19,
        ROLE_SYSTEM_ROWHEADER = 0x1a,
        ROLE_SYSTEM_COLUMN = 0x1b,
        ROLE_SYSTEM_ROW = 0x1c,
        ROLE_SYSTEM_CELL = 0x1d,
        ROLE_SYSTEM_LINK = 0x1e,
        ROLE_SYSTEM_HELPBALLOON = 0x1f,
        ROLE_SYSTEM_CHARACTER = 0x20,
        ROLE_SYSTEM_LIST = 0x21,
        ROLE_SYSTEM_LISTITEM = 0x22,
        ROLE_SYSTEM_OUTLINE = 0x23,
        ROLE_SYSTEM_OUTLINEITEM = 0x24,
        ROLE_SYSTEM_PAGETAB = 0x25,
        ROLE_SYSTEM_PROPERTYPAGE = 0x26,
        ROLE_SYSTEM_INDICATOR = 0x27,
        ROLE_SYSTEM_GRAPHIC = 0x28,
        ROLE_SYSTEM_STATICTEXT = 0x29,
        ROLE_SYSTEM_TEXT = 0x2a,
        ROLE_SYSTEM_PUSHBUTTON = 0x2b,
        ROLE_SYSTEM_CHECKBUTTON = 0x2c,
        ROLE_SYSTEM_RADIOBUTTON = 0x2d,
        ROLE_SYSTEM_COMBOBOX = 0x2e,
        ROLE_SYSTEM_DROPLIST = 0x2f,
        ROLE_SYSTEM_PROGRESSBAR = 0x30,
        ROLE_SYSTEM_DIAL = 0x31,
        ROLE_SYSTEM_HOTKEYFIELD = 0x32,
        ROLE_SYSTEM_SLIDER = 0x33,
        ROLE_SYSTEM_SPINBUTTON = 0x34,
        ROLE_SYSTEM_DIAGRAM = 0x35,
        ROLE_SYSTEM_ANIMATION = 0x36,
        ROLE_SYSTEM_EQUATION = 0x37,
        ROLE_SYSTEM_BUTTONDROPDOWN = 0x38,
        ROLE_SYSTEM_BUTTONMENU = 0x39,
        ROLE_SYSTEM_BUTTONDROPDOWNGRID = 0x3a,
        ROLE_SYSTEM_WHITESPACE = 0x3b,
        ROLE_SYSTEM_PAGETABLIST = 0x3c,
        ROLE_SYSTEM_CLOCK = 0x3d,
        ROLE_SYSTEM_SPLITBUTTON = 0x3e,
        ROLE_SYSTEM_IPADDRESS = 0x3f,
        ROLE_SYSTEM_OUTLINEBUTTON = 0x40,
    }

    public static class CommonMethod
    {
        /// <summary>
        /// mouse_event and keybd_event inject input into whichever window has focus, not into a
        /// chosen window.
        /// </summary>
        [DllImport("user32.dll")] public static extern bool SetCursorPos(int x, int y);
        [DllImport("user32.dll")] public static extern bool GetCursorPos(out Point point);
        [DllImport("user32.dll")] public static extern void mouse_event(uint flags, int dx, int dy, int data, IntPtr extraInfo);
        [DllImport("user32.dll")] public static extern void keybd_event(byte vk, byte scan, uint flags, IntPtr extraInfo);
        [DllImport("user32.dll")] public static extern short VkKeyScan(char ch);
        [DllImport("user32.dll")] public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")] public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Virtual-key codes for Alt, Ctrl, Shift and the left Windows key, matched by name in
        /// Hold.
        /// </summary>
        private static readonly (string name, byte key)[] Modifiers = { ("alt", 0x12), ("ctrl", 0x11), ("shift", 0x10), ("win", 0x5B) };

        /// <summary>
        /// Sleeps before and after the action. On any exception it logs the display name and
        /// message, then returns default(T) if continue-on-error is set and otherwise rethrows. The
        /// after-delay is skipped on that path.
        /// </summary>
        public static T Run<T>(string option, Func<OptionalArgs, T> action)
        {
            var args = new OptionalArgs(option);
            try
            {
                Thread.Sleep(args.iDelayBefore);
                T result = action(args);
                Thread.Sleep(args.iDelayAfter);
                return result;
            }
            catch (Exception e)
            {
                Log.Error(args.sDisplayName + " " + e.Message);
                if (args.bContinueOnError) return default(T);
                throw;
            }
        }

        public static void Wait(Func<bool> done, int timeout)
        {
            // Checks done before each 50 ms sleep, so a condition that is already true returns at
            // once. It throws TimeoutException after more than timeout milliseconds.
            for (int start = Environment.TickCount; !done(); Thread.Sleep(50))
                if (Environment.TickCount - start > timeout) throw new TimeoutException();
        }

        public static void Hold(string keyModifiers, Action action)
        {
            // The match is a case-insensitive substring test, so "Ctrl+Shift" yields 0x11 then
            // 0x10. Keys follow the array's order, and null gives an empty list.
            var keys = Modifiers.Where(m => keyModifiers != null && keyModifiers.ToLower().Contains(m.name)).Select(m => m.key).ToList();
            // Flag 0 presses each key. The finally block sends flag 2 (key up), so modifiers are
            // released even if the action throws.
            keys.ForEach(k => keybd_event(k, 0, 0, IntPtr.Zero));
            try { action(); }
            finally { keys.ForEach(k => keybd_event(k, 0, 2, IntPtr.Zero)); }
        }

        // send(button: 0 left, 1 right, 2 middle; down); "press" and "click" do both.
        public static void Click(string button, string action, Action<int, bool> send = null)
        {
            // Any other button, null included, maps to the left button.
            int index = button == "right" ? 1 : button == "middle" ? 2 : 0;
            // The left-button flags 2 (down) and 4 (up) are shifted two bits per button: right
            // gives 8 and 16, and middle gives 32 and 64.
            send = send ?? ((i, down) => mouse_event((down ? 2u : 4u) << 2 * i, 0, 0, 0, IntPtr.Zero));
            // "dbclick" sends the down/up pair twice, "up" skips the press and "down" skips the
            // release.
            for (int n = 0; n < (action == "dbclick" ? 2 : 1); n++)
            {
                if (action != "up") send(index, true);
                if (action != "down") send(index, false);
            }
        }

        /// <summary>
        /// The keyboard sender ignores the button index, so "down", "up" and "dbclick" work for
        /// keys too. The key code is truncated to a byte.
        /// </summary>
        public static void Key(int keyCode, string action) => Click(null, action, (i, down) => keybd_event((byte)keyCode, 0, down ? 0u : 2u, IntPtr.Zero));

        public static void Type(string text, int delay)
        {
            // VkKeyScan puts the virtual key in the low byte and the shift state in the high byte.
            // For 0x0141, bit 0x100 is set, so Shift is held while Key sends 0x41. Only the Shift
            // bit is checked.
            foreach (short key in text.Select(VkKeyScan))
            {
                Hold((key & 0x100) != 0 ? "shift" : null, () => Key(key, "press"));
                Thread.Sleep(delay);
            }
        }

        public static void Capture(Rect area, string file, Rect frame = default(Rect))
        {
            using (var bitmap = new Bitmap((int)area.Width, (int)area.Height))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen((int)area.Left, (int)area.Top, 0, 0, bitmap.Size);
                // A default frame has zero width, so no outline is drawn. Otherwise the frame is
                // moved into bitmap coordinates: a frame at Left 150 inside an area at Left 100 is
                // drawn at x 50.
                if (frame.Width > 0) graphics.DrawRectangle(new Pen(Color.Red, 3), (int)(frame.Left - area.Left), (int)(frame.Top - area.Top), (int)frame.Width, (int)frame.Height);
                // The extension is compared case-insensitively. Anything other than jpg, jpeg, bmp
                // or gif, including no extension, is saved as PNG.
                string ext = Path.GetExtension(file).ToLower();
                bitmap.Save(file, ext == ".jpg" || ext == ".jpeg" ? ImageFormat.Jpeg : ext == ".bmp" ? ImageFormat.Bmp : ext == ".gif" ? ImageFormat.Gif : ImageFormat.Png);
            }
        }
    }
}
