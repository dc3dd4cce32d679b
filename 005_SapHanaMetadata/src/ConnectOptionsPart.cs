using System.Collections.Generic;

namespace SapHana.Metadata
{
    /// <summary>
    /// The session context (part kind 34): options numbered 1, 2, 3, ... in the order they are
    /// added, integers with type code 3 and strings with type code 29.
    /// </summary>
    internal sealed class ConnectOptionsPart : Part
    {
        private readonly List<object[]> options = new List<object[]>();

        public ConnectOptionsPart(PacketWriter writer) : base(34, writer)
        {
        }

        public void AddIsolationLevel(int value)
        {
            options.Add(new object[] { 3, value });
        }

        public void AddClientName(string value)
        {
            options.Add(new object[] { 29, value });
        }

        public void AddLockTimeout(int value)
        {
            options.Add(new object[] { 3, value });
        }

        public void AddCommitMode(int value)
        {
            options.Add(new object[] { 3, value });
        }

        public override void WriteBody()
        {
            for (int index = 0; index < options.Count; index++)
            {
                WriteOption(index + 1, (int)options[index][0], options[index][1]);
            }
        }
    }
}
