/*
 * Runs a small Windows Forms login window on its own UI thread and drives it from Main through the
 * IUIRPA interface: it types a user name, ticks a box, picks a role, presses OK, then reads the
 * label, text box and list back. LoginForm.Start blocks until the window is shown, so the
 * selectors in Main find a live window.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using UIRPACore;

namespace Demo
{
    public class LoginForm : Form
    {
        public TextBox txtUser = new TextBox { Location = new Point(10, 10) };
        public CheckBox chkRemember = new CheckBox { Text = "Remember me", Location = new Point(10, 40), Width = 150 };
        public ComboBox cboRole = new ComboBox { Location = new Point(10, 70) };
        public ListBox lstItems = new ListBox { Bounds = new Rectangle(10, 100, 150, 80), SelectionMode = SelectionMode.MultiExtended };
        public Button btnOK = new Button { Text = "OK", Location = new Point(170, 100) };
        public Label lblStatus = new Label { Text = "Please log in", Location = new Point(10, 190), AutoSize = true };

        public LoginForm()
        {
            ClientSize = new Size(300, 220);
            cboRole.Items.AddRange(new object[] { "Admin", "User", "Guest" });
            // Fills the list with "Item 10" to "Item 200"; the tests rely on index 2 being "Item
            // 30".
            for (int i = 1; i <= 20; i++) lstItems.Items.Add("Item " + i * 10);
            btnOK.Click += (s, e) => lblStatus.Text = "Welcome " + txtUser.Text + " (" + cboRole.Text + ")";
            // Every public field becomes a child control named after that field, and that name is
            // what the selectors match as AutomationId.
            foreach (var field in GetType().GetFields())
            {
                Controls.Add((Control)field.GetValue(this));
                Controls[Controls.Count - 1].Name = field.Name;
            }
        }

        public static LoginForm Start()
        {
            var form = new LoginForm();
            var shown = new ManualResetEvent(false);
            form.Shown += (s, e) => shown.Set();
            // The message loop needs its own thread so Start can return; the wait below returns
            // only after the form's Shown event.
            new Thread(() => Application.Run(form)).Start();
            shown.WaitOne();
            return form;
        }
    }

    public static class Program
    {
        public static void Main()
        {
            var form = LoginForm.Start();
            IUIRPA rpa = new UIRPA();
            Func<string, IUIRPAElement> find = id => rpa.FindElement("[{'ClassName':'LoginForm'},{'AutomationId':'" + id + "'}]");
            find("txtUser").KeyboardInputText("alice", true);
            find("chkRemember").UiElementSetCheck();
            find("cboRole").UiElementSetSelect("Admin");
            find("btnOK").MouseAction();
            find("lblStatus").TextExists("Welcome");
            Console.WriteLine(find("lblStatus").TextGet());
            Console.WriteLine(find("txtUser").UiElementGetValue());
            Console.WriteLine(rpa.UiElementDataScrap("[{'ClassName':'LoginForm'},{'AutomationId':'lstItems'}]", "{'item':{}}"));
            rpa.FindElement("[{'ClassName':'LoginForm'}]").UiElementScreenShot("login.png");
            // Close has to run on the form's own thread, so it goes through Invoke, and closing
            // the form ends Application.Run there.
            form.Invoke(new Action(form.Close));
        }
    }
}
