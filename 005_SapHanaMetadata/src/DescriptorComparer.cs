/*
 * Orders ConnectionInfo entries by their Category value and then by their Name value. aaN gives an
 * entry's Name, or an empty string when the lookup throws EvaluationException. A bad property
 * index or name raises EvaluationException with "SqlException", and the static constructor fills J
 * with eighteen property names.
 */
using System;

namespace SapHana.Metadata
{
	internal class DescriptorComparer : DescriptorComparerBase<ConnectionInfo>
	{
		public override int kY(ConnectionInfo a, ConnectionInfo b)
		{
			// If either side is null the pair counts as equal (0); nulls are not sorted first or
			// last.
			if (a != null && b != null)
			{
				string[] keys = new string[]{"Category", "Name"};
				int val = 0;
				try
				{
					// Name is compared only when Category ties, e.g. equal Category values and
					// Names "A" and "B" give a negative result.
					for (int i = 0; i < keys.Length; i++)
					{
						string value1 = a.Zo(keys[i]);
						string value2 = b.Zo(keys[i]);
						val = value1.CompareTo(value2);
						if (val != 0)
						{
							break;
						}
					}
				}
				catch (EvaluationException)
				{
				}
				// If Zo throws, val keeps the last finished comparison: 0 when the Category lookup
				// itself fails, or the Category result when only the Name lookup fails.
				return val;
			}
			return 0;
		}

		protected internal override string aaN(ConnectionInfo a)
		{
			try
			{
				return a.Zo("Name");
			}
			catch (EvaluationException)
			{
			}
			return "";
		}

		protected internal override void aaZ(int a)
		{
			throw new EvaluationException("SqlException", MessageFormatter.i("Invalid porperty index [{0}].", new object[] { a }));
		}

		protected internal override void aYb(string a)
		{
			throw new EvaluationException("SqlException", MessageFormatter.i("Invalid property name '{0}'.", new object[] { a }));
		}

		static DescriptorComparer()
		{
			J = new string[]{"Name", "ShortDescription", "Type", "Values", "Default", "Category", "Required", "Value", "IsSessionProperty", "Sensitivity", "PropertyName", "Ordinal", "CatOrdinal", "Hierarchy", "alias", "display", "placeholder", "usercredential"};
		}
	}
}
