/*
 * Builds a fixed-size window. Its title shows the version from LicenseValidator, and two labels
 * show the licence state and the configured log level. Both values are read from the shared
 * GlobalConfigProvider once, when the form is built. The window also handles the registered show
 * message by restoring itself and coming to the front.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace IxvoVex
{
	/// <summary>
	/// The manager's main window: the program's version, the licence state and the log level.
	/// </summary>
	internal class FormManager : Form
	{
		public FormManager()
		{
			LicenseValidator validator = new LicenseValidator();
			GlobalConfigProvider config = GlobalConfigProvider.Instance();
			this.Text = string.Format("PelsaRix {0}", validator.GetVersion());
			this.Icon = Properties.Resources.AppIcon;
			this.ClientSize = new Size(420, 90);

			string licenseState;
			// The stored code is checked first. Only when it fails does the trial expiry choose
			// between the two unlicensed texts. The labels are set here only and are not updated
			// later.
			if (validator.ValidateLicenseCode(config.GetLicenseCode()))
			{
				licenseState = "Licence: valid";
			}
			else if (validator.IsExpired())
			{
				licenseState = "Licence: none, the trial has run out";
			}
			else
			{
				licenseState = string.Format("Licence: none, trial until {0:yyyy-MM-dd}", validator.GetExpiryDate());
			}
			this.licenseLabel = new Label
			{
				AutoSize = true,
				Location = new Point(12, 15),
				Text = licenseState
			};
			this.logLevelLabel = new Label
			{
				AutoSize = true,
				Location = new Point(12, 45),
				Text = string.Format("Log level: {0}", config.GetLogLevel())
			};
			this.Controls.Add(this.licenseLabel);
			this.Controls.Add(this.logLevelLabel);
		}

		/// <summary>
		/// A second start broadcasts NativeMessaging.ShowMessageId: bring this window to the front.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == NativeMessaging.ShowMessageId)
			{
				this.Show();
				if (this.WindowState == FormWindowState.Minimized)
				{
					this.WindowState = FormWindowState.Normal;
				}
				this.Activate();
			}
			// The message is always passed on to the base handler, including after the window has
			// been shown.
			base.WndProc(ref m);
		}

		private Label licenseLabel;

		private Label logLevelLabel;
	}
}
