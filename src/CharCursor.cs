/// <summary>
/// Walks a string by index. A string converts implicitly to a cursor at position 0, and Current
/// reads the character there, or '\0' when the position equals the length. Clone, + and ++ each
/// return a new cursor over the same text, so the original is left unchanged.
/// </summary>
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
				if (this.position == this.text.Length) return '\0';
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
		return new CharCursor()
		{
			text = p.text,
			position = p.position + offset
		};
	}
	public static CharCursor operator ++(CharCursor p)
	{
		return p + 1;
	}
}
