/// <summary>
/// Where an encoder's output bytes go: WriteData takes a run of bytes, hY one byte, Vk flushes,
/// Vo closes, ha says whether closing also closes what the sink writes to. A component that only
/// passes the bytes on to its progress event keeps the defaults, which do nothing more.
/// </summary>
internal interface IByteSink
{
	void WriteData(byte[] buffer, int offset, int count);

	void hY(byte value)
	{
		WriteData(new byte[] { value }, 0, 1);
	}

	void Vk()
	{
	}

	void Vo()
	{
	}

	void ha(bool closeTarget)
	{
	}
}
