namespace SapHana.Metadata
{
	/// <summary>
	/// Common base of the plain record classes. Clone gives a shallow copy unless a record
	/// overrides it.
	/// </summary>
	internal abstract class BaseErrorInfo
	{
		public virtual object Clone()
		{
			return MemberwiseClone();
		}
	}
}
