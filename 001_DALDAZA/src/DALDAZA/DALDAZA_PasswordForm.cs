/*
 * Shows a modal dialog that asks for the administrator's password and checks the typed text
 * against Constans.Password. DoYouKnowThePass creates the form, shows it with ShowDialog and
 * passes the result to IsPasswordGood, which gives false for any result other than OK and, with a
 * message box, for a wrong password. The using block disposes the form after the check.
 */
using System.Windows.Forms;

namespace DALDAZA
{
    /// <summary>
    /// Asks for the administrator's password.
    /// </summary>
    public class PasswordForm : Form
    {
        private TextBox passwordTextBox;

        public PasswordForm()
        {
            Text = "Child Guardian";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(280, 100);

            Label label = new Label() { Text = "Podaj hasło administratora:", Left = 10, Top = 10, Width = 260 };
            passwordTextBox = new TextBox() { Left = 10, Top = 32, Width = 260, UseSystemPasswordChar = true };
            // Setting DialogResult on a button makes a click close the modal dialog and return
            // that value from ShowDialog, with no click handler.
            Button okButton = new Button() { Text = "OK", Left = 110, Top = 64, Width = 75, DialogResult = DialogResult.OK };
            Button cancelButton = new Button() { Text = "Anuluj", Left = 195, Top = 64, Width = 75, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { label, passwordTextBox, okButton, cancelButton });
            // Enter presses OK and Escape presses Cancel, so both keys end ShowDialog with those
            // results.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// True when OK is pressed and the password equals Constans.Password
        /// </summary>
        private bool IsPasswordGood(DialogResult result)
        {
            // Closing the window from its title bar also ends here, as a result other than OK,
            // with no message shown.
            if (result != DialogResult.OK)
            {
                return false;
            }
            if (passwordTextBox.Text != Constans.Password)
            {
                MessageBox.Show("Nieprawidłowe hasło!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the password window; true only when OK is pressed with the right password
        /// </summary>
        public static bool DoYouKnowThePass()
        {
            using (PasswordForm passwordForm = new PasswordForm())
            {
                return passwordForm.IsPasswordGood(passwordForm.ShowDialog());
            }
        }
    }
}
