using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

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
