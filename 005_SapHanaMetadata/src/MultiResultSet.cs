/*
 * Chains a list of result sets into one cursor. Next and Previous move within the current set and,
 * when it runs out, step currentIndex to neighbouring sets until one yields a row. rowIndex tracks
 * moves across the whole chain and gates GetValue, while value, metadata, column-count and
 * rows-affected calls go to the set at currentIndex. Most calls wrap exceptions from the contained
 * sets in EvaluationException.
 */
using System;
using System.Collections;

namespace SapHana.Metadata
{
	internal class MultiResultSet : EvdeFen.Sql.IResultSet
	{
		private ItemList<EvdeFen.Sql.IResultSet> resultSets = new ItemList<EvdeFen.Sql.IResultSet>();

		private int rowIndex = -1;

		private int currentIndex = 0;

		private EvdeFen.Sql.IResultSet MoveToNextResultSet()
		{
			// Returns the set after the current one and moves currentIndex onto it, so from index
			// 0 it returns element 1 and leaves currentIndex at 1. Past the last set it returns
			// null.
			if (currentIndex + 1 < resultSets.i())
			{
				return resultSets.W(currentIndex++ + 1);
			}
			return null;
		}

		private EvdeFen.Sql.IResultSet MoveToPreviousResultSet()
		{
			// Mirror of MoveToNextResultSet: it steps back one set and stops at index 0.
			if (currentIndex - 1 >= 0)
			{
				return resultSets.W(currentIndex-- - 1);
			}
			return null;
		}

		public bool Previous()
		{
			try
			{
				bool flag = resultSets.W(currentIndex).Previous();
				if (!flag)
				{
					EvdeFen.Sql.IResultSet resultSet;
					// Keeps stepping back past sets whose Previous fails, until one succeeds or no
					// earlier set remains.
					while ((resultSet = MoveToPreviousResultSet()) != null && !(flag = resultSet.Previous()))
					{
					}
				}
				if (flag)
				{
					rowIndex--;
				}
				return flag;
			}
			catch (Exception ex)
			{
				throw new EvaluationException("MultipleResultSet", XmlParseException.e(ex));
			}
		}

		public bool Next()
		{
			try
			{
				bool flag = resultSets.i() > 0 && resultSets.W(currentIndex).Next();
				if (!flag)
				{
					EvdeFen.Sql.IResultSet resultSet;
					// Sets that have no rows left are skipped, because each newly reached set is
					// asked for Next until one returns true.
					while ((resultSet = MoveToNextResultSet()) != null && !(flag = resultSet.Next()))
					{
					}
				}
				if (flag)
				{
					rowIndex++;
				}
				return flag;
			}
			catch (Exception ex)
			{
				throw new EvaluationException("MultipleResultSet", XmlParseException.e(ex));
			}
		}

		public bool Absolute(int location)
		{
			try
			{
				// Positions only within the current set, yet rowIndex takes the given location as
				// it is.
				bool flag = resultSets.W(currentIndex).Absolute(location);
				if (flag)
				{
					rowIndex = location;
				}
				return flag;
			}
			catch (Exception ex)
			{
				throw new EvaluationException("WrapperResultSet", XmlParseException.e(ex));
			}
		}

		public void Close()
		{
			try
			{
				IEnumerator enumerator = resultSets.GetEnumerator();
				try
				{
					// A Close that throws ends the loop, so later sets are not closed; the error
					// is rethrown wrapped.
					while (enumerator.MoveNext())
					{
						EvdeFen.Sql.IResultSet resultSet = (EvdeFen.Sql.IResultSet)enumerator.Current;
						resultSet.Close();
					}
				}
				finally
				{
					if (enumerator is IDisposable disposable)
					{
						disposable.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				throw new EvaluationException("WrapperResultSet", XmlParseException.e(ex));
			}
		}

		public EvdeFen.Sql.ColumnInfo[] GetMetadata()
		{
			try
			{
				return (resultSets.i() <= 0) ? new EvdeFen.Sql.MetaInfo[0] : resultSets.W(currentIndex).GetMetadata();
			}
			catch (Exception ex)
			{
				throw new EvaluationException("WrapperResultSet", XmlParseException.e(ex));
			}
		}

		public object GetValue(int index)
		{
			if (rowIndex == -1)
			{
				throw new EvaluationException("WrapperResultSet", MessageFormatter.i("You must iterate through the result set and check for the next row before reading from it."));
			}
			try
			{
				return resultSets.W(currentIndex).GetValue(index);
			}
			catch (Exception ex)
			{
				throw new EvaluationException("WrapperResultSet", XmlParseException.e(ex));
			}
		}

		public object GetValue(int index, int dataType)
		{
			if (rowIndex == -1)
			{
				throw new EvaluationException("WrapperResultSet", MessageFormatter.i("You must iterate through the result set and check for the next row before reading from it."));
			}
			try
			{
				return resultSets.W(currentIndex).GetValue(index, dataType);
			}
			catch (Exception ex)
			{
				throw new EvaluationException("WrapperResultSet", XmlParseException.e(ex));
			}
		}

		public int GetColumnCount()
		{
			return resultSets.W(currentIndex).GetColumnCount();
		}

		public int GetRowsAffected()
		{
			return resultSets.W(currentIndex).GetRowsAffected();
		}

		/// <summary>
		/// Page watchers are ignored.
		/// </summary>
		public void AddNextPageWatcher(EvdeFen.Sql.INextPageWatcher nextPageWatcher)
		{
		}
	}
}
