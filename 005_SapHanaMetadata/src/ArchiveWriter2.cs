/*
 * Builds one request segment inside a shared PacketWriter. The constructor remembers where the
 * segment starts and writes a header with placeholder values. Each Add method writes one part's
 * body into the same writer and records the part in a list. Finish then reaches back into the
 * written buffer to patch in the real length and part count. Parts appear in the byte stream in
 * the order the Add calls are made, and Finish must come after the last Add, since bytes written
 * later are not counted.
 */
namespace SapHana.Metadata
{
	internal sealed class ArchiveWriter2
	{
		private readonly int segmentNumber;

		private readonly int segmentKind;

		private readonly int messageType;

		private readonly int commit;

		private readonly int commandOptions;

		private readonly int segmentStart;

		private readonly PacketWriter writer;

		/// <summary>
		/// Holds parts in call order. Its count is what Finish stores in the header, so a part
		/// written to the writer but never added here is left out of that count.
		/// </summary>
		private readonly ItemList3<Part> parts = new ItemList3<Part>();

		public ArchiveWriter2(int segmentNumber, int messageType, PacketWriter writer)
		{
			this.segmentNumber = segmentNumber;
			segmentKind = 1;
			this.messageType = messageType;
			// Commit is 1 and command options 8 only for message types 2, 13 and 71; every other
			// message type gets 0 for both.
			commit = ((2 != messageType && 13 != messageType && 71 != messageType) ? 0 : 1);
			commandOptions = ((2 != messageType && 13 != messageType && 71 != messageType) ? 0 : 8);
			this.writer = writer;
			// Taken before WriteHeader runs, so the header bytes fall inside the segment length
			// that Finish computes.
			segmentStart = writer.GetLength();
			WriteHeader();
		}

		private void WriteHeader()
		{
			// Finish overwrites the bytes at offset 0 and offset 8 of this header with the segment
			// length and part count, so whatever is written there now only holds the place.
			ByteWriter.WriteInt8(writer, 0);
			ByteWriter.WriteInt8(writer, segmentStart - 32);
			ByteWriter.WriteRawInt(writer, 0);
			ByteWriter.WriteRawInt(writer, segmentNumber);
			ByteWriter.WriteTinyInt(writer, segmentKind);
			ByteWriter.WriteTinyInt(writer, messageType);
			ByteWriter.WriteTinyInt(writer, commit);
			ByteWriter.WriteTinyInt(writer, commandOptions);
			ByteWriter.WriteLong(writer, 0L);
		}

		public void AddText(string text)
		{
			ClientInfoPart clientInfoPart = new ClientInfoPart(text, writer);
			clientInfoPart.WriteBody();
			parts.Add(clientInfoPart);
			clientInfoPart.Finish();
		}

		public void AddMapping(string user, string value, IndexMap<string, HanaAuthMethod> methods)
		{
			AuthMethodListPart authMethodListPart = new AuthMethodListPart(writer, user, value, methods);
			authMethodListPart.WriteBody();
			parts.Add(authMethodListPart);
			authMethodListPart.Finish();
		}

		public void AddTypedPair(string user, string value, HanaAuthMethod method)
		{
			AuthStartPart authStartPart = new AuthStartPart(writer, user, value, method);
			authStartPart.WriteBody();
			parts.Add(authStartPart);
			authStartPart.Finish();
		}

		public void AddHeader(HanaConnectionSettings settings)
		{
			FieldMetadataPart fieldMetadataPart = new FieldMetadataPart(writer);
			fieldMetadataPart.AddField(44, 29, "2.2.6-8c722062a23edf49f36f1af73a5a2c5e70910ee2");
			fieldMetadataPart.AddField(45, 29, settings.Database);
			fieldMetadataPart.AddField(46, 3, 14);
			fieldMetadataPart.AddField(23, 3, 7);
			fieldMetadataPart.AddField(15, 3, 2);
			fieldMetadataPart.AddField(17, 3, 5);
			fieldMetadataPart.AddField(42, 3, 0);
			fieldMetadataPart.AddField(2, 28, true);
			fieldMetadataPart.AddField(14, 28, true);
			fieldMetadataPart.AddField(36, 28, true);
			fieldMetadataPart.AddField(39, 28, true);
			fieldMetadataPart.AddField(43, 28, true);
			fieldMetadataPart.WriteBody();
			fieldMetadataPart.Finish();
			parts.Add(fieldMetadataPart);
		}

		public void AddLabel(string commandText)
		{
			CommandTextPart commandTextPart = new CommandTextPart(writer, commandText);
			commandTextPart.WriteBody();
			parts.Add(commandTextPart);
			commandTextPart.Finish();
		}

		/// <summary>
		/// Unlike the other Add methods, this writes nothing. The caller must already have written
		/// this part's bytes into the writer, or the header count will cover a part whose body is
		/// not in the segment.
		/// </summary>
		public void AddEntry(ParameterPart part)
		{
			parts.Add(part);
		}

		public void AddRow(object[] values, ParameterInfo[] parameters)
		{
			ParameterPart parameterPart = new ParameterPart(writer, parameters);
			parameterPart.SetValues(values);
			parameterPart.WriteBody();
			parts.Add(parameterPart);
			parameterPart.Finish();
		}

		public void AddRaw(byte[] resultSetId)
		{
			ResultSetIdPart resultSetIdPart = new ResultSetIdPart(writer, resultSetId);
			resultSetIdPart.WriteBody();
			parts.Add(resultSetIdPart);
			resultSetIdPart.Finish();
		}

		public void AddFullRecord(int isolationLevel, string firstClientName, int firstLockTimeout, int commitMode, string secondClientName, int secondLockTimeout)
		{
			ConnectOptionsPart connectOptionsPart = new ConnectOptionsPart(writer);
			connectOptionsPart.AddIsolationLevel(isolationLevel);
			connectOptionsPart.AddClientName(firstClientName);
			connectOptionsPart.AddLockTimeout(firstLockTimeout);
			connectOptionsPart.AddCommitMode(commitMode);
			connectOptionsPart.AddClientName(secondClientName);
			connectOptionsPart.AddLockTimeout(secondLockTimeout);
			connectOptionsPart.WriteBody();
			parts.Add(connectOptionsPart);
			connectOptionsPart.Finish();
		}

		public void AddBlob(byte[] row)
		{
			BatchParamsPart batchParamsPart = new BatchParamsPart(writer);
			batchParamsPart.AddBatchRow(row);
			batchParamsPart.WriteBody();
			parts.Add(batchParamsPart);
			batchParamsPart.Finish();
		}

		public void AddChunk(byte[] data)
		{
			BinaryPart binaryPart = new BinaryPart(writer, data);
			binaryPart.WriteBody();
			binaryPart.Finish();
			parts.Add(binaryPart);
		}

		public void AddCount(int fetchSize)
		{
			FetchSizePart fetchSizePart = new FetchSizePart(writer, fetchSize);
			fetchSizePart.WriteBody();
			fetchSizePart.Finish();
			parts.Add(fetchSizePart);
		}

		/// <summary>
		/// A null list is skipped entirely, adding neither a part nor any bytes.
		/// </summary>
		public void AddList(ItemList3<string> values)
		{
			if (values != null)
			{
				StringListPart stringListPart = new StringListPart(writer, values);
				stringListPart.WriteBody();
				stringListPart.Finish();
				parts.Add(stringListPart);
			}
		}

		public void AddSized(byte[] locatorId, long offset, int length)
		{
			LobWritePart lobWritePart = new LobWritePart(writer, locatorId, offset, length);
			lobWritePart.WriteBody();
			lobWritePart.Finish();
			parts.Add(lobWritePart);
		}

		public void Finish()
		{
			byte[] buffer = writer.GetBytes();
			// The length covers the header plus every part body. For example, a segment that
			// started at offset 32 with the writer now at 152 gives 120.
			int segmentLength = writer.GetLength() - segmentStart;
			ByteWriter.WriteIntLE(buffer, segmentStart, segmentLength);
			// The count comes from the recorded list, not from the bytes, so it includes parts
			// passed to AddEntry.
			ByteWriter.WriteShortLE(buffer, segmentStart + 8, parts.GetCount());
		}

		/// <summary>
		/// The index goes straight to the list; this method does no range check of its own.
		/// </summary>
		public Part GetEntry(int index)
		{
			return parts.GetItem(index);
		}

		public int EntryCount()
		{
			return parts.GetCount();
		}
	}
}
