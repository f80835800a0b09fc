/*
 * Builds the main form without showing it and checks its title and its licence and log-level
 * labels. It then passes the show message through WndProc and checks that the form becomes
 * visible. It is in the "Files" collection so GlobalConfigProvider is already bound to the test
 * file when the label is read.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxvoVex;
using Xunit;

[Collection("Files")]
public class FormManagerTests
{
    [Fact]
    public void ShowsVersionAndLicenceStateAndComesForwardOnTheShowMessage()
    {
        // The trial ends 25 days after the assembly's write time, as LicenseTests also checks.
        DateTime trialEnd = File.GetLastWriteTime(typeof(FormManager).Assembly.Location).AddDays(25);
        using (FormManager form = new FormManager())
        {
            Assert.Equal("PelsaRix 1.1.0.7", form.Text);
            string[] labels = form.Controls.Cast<Control>().Select(c => c.Text).ToArray();
            Assert.Contains(string.Format("Licence: none, trial until {0:yyyy-MM-dd}", trialEnd), labels);
            Assert.Contains("Log level: " + GlobalConfigProvider.Instance().GetLogLevel(), labels);

            Assert.False(form.Visible);
            object[] message = { Message.Create(IntPtr.Zero, NativeMessaging.ShowMessageId, IntPtr.Zero, IntPtr.Zero) };
            // WndProc is protected, so it is reached through reflection with a message built
            // around ShowMessageId.
            typeof(FormManager).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, message);
            Assert.True(form.Visible);
        }
    }
}
