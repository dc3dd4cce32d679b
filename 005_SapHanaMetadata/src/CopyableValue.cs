/*
 * Remembers the constructor value so ResetState restores it, and CreateInstance returns a new copy
 * built from that initial value and then given the current value.
 */
using System;
using EvdeFen.Sql;

namespace SapHana.Metadata {
	internal class CopyableValue : ArgumentNode {
		private Object initialValue;
		public CopyableValue(Object value) : base(value) {
			this.initialValue = value;
		}
		public override ArgumentNode CreateInstance() {
			CopyableValue r = new CopyableValue(initialValue);
			r.AddValue(GetValue());
			return r;
		}

		protected override void ResetState() {
			AddValue(initialValue);
		}
	}
}
