/*
 * Buffers one thread's log as UTF-8 in memory: a header with the thread id and a timestamp, then
 * timestamped entries and blocks of data between separators. Contents hands out the bytes for
 * LogManager to write, and CloseBuffer closes the stream once the session is released. Disable
 * stops entries but not WriteData or separators.
 */
using System;
using System.IO;
using System.Text;

internal class SessionLog
{
	public SessionLog(int threadId)
	{
		this.managedThreadId = threadId;
		// headerWritten is always false at this point, so every new session starts with a header.
		if (!this.headerWritten)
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
		if (!this.enabled)
		{
			this.enabled = true;
			if (!this.headerWritten)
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
		// The flag is set even when entries are disabled and nothing is written.
		this.hasWarning = true;
		this.WriteEntry("Warning", message);
	}

	public void WriteData(byte[] data)
	{
		// Written whatever the enabled state: the raw bytes between two lines of '=', followed by
		// CRLF.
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
		// The short message goes on the Error line, and the full ToString text, including the
		// stack trace, goes into an Info block.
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

	/// <summary>
	/// Returns a copy of everything buffered so far.
	/// </summary>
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
		DateTime now = DateTime.Now;
		this.WriteText(string.Format("\r\n#Version: MelriLia Send Connector Router 1.1.0.6, ManagedThreadId={0}\r\n", this.managedThreadId));
		string content = string.Format("#Date: {0:0000}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}.{6:000}\r\n\r\n", new object[]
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
		string separator = new string('=', length);
		this.WriteText(separator);
		this.WriteText("\r\n");
	}

	private void WriteEntry(string level, string message)
	{
		if (this.enabled)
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
			// Levels are compared ignoring case. An Info message goes on its own lines, untrimmed,
			// and is closed by [/Info]. Other levels keep the trimmed message on the time line.
			// For example, Warning " disk full " at 09:05:03.007 becomes "09:05:03.007 [Warning]
			// disk full".
			if (string.Compare(level, "Info", true) == 0)
			{
				stringBuilder.Append("]\r\n");
			}
			else
			{
				stringBuilder.Append("] ");
			}
			if (message == null)
			{
				message = string.Empty;
			}
			if (string.Compare(level, "Info", true) == 0)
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
