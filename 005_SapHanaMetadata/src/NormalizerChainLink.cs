/*
 * Base for links that each Apply a change to a statement and then pass the same statement and
 * metadata to an optional Successor, so that calling Run on the first link walks the whole chain.
 * Subclasses supply Apply, and Run wraps it with error capture and the hand-off to the successor.
 */
namespace SapHana.Metadata
{
    using System;
    using System.Collections.Generic;
    using EvdeFen.Sql;
    
    abstract class NormalizerChainLink : NormalizerBase
    {
        protected internal readonly NormalizerChainLink Successor;
        protected internal readonly IList<Exception> Errors;
        public abstract void Apply(SqlStatement statement,IDataMetadata metadata);
        protected internal NormalizerChainLink(NormalizerChainLink successor, IList<Exception> errors)
        {
            this.Successor = successor;
            this.Errors = errors;
        }

        public void Run(SqlStatement statement, IDataMetadata metadata)
        {
            Exception error = null;
            try
            {
                this.Apply(statement,metadata);
            }
            catch(Exception e)
            {
                error = e;
                // Errors may be null; the exception is then dropped, and it is never rethrown
                // either way.
                if(this.Errors != null)
                {
                    this.Errors.Add(e);
                }
            }
            finally
            {
                // This runs in finally, so the successor is reached even after Apply fails, unless
                // NormalizationLog.O returns true for the caught exception; a null Successor ends
                // the chain.
                if(this.Successor != null && !NormalizationLog.O(error))
                {
                    this.Successor.Run(statement,metadata);
                }
            }
        }
    }
}
