using System;
using System.Data.Common;

namespace System.Data.CData.SAPHANA
{
    /// <summary>
    /// The exception the provider throws: ErrorCode is the provider's code, Number the server's
    /// error code and SqlState the server's SQL state (0 and "" when the error did not come from
    /// the server).
    /// </summary>
    public class SAPHANAException : DbException
    {
        private readonly string sqlState;

        public SAPHANAException(int errorCode, int number, string sqlState, string message, Exception innerException) : base(message, innerException)
        {
            HResult = errorCode;
            Number = number;
            this.sqlState = sqlState ?? "";
        }

        public int Number { get; }

        public override string SqlState
        {
            get { return sqlState; }
        }
    }
}
