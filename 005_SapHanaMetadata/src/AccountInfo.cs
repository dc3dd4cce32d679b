/*
 * Holds a set of account values: five numbers and twelve text buffers, of which only the home
 * namespace, home path and root namespace can be read through getters. The constructor runs Reset,
 * which zeroes every number and calls B on every buffer, so a new instance and a reset one start
 * out the same way.
 */
using System;
namespace SapHana.Metadata {
	internal sealed class AccountInfo : ICloneable {
		private long reservedNumber1;
		private long reservedNumber2;
		private long reservedNumber3;
		private int reservedCount;
		private long reservedNumber4;
		private TextBuffer reservedText1 = new TextBuffer();
		private TextBuffer reservedText2 = new TextBuffer();
		private TextBuffer reservedText3 = new TextBuffer();
		private TextBuffer reservedText4 = new TextBuffer();
		private TextBuffer homeNamespace = new TextBuffer();
		private TextBuffer homePath = new TextBuffer();
		private TextBuffer reservedText5 = new TextBuffer();
		private TextBuffer reservedText6 = new TextBuffer();
		private TextBuffer rootNamespace = new TextBuffer();
		private TextBuffer reservedText7 = new TextBuffer();
		private TextBuffer reservedText8 = new TextBuffer();
		private TextBuffer reservedText9 = new TextBuffer();
		public AccountInfo() {
			this.Reset();
		}

		public void Reset() {
			this.reservedNumber1 = 0L;
			this.reservedNumber2 = 0L;
			this.reservedNumber3 = 0L;
			this.reservedCount = 0;
			this.reservedNumber4 = 0L;
			this.reservedText1.B();
			this.reservedText2.B();
			this.reservedText3.B();
			this.reservedText4.B();
			this.homeNamespace.B();
			this.homePath.B();
			this.reservedText5.B();
			this.reservedText6.B();
			this.rootNamespace.B();
			this.reservedText7.B();
			this.reservedText8.B();
			this.reservedText9.B();
		}

		public string GetAccountHomeNamespace() {
			return this.homeNamespace.i();
		}
		public string GetAccountHomePath() {
			return this.homePath.i();
		}
		public string GetAccountRootNamespace() {
			return this.rootNamespace.i();
		}
		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone and the original share the same
		/// TextBuffer instances rather than holding copies of them.
		/// </summary>
		public object Clone() {
			return this.MemberwiseClone();
		}
	}
}
