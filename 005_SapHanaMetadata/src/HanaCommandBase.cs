using EvdeFen.Sql;

namespace SapHana.Metadata
{
    /// <summary>
    /// Provides an abstraction of a query processor object.
    /// </summary>
    internal abstract class HanaCommandBase
    {
        /// <summary>
        /// The session.
        /// </summary>
		protected internal readonly HanaSession session; 

        /// <summary>
        /// Initializes a new instance of the <see cref="HanaCommandBase"/> class.
        /// </summary>
        protected internal HanaCommandBase(HanaSession session)
        {
            // Subclasses build every request through this session's buffer pool and router; the
            // field is readonly, so a command stays bound to one session.
            this.session = session;
        }

        /// <summary>
        /// Executes a query.
        /// </summary>
        /// <returns>
        /// The result set.
        /// </returns>
        internal abstract IResultSet ExecuteResultSet();
    }
}
