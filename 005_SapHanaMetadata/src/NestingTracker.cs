/*
 * Keeps a stack of named NodeCursor objects, each of which grows its own tree of ScopeNode items.
 * L(string) pushes a cursor and J() finishes and pops the top one. Every structural call
 * (v(string), A, J(string), H and L(key, w)) goes to all open cursors, so an outer cursor records
 * everything an inner one records, plus whatever it saw before that inner one was pushed. The
 * format and suppress flags handed to each new cursor keep their initial true values in this code.
 */
namespace SapHana.Metadata { 
		internal class NestingTracker {
		private ItemList<NodeCursor> cursors;

		/// <summary>
		/// Index of the top cursor, and -1 when the stack is empty, so v() returns the count: two
		/// pushes give top 1 and v() 2.
		/// </summary>
		private int top = -1;

		private bool formatOutput = true;

		private bool suppressEmpty = true;

		public NestingTracker() {
			cursors = new ItemList<NodeCursor>();
			top = -1;
		}

		public bool L() {
			return top < 0;
		}

		public int v() {
			return top + 1;
		}

		public void L(string c) {
			cursors.Add(new NodeCursor(c, formatOutput, suppressEmpty));
			top++;
		}

		public void J() {
			// J, t, q and G need at least one cursor.
			cursors.W(top).Finish();
			cursors.m(top);
			// Decrementing after the pop makes t, q and G address the cursor below on their next
			// call.
			top--;
		}

		public bool t() {
			return cursors.W(top).IsDone();
		}

		public string q() {
			return cursors.W(top).GetText();
		}

		public string G() {
			return cursors.W(top).ToString();
		}

		public void v(string c) {
			// The loop runs from the bottom to the top cursor, not just the top one; with no
			// cursors its body never runs.
			for (int i = 0; i <= top; i++) {
				cursors.W(i).OpenFragment(c);
			}
		}

		public void A() {
			for (int i = 0; i <= top; i++) {
				cursors.W(i).Ascend();
			}
		}

		public void J(string c) {
			for (int i = 0; i <= top; i++) {
				cursors.W(i).OpenSegment(c);
			}
		}

		public void H() {
			for (int i = 0; i <= top; i++) {
				cursors.W(i).AscendSegment();
			}
		}

		public void L(string key, string w) {
			for (int i = 0; i <= top; i++) {
				cursors.W(i).AddLeaf(key, w);
			}
		}
	}
	
	internal sealed class NodeCursor {
		public static int KindEmpty = 0;
		public static int KindFragment = 1;
		public static int KindSegment = 2;
		private ScopeNode current = null;

		private string name = "";

		private int kind = KindFragment;

		/// <summary>
		/// Starts true, so a cursor with no node reports done; opening a node clears it, and
		/// ascending from the root sets it again.
		/// </summary>
		private bool done = true;

		private bool formatOutput = true;

		private bool suppressEmpty = true;

		public NodeCursor(string c, bool format, bool suppress) {
			name = c;
			formatOutput = format;
			suppressEmpty = suppress;
		}

		public string GetText() {
			return name;
		}

		public bool IsDone() {
			return done;
		}

		public override string ToString() {
			TextBuilder v = new TextBuilder();
			current.O("", v, formatOutput);
			// With suppressEmpty, output of exactly "[]" or "{}" becomes an empty string; any
			// longer output, such as "[ ]", is returned unchanged.
			if (suppressEmpty && v.R() == 2) {
				if (v.v(0) == '[' && v.v(1) == ']') {
					return "";
				}
				if (v.v(0) == '{' && v.v(1) == '}') {
					return "";
				}
			}
			return v.ToString();
		}

		public void Finish() {
			current.q();
		}

		public void OpenFragment(string c) {
			// The first node becomes the root; each later node is attached under current and made
			// current, so tree depth follows call depth.
			if (current == null) {
				current = new ScopeNode(NodeKind.f);
				kind = KindFragment;
			} else {
				ScopeNode i = new ScopeNode(NodeKind.f);
				i.v(current);
				current.u(i);
				current = i;
			}
			current.i(c);
			done = false;
		}

		public void Ascend() {
			// At the root, Ascend does not move and only marks the cursor done, so balanced open
			// and ascend calls end with done true.
			if (current.B() != null) {
				current = current.B();
			} else {
				done = true;
			}
		}

		public void OpenSegment(string c) {
			if (current == null) {
				current = new ScopeNode(NodeKind.u);
				kind = KindEmpty;
			} else {
				// kind becomes Segment when a segment opens directly under a root fragment node,
				// and Empty when the root itself is a segment.
				if (current.B() == null && current.u() == NodeKind.f) {
					kind = KindSegment;
				}
				ScopeNode i = new ScopeNode(NodeKind.u);
				i.v(current);
				current.u(i);
				current = i;
			}
			current.i(c);
			done = false;
		}

		public void AscendSegment() {
			if (current.B() != null) {
				current = current.B();
			} else {
				done = true;
			}
		}
		
		public void AddLeaf(string c, string w) {
			// The leaf is added under current without moving the cursor, so at least one node must
			// already be open.
			ScopeNode i = new ScopeNode(NodeKind.O, c, w);
			current.u(i);
		}
	}
}
