namespace SapHana.Metadata
{
	/// <summary>Converts a raw value to the CLR form of a data type code.</summary>
	internal interface IValueConverter
	{
		object GetValueAsObject(object value, int dataType, int scale, object defaultValue);
		DateTimeValue GetValueAsRSBDateTime(object value, DateTimeValue defaultValue);
		decimal GetValueAsDecimal(object value, decimal defaultValue);
	}
}
