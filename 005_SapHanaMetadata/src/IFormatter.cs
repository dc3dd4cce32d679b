namespace SapHana.Metadata
{
	/// <summary>A value formatter: GetInfo describes it, Format applies it to a value with arguments.</summary>
	internal interface IFormatter
	{
		string GetInfo();
		string Format(string value, string[] args);
	}
}
