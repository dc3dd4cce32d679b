using EvdeFen.Sql;

namespace SapHana.Metadata
{
	/// <summary>
	/// A leaf operand of an evaluated condition: a column of a FROM table (Sw name, Sp table), read
	/// from its ordinal in each row, or a literal value (ag) that may carry the SQL node it came
	/// from (Sx). As an IValue it is the literal's value.
	/// </summary>
	internal class ConditionOperand : ScalarValue, ISqlNode
	{
		private readonly string name;
		private readonly string alias;
		private readonly SqlTable table;
		private readonly int ordinal;
		private readonly SqlExpression sql;
		private readonly bool literal;
		private IExpression parent;

		/// <summary>A column, read at ordinal from the rows.</summary>
		public ConditionOperand(SqlTable table, string name, string alias, int ordinal, IExpression parent) : base(null)
		{
			this.table = table;
			this.name = name;
			this.alias = alias;
			this.ordinal = ordinal;
			this.parent = parent;
		}

		/// <summary>A literal value, built from the SQL node sql when there is one.</summary>
		public ConditionOperand(object value, SqlExpression sql, IExpression parent) : base(value)
		{
			this.sql = sql;
			this.literal = true;
			this.ordinal = -1;
			this.parent = parent;
		}

		/// <summary>The column name.</summary>
		public string Sw() { return this.name; }

		/// <summary>The table the column belongs to.</summary>
		public SqlTable Sp() { return this.table; }

		/// <summary>True for a literal operand.</summary>
		public bool ag() { return this.literal; }

		/// <summary>The SQL node a literal was built from, or null.</summary>
		public SqlExpression Sx() { return this.sql; }

		/// <summary>A copy whose value can be changed without touching this operand.</summary>
		public ConditionOperand So() { return (ConditionOperand)this.MemberwiseClone(); }

		/// <summary>The literal's value as a whole number.</summary>
		public int Sk() { return System.Convert.ToInt32(this.GetValue(), System.Globalization.CultureInfo.InvariantCulture); }

		public void Sb(int value) { this.SetValue(value); }

		/// <summary>Sets the node the operand belongs to.</summary>
		public void Sa(IExpression parent) { this.parent = parent; }

		/// <summary>A cast value written back replaces the literal's value.</summary>
		public override void WriteBack(object value) { this.SetValue(value); }

		public ItemList3<ISqlNode> GetChildren() { return null; }
		public IExpression GetInner() { return this.parent; }
		public string GetName() { return this.name; }
		public string GetAlias() { return this.alias ?? this.name; }
		public string GetTableAlias() { return this.table == null ? null : this.table.GetAlias(); }
		public void Attach(IExecutionContext context) { }
		public IValue EvaluateOrCached(IArgumentList tuple) { return this.EvaluateWithArgs(tuple); }

		/// <summary>A literal is its own value; a column's value is the row's value at its ordinal.</summary>
		public IValue EvaluateWithArgs(IArgumentList tuple)
		{
			if (this.literal)
			{
				return this;
			}
			return tuple != null && this.ordinal >= 0 && this.ordinal < tuple.Count ? tuple.Mr(this.ordinal) : ConstantValue.Null;
		}

		public IValue GetCachedValue() { return this.literal ? this : null; }

		public bool IsEquivalentTo(IExpression other, IExecutionContext context)
		{
			ConditionOperand o = other as ConditionOperand;
			if (o == null || o.literal != this.literal)
			{
				return false;
			}
			return this.literal ? this.CompareValue(o, context) == 0
				: StringUtil.SD(this.name, o.name) && StringUtil.SD(this.GetTableAlias(), o.GetTableAlias());
		}

		/// <summary>An operand has no children to replace.</summary>
		public void UnifyWith(ISqlNode oldChild, ISqlNode newChild) { }

		public bool InnerIsNullable() { return this.parent != null && this.parent.InnerIsNullable(); }
		public bool InnerIsDeterministic() { return this.parent != null && this.parent.InnerIsDeterministic(); }
		public bool InnerIsAggregate() { return this.parent != null && this.parent.InnerIsAggregate(); }
		public bool InnerIsWindowed() { return this.parent != null && this.parent.InnerIsWindowed(); }
		public bool InnerIsOrdered() { return this.parent != null && this.parent.InnerIsOrdered(); }
		public bool InnerIsDistinct() { return this.parent != null && this.parent.InnerIsDistinct(); }
		public bool InnerIsConstant() { return this.parent != null && this.parent.InnerIsConstant(); }
		public bool InnerIsStar() { return "*" == this.name; }
		public bool IsConstant() { return this.literal; }
		public bool IsLiteral() { return this.literal; }
		public string GetDisplayName() { return this.literal ? this.GetValue() as string : this.GetAlias(); }

		public ColumnInfo GetColumnInfo(int ordinal, int jdbcType)
		{
			string tableName = this.table == null ? "" : this.table.GetName();
			return new MetaInfo(ordinal, "", "", tableName, this.GetTableAlias(), this.name, this.GetAlias(), jdbcType, 0, 0, 0, 0, false, false, false, true, true, false, false, null, null, null);
		}
	}
}
