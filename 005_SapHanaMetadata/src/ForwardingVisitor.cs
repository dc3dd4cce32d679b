/*
 * Holds an inner visitable that subclasses reach through GetInner, and hands Visit to the abstract
 * VisitCore only when the visitor is non-null; a null visitor does nothing, and exceptions from
 * VisitCore are rethrown unchanged.
 */
using System;
using EvdeFen.Sql;

namespace SapHana.Metadata {
	internal abstract class ForwardingVisitor<T> : IEntryVisitable<T> {
		private IEntryVisitable<T> inner;
		public ForwardingVisitor(IEntryVisitable<T> innerVisitor) {
			inner = innerVisitor;
		}
		protected abstract void VisitCore<TKey>(IEntryVisitor<TKey, T> visitor);
		public void Visit<TKey>(IEntryVisitor<TKey, T> visitor) {
			try {
                if (visitor != null)
                {
                    VisitCore<TKey>(visitor);
                }
			} catch (System.Exception) {
				throw;
			}
		}
		public IEntryVisitable<T> GetInner() {
			return inner;
		}
	}
}
