using System;

namespace SapHana.Metadata
{
    /// <summary>An error the database server reported: y is its error code and J its SQL state.</summary>
    internal class ServerErrorException : Exception
    {
        private readonly int code;
        private readonly string sqlState;

        public ServerErrorException(int code, string sqlState, string message, Exception innerException = null) : base(message, innerException)
        {
            this.code = code;
            this.sqlState = sqlState;
        }

        public int y()
        {
            return code;
        }

        public string J()
        {
            return sqlState;
        }
    }
}
