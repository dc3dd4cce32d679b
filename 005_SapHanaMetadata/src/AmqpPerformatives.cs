/*
 * Models the frame layer and message records of an AMQP 1.0 style connection. Incoming bytes go
 * through Frame.TryRead, which cuts one size-prefixed frame off a ByteBuffer and parses its
 * header. It then upgrades the leading described value to a typed performative subclass of
 * AmqpValue by descriptor code, and keeps the rest of the frame as payload. Record gathers the
 * payloads of a delivery's frames and decodes them into message sections; for sending, it lazily
 * encodes its sections into one byte array that Read hands out in chunks. Block tracks per-link
 * credit, delivery counts and a bit set of blocking reasons, and ConnectionEvent is a tagged
 * holder for event arguments.
 */
using System.Collections;

namespace SapHana.Metadata
{
    /// <summary>
    /// Tagged holder for one event's arguments. kind says which setter filled it: 1 values, 2
    /// range, 3 error, 4 text, 5 three strings, and 0 means nothing has been set yet. Each setter
    /// overwrites only its own fields, so fields from an earlier kind stay in place when the object
    /// is reused.
    /// </summary>
    internal sealed class ConnectionEvent
    {
        private AmqpConnection connection;

        /// <summary>
        /// Lock object taken from the owning connection at construction, so the event shares the
        /// connection's lock instead of having its own.
        /// </summary>
        private object syncRoot;

        /// <summary>
        /// Discriminator read by IsEmpty; it stays 0 until one of the Set methods runs.
        /// </summary>
        private int kind;

        private string first;

        private string second;

        private string third;

        private int[] values;

        private int start;

        private int count;

        private int errorCode;

        private string errorDescription;

        /// <summary>
        /// The connection must not be null, because its SyncRoot is read here.
        /// </summary>
        internal ConnectionEvent(AmqpConnection connection)
        {
            this.connection = connection;
            syncRoot = connection.SyncRoot;
        }

        internal void SetValues(string first, string second, string third, int[] values)
        {
            kind = 1;
            this.first = first;
            this.second = second;
            this.third = third;
            this.values = values;
        }

        internal void SetRange(string first, string second, string third, int start, int count)
        {
            kind = 2;
            this.first = first;
            this.second = second;
            this.third = third;
            this.start = start;
            this.count = count;
        }

        internal void SetError(int code, string description)
        {
            kind = 3;
            errorCode = code;
            errorDescription = description;
        }

        /// <summary>
        /// The text is kept in the second string slot rather than in a field of its own.
        /// </summary>
        internal void SetText(string text)
        {
            kind = 4;
            second = text;
        }

        internal void SetStrings(string first, string second, string third)
        {
            kind = 5;
            this.first = first;
            this.second = second;
            this.third = third;
        }

        /// <summary>
        /// True only while no setter has run since construction, because nothing here sets kind
        /// back to 0.
        /// </summary>
        internal bool IsEmpty()
        {
            return kind == 0;
        }
    }

    /// <summary>
    /// One frame on the wire: a 4-byte total size, a data offset counted in 4-byte words, a frame
    /// type, a 16-bit channel, an optional extended header, then an optional performative and raw
    /// payload. The block, state, record and sequence fields are set from outside and not read by
    /// the parsing or encoding here.
    /// </summary>
    internal sealed class Frame
    {
        private int size;

        /// <summary>
        /// Header length in 4-byte words, including the fixed 8-byte part; 2 means there is no
        /// extended header.
        /// </summary>
        private int dataOffset;

        private int frameType;

        private int channel;

        private byte[] extendedHeader;

        /// <summary>
        /// First described value after the header, upgraded to a typed class by ParsePerformative;
        /// null when nothing follows the header.
        /// </summary>
        private AmqpValue performative;

        private byte[] payload;

        private Block block;

        private CodecState state;

        private Record record;

        private int sequence;

        public Frame()
        {
        }

        /// <summary>
        /// Parses one complete frame, such as the bytes TryRead has cut off. Example: a data offset
        /// of 3 gives a 12-byte header, so 4 extended-header bytes are read after the channel; with
        /// offset 2 none are read. A performative is decoded only if bytes remain after the header,
        /// and whatever follows it becomes the payload, which may be empty.
        /// </summary>
        public Frame(byte[] data)
        {
            PacketBuffer buffer = new PacketBuffer(data);
            // The size is read only to move past it; the array length, not this value, bounds the
            // parse.
            size = buffer.ReadInt32();
            dataOffset = buffer.ReadByte() & 0xFF;
            // Rejects offsets below the fixed 8-byte header and offsets past the end of the data,
            // either of which would make the extended-header length negative or unreadable.
            if (dataOffset < 2 || dataOffset * 4 > buffer.Length)
            {
                throw new ArchiveException(601, "Malformed frame; invalid data offset.");
            }
            frameType = buffer.ReadByte() & 0xFF;
            channel = buffer.ReadUInt16() & 0xFFFF;
            extendedHeader = buffer.ReadBytes(dataOffset * 4 - 8);
            if (buffer.Remaining() > 0)
            {
                performative = ParsePerformative(buffer);
            }
            // Everything left after the performative is payload, such as the message bytes of a
            // transfer.
            payload = buffer.ReadBytes(buffer.Length - buffer.Position);
        }

        public int GetChannel()
        {
            return channel;
        }

        public byte[] GetPayload()
        {
            return payload;
        }

        public AmqpValue GetPerformative()
        {
            return performative;
        }

        /// <summary>
        /// Returns 0 for frames without a performative, so callers can switch on the code without a
        /// null check.
        /// </summary>
        public long GetPerformativeCode()
        {
            if (performative == null)
            {
                return 0L;
            }
            return performative.GetDescriptorCode();
        }

        public void SetFrameType(int value)
        {
            frameType = value;
        }

        public void SetPerformative(AmqpValue value)
        {
            performative = value;
        }

        public void SetChannel(int value)
        {
            channel = value;
        }

        public void SetPayload(byte[] value)
        {
            payload = value;
        }

        public void SetCodecState(CodecState value)
        {
            state = value;
        }

        public void SetBlock(Block value)
        {
            block = value;
        }

        public void SetRecord(Record value)
        {
            record = value;
        }

        public int GetSequence()
        {
            return this.sequence;
        }

        public void SetSequence(int value)
        {
            this.sequence = value;
        }

        /// <summary>
        /// Builds the wire bytes: a zero size placeholder, then the header, optional extended
        /// header, performative and payload. The first four bytes are then overwritten with the
        /// final length. The data offset is recomputed from the extended header on every call; for
        /// example, 4 extended bytes give (8 + 4) / 4 = 3.
        /// </summary>
        public byte[] Encode()
        {
            PacketBuffer buffer = new PacketBuffer();
            buffer.WriteInt32(0);
            dataOffset = (8 + ((extendedHeader == null) ? 0 : extendedHeader.Length)) / 4;
            // The data offset must fit in the single header byte written next.
            if (dataOffset > 255)
            {
                throw new ArchiveException(601, "Malformed frame; extended header is to large.");
            }
            buffer.WriteByte(dataOffset);
            buffer.WriteByte(frameType);
            buffer.WriteUInt16(channel & 0xFFFF);
            if (extendedHeader != null)
            {
                buffer.Write(extendedHeader);
            }
            if (performative != null)
            {
                buffer.Write(performative.Encode());
            }
            if (payload != null)
            {
                buffer.Write(payload);
            }
            // Backfills the size field at offset 0 now that the length of the whole frame is
            // known.
            buffer.WriteUInt32(0, buffer.Length);
            return buffer.ToArray();
        }

        /// <summary>
        /// Cuts one frame off the front of input if all its bytes have arrived. Returns null,
        /// leaving input untouched, when fewer than 8 bytes or fewer than the declared size are
        /// buffered, so the caller can wait for more data and call again. Example: 20 buffered
        /// bytes declaring size 32 give null; once 32 or more are present, exactly 32 are parsed
        /// and removed.
        /// </summary>
        public static Frame TryRead(ByteBuffer input)
        {
            if (input.GetLength() < 8)
            {
                return null;
            }
            int length = StringUtil2.ReadInt32(input.GetRange(0, 4), 0, 4);
            // A size below the fixed header can never become a valid frame, so it fails at once
            // instead of waiting for more data.
            if (length < 8)
            {
                throw new ArchiveException(601, "Malformed frame; invalid frame size.");
            }
            if (input.GetLength() < length)
            {
                return null;
            }
            // The frame is parsed before its bytes are removed, so a parse exception leaves them
            // in input.
            Frame frame = new Frame(input.GetRange(0, length));
            input.RemoveRange(0, length);
            return frame;
        }

        /// <summary>
        /// Decodes the next described value and, for descriptor codes 16 to 24 and the SASL codes
        /// 64, 65 and 68, copies it into the matching typed subclass so callers can use that
        /// subclass's accessors. Any other code returns the generic value as decoded.
        /// </summary>
        private AmqpValue ParsePerformative(PacketBuffer buffer)
        {
            AmqpValue value = new AmqpValue();
            value.Decode(buffer);
            AmqpValue typed;
            long code = value.GetDescriptor().GetULong();
            if (code == 16)
            {
                typed = new OpenPerformative();
            }
            else if (code == 17)
            {
                typed = new BeginPerformative();
            }
            else if (code == 18)
            {
                typed = new AttachPerformative();
            }
            else if (code == 19)
            {
                typed = new FlowPerformative();
            }
            else if (code == 20)
            {
                typed = new TransferPerformative();
            }
            else if (code == 21)
            {
                typed = new DispositionPerformative();
            }
            else if (code == 22)
            {
                typed = new DetachPerformative();
            }
            else if (code == 23)
            {
                typed = new EndPerformative();
            }
            else if (code == 24)
            {
                typed = new ClosePerformative();
            }
            else if (code == 64)
            {
                typed = new SaslMechanisms();
            }
            else if (code == 65)
            {
                typed = new SaslInit();
            }
            else if (code == 68)
            {
                typed = new SaslOutcome();
            }
            else
            {
                return value;
            }
            typed.CopyFrom(value);
            return typed;
        }
    }

    /// <summary>
    /// Typed view over a described value whose field positions are fixed: 0 container id, 1 host
    /// name, 2 max frame size, 3 channel max, 4 idle timeout, 9 properties. The getters pass
    /// uint.MaxValue for max frame size, 65535 for channel max and 0 for idle timeout as defaults
    /// to the read helpers.
    /// </summary>
    internal sealed class OpenPerformative : AmqpValue
    {
        public long GetMaxFrameSize()
        {
            return ReadUInt(GetField(2), uint.MaxValue);
        }

        public int GetChannelMax()
        {
            return ReadUShort(GetField(3), 65535);
        }

        public long GetIdleTimeout()
        {
            return ReadUInt(GetField(4), 0L);
        }

        public Hashtable GetProperties()
        {
            return AmqpValue.ToHashtable(GetField(9));
        }

        public void SetContainerId(string value)
        {
            SetField(AmqpValue.FromString(value), 0);
        }

        public void SetHostName(string value)
        {
            SetField(AmqpValue.FromString(value), 1);
        }

        public void SetMaxFrameSize(long value)
        {
            SetField(AmqpValue.FromUInt(value), 2);
        }

        public void SetChannelMax(int value)
        {
            SetField(AmqpValue.FromUShort(value), 3);
        }

        public void SetIdleTimeout(long value)
        {
            SetField(AmqpValue.FromUInt(value), 4);
        }

        /// <summary>
        /// Sets descriptor 16 and format code 192 so that a freshly built instance encodes as an
        /// open; the other performative constructors use the same pattern with their own codes.
        /// </summary>
        public OpenPerformative()
        {
            SetDescriptor(AmqpValue.FromULong(16L));
            SetFormatCode(192);
        }
    }

    /// <summary>
    /// Field positions: 0 remote channel, 1 next outgoing id, 2 incoming window, 3 outgoing window,
    /// 4 handle max. There is no setter for the remote channel, so a begin built here leaves field
    /// 0 unset. GetHandleMax passes uint.MaxValue as its default.
    /// </summary>
    internal sealed class BeginPerformative : AmqpValue
    {
        public int GetRemoteChannel()
        {
            return ReadUShort(GetField(0), 0);
        }

        public long GetNextOutgoingId()
        {
            return ReadUInt(GetField(1), 0L);
        }

        public long GetIncomingWindow()
        {
            return ReadUInt(GetField(2), 0L);
        }

        public long GetOutgoingWindow()
        {
            return ReadUInt(GetField(3), 0L);
        }

        public long GetHandleMax()
        {
            return ReadUInt(GetField(4), uint.MaxValue);
        }

        public void SetNextOutgoingId(long value)
        {
            SetField(AmqpValue.FromUInt(value), 1);
        }

        public void SetIncomingWindow(long value)
        {
            SetField(AmqpValue.FromUInt(value), 2);
        }

        public void SetOutgoingWindow(long value)
        {
            SetField(AmqpValue.FromUInt(value), 3);
        }

        public void SetHandleMax(long value)
        {
            SetField(AmqpValue.FromUInt(value), 4);
        }

        public BeginPerformative()
        {
            SetDescriptor(AmqpValue.FromULong(17L));
            SetFormatCode(192);
        }
    }

    /// <summary>
    /// Field positions: 0 name, 1 handle, 2 role, 3 sender settle mode, 4 receiver settle mode, 5
    /// source, 6 target, 9 initial delivery count, 10 max message size. The settle modes are
    /// written as unsigned bytes. The Has methods are needed because a getter that falls back to a
    /// default cannot show whether the field was actually sent.
    /// </summary>
    internal sealed class AttachPerformative : AmqpValue
    {
        public string GetName()
        {
            return ReadString(GetField(0), null);
        }

        public long GetHandle()
        {
            return ReadUInt(GetField(1), 0L);
        }

        public bool GetRole()
        {
            return ReadBoolean(GetField(2), false);
        }

        public int GetSenderSettleMode()
        {
            return ToInt(GetField(3));
        }

        public int GetReceiverSettleMode()
        {
            return ToInt(GetField(4));
        }

        public long GetInitialDeliveryCount()
        {
            return ReadUInt(GetField(9), 0L);
        }

        public long GetMaxMessageSize()
        {
            // Read as a ulong at field 10, matching SetMaxMessageSize, unlike the uint fields
            // around it.
            return ReadULong(GetField(10), 0L);
        }

        public bool HasSenderSettleMode()
        {
            return HasField(3);
        }

        public bool HasReceiverSettleMode()
        {
            return HasField(4);
        }

        public bool HasSource()
        {
            return HasField(5);
        }

        public bool HasInitialDeliveryCount()
        {
            return HasField(9);
        }

        public bool HasMaxMessageSize()
        {
            return HasField(10);
        }

        public void SetName(string value)
        {
            SetField(AmqpValue.FromString(value), 0);
        }

        public void SetHandle(long value)
        {
            SetField(AmqpValue.FromUInt(value), 1);
        }

        public void SetRole(bool value)
        {
            SetField(AmqpValue.FromBoolean(value), 2);
        }

        public void SetSenderSettleMode(int value)
        {
            SetField(AmqpValue.FromUByte(value), 3);
        }

        public void SetReceiverSettleMode(int value)
        {
            SetField(AmqpValue.FromUByte(value), 4);
        }

        public void SetSource(SourceTerminus value)
        {
            SetField(value, 5);
        }

        public void SetTarget(TargetTerminus value)
        {
            SetField(value, 6);
        }

        public void SetInitialDeliveryCount(long value)
        {
            SetField(AmqpValue.FromUInt(value), 9);
        }

        public void SetMaxMessageSize(long value)
        {
            SetField(AmqpValue.FromULong(value), 10);
        }

        public AttachPerformative()
        {
            SetDescriptor(AmqpValue.FromULong(18L));
            SetFormatCode(192);
        }
    }

    /// <summary>
    /// Field positions 0 to 8: next incoming id, incoming window, next outgoing id, outgoing
    /// window, handle, delivery count, link credit, available, drain. The getters pass 0 as their
    /// default, and the Has methods let callers tell a missing field from a real 0.
    /// </summary>
    internal sealed class FlowPerformative : AmqpValue
    {
        public long GetNextIncomingId()
        {
            return ReadUInt(GetField(0), 0L);
        }

        public long GetIncomingWindow()
        {
            return ReadUInt(GetField(1), 0L);
        }

        public long GetNextOutgoingId()
        {
            return ReadUInt(GetField(2), 0L);
        }

        public long GetOutgoingWindow()
        {
            return ReadUInt(GetField(3), 0L);
        }

        public long GetHandle()
        {
            return ReadUInt(GetField(4), 0L);
        }

        public long GetDeliveryCount()
        {
            return ReadUInt(GetField(5), 0L);
        }

        public long GetLinkCredit()
        {
            return ReadUInt(GetField(6), 0L);
        }

        public long GetAvailable()
        {
            return ReadUInt(GetField(7), 0L);
        }

        public bool GetDrain()
        {
            return ReadBoolean(GetField(8), false);
        }

        public bool HasNextIncomingId()
        {
            return HasField(0);
        }

        public bool HasNextOutgoingId()
        {
            return HasField(2);
        }

        public bool HasOutgoingWindow()
        {
            return HasField(3);
        }

        public bool HasDeliveryCount()
        {
            return HasField(5);
        }

        public bool HasLinkCredit()
        {
            return HasField(6);
        }

        public bool HasAvailable()
        {
            return HasField(7);
        }

        public void SetNextIncomingId(long value)
        {
            SetField(AmqpValue.FromUInt(value), 0);
        }

        public void SetIncomingWindow(long value)
        {
            SetField(AmqpValue.FromUInt(value), 1);
        }

        public void SetNextOutgoingId(long value)
        {
            SetField(AmqpValue.FromUInt(value), 2);
        }

        public void SetOutgoingWindow(long value)
        {
            SetField(AmqpValue.FromUInt(value), 3);
        }

        public void SetHandle(long value)
        {
            SetField(AmqpValue.FromUInt(value), 4);
        }

        public void SetDeliveryCount(long value)
        {
            SetField(AmqpValue.FromUInt(value), 5);
        }

        public void SetLinkCredit(long value)
        {
            SetField(AmqpValue.FromUInt(value), 6);
        }

        public void SetDrain(bool value)
        {
            SetField(AmqpValue.FromBoolean(value), 8);
        }

        public FlowPerformative()
        {
            SetDescriptor(AmqpValue.FromULong(19L));
            SetFormatCode(192);
        }
    }

    /// <summary>
    /// Field positions: 0 handle, 1 delivery id, 2 delivery tag, 3 message format, 4 settled, 5
    /// more, 6 receiver settle mode, 9 aborted, 10 batchable. GetSettled and GetMore use false as
    /// their default.
    /// </summary>
    internal sealed class TransferPerformative : AmqpValue
    {
        public long GetHandle()
        {
            return ReadUInt(GetField(0), 0L);
        }

        public long GetDeliveryId()
        {
            return ReadUInt(GetField(1), 0L);
        }

        public bool GetSettled()
        {
            return ReadBoolean(GetField(4), false);
        }

        public bool GetMore()
        {
            return ReadBoolean(GetField(5), false);
        }

        public int GetReceiverSettleMode()
        {
            return ToInt(GetField(6));
        }

        public bool HasDeliveryId()
        {
            return HasField(1);
        }

        public void SetHandle(long value)
        {
            SetField(AmqpValue.FromUInt(value), 0);
        }

        public void SetDeliveryId(long value)
        {
            SetField(AmqpValue.FromUInt(value), 1);
        }

        public void SetDeliveryTag(byte[] value)
        {
            SetField(AmqpValue.FromBinary(value), 2);
        }

        public void SetMessageFormat(long value)
        {
            SetField(AmqpValue.FromUInt(value), 3);
        }

        public void SetSettled(bool value)
        {
            SetField(AmqpValue.FromBoolean(value), 4);
        }

        public void SetMore(bool value)
        {
            SetField(AmqpValue.FromBoolean(value), 5);
        }

        public void SetReceiverSettleMode(int value)
        {
            SetField(AmqpValue.FromUByte(value), 6);
        }

        public void SetAborted(bool value)
        {
            SetField(AmqpValue.FromBoolean(value), 9);
        }

        public void SetBatchable(bool value)
        {
            SetField(AmqpValue.FromBoolean(value), 10);
        }

        /// <summary>
        /// Every transfer built here starts with batchable set to true and message format 0 before
        /// the caller sets anything else.
        /// </summary>
        public TransferPerformative()
        {
            SetDescriptor(AmqpValue.FromULong(20L));
            SetFormatCode(192);
            SetBatchable(true);
            SetMessageFormat(0L);
        }
    }

    /// <summary>
    /// Field positions: 0 role, 1 first, 2 last, 3 settled, 4 state, 5 batchable. HasLast lets
    /// callers tell an absent last from one that holds 0, because GetLast returns 0 in both cases.
    /// </summary>
    internal sealed class DispositionPerformative : AmqpValue
    {
        public long GetFirst()
        {
            return ReadUInt(GetField(1), 0L);
        }

        public long GetLast()
        {
            return ReadUInt(GetField(2), 0L);
        }

        public bool GetSettled()
        {
            return ReadBoolean(GetField(3), false);
        }

        /// <summary>
        /// Wraps field 4 in a new DeliveryOutcome through CopyFrom, so GetOutcomeType on the result
        /// reflects the received descriptor. Each call returns a new object.
        /// </summary>
        public DeliveryOutcome GetState()
        {
            DeliveryOutcome outcome = new DeliveryOutcome();
            outcome.CopyFrom(GetField(4));
            return outcome;
        }

        public bool HasLast()
        {
            return HasField(2);
        }

        public void SetRole(bool value)
        {
            SetField(AmqpValue.FromBoolean(value), 0);
        }

        public void SetFirst(long value)
        {
            SetField(AmqpValue.FromUInt(value), 1);
        }

        public void SetSettled(bool value)
        {
            SetField(AmqpValue.FromBoolean(value), 3);
        }

        public void SetState(DeliveryOutcome value)
        {
            SetField(value, 4);
        }

        public void SetBatchable(bool value)
        {
            SetField(AmqpValue.FromBoolean(value), 5);
        }

        public DispositionPerformative()
        {
            SetDescriptor(AmqpValue.FromULong(21L));
            SetFormatCode(192);
            SetBatchable(true);
        }
    }

    /// <summary>
    /// Field positions: 0 handle, 1 closed, 2 error. GetError returns null when field 2 is missing
    /// or null-valued.
    /// </summary>
    internal sealed class DetachPerformative : AmqpValue
    {
        public long GetHandle()
        {
            return ReadUInt(GetField(0), 0L);
        }

        public ErrorDescription GetError()
        {
            return ErrorDescription.FromValue(GetField(2));
        }

        public void SetHandle(long value)
        {
            SetField(AmqpValue.FromUInt(value), 0);
        }

        public void SetClosed(bool value)
        {
            SetField(AmqpValue.FromBoolean(value), 1);
        }

        public DetachPerformative()
        {
            SetDescriptor(AmqpValue.FromULong(22L));
            SetFormatCode(192);
        }
    }

    /// <summary>
    /// Field 0 carries the error; ErrorDescription.FromValue turns a missing or null-valued field
    /// into null.
    /// </summary>
    internal sealed class EndPerformative : AmqpValue
    {
        public ErrorDescription GetError()
        {
            return ErrorDescription.FromValue(GetField(0));
        }

        public EndPerformative()
        {
            SetDescriptor(AmqpValue.FromULong(23L));
            SetFormatCode(192);
        }
    }

    internal sealed class ClosePerformative : AmqpValue
    {
        public void SetError(ErrorDescription value)
        {
            SetField(value, 0);
        }

        public ErrorDescription GetError()
        {
            return ErrorDescription.FromValue(GetField(0));
        }

        public ClosePerformative()
        {
            SetDescriptor(AmqpValue.FromULong(24L));
            SetFormatCode(192);
        }
    }

    /// <summary>
    /// Error record with descriptor 29: field 0 is the condition symbol, 1 the description string,
    /// 2 the info map. GetCondition defaults to null, while GetDescription defaults to an empty
    /// string.
    /// </summary>
    internal sealed class ErrorDescription : AmqpValue
    {
        public ErrorDescription()
        {
            SetDescriptor(AmqpValue.FromULong(29L));
            SetFormatCode(192);
        }

        public ErrorDescription(string condition, string description)
        {
            SetDescriptor(AmqpValue.FromULong(29L));
            SetFormatCode(192);
            SetCondition(condition);
            SetDescription(description);
        }

        public string GetCondition()
        {
            return ReadSymbol(GetField(0), null);
        }

        public string GetDescription()
        {
            return ReadString(GetField(1), "");
        }

        public Hashtable GetInfo()
        {
            return ReadMap(GetField(2));
        }

        public bool HasDescription()
        {
            return HasField(1);
        }

        public bool HasInfo()
        {
            return HasField(2);
        }

        public void SetCondition(string value)
        {
            SetField(AmqpValue.FromSymbol(value), 0);
        }

        public void SetDescription(string value)
        {
            SetField(AmqpValue.FromString(value), 1);
        }

        /// <summary>
        /// Returns null for a missing or null-valued field rather than an empty error, so callers
        /// test for null to see whether an error was sent. Otherwise it copies the value into a
        /// typed instance.
        /// </summary>
        public static ErrorDescription FromValue(AmqpValue value)
        {
            if (value == null || value.IsNull())
            {
                return null;
            }
            ErrorDescription error = new ErrorDescription();
            error.CopyFrom(value);
            return error;
        }
    }

    /// <summary>
    /// Source of an attach, with descriptor 40: field 0 is the address, 1 durable, 7 the filter
    /// built by CreateSelectorFilter.
    /// </summary>
    internal sealed class SourceTerminus : AmqpValue
    {
        public SourceTerminus()
        {
            SetDescriptor(AmqpValue.FromULong(40L));
            SetFormatCode(192);
        }

        public void SetAddress(string value)
        {
            SetField(AmqpValue.FromString(value), 0);
        }

        public void SetDurable(long value)
        {
            SetField(AmqpValue.FromUInt(value), 1);
        }

        public void SetSelector(string value)
        {
            SetField(CreateSelectorFilter(value), 7);
        }

        /// <summary>
        /// Builds a key/value holder with format code 193: the symbol key "selector" in field 0,
        /// and the selector string wrapped with a numeric descriptor in field 1. SetSelector stores
        /// the result as field 7.
        /// </summary>
        private AmqpValue CreateSelectorFilter(string selector)
        {
            AmqpValue filter = new AmqpValue();
            filter.SetFormatCode(193);
            filter.SetField(AmqpValue.FromSymbol("selector"), 0);
            AmqpValue value = AmqpValue.FromString(selector);
            value.SetDescriptor(AmqpValue.FromULong(77567109365764L));
            filter.SetField(value, 1);
            return filter;
        }
    }

    /// <summary>
    /// Target of an attach, with descriptor 41: field 0 is the address, 1 durable.
    /// </summary>
    internal sealed class TargetTerminus : AmqpValue
    {
        public TargetTerminus()
        {
            SetDescriptor(AmqpValue.FromULong(41L));
            SetFormatCode(192);
        }

        public void SetAddress(string value)
        {
            SetField(AmqpValue.FromString(value), 0);
        }

        public void SetDurable(long value)
        {
            SetField(AmqpValue.FromUInt(value), 1);
        }
    }

    /// <summary>
    /// Delivery state sent or received in a disposition. On receive, GetOutcomeType derives the
    /// type from the decoded descriptor (36, 37, 38, 39 and 35 give 0, 1, 2, 3 and 4, anything else
    /// -1), and the getters read the decoded fields. On send, the setters fill private fields and
    /// Encode writes descriptor, format code and fields from them, so the two sides share no state
    /// until Encode has run. Type 1 carries the reject error details; type 3 carries the modified
    /// flags and annotations.
    /// </summary>
    internal sealed class DeliveryOutcome : AmqpValue
    {
        private string errorCondition = "";

        private string errorDescription = "";

        private bool deliveryFailed;

        private bool undeliverableHere;

        private string messageAnnotations = "";

        /// <summary>
        /// Type chosen through SetOutcomeType for Encode; GetOutcomeType does not read it.
        /// </summary>
        private int outcomeType;

        /// <summary>
        /// Gate checked by EnsureEditable before any detail setter may change a value.
        /// </summary>
        private bool editable;

        public int GetOutcomeType()
        {
            switch ((int)GetDescriptorCode())
            {
                case 36:
                    return 0;
                case 37:
                    return 1;
                case 38:
                    return 2;
                case 39:
                    return 3;
                case 35:
                    return 4;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Writes the descriptor and fields for the chosen outcomeType just before encoding, so the
        /// setters can be called in any order. Types 0 and 2 use format code 69 and no fields. Type
        /// 1 wraps condition and description in an ErrorDescription at field 0. Type 3 writes both
        /// flags and, when annotation text is given, a parsed map at field 2. Other values leave
        /// the current descriptor and fields as they are.
        /// </summary>
        public override byte[] Encode()
        {
            switch (outcomeType)
            {
                case 0:
                    SetDescriptor(AmqpValue.FromULong(36L));
                    SetFormatCode(69);
                    break;
                case 1:
                    SetDescriptor(AmqpValue.FromULong(37L));
                    SetFormatCode(192);
                    SetField(new ErrorDescription(errorCondition, errorDescription), 0);
                    break;
                case 2:
                    SetDescriptor(AmqpValue.FromULong(38L));
                    SetFormatCode(69);
                    break;
                case 3:
                    {
                        SetDescriptor(AmqpValue.FromULong(39L));
                        SetFormatCode(192);
                        SetField(AmqpValue.FromBoolean(deliveryFailed), 0);
                        SetField(AmqpValue.FromBoolean(undeliverableHere), 1);
                        if (!StringUtil2.IsNullOrEmpty(messageAnnotations))
                        {
                            AmqpValue annotations = new AmqpValue();
                            annotations.FromJson(messageAnnotations);
                            // The annotations must parse into a map. Otherwise an error is thrown
                            // after the descriptor and flag fields have already been set on this
                            // object.
                            if (annotations.IsMap())
                            {
                                SetField(annotations, 2);
                                break;
                            }
                            throw new ArchiveException(202, "Invalid JSON supplied for modified message annotations.");
                        }
                        break;
                    }
            }
            return base.Encode();
        }

        /// <summary>
        /// Restores all send-side fields after the base reset, including outcomeType 0 and editable
        /// false.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            errorCondition = "";
            errorDescription = "";
            deliveryFailed = false;
            undeliverableHere = false;
            messageAnnotations = "";
            outcomeType = 0;
            editable = false;
        }

        public void SetRejectErrorCondition(string value)
        {
            EnsureEditable("RejectErrorCondition");
            errorCondition = value;
        }

        public void SetRejectErrorDescription(string value)
        {
            EnsureEditable("RejectErrorDescription");
            errorDescription = value;
        }

        public void SetModifiedDeliveryFailed(bool value)
        {
            EnsureEditable("ModifiedDeliveryFailed");
            deliveryFailed = value;
        }

        public void SetModifiedUndeliverableHere(bool value)
        {
            EnsureEditable("ModifiedUndeliverableHere");
            undeliverableHere = value;
        }

        public void SetModifiedMessageAnnotations(string value)
        {
            EnsureEditable("ModifiedMessageAnnotations");
            messageAnnotations = value;
        }

        /// <summary>
        /// Not guarded by EnsureEditable, unlike the detail setters.
        /// </summary>
        public void SetOutcomeType(int value)
        {
            outcomeType = value;
        }

        /// <summary>
        /// Reads from the decoded fields, not from the value given to SetRejectErrorCondition.
        /// Returns an empty string when the decoded type is not 1 or no error is present.
        /// </summary>
        public string GetRejectErrorCondition()
        {
            if (GetOutcomeType() != 1)
            {
                return "";
            }
            ErrorDescription error = ErrorDescription.FromValue(GetField(0));
            if (error == null)
            {
                return "";
            }
            return error.GetCondition();
        }

        public string GetRejectErrorDescription()
        {
            if (GetOutcomeType() != 1)
            {
                return "";
            }
            ErrorDescription error = ErrorDescription.FromValue(GetField(0));
            if (error == null)
            {
                return "";
            }
            return error.GetDescription();
        }

        /// <summary>
        /// Reads decoded field 0, whatever SetModifiedDeliveryFailed stored; returns false when the
        /// decoded type is not 3.
        /// </summary>
        public bool GetModifiedDeliveryFailed()
        {
            if (GetOutcomeType() != 3)
            {
                return false;
            }
            return ReadBoolean(GetField(0), false);
        }

        public bool GetModifiedUndeliverableHere()
        {
            if (GetOutcomeType() != 3)
            {
                return false;
            }
            return ReadBoolean(GetField(1), false);
        }

        /// <summary>
        /// Returns the decoded annotations as JSON, with simpleJson choosing the form passed to
        /// ToJson. Returns an empty string when the decoded type is not 3 or field 2 is missing.
        /// </summary>
        public string GetModifiedMessageAnnotations(bool simpleJson)
        {
            if (GetOutcomeType() != 3)
            {
                return "";
            }
            AmqpValue annotations = GetField(2);
            if (annotations == null)
            {
                return "";
            }
            return annotations.ToJson(simpleJson);
        }

        public void SetEditable(bool value)
        {
            editable = value;
        }

        /// <summary>
        /// Every detail setter throws error 606 unless SetEditable(true) has been called; the
        /// message ties this to the MessageIn event handler.
        /// </summary>
        private void EnsureEditable(string property)
        {
            if (!editable)
            {
                throw new ArchiveException(606, property + " cannot be set outside of the MessageIn event handler.");
            }
        }
    }

    /// <summary>
    /// Sets no descriptor of its own; ParsePerformative produces it for code 64 by copying the
    /// decoded value in. Field 0 holds the offered mechanism names.
    /// </summary>
    internal sealed class SaslMechanisms : AmqpValue
    {
        public string[] GetMechanisms()
        {
            return ToStringArray(GetField(0));
        }
    }

    /// <summary>
    /// SASL init with descriptor 65: field 0 is the mechanism symbol, 1 the initial response bytes,
    /// 2 the host name.
    /// </summary>
    internal sealed class SaslInit : AmqpValue
    {
        public SaslInit()
        {
            SetDescriptor(AmqpValue.FromULong(65L));
            SetFormatCode(192);
        }

        public void SetMechanism(string value)
        {
            SetField(AmqpValue.FromSymbol(value), 0);
        }

        public void SetInitialResponse(byte[] value)
        {
            SetField(AmqpValue.FromBinary(value), 1);
        }

        public void SetHostName(string value)
        {
            SetField(AmqpValue.FromString(value), 2);
        }
    }

    /// <summary>
    /// Like SaslMechanisms, it gets its descriptor and fields from ParsePerformative, here for code
    /// 68.
    /// </summary>
    internal sealed class SaslOutcome : AmqpValue
    {
        /// <summary>
        /// Only codes 0 to 4 are accepted; anything else, including a negative result from ToInt,
        /// raises error 600.
        /// </summary>
        public int GetCode()
        {
            int code = ToInt(GetField(0));
            if (code >= 0 && code <= 4)
            {
                return code;
            }
            throw new ArchiveException(600, "Invalid SASL Code.");
        }
    }

    /// <summary>
    /// Header section with descriptor 112. It has no accessors, but DecodeSections and
    /// Record.CopyFrom keep it, so EncodeSections writes it back.
    /// </summary>
    internal sealed class HeaderSection : AmqpValue
    {
        public HeaderSection()
        {
            SetDescriptor(AmqpValue.FromULong(112L));
            SetFormatCode(192);
        }
    }

    /// <summary>
    /// Message properties section with descriptor 115: message id at field 0, content type at field
    /// 6 and content encoding at field 7.
    /// </summary>
    internal sealed class PropertiesSection : AmqpValue
    {
        public PropertiesSection()
        {
            SetDescriptor(AmqpValue.FromULong(115L));
            SetFormatCode(192);
        }

        /// <summary>
        /// Returns an empty string when the id is missing or has format code 64. Returns the raw
        /// text for format codes 161 and 177, and JSON for every other encoding.
        /// </summary>
        public string GetMessageId(bool simpleJson)
        {
            AmqpValue value = GetField(0);
            if (value == null || value.GetFormatCode() == 64)
            {
                return "";
            }
            if (value.GetFormatCode() == 161 || value.GetFormatCode() == 177)
            {
                return value.GetString();
            }
            return value.ToJson(simpleJson);
        }

        public string GetContentType()
        {
            return ReadSymbol(GetField(6), "");
        }

        public string GetContentEncoding()
        {
            return ReadSymbol(GetField(7), "");
        }

        /// <summary>
        /// Null or empty clears the field by storing null instead of an empty string; content type
        /// and encoding follow the same rule.
        /// </summary>
        public void SetMessageId(string value)
        {
            SetField(StringUtil2.IsNullOrEmpty(value) ? null : AmqpValue.FromString(value), 0);
        }

        public void SetContentType(string value)
        {
            SetField(StringUtil2.IsNullOrEmpty(value) ? null : AmqpValue.FromSymbol(value), 6);
        }

        public void SetContentEncoding(string value)
        {
            SetField(StringUtil2.IsNullOrEmpty(value) ? null : AmqpValue.FromSymbol(value), 7);
        }
    }

    /// <summary>
    /// Application properties with descriptor 116, stored as alternating key and value fields,
    /// which is how Record.GetApplicationProperties reads them.
    /// </summary>
    internal sealed class ApplicationPropertiesSection : AmqpValue
    {
        public ApplicationPropertiesSection()
        {
            SetDescriptor(AmqpValue.FromULong(116L));
            SetFormatCode(193);
        }

        /// <summary>
        /// Picks the format code from the encoded content size before the base encoder runs: up to
        /// 255 bytes gives 193, more gives 209. Example: 300 bytes of content selects 209. The
        /// choice is made again on each call.
        /// </summary>
        public override byte[] Encode()
        {
            byte[] content = EncodeContent();
            SetFormatCode((content.Length <= 255) ? 193 : 209);
            return base.Encode();
        }
    }

    /// <summary>
    /// Per-link state: local and remote handles, role, settle modes, addressing, and the credit and
    /// delivery count used for flow control. It also holds blockFlags, a bit set of reasons the
    /// link cannot send now. The constructor calls Clear, which overwrites the field initialisers,
    /// so Clear holds the real defaults.
    /// </summary>
    internal sealed class Block : BaseErrorInfo
    {
        private long bufferSize;

        private long localHandle = -1L;

        private long credit = -1L;

        private long deliveryCount = -1L;

        private long remoteHandle = -1L;

        private long remoteId = -1L;

        private int index = -1;

        private int role = -1;

        private int senderSettleMode = -1;

        private int receiveMode = -1;

        private string name = "";

        private long maxMessageSize = -1L;

        private string address = "";

        private string selector = "";

        private int durability = -1;

        private long available = -1L;

        private bool closed;

        private int userTag;

        private Record record;

        /// <summary>
        /// Needed by UpdateBlockState for reason 1 and by GetBlockedMessage when bit 2 is set;
        /// Clear sets it to null.
        /// </summary>
        private CodecState codecState;

        /// <summary>
        /// Bit 1 means all credit is used, bit 2 that the session outgoing window is consumed, bit
        /// 4 is set and cleared by UpdateBlockState reasons 2 and 3, and bit 8 marks a message in
        /// progress. 0 means ready.
        /// </summary>
        private int blockFlags;

        private int status;

        /// <summary>
        /// Credit granted at start; CopyFrom takes it from the other block's current credit.
        /// </summary>
        private long initialCredit = 1024L;

        public Block()
        {
            Clear();
        }

        public long GetCredit()
        {
            return credit;
        }

        public long GetDeliveryCount()
        {
            return deliveryCount;
        }

        public long GetId()
        {
            return localHandle;
        }

        public long GetRemoteHandle()
        {
            return remoteHandle;
        }

        public long GetRemoteId()
        {
            return remoteId;
        }

        public int GetRole()
        {
            return role;
        }

        public int GetReceiveMode()
        {
            return receiveMode;
        }

        public int GetSenderSettleMode()
        {
            return senderSettleMode;
        }

        public string GetName()
        {
            return name;
        }

        public long GetMaxMessageSize()
        {
            return maxMessageSize;
        }

        public string GetAddress()
        {
            return address;
        }

        public string GetSelector()
        {
            return selector;
        }

        public int GetDurability()
        {
            return durability;
        }

        public long GetAvailable()
        {
            return available;
        }

        public bool IsClosed()
        {
            return closed;
        }

        /// <summary>
        /// Ready only when no blocking bit is set.
        /// </summary>
        public bool IsReady()
        {
            return blockFlags == 0;
        }

        public long GetInitialCredit()
        {
            return initialCredit;
        }

        public long GetBufferSize()
        {
            return bufferSize;
        }

        public int GetUserTag()
        {
            return userTag;
        }

        public Record GetRecord()
        {
            return record;
        }

        public CodecState GetCodecState()
        {
            return codecState;
        }

        public int GetStatus()
        {
            return status;
        }

        public void SetLocalHandle(long value)
        {
            localHandle = value;
        }

        public void SetCredit(long value)
        {
            credit = value;
        }

        public void SetDeliveryCount(long value)
        {
            deliveryCount = value;
        }

        public void SetRemoteHandle(long value)
        {
            remoteHandle = value;
        }

        public void SetRemoteId(long value)
        {
            remoteId = value;
        }

        public void SetIndex(int value)
        {
            index = value;
        }

        public void SetRole(int value)
        {
            role = value;
        }

        public void SetReceiveMode(int value)
        {
            receiveMode = value;
        }

        public void SetSenderSettleMode(int value)
        {
            senderSettleMode = value;
        }

        public void SetName(string value)
        {
            name = value;
        }

        public void SetMaxMessageSize(long value)
        {
            maxMessageSize = value;
        }

        public void SetAddress(string value)
        {
            address = value;
        }

        public void SetSelector(string value)
        {
            selector = value;
        }

        public void SetDurability(int value)
        {
            durability = value;
        }

        public void SetClosed(bool value)
        {
            closed = value;
        }

        public void SetBufferSize(long value)
        {
            bufferSize = value;
        }

        public void SetUserTag(int value)
        {
            userTag = value;
        }

        public void SetRecord(Record value)
        {
            record = value;
        }

        public void SetCodecState(CodecState value)
        {
            codecState = value;
        }

        public void SetStatus(int value)
        {
            status = value;
        }

        /// <summary>
        /// True while bit 8 is on; UpdateBlockState sets it for reason 4 and clears it for reason
        /// 5.
        /// </summary>
        public bool IsSending()
        {
            return (blockFlags & 8) == 8;
        }

        /// <summary>
        /// Counts one delivery against the credit and recomputes the credit bit, so the link blocks
        /// once credit reaches 0. Example: credit 1 becomes 0, deliveryCount rises by one and bit 1
        /// is set. For role 1 the flags are left untouched.
        /// </summary>
        public void ConsumeCredit()
        {
            deliveryCount++;
            credit--;
            UpdateBlockState(0);
        }

        /// <summary>
        /// Updates the same counters as ConsumeCredit but leaves blockFlags alone, so readiness is
        /// not re-evaluated.
        /// </summary>
        public void AdvanceDelivery()
        {
            deliveryCount++;
            credit--;
        }

        /// <summary>
        /// Sets or clears one blocking bit for the given reason: 0 checks credit, 1 checks
        /// codecState's pending count, 2 and 3 set and clear bit 4, and 4 and 5 set and clear bit
        /// 8. Returns true only when the block moves from blocked to ready, so a caller can act on
        /// that change once. Example: with flags 1 and credit now 5, reason 0 clears bit 1 and
        /// returns true; a second call returns false. Role 1 makes it a no-op that returns false.
        /// </summary>
        public bool UpdateBlockState(int reason)
        {
            if (role == 1)
            {
                return false;
            }
            bool wasReady = IsReady();
            if (reason == 0)
            {
                if (credit <= 0)
                {
                    blockFlags |= 1;
                }
                else
                {
                    // -2 is ~1, so this clears only the credit bit; -3, -5 and -9 below clear bits
                    // 2, 4 and 8 the same way.
                    blockFlags &= -2;
                }
            }
            else if (reason == 1)
            {
                // Reason 1 needs codecState to be set, because it is dereferenced here.
                if (codecState.GetPending() <= 0)
                {
                    blockFlags |= 2;
                }
                else
                {
                    blockFlags &= -3;
                }
            }
            else if (reason == 2)
            {
                blockFlags |= 4;
            }
            else if (reason == 3)
            {
                blockFlags &= -5;
            }
            else if (reason == 4)
            {
                blockFlags |= 8;
            }
            else if (reason == 5)
            {
                blockFlags &= -9;
            }
            return IsReady() && !wasReady;
        }

        /// <summary>
        /// Copies the link settings and counters but not record, codecState, blockFlags or status,
        /// so the copy starts ready with no record or codec state. initialCredit is taken from the
        /// other block's current credit, not from its initialCredit.
        /// </summary>
        public void CopyFrom(Block other)
        {
            localHandle = other.localHandle;
            credit = other.credit;
            deliveryCount = other.deliveryCount;
            remoteHandle = other.remoteHandle;
            remoteId = other.remoteId;
            index = other.index;
            role = other.role;
            senderSettleMode = other.senderSettleMode;
            receiveMode = other.receiveMode;
            name = other.name;
            maxMessageSize = other.maxMessageSize;
            address = other.address;
            selector = other.selector;
            durability = other.durability;
            available = other.available;
            closed = other.closed;
            initialCredit = other.credit;
            bufferSize = other.bufferSize;
            userTag = other.userTag;
        }

        /// <summary>
        /// Defaults: credit and initialCredit 1024, role 0, receive mode 2, max message size
        /// 1073741824 (1 GiB), buffer size 256, handles and remote id -1, and no blocking bits.
        /// </summary>
        public void Clear()
        {
            localHandle = -1L;
            credit = 1024L;
            deliveryCount = 0L;
            remoteHandle = -1L;
            remoteId = -1L;
            index = -1;
            role = 0;
            senderSettleMode = 0;
            receiveMode = 2;
            name = "";
            maxMessageSize = 1073741824L;
            address = "";
            selector = "";
            durability = -1;
            available = 0L;
            closed = false;
            codecState = null;
            record = null;
            blockFlags = 0;
            status = 0;
            initialCredit = 1024L;
            bufferSize = 256L;
            userTag = 0;
        }

        /// <summary>
        /// Builds the text of a would-block error from the set bits; bit 4 adds no sentence. Bit 2
        /// needs codecState, whose label names the session.
        /// </summary>
        public string GetBlockedMessage()
        {
            string text = "Operation would block.";
            if ((blockFlags & 2) == 2)
            {
                text = text + " The outgoing window for session '" + codecState.GetLabel() + "' has been consumed.";
            }
            if ((blockFlags & 1) == 1)
            {
                text = text + " All credit for link '" + name + "' has been consumed.";
            }
            if ((blockFlags & 8) == 8)
            {
                text = text + " A message is already being sent (or has not yet been settled) on link '" + name + "'.";
            }
            return text;
        }
    }

    /// <summary>
    /// One message: the frames that carried it, its decoded sections, and a cached encoding that is
    /// read out in chunks when sending. direction 1 marks an outgoing and 2 an incoming message,
    /// and neither can be edited. bodyType is the category from ClassifyBody.
    /// </summary>
    internal sealed class Record : BaseErrorInfo
    {
        private string label;

        /// <summary>
        /// Frames of one delivery in the order they were added; DecodeSections joins their
        /// payloads.
        /// </summary>
        private ObjectList frames = new ObjectList();

        /// <summary>
        /// Lazy cache of EncodeSections, filled by the first GetEncoded call and reset to null by
        /// Clear.
        /// </summary>
        private byte[] encoded;

        /// <summary>
        /// Position of the next byte Read hands out from encoded.
        /// </summary>
        private int readOffset;

        /// <summary>
        /// Starts as true, and Clear sets it back to true.
        /// </summary>
        private bool settled = true;

        private AmqpConnection connection;

        private CodecState codecState;

        private Block block;

        private int channel;

        private HeaderSection header;

        private AmqpValue deliveryAnnotations;

        private AmqpValue messageAnnotations;

        private PropertiesSection properties;

        private ApplicationPropertiesSection applicationProperties;

        private AmqpValue body;

        private AmqpValue footer;

        private bool complete;

        private long deliveryId;

        /// <summary>
        /// Category from ClassifyBody, set when a body section is decoded; the value 16 keeps
        /// content type and encoding when encoding.
        /// </summary>
        private int bodyType;

        private int direction;

        public string GetContentEncoding()
        {
            if (properties != null)
            {
                return properties.GetContentEncoding();
            }
            return "";
        }

        public string GetContentType()
        {
            if (properties != null)
            {
                return properties.GetContentType();
            }
            return "";
        }

        /// <summary>
        /// Returns an empty string when there is no properties section; otherwise returns the id as
        /// text or JSON, following the connection's JSON setting.
        /// </summary>
        public string GetMessageId()
        {
            if (properties != null)
            {
                return properties.GetMessageId(UseSimpleJson());
            }
            return "";
        }

        public bool IsSettled()
        {
            return settled;
        }

        /// <summary>
        /// Creates the properties section on first use so an id can be set on a fresh message;
        /// throws error 605 for messages marked outgoing or incoming.
        /// </summary>
        public void SetMessageId(string value)
        {
            EnsureEditable();
            if (properties == null)
            {
                properties = new PropertiesSection();
            }
            properties.SetMessageId(value);
        }

        public void SetSettled(bool value)
        {
            settled = value;
        }

        public void SetDirection(int value)
        {
            direction = value;
        }

        public int GetBodyType()
        {
            return this.bodyType;
        }

        public Record()
        {
            Clear();
        }

        public CodecState GetCodecState()
        {
            return codecState;
        }

        public Block GetBlock()
        {
            return block;
        }

        public void SetConnection(AmqpConnection value)
        {
            connection = value;
        }

        public void SetCodecState(CodecState value)
        {
            codecState = value;
        }

        public void SetBlock(Block value)
        {
            block = value;
        }

        public void SetChannel(int value)
        {
            channel = value;
        }

        public Frame GetFrame(int index)
        {
            return (Frame)frames[index];
        }

        public void AddFrame(Frame frame)
        {
            frames.Add(frame);
        }

        public int GetFrameCount()
        {
            return frames.Count;
        }

        public void SetComplete(bool value)
        {
            complete = value;
        }

        public bool IsComplete()
        {
            return complete;
        }

        public long GetDeliveryId()
        {
            return deliveryId;
        }

        public void SetDeliveryId(long value)
        {
            deliveryId = value;
        }

        /// <summary>
        /// Simple JSON is used whenever no connection is attached.
        /// </summary>
        public bool UseSimpleJson()
        {
            return connection == null || connection.UsesSimpleJson();
        }

        /// <summary>
        /// Deep-copies header, properties, application properties and body, but shares the frames
        /// list, connection, codec state and block with the other record. Delivery annotations,
        /// message annotations, footer, the encoded cache, the read offset and direction are not
        /// copied.
        /// </summary>
        public void CopyFrom(Record other)
        {
            label = other.label;
            if (other.header != null)
            {
                header = new HeaderSection();
                header.CopyFrom(other.header);
            }
            if (other.properties != null)
            {
                properties = new PropertiesSection();
                properties.CopyFrom(other.properties);
            }
            if (other.applicationProperties != null)
            {
                applicationProperties = new ApplicationPropertiesSection();
                applicationProperties.CopyFrom(other.applicationProperties);
            }
            if (other.body != null)
            {
                body = other.body.Clone();
            }
            settled = other.settled;
            connection = other.connection;
            codecState = other.codecState;
            block = other.block;
            channel = other.channel;
            frames = other.frames;
            complete = other.complete;
            deliveryId = other.deliveryId;
            bodyType = other.bodyType;
            settled = other.settled;
        }

        /// <summary>
        /// The constructor also calls this. It gives a fresh frames list instead of emptying the
        /// current one, so a record that shares that list through CopyFrom keeps its frames.
        /// </summary>
        public void Clear()
        {
            header = null;
            deliveryAnnotations = null;
            messageAnnotations = null;
            properties = null;
            applicationProperties = null;
            body = null;
            footer = null;
            label = "";
            encoded = null;
            readOffset = 0;
            codecState = null;
            block = null;
            channel = 0;
            frames = new ObjectList();
            complete = false;
            deliveryId = 0L;
            bodyType = 0;
            settled = true;
            direction = 0;
            connection = null;
        }

        /// <summary>
        /// Concatenates the encoded header, properties, application properties and body, in that
        /// order; delivery annotations, message annotations and footer are not written. Unless
        /// bodyType is 16, content type and encoding are removed from the properties first, which
        /// changes the properties section itself and not just the output.
        /// </summary>
        private byte[] EncodeSections()
        {
            PacketBuffer buffer = new PacketBuffer();
            if (header != null)
            {
                buffer.Write(header.Encode());
            }
            if (properties != null)
            {
                if (bodyType != 16)
                {
                    properties.SetContentType(null);
                    properties.SetContentEncoding(null);
                }
                buffer.Write(properties.Encode());
            }
            if (applicationProperties != null)
            {
                buffer.Write(applicationProperties.Encode());
            }
            if (body != null)
            {
                buffer.Write(body.Encode());
            }
            return buffer.ToArray();
        }

        public int GetReadOffset()
        {
            return readOffset;
        }

        /// <summary>
        /// Encodes once and returns the cached array after that, so section changes made after the
        /// first call are not reflected until Clear resets the cache.
        /// </summary>
        public byte[] GetEncoded()
        {
            if (encoded == null)
            {
                encoded = EncodeSections();
            }
            return encoded;
        }

        public long GetLength()
        {
            return GetEncoded().Length;
        }

        public long GetRemaining()
        {
            return GetLength() - readOffset;
        }

        /// <summary>
        /// Copies up to maxCount bytes from readOffset into the start of destination, advances the
        /// offset, and returns -1 once everything has been read. Example: 10 encoded bytes with
        /// maxCount 4 give 4, 4, 2, then -1. The GetRemaining call fills encoded before the copy
        /// reads it.
        /// </summary>
        public int Read(byte[] destination, int maxCount)
        {
            if (GetRemaining() <= 0)
            {
                return -1;
            }
            int count = (int)((GetRemaining() > maxCount) ? maxCount : GetRemaining());
            ArrayUtil.Copy(encoded, readOffset, destination, 0, count);
            readOffset += count;
            return count;
        }

        /// <summary>
        /// Joins the payloads of all frames so that a message carried by several frames decodes as
        /// one stream, then decodes sections one after another by descriptor. Header, properties
        /// and application properties become typed copies; annotations, body and footer keep the
        /// generic value. A repeated code overwrites the earlier section, and any unknown code
        /// raises error 601.
        /// </summary>
        public void DecodeSections()
        {
            PacketBuffer buffer = new PacketBuffer();
            for (int i = 0; i < GetFrameCount(); i++)
            {
                buffer.Write(GetFrame(i).GetPayload());
            }
            // Moves back to the start after writing, so decoding begins at the first section.
            buffer.Rewind();
            while (buffer.Remaining() > 0)
            {
                AmqpValue section = new AmqpValue();
                section.Decode(buffer);
                long code = section.GetDescriptor().GetULong();
                if (code == 112)
                {
                    header = new HeaderSection();
                    header.CopyFrom(section);
                }
                else if (code == 113)
                {
                    deliveryAnnotations = section;
                }
                else if (code == 114)
                {
                    messageAnnotations = section;
                }
                else if (code == 115)
                {
                    properties = new PropertiesSection();
                    properties.CopyFrom(section);
                }
                else if (code == 116)
                {
                    applicationProperties = new ApplicationPropertiesSection();
                    applicationProperties.CopyFrom(section);
                }
                else if (code == 119 || code == 117 || code == 118)
                {
                    body = section;
                    // Codes 117, 118 and 119 all count as body; the last one decoded wins and sets
                    // bodyType.
                    bodyType = ClassifyBody(section);
                }
                else
                {
                    if (code != 120)
                    {
                        throw new ArchiveException(601, "Malformed data.");
                    }
                    footer = section;
                }
            }
        }

        /// <summary>
        /// Flattens the map into alternating key and value strings, so the result is as long as the
        /// field count; for example, two entries give k1, v1, k2, v2. Null values become "(null)",
        /// and the listed numeric and boolean types use their ToString. Any other type goes through
        /// GetString, and if that throws an ArchiveException, its description is stored as the
        /// value instead of failing the whole call.
        /// </summary>
        public string[] GetApplicationProperties()
        {
            if (applicationProperties == null)
            {
                return new string[0];
            }
            string[] result = new string[applicationProperties.GetCount()];
            for (int i = 0; i < applicationProperties.GetCount(); i += 2)
            {
                result[i] = applicationProperties.GetField(i).GetString();
                AmqpValue value = applicationProperties.GetField(i + 1);
                if (value.IsNull())
                {
                    result[i + 1] = "(null)";
                    continue;
                }
                if (value.IsBoolean())
                {
                    result[i + 1] = value.GetBoolean().ToString() ?? "";
                    continue;
                }
                if (value.IsUByte())
                {
                    result[i + 1] = value.GetUByte().ToString() ?? "";
                    continue;
                }
                if (value.IsUShort())
                {
                    result[i + 1] = value.GetUShort().ToString() ?? "";
                    continue;
                }
                if (value.IsUInt())
                {
                    result[i + 1] = value.GetUInt().ToString() ?? "";
                    continue;
                }
                if (value.IsULong())
                {
                    result[i + 1] = value.GetULong().ToString() ?? "";
                    continue;
                }
                if (value.IsByte())
                {
                    result[i + 1] = value.GetByte().ToString() ?? "";
                    continue;
                }
                if (value.IsShort())
                {
                    result[i + 1] = value.GetShort().ToString() ?? "";
                    continue;
                }
                if (value.IsInt())
                {
                    result[i + 1] = value.GetInt().ToString() ?? "";
                    continue;
                }
                if (value.IsLong())
                {
                    result[i + 1] = value.GetLong().ToString() ?? "";
                    continue;
                }
                if (value.IsFloat())
                {
                    result[i + 1] = value.GetFloat().ToString() ?? "";
                    continue;
                }
                try
                {
                    result[i + 1] = applicationProperties.GetField(i + 1).GetString();
                }
                catch (ArchiveException ex)
                {
                    result[i + 1] = ex.GetDescription();
                }
            }
            return result;
        }

        /// <summary>
        /// Only direction 0 allows edits; 1 and 2 throw error 605 with a message that says which
        /// side.
        /// </summary>
        private void EnsureEditable()
        {
            if (direction == 1)
            {
                throw new ArchiveException(605, "Outgoing messages cannot be edited.");
            }
            if (direction == 2)
            {
                throw new ArchiveException(605, "Incoming messages cannot be edited.");
            }
        }

        /// <summary>
        /// Groups the body's format code into a small category number, and several codes can share
        /// one: 65, 66 and 86 all give 1, while 160 and 176 give 16, the category EncodeSections
        /// checks. Any unlisted code gives 19.
        /// </summary>
        private int ClassifyBody(AmqpValue value)
        {
            switch (value.GetFormatCode())
            {
                case 64:
                    return 0;
                case 65:
                case 66:
                case 86:
                    return 1;
                case 80:
                    return 2;
                case 96:
                    return 3;
                case 67:
                case 82:
                case 112:
                    return 4;
                case 68:
                case 83:
                case 128:
                    return 5;
                case 81:
                    return 6;
                case 97:
                    return 7;
                case 84:
                case 113:
                    return 8;
                case 85:
                case 129:
                    return 9;
                case 114:
                    return 10;
                case 130:
                    return 11;
                case 116:
                case 132:
                case 148:
                    return 12;
                case 115:
                    return 13;
                case 152:
                    return 15;
                case 131:
                    return 14;
                case 160:
                case 176:
                    return 16;
                case 163:
                case 179:
                    return 18;
                case 161:
                case 177:
                    return 17;
                default:
                    return 19;
            }
        }
    }
}
