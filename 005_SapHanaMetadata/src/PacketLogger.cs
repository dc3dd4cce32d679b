/*
 * Writes two log entries for each inbound or outbound packet once a logger has been set: a level 3
 * line with the length, then a level 5 entry with the raw bytes. Inbound entries use the PC
 * category and outbound entries the Pa category, each qualified with the module name; without a
 * logger both methods do nothing.
 */
using EvdeFen.Sql;
namespace SapHana.Metadata
{
    internal sealed class PacketLogger : IPacketLogger
    {
        private ILogger logger;
        private string moduleName;

        public void LogDataIn(byte[] data, int offset, int length)
        {
            if (logger != null)
            {
                logger.Log(3, LogCategory.PC.L(moduleName), "DataIn, Length: " + length);
                logger.Log(5, LogCategory.PC.L(moduleName), data, offset, length);
            }
        }

        public void LogSendBegin(byte[] data, int offset, int length)
        {
            if (logger != null)
            {
                logger.Log(3, LogCategory.Pa.L(moduleName), "Send Begin - Length: " + length);
                logger.Log(5, LogCategory.Pa.L(moduleName), data, offset, length);
            }
        }

        public void SetLogger(ILogger value)
        {
            logger = value;
        }

        public void SetModuleName(string value)
        {
            moduleName = value;
        }
    }
}
