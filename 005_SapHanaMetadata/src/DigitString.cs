using System;
using System.Globalization;
using System.Numerics;

namespace SapHana.Metadata
{
	/// <summary>
	/// The unscaled digits of a DecimalValue as an arbitrary-size integer. ToString gives the
	/// digits without leading zeros, as DecimalValue expects.
	/// </summary>
	internal sealed class DigitString
	{
		private readonly BigInteger value;

		public DigitString(string digits)
		{
			if (digits == null) throw new ArgumentNullException(nameof(digits));
			this.value = BigInteger.Parse(digits.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
		}

		public override string ToString()
		{
			return BigInteger.Abs(this.value).ToString(CultureInfo.InvariantCulture);
		}
	}
}
