/*
 * P/Invoke wrappers that let a second process post a registered message to every top-level window.
 */
using System;
using System.Runtime.InteropServices;

internal class NativeMessaging
{
	[DllImport("user32")]
	public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

	[DllImport("user32")]
	public static extern int RegisterWindowMessage(string message);

	public static readonly int ShowMessageId = NativeMessaging.RegisterWindowMessage("WM_SHOWME");

	/// <summary>
	/// This is HWND_BROADCAST, which posts to all top-level windows.
	/// </summary>
	public const int BroadcastHandle = 65535;
}
