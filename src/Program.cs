/*
 * Runs the manager window in one process only. A start that cannot take the named mutex at once
 * broadcasts the show message instead, and the running window handles it by coming to the front.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using IxvoVex;

internal static class Program
{
	[STAThread]
	private static void Main()
	{
		if (Program.singleInstanceMutex.WaitOne(TimeSpan.Zero, true))
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new FormManager());
			Program.singleInstanceMutex.ReleaseMutex();
		}
		else
		{
			NativeMessaging.PostMessage((IntPtr)NativeMessaging.BroadcastHandle, NativeMessaging.ShowMessageId, IntPtr.Zero, IntPtr.Zero);
		}
	}

	private static Mutex singleInstanceMutex = new Mutex(true, "{A527974C-6120-4022-95DC-C000A4A7CDE7}");
}
