namespace SapHana.Metadata
{
	/// <summary>
	/// Events of the zip component, with the password request: xb asks for the password of the
	/// entry at index and takes it from passwordHolder[0].
	/// </summary>
	internal interface IPasswordProvider : IProgressSink
	{
		void xb(int index, string[] passwordHolder);
	}
}
