/*
 * Drives the password dialog by hooking Application.Idle while the modal dialog runs, and calls
 * the after-install step by reflection. The install test checks its report and the date it writes,
 * and saves and restores the registry value through Machine.SetInstallDate.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DALDAZA;
using Xunit;

namespace ChildGuardian.Tests
{
    public class ToolTests
    {
        /// <summary>
        /// Answers the password window with the text and the button, and closes any message shown after it
        /// </summary>
        private static bool AnswerPasswordWindow(string password, bool pressOk, out bool messageShown)
        {
            // A lambda cannot capture an out parameter, so the flag is copied to messageShown only
            // after the dialog returns.
            bool shown = false;
            EventHandler answer = (sender, e) =>
            {
                // ToArray copies the list, because closing a form changes OpenForms during the
                // loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (form is PasswordForm && form.Visible && form.Tag == null)
                    {
                        // The Tag marks the dialog as answered, so later Idle events do not type
                        // and click again.
                        form.Tag = "answered";
                        form.Controls.OfType<TextBox>().Single().Text = password;
                        ((Button)(pressOk ? form.AcceptButton : form.CancelButton)).PerformClick();
                    }
                    else if (!(form is PasswordForm) && form.Visible)
                    {
                        // Any other visible form, such as a message after a wrong password, is
                        // counted and closed so DoYouKnowThePass can return.
                        shown = true;
                        form.Close();
                    }
                }
            };
            Application.Idle += answer;
            try
            {
                bool result = PasswordForm.DoYouKnowThePass();
                messageShown = shown;
                return result;
            }
            finally
            {
                // Removing the handler in finally keeps it from answering windows in later tests.
                Application.Idle -= answer;
            }
        }

        [Fact]
        public void OnlyTheRightPasswordWithOkPasses()
        {
            Constans.Password = "rodzic";
            bool messageShown;
            // Right password with OK gives true with no message; with Cancel it gives false, also
            // without a message; a wrong password with OK gives false and shows a message.
            Assert.True(AnswerPasswordWindow("rodzic", true, out messageShown));
            Assert.False(messageShown);
            Assert.False(AnswerPasswordWindow("rodzic", false, out messageShown));
            Assert.False(messageShown);
            Assert.False(AnswerPasswordWindow("zgaduje", true, out messageShown));
            Assert.True(messageShown);
        }

        [Fact]
        public void InstallRecordsTheDateThatTheLicenceReads()
        {
            // The value is removed first, so the install must write it; the old value is restored
            // in finally.
            object previous = Machine.SetInstallDate(null);
            try
            {
                MethodInfo install = typeof(ChildGuardianAfterInstallStarter.Form1).Assembly.GetType("ChildGuardianAfterInstallStarter.Program").GetMethod("StartAfterInstall");
                // Invoked with a null target because StartAfterInstall is static; its report is
                // returned as a string.
                string report = (string)install.Invoke(null, null);

                Assert.Contains("Cannot start Info", report);
                Assert.EndsWith("Register OK - created okRegister OK", report);
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\AllaTix\\ReaInsMed"))
                {
                    // The stored value decrypts to today's date in yyyy-MM-dd, and the licence
                    // reads the same date back.
                    Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), Rijndael.DecryptSimple((string)key.GetValue("ReaInsDat")));
                }
                Assert.Equal(DateTime.Today, LicenseXMLFile.GetRealInstallationDate());
            }
            finally
            {
                Machine.SetInstallDate(previous);
            }
        }
    }
}
