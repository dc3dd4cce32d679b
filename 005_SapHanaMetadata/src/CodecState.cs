/*
 * Holds one codec's running counters (position, limit, pending, bytes written, consumed and
 * others) along with a list of records and a list of blocks. The constructor calls Reset, which
 * restores the starting values and empties both lists. Advance counts input down and, once pending
 * reaches zero or below, updates every registered block with state 1. Step counts output. Records
 * get a delivery id from NextId when added, and lookups scan the lists in order.
 */
namespace SapHana.Metadata {
	internal sealed class CodecState : BaseErrorInfo {
		private long nextId;
		private long position = -1;
		private long limit = -1;
		private long pending = -1;
		private long mark = -1;
		private string label = "";
		private long bytesWritten = -1;
		private long consumed = -1;
		private long windowSize = -1;
		private int mode = -1;
		private int level = -1;
		private int kind = -1;
		private ObjectList records = new ObjectList();
		private ObjectList blocks = new ObjectList();

		public CodecState() {
			Reset();
		}

		public long GetPosition() { return position; }
		public string GetLabel() { return label; }
		public long GetLimit() { return limit; }
		public int GetKind() { return kind; }
		public long GetBytesWritten() { return bytesWritten; }
		public long GetConsumed() { return consumed; }
		public long GetWindowSize() { return windowSize; }
		public long GetPending() { return pending; }
		public int GetMode() { return mode; }
		public int GetLevel() { return level; }
		public void SetPosition(long b) { position = b; }
		public void SetLabel(string b) { label = b; }
		public void SetLimit(long b) { limit = b; }
		public void SetKind(int b) { kind = b; }
		public void SetBytesWritten(long b) { bytesWritten = b; }
		public void SetWindowSize(long b) { windowSize = b; }
		public void SetPending(long b) { pending = b; }
		public void SetMark(long b) { mark = b; }
		public void SetMode(int b) { mode = b; }
		public void SetLevel(int b) { level = b; }
		/// <summary>
		/// Only the scalar fields and label are copied; nextId, records and blocks stay with this
		/// instance.
		/// </summary>
		public void CopyFrom(CodecState b) {
			position = b.position;
			limit = b.limit;
			pending = b.pending;
			mark = b.mark;
			label = b.label;
			bytesWritten = b.bytesWritten;
			consumed = b.consumed;
			windowSize = b.windowSize;
			mode = b.mode;
			level = b.level;
			kind = b.kind;
		}

		public void Reset() {
			position = 2014L;
			limit = 2014L;
			pending = -1L;
			mark = -1L;
			label = "";
			bytesWritten = 0;
			consumed = 0;
			windowSize = 262144L;
			mode = -1;
			level = -1;
			kind = -1;
			nextId = 0L;
			records.Clear();
			blocks.Clear();
		}

		public void Advance() {
			pending--;
			limit--;
			consumed++;
			// Pending starts at -1 after Reset, so the first Advance takes it to -2 and blocks
			// every block on reason 1 (window consumed) unless SetPending gave it a positive count first.
			if (pending <= 0L) {
				// Blocks are updated in list order, once per Advance call for as long as pending
				// stays at or below zero.
				for (int i = 0; i < blocks.Count; i++) {
					 GetBlock(i).UpdateBlockState(1);
				}
			}
		}

		public void Step() {
			position--;
			bytesWritten++;
		}

		/// <summary>
		/// Returns the current value and then increments it, so nextId 5 returns 5 and leaves 6; at
		/// long.MaxValue it returns that value and wraps to 0.
		/// </summary>
		public long NextId() {
			long current = nextId;
			if (nextId >= long.MaxValue) {
				nextId = 0L;
				return current;
			}
			nextId++;
			return current;
		}

		public void AddRecord(Record b) {
			// Any delivery id the record already carried is replaced here.
			b.SetDeliveryId(NextId());
			records.Add(b);
		}

		public void RemoveRecord(long b) {
			Record i;
			i = FindRecord(b);
			// An unknown id is ignored; only the first matching record is removed.
			if (i == null) {
				return;
			}
			records.Remove(i);
		}

		/// <summary>
		/// Linear scan that returns the first record whose delivery id matches, or null.
		/// </summary>
		public Record FindRecord(long b) {
			for (int i = 0; i < records.Count; i++) {
				Record obj;
				obj = (Record)(records[i]);
				if (obj.GetDeliveryId() == b) {
					return obj;
				}
			}
			return null;
		}

		public void AddBlock(Block b) {
			blocks.Add(b);
		}

		public void RemoveBlock(Block b) {
			blocks.Remove(b);
		}

		public int GetBlockCount() { return blocks.Count; }
		public Block GetBlock(int b) { return (Block)(blocks[b]); }

		public Block FindBlock(long b) {
			for (int i = 0; i < blocks.Count; i++) {
				Block obj;
				obj = (Block)(blocks[i]);
				// Block ids come from each block itself, not from NextId.
				if (obj.GetId() == b) {
					return obj;
				}
			}
			return null;
		}
	}
}
