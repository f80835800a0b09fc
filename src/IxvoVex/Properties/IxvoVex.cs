using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IxvoVex;

internal class NativeMessaging
{
	[DllImport("user32")]
	public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

	[DllImport("user32")]
	public static extern int RegisterWindowMessage(string message);

	public static readonly int ShowMessageId = NativeMessaging.RegisterWindowMessage("WM_SHOWME");

	public const int BroadcastHandle = 65535;
}

internal static class Program
{
	[STAThread]
	private static void Main()
	{
		bool flag = Program.singleInstanceMutex.WaitOne(TimeSpan.Zero, true);
		if (flag)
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

namespace IxvoVex.Properties
{
    [GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.7.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default
        {
            get {
				return defaultInstance;
			}
        }

        private static Settings defaultInstance = (global::IxvoVex.Properties.Settings.Synchronized(new global::IxvoVex.Properties.Settings()) as Settings);
    }
}
namespace IxvoVex.Properties
{
	[GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
	[DebuggerNonUserCode()]
	internal class Resources
	{
		internal Resources()
		{
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				bool flag = Resources.resourceMan == null;
				if (flag)
				{
					Resources.resourceMan = new ResourceManager("IxvoVex.Properties.Resources", typeof(Resources).Assembly);
				}
				return Resources.resourceMan;
			}
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return Resources.resourceCulture;
			}
			set
			{
				Resources.resourceCulture = value;
			}
		}

		internal static Icon AppIcon
		{
			get
			{
				return (Icon)Resources.ResourceManager.GetObject("icon1", Resources.resourceCulture);
			}
		}


		private static ResourceManager resourceMan;


		private static CultureInfo resourceCulture;
	}
}

internal class SessionLog
{
	public SessionLog(int threadId)
	{
		this.managedThreadId = threadId;
		bool flag = !this.headerWritten;
		if (flag)
		{
			this.WriteHeader();
		}
	}

	public void CloseBuffer()
	{
		this.buffer.Close();
	}

	public void Disable()
	{
		this.enabled = false;
	}

	public void Enable()
	{
		bool flag = !this.enabled;
		if (flag)
		{
			this.enabled = true;
			bool flag2 = !this.headerWritten;
			if (flag2)
			{
				this.WriteHeader();
			}
		}
	}

	public void LogVerbose(string message)
	{
		this.WriteEntry("Verbose", message);
	}

	public void LogInfo(string message)
	{
		this.WriteEntry("Info", message);
	}

	public void LogWarning(string message)
	{
		this.hasWarning = true;
		this.WriteEntry("Warning", message);
	}

	public void WriteData(byte[] data)
	{
		this.WriteSeparator(76);
		this.WriteBytes(data);
		this.WriteBytes(new byte[]
		{
			13,
			10
		});
		this.WriteSeparator(76);
	}

	public void LogException(Exception exception)
	{
		this.hasError = true;
		this.WriteEntry("Error", exception.Message);
		this.WriteEntry("Info", exception.ToString());
	}

	public bool HasError
	{
		get
		{
			return this.hasError;
		}
		private set
		{
			this.hasError = value;
		}
	}

	public bool HasWarning
	{
		get
		{
			return this.hasWarning;
		}
		private set
		{
			this.hasWarning = value;
		}
	}

	public byte[] Contents
	{
		get
		{
			return this.buffer.ToArray();
		}
	}

	public int ManagedThreadId
	{
		get
		{
			return this.managedThreadId;
		}
	}

	private void WriteHeader()
	{
		string content = default(string);
		DateTime now = DateTime.Now;
		this.WriteText(string.Format("\r\n#Version: MelriLia Send Connector Router 1.1.0.6, ManagedThreadId={0}\r\n", this.managedThreadId));
		content = string.Format("#Date: {0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}.{6:000}\r\n\r\n", new object[]
		{
			now.Year,
			now.Month,
			now.Day,
			now.Hour,
			now.Minute,
			now.Second,
			now.Millisecond
		});
		this.WriteText(content);
		this.WriteSeparator(76);
		this.headerWritten = true;
	}

	private void WriteSeparator(int length = 76)
	{
		string @string = new string('=', length);
		this.WriteText(@string);
		this.WriteText("\r\n");
	}

	private void WriteEntry(string level, string message)
	{
		bool flag = !this.enabled;
		if (!flag)
		{
			DateTime now = DateTime.Now;
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(string.Format("{0:00}:{1:00}:{2:00}.{3:000}", new object[]
			{
				now.Hour,
				now.Minute,
				now.Second,
				now.Millisecond
			}));
			stringBuilder.Append(" [");
			stringBuilder.Append(level);
			bool flag2 = string.Compare(level, "Info", true) == 0;
			if (flag2)
			{
				stringBuilder.Append("]\r\n");
			}
			else
			{
				stringBuilder.Append("] ");
			}
			bool flag3 = message == null;
			if (flag3)
			{
				message = string.Empty;
			}
			bool flag4 = string.Compare(level, "Info", true) == 0;
			if (flag4)
			{
				stringBuilder.Append(message);
				stringBuilder.Append("[/Info]\r\n");
			}
			else
			{
				stringBuilder.Append(message.Trim());
				stringBuilder.Append("\r\n");
			}
			this.WriteBytes(Encoding.UTF8.GetBytes(stringBuilder.ToString()));
		}
	}

	private void WriteText(string text)
	{
		this.WriteBytes(Encoding.UTF8.GetBytes(text));
	}

	private void WriteBytes(byte[] data)
	{
		this.buffer.Write(data, 0, data.Length);
	}

	private int managedThreadId;

	private MemoryStream buffer = new MemoryStream();

	private bool enabled = true;

	private bool headerWritten;

	private bool hasError;

	private bool hasWarning;
}

internal partial class LogManager
{
	private static Dictionary<int, SessionLog> sessions;

	private static object syncRoot;

	private static SessionLog anchorSession;

	private static string assemblyLocation;

	static LogManager()
	{
		LogManager.sessions = new Dictionary<int, SessionLog>();
		LogManager.syncRoot = new object();
		LogManager.anchorSession = new SessionLog(0);
		LogManager.assemblyLocation = Assembly.GetAssembly(LogManager.anchorSession.GetType()).Location;
	}

	public static SessionLog Current
	{
		get
		{
			object obj = LogManager.syncRoot;
			SessionLog result;
			lock (obj)
			{
				SessionLog session = null;
				int managedThreadId = Thread.CurrentThread.ManagedThreadId;
				bool flag = LogManager.sessions.ContainsKey(managedThreadId);
				if (flag)
				{
					session = LogManager.sessions[managedThreadId];
				}
				else
				{
					session = new SessionLog(managedThreadId);
					LogManager.sessions[managedThreadId] = session;
				}
				result = session;
			}
			return result;
		}
	}

	public static void Commit(SessionLog session)
	{
		object obj = LogManager.syncRoot;
		lock (obj)
		{
			LogManager.CommitLocked(session);
		}
	}

	private static void CommitLocked(SessionLog session)
	{
		LogManager.AppendToLogFile(session.Contents);
		LogManager.ReleaseLocked(session);
	}

	public static void CommitCurrent()
	{
		object obj = LogManager.syncRoot;
		lock (obj)
		{
			int managedThreadId = Thread.CurrentThread.ManagedThreadId;
			bool flag = LogManager.sessions.ContainsKey(managedThreadId);
			if (flag)
			{
				LogManager.CommitLocked(LogManager.sessions[managedThreadId]);
			}
		}
	}

	public static void ReleaseCurrent()
	{
		object obj = LogManager.syncRoot;
		lock (obj)
		{
			int managedThreadId = Thread.CurrentThread.ManagedThreadId;
			bool flag = LogManager.sessions.ContainsKey(managedThreadId);
			if (flag)
			{
				LogManager.ReleaseLocked(LogManager.sessions[managedThreadId]);
			}
		}
	}

	public static void Release(SessionLog session)
	{
		object obj = LogManager.syncRoot;
		lock (obj)
		{
			LogManager.ReleaseLocked(session);
		}
	}

	private static void ReleaseLocked(SessionLog session)
	{
		LogManager.sessions.Remove(session.ManagedThreadId);
		session.CloseBuffer();
	}

	public static void WriteExceptionFile(string content)
	{
		object obj = LogManager.syncRoot;
		lock (obj)
		{
			try
			{
				string text = LogManager.GetLogDirectory();
				DateTime now = DateTime.Now;
				StringBuilder stringBuilder = new StringBuilder();
				string s = null;
				s = string.Format("\r\n#Exception Log for ManagedThreadId={0} Released\r\n", Thread.CurrentThread.ManagedThreadId);
				stringBuilder.Append(s);
				s = string.Format("#Date: {0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}.{6:000}\r\n\r\n", new object[]
				{
					now.Year,
					now.Month,
					now.Day,
					now.Hour,
					now.Minute,
					now.Second,
					now.Millisecond
				});
				stringBuilder.Append(s);
				byte[] bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());
				text += "\\";
				text += string.Format("{0:0000}{1:00}{2:00}", now.Year, now.Month, now.Day);
				text += ".exp.txt";
				byte[] bytes2 = Encoding.UTF8.GetBytes(content);
				using (FileStream fileStream = new FileStream(text, FileMode.OpenOrCreate, FileAccess.Write))
				{
					fileStream.Seek(0L, SeekOrigin.End);
					fileStream.Write(bytes, 0, bytes.Length);
					fileStream.Write(bytes2, 0, bytes2.Length);
					fileStream.Close();
				}
			}
			catch
			{
			}
		}
	}

	private static void AppendToLogFile(byte[] data)
	{
		try
		{
			string text = LogManager.GetLogDirectory();
			DateTime now = DateTime.Now;
			StringBuilder stringBuilder = new StringBuilder();
			string s = null;
			s = string.Format("\r\n#Log for ManagedThreadId={0} Released\r\n", Thread.CurrentThread.ManagedThreadId);
			stringBuilder.Append(s);
			s = string.Format("#Date: {0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}.{6:000}\r\n\r\n", new object[]
			{
				now.Year,
				now.Month,
				now.Day,
				now.Hour,
				now.Minute,
				now.Second,
				now.Millisecond
			});
			stringBuilder.Append(s);
			s = new string('=', 76);
			stringBuilder.Append(s);
			stringBuilder.Append("\r\n");
			byte[] bytes = Encoding.UTF8.GetBytes(stringBuilder.ToString());
			text += "\\";
			text += string.Format("{0:0000}{1:00}{2:00}", now.Year, now.Month, now.Day);
			text += ".router.txt";
			using (FileStream fileStream = new FileStream(text, FileMode.OpenOrCreate, FileAccess.Write))
			{
				fileStream.Seek(0L, SeekOrigin.End);
				fileStream.Write(data, 0, data.Length);
				fileStream.Write(bytes, 0, bytes.Length);
				fileStream.Close();
			}
		}
		catch
		{
		}
	}

	private static string GetLogDirectory()
	{
		string path = LogManager.assemblyLocation;
		int num = path.LastIndexOf('\\');
		bool flag = num != -1;
		if (flag)
		{
			path = path.Substring(0, num);
		}
		string text = "\\2013SP1";
		bool flag2 = path.EndsWith(text, StringComparison.OrdinalIgnoreCase);
		if (flag2)
		{
			path = path.Substring(0, path.Length - text.Length);
		}
		path += "\\log";
		return path;
	}
}

internal class CharCursor
{
	private int position;
	private string text = string.Empty;
	private CharCursor() { }
	private CharCursor(string value)
	{
		this.text = value;
		this.position = 0;
	}

	public static implicit operator CharCursor(string s)
	{
		return new CharCursor(s);
	}

	public char Current
	{
		get {
				bool flag = this.position == this.text.Length;
				if (flag) return '\0';
				return this.text[this.position];
			}
	}
	public CharCursor Clone()
	{
		return new CharCursor()
		{
			text = this.text,
			position = this.position,
		};
	}
	public static CharCursor operator +(CharCursor p, int offset)
	{
		CharCursor cursor = new CharCursor()
		{
			text = p.text,
			position = p.position + offset
		};
		return cursor;
	}
	public static CharCursor operator ++(CharCursor p)
	{
		return p + 1;
	}
}
