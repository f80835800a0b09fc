/*
 * Keeps one SessionLog per managed thread in a shared dictionary, created on first access through
 * Current. A thread's buffered entries reach disk only when its session is committed. CommitLocked
 * appends the buffer to a daily .router.txt file in the log folder, then releases the session,
 * which removes it from the dictionary and closes its buffer. Release drops a session without
 * writing it. WriteExceptionFile appends on its own to a daily .exp.txt file. Every public entry
 * point takes syncRoot, and the Locked helpers expect it to be held already.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

internal partial class LogManager
{
	/// <summary>
	/// Keyed by ManagedThreadId. An entry lasts from the first Current call on that thread until it
	/// is committed or released.
	/// </summary>
	private static Dictionary<int, SessionLog> sessions;

	private static object syncRoot;

	private static SessionLog anchorSession;

	private static string assemblyLocation;

	static LogManager()
	{
		LogManager.sessions = new Dictionary<int, SessionLog>();
		LogManager.syncRoot = new object();
		// Here the anchor session is used only to find the assembly that holds SessionLog.
		LogManager.anchorSession = new SessionLog(0);
		LogManager.assemblyLocation = Assembly.GetAssembly(LogManager.anchorSession.GetType()).Location;
	}

	public static SessionLog Current
	{
		get
		{
			lock (LogManager.syncRoot)
			{
				SessionLog session = null;
				int managedThreadId = Thread.CurrentThread.ManagedThreadId;
				// After a commit or release, the next Current on the same thread starts a new
				// session with a fresh header.
				if (LogManager.sessions.ContainsKey(managedThreadId))
				{
					session = LogManager.sessions[managedThreadId];
				}
				else
				{
					session = new SessionLog(managedThreadId);
					LogManager.sessions[managedThreadId] = session;
				}
				return session;
			}
		}
	}

	public static void Commit(SessionLog session)
	{
		lock (LogManager.syncRoot)
		{
			LogManager.CommitLocked(session);
		}
	}

	private static void CommitLocked(SessionLog session)
	{
		LogManager.AppendToLogFile(session.Contents);
		// Release follows the write, so the thread's next Current gets a new session. A failed
		// write is swallowed inside AppendToLogFile, and the session is still released.
		LogManager.ReleaseLocked(session);
	}

	public static void CommitCurrent()
	{
		lock (LogManager.syncRoot)
		{
			int managedThreadId = Thread.CurrentThread.ManagedThreadId;
			if (LogManager.sessions.ContainsKey(managedThreadId))
			{
				LogManager.CommitLocked(LogManager.sessions[managedThreadId]);
			}
		}
	}

	public static void ReleaseCurrent()
	{
		lock (LogManager.syncRoot)
		{
			int managedThreadId = Thread.CurrentThread.ManagedThreadId;
			if (LogManager.sessions.ContainsKey(managedThreadId))
			{
				LogManager.ReleaseLocked(LogManager.sessions[managedThreadId]);
			}
		}
	}

	public static void Release(SessionLog session)
	{
		lock (LogManager.syncRoot)
		{
			LogManager.ReleaseLocked(session);
		}
	}

	/// <summary>
	/// Removes whatever is stored under the session's thread id. A session committed from another
	/// thread therefore still clears its own entry.
	/// </summary>
	private static void ReleaseLocked(SessionLog session)
	{
		LogManager.sessions.Remove(session.ManagedThreadId);
		session.CloseBuffer();
	}

	public static void WriteExceptionFile(string content)
	{
		lock (LogManager.syncRoot)
		{
			// Any failure, such as a missing log folder, is swallowed, so this method never throws
			// to the caller.
			try
			{
				string logFilePath = LogManager.GetLogDirectory();
				DateTime now = DateTime.Now;
				StringBuilder stringBuilder = new StringBuilder();
				string s = string.Format("\r\n#Exception Log for ManagedThreadId={0} Released\r\n", Thread.CurrentThread.ManagedThreadId);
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
				byte[] header = Encoding.UTF8.GetBytes(stringBuilder.ToString());
				logFilePath += "\\";
				// File names take the current local date in yyyyMMdd form, so each day gets its
				// own file.
				logFilePath += string.Format("{0:0000}{1:00}{2:00}", now.Year, now.Month, now.Day);
				logFilePath += ".exp.txt";
				byte[] contentBytes = Encoding.UTF8.GetBytes(content);
				using (FileStream fileStream = new FileStream(logFilePath, FileMode.OpenOrCreate, FileAccess.Write))
				{
					// OpenOrCreate with a seek to the end appends, and creates the day's file if
					// it does not exist yet.
					fileStream.Seek(0L, SeekOrigin.End);
					fileStream.Write(header, 0, header.Length);
					fileStream.Write(contentBytes, 0, contentBytes.Length);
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
			string logFilePath = LogManager.GetLogDirectory();
			DateTime now = DateTime.Now;
			StringBuilder stringBuilder = new StringBuilder();
			// The thread id in this header is that of the committing thread, which may differ from
			// the session's own id.
			string s = string.Format("\r\n#Log for ManagedThreadId={0} Released\r\n", Thread.CurrentThread.ManagedThreadId);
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
			byte[] header = Encoding.UTF8.GetBytes(stringBuilder.ToString());
			logFilePath += "\\";
			logFilePath += string.Format("{0:0000}{1:00}{2:00}", now.Year, now.Month, now.Day);
			logFilePath += ".router.txt";
			using (FileStream fileStream = new FileStream(logFilePath, FileMode.OpenOrCreate, FileAccess.Write))
			{
				fileStream.Seek(0L, SeekOrigin.End);
				// The session data is written before this header, so each appended block ends with
				// the Released line, the date and a row of '='.
				fileStream.Write(data, 0, data.Length);
				fileStream.Write(header, 0, header.Length);
				fileStream.Close();
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Built the same way as the config folder: the assembly's folder, minus a trailing \2013SP1,
	/// plus \log.
	/// </summary>
	private static string GetLogDirectory()
	{
		string path = LogManager.assemblyLocation;
		int separatorIndex = path.LastIndexOf('\\');
		if (separatorIndex != -1)
		{
			path = path.Substring(0, separatorIndex);
		}
		string suffix = "\\2013SP1";
		if (path.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
		{
			path = path.Substring(0, path.Length - suffix.Length);
		}
		path += "\\log";
		return path;
	}
}
