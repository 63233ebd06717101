/*
 * Displays the given report text in a read-only, scrollable window, 520 by 300 and centred on
 * screen, with a button that closes it.
 */
using System.Windows.Forms;

namespace ChildGuardianAfterInstallStarter
{
    /// <summary>
    /// Shows the report of the install or uninstall.
    /// </summary>
    public class Form1 : Form
    {
        public Form1(string msg)
        {
            Text = "Child Guardian";
            ClientSize = new System.Drawing.Size(520, 300);
            StartPosition = FormStartPosition.CenterScreen;

            Button closeButton = new Button() { Text = "Zamknij", Dock = DockStyle.Bottom };
            closeButton.Click += (sender, e) => Close();
            TextBox reportTextBox = new TextBox() { Text = msg, Multiline = true, ReadOnly = true, TabStop = false, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            // Docking runs in reverse order of addition, so the Bottom button, added last, takes
            // the bottom edge first and the Fill text box gets the rest.
            Controls.Add(reportTextBox);
            Controls.Add(closeButton);
        }
    }
}
