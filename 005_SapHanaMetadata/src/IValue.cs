namespace SapHana.Metadata
{
	/// <summary>
	/// A typed value of the expression engine; ValueBase holds the common implementation.
	/// </summary>
	internal interface IValue
	{
		int GetTypeCode();
		int GetDataTypeOrdinal();
		object GetValue();
		void WriteBack(object value);
		bool IsNull();
		int CompareValue(IValue other, IExecutionContext context);
	}
}
