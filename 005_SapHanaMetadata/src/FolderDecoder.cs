/*
 * Builds and runs a graph of coders for one folder. Decode turns packed data into one output, and
 * ExecuteFolder encodes a source while recording the folder's pack streams, bind pairs and unpack
 * sizes. Each binding joins one coder's output to another coder's input through a TempFileBuffer,
 * held in memory or in a temp file under tempPath. ScheduleCoders wires the graph and orders the
 * coders so each runs after all coders feeding it, then RunCoders calls Code on each in that
 * order. Buffers are closed in finally blocks, and the lists keep growing across calls until
 * ResetState clears them.
 */
namespace SapHana.Metadata
{
    internal sealed class FolderDecoder
    {
        /// <summary>
        /// Coders in folder order; every binding and every index list refers to positions in this
        /// list.
        /// </summary>
        private CoderList coders = new CoderList();
        /// <summary>
        /// Every TempFileBuffer created during wiring, closed later by CloseOutputs.
        /// </summary>
        private OutStreamList tempBuffers = new OutStreamList();
        /// <summary>
        /// CoderBinding entries. If this list is empty at wiring time, a linear chain 0→1→…→n-1 is
        /// created.
        /// </summary>
        private PropertyList bindings = new PropertyList();
        /// <summary>
        /// Sizes that RunCoders collects from each input stream's written count, in execution
        /// order.
        /// </summary>
        private NumberList unpackSizes = new NumberList();
        /// <summary>
        /// Coder indexes in run order, built by ScheduleCoders.
        /// </summary>
        private IndexList executionOrder = new IndexList();
        /// <summary>
        /// Final outputs. Index 0 is the caller's output, and temp buffers for any extra unbound
        /// coder outputs are appended after it.
        /// </summary>
        private FolderList outputs = new FolderList();
        /// <summary>
        /// When empty, temp buffers stay in memory; otherwise they use files under this path.
        /// </summary>
        private string tempPath = "";
        private IInputStream input;

        public void AddCoder(Coder coder)
        {
            this.coders.L(coder);
        }

        public void AddBinding(int sourceCoder, int sourceIndex, int targetCoder, int targetIndex)
        {
            this.bindings.L(new CoderBinding(sourceCoder, sourceIndex, targetCoder, targetIndex));
        }

        /// <summary>
        /// Each binding gets a new temp buffer that becomes the source coder's output and the
        /// target coder's input, so the target reads what the source wrote. The external input, if
        /// set, goes to input 0 of the first coder that has no upstream binding. Every coder
        /// stream, counted by GetNumStreams, that has no outgoing binding then gets an output: the
        /// first gets outputs[0], and later ones get new temp buffers appended to outputs.
        /// </summary>
        public void WireCoders()
        {
            if (this.bindings.v() == 0)
            {
                this.CreateDefaultBindings();
            }
            for (int index = 0; index < this.bindings.v(); index++)
            {
                CoderBinding binding = this.bindings.GetPropertyAt(index);
                TempFileBuffer buffer = new TempFileBuffer(this.tempPath);
                this.coders.GetCoderAt(binding.SourceCoder).SetOutStream(binding.SourceIndex, buffer);
                this.coders.GetCoderAt(binding.TargetCoder).SetInStream(binding.TargetIndex, buffer);
                this.tempBuffers.L(buffer);
            }
            if (this.input != null)
            {
                IndexList inputCoders = this.GetInputCoders();
                if (inputCoders.v() > 0)
                {
                    this.coders.GetCoderAt(inputCoders.P(0)).SetInStream(0, this.input);
                }
            }
            // Outputs are wired here only when a caller output was added beforehand, as
            // ExecuteFolder does through AddOutput; Decode attaches its output later through
            // SetOutput.
            if (this.outputs.v() > 0)
            {
                bool firstOutputUsed = false;
                for (int coderIndex = 0; coderIndex < this.coders.v(); coderIndex++)
                {
                    Coder coder = this.coders.GetCoderAt(coderIndex);
                    for (int streamIndex = 0; streamIndex < coder.GetNumStreams(); streamIndex++)
                    {
                        if (this.FindBindingForOutput(coderIndex, streamIndex) == null)
                        {
                            IOutputStream output = null;
                            if (!firstOutputUsed)
                            {
                                output = this.outputs.GetFolderAt(0);
                                coder.SetOutStream(streamIndex, output);
                                firstOutputUsed = true;
                            }
                            else
                            {
                                output = new TempFileBuffer(this.tempPath);
                                this.tempBuffers.L((TempFileBuffer)output);
                                coder.SetOutStream(streamIndex, output);
                                this.outputs.L(output);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls Close on each temp buffer, which also rewinds its read position; null entries are
        /// skipped.
        /// </summary>
        public void CloseOutputs()
        {
            for (int index = 0; index < this.tempBuffers.v(); index++)
            {
                TempFileBuffer buffer = this.tempBuffers.GetOutStreamAt(index);
                if (buffer != null)
                {
                    buffer.Close();
                }
            }
        }

        /// <summary>
        /// Orders coders level by level. First come all coders with no upstream binding, then,
        /// repeatedly, the downstream coders whose upstream coders are all scheduled, until a level
        /// comes out empty. For example, bindings 0→1 and 1→2 give the order 0, 1, 2.
        /// </summary>
        public void ScheduleCoders()
        {
            this.WireCoders();
            IndexList inputCoders = this.GetInputCoders();
            this.executionOrder.F(inputCoders);
            IndexList current = inputCoders;
            while (current != null && current.v() > 0)
            {
                IndexList next = this.GetNextCoders(current);
                this.executionOrder.F(next);
                current = next;
            }
        }

        /// <summary>
        /// Clears all lists and the input so the instance can be reused for another folder;
        /// tempPath is kept.
        /// </summary>
        public void ResetState()
        {
            this.coders.J();
            this.tempBuffers.J();
            this.bindings.J();
            this.executionOrder.J();
            this.unpackSizes.J();
            this.outputs.J();
            this.input = null;
        }

        /// <summary>
        /// The order matters. Coders are loaded and wired first, then pack streams are bound to the
        /// input coders, the caller's output is attached to the single terminal coder, and reported
        /// lengths are set from the folder's unpack sizes, all before anything runs. Any failure
        /// other than ZipAbortException is wrapped; for folders that use AES it becomes error 105
        /// with the password message in place of the original exception.
        /// </summary>
        public void Decode(Folder folder, PackList packs, ArchiveStream stream, IOutputStream output)
        {
            ArchiveStream source = stream;
            this.coders.F(folder.Coders);
            this.ScheduleCoders();
            this.BindPackStreams(folder, packs, source);
            this.SetOutput(output);
            this.ApplyUnpackSizes(folder.UnpackSizes);
            try
            {
                this.RunCoders();
                this.MergeOutputs();
            }
            catch (ZipAbortException abort)
            {
                // An abort is rethrown as it is, without wrapping.
                throw abort;
            }
            catch (System.Exception ex)
            {
                if (folder.UsesAes())
                {
                    throw new ArchiveException(105, "The password is missing or incorrect.");
                }
                throw new ArchiveException(ex);
            }
            finally
            {
                this.CloseOutputs();
            }
        }

        /// <summary>
        /// Chains coders in list order: output 0 of coder i feeds input 0 of coder i+1. With zero
        /// or one coder, no bindings are made.
        /// </summary>
        private void CreateDefaultBindings()
        {
            int index = 0;
            while (index < this.coders.v() - 1)
            {
                this.AddBinding(index, 0, index + 1, 0);
                index++;
            }
        }

        /// <summary>
        /// Returns the first binding that starts at this coder stream, or null when the stream is
        /// unbound and so becomes a final output.
        /// </summary>
        private CoderBinding FindBindingForOutput(int coderIndex, int streamIndex)
        {
            for (int index = 0; index < this.bindings.v(); index++)
            {
                CoderBinding binding = this.bindings.GetPropertyAt(index);
                if (binding.SourceCoder == coderIndex && binding.SourceIndex == streamIndex)
                {
                    return binding;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects coders fed by the current level that are not already collected and not yet
        /// scheduled, and whose upstream coders are all scheduled. A coder with two sources
        /// therefore waits until both have been scheduled.
        /// </summary>
        private IndexList GetNextCoders(IndexList current)
        {
            IndexList result = new IndexList();
            for (int index = 0; index < current.v(); index++)
            {
                int coderIndex = current.P(index);
                IndexList downstream = this.GetDownstreamCoders(coderIndex);
                for (int n = 0; n < downstream.v(); n++)
                {
                    if (!result.m(downstream.P(n)) && !this.executionOrder.m(downstream.P(n))
                        && this.AreAllScheduled(this.GetUpstreamCoders(downstream.P(n))))
                    {
                        result.L(downstream.P(n));
                    }
                }
            }
            return result;
        }

        private bool AreAllScheduled(IndexList coderIndices)
        {
            for (int index = 0; index < coderIndices.v(); index++)
            {
                if (!this.executionOrder.m(coderIndices.P(index)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Coders that are never the target of a binding; these read from pack streams or from the
        /// external input.
        /// </summary>
        private IndexList GetInputCoders()
        {
            IndexList result = new IndexList();
            for (int coderIndex = 0; coderIndex < this.coders.v(); coderIndex++)
            {
                if (this.GetUpstreamCoders(coderIndex).v() == 0)
                {
                    result.L(coderIndex);
                }
            }
            return result;
        }

        /// <summary>
        /// Coders that are never the source of a binding; SetOutput requires exactly one.
        /// </summary>
        private IndexList GetOutputCoders()
        {
            IndexList result = new IndexList();
            for (int coderIndex = 0; coderIndex < this.coders.v(); coderIndex++)
            {
                if (this.GetDownstreamCoders(coderIndex).v() == 0)
                {
                    result.L(coderIndex);
                }
            }
            return result;
        }

        private IndexList GetUpstreamCoders(int coderIndex)
        {
            IndexList result = new IndexList();
            for (int index = 0; index < this.bindings.v(); index++)
            {
                if (this.bindings.GetPropertyAt(index).TargetCoder == coderIndex)
                {
                    result.L(this.bindings.GetPropertyAt(index).SourceCoder);
                }
            }
            return result;
        }

        private IndexList GetDownstreamCoders(int coderIndex)
        {
            IndexList result = new IndexList();
            for (int index = 0; index < this.bindings.v(); index++)
            {
                if (this.bindings.GetPropertyAt(index).SourceCoder == coderIndex)
                {
                    result.L(this.bindings.GetPropertyAt(index).TargetCoder);
                }
            }
            return result;
        }

        /// <summary>
        /// Runs each coder once, in execution order. After each run, the written count of every
        /// input stream of that coder is appended to unpackSizes.
        /// </summary>
        private void RunCoders()
        {
            for (int index = 0; index < this.executionOrder.v(); index++)
            {
                Coder coder = this.coders.GetCoderAt(this.executionOrder.P(index));
                coder.Code();
                coder.ValidateOutputs();
                long size = 0L;
                for (int streamIndex = 0; streamIndex < coder.GetInfo().numInStreams; streamIndex++)
                {
                    size = coder.GetInStream(streamIndex).GetWrittenCount();
                    this.unpackSizes.L(size);
                }
            }
        }

        /// <summary>
        /// When there is more than one output, the contents of outputs 1 onward are appended to
        /// output 0 in order, and each buffer is closed after its copy. All temp buffers are then
        /// closed.
        /// </summary>
        private void MergeOutputs()
        {
            if (this.outputs.v() > 1)
            {
                IOutputStream target = this.outputs.GetFolderAt(0);
                for (int index = 1; index < this.outputs.v(); index++)
                {
                    TempFileBuffer buffer = (TempFileBuffer)this.outputs.GetFolderAt(index);
                    CopyTo(buffer, target);
                    buffer.Close();
                }
            }
            CloseOutputs();
        }

        /// <summary>
        /// Reads the buffer from its current read position, and from the start if nothing has been
        /// read yet, until Read returns 0.
        /// </summary>
        private static void CopyTo(TempFileBuffer source, IOutputStream target)
        {
            byte[] chunk = new byte[4096];
            while (true)
            {
                int count = source.Read(chunk, 0, chunk.Length);
                if (count <= 0)
                {
                    break;
                }
                target.Write(chunk, 0, count);
            }
        }

        /// <summary>
        /// Throws unless exactly one coder has no outgoing binding; output 0 of that coder becomes
        /// the caller's stream.
        /// </summary>
        private void SetOutput(IOutputStream output)
        {
            IndexList outputCoders = this.GetOutputCoders();
            if (outputCoders.v() != 1)
            {
                throw new ArchiveException("Destination coder is not unique.");
            }
            this.coders.GetCoderAt(outputCoders.P(0)).SetOutStream(0, output);
        }

        /// <summary>
        /// Gives each input stream of each input coder a window over the archive stream, using the
        /// segment chosen by the folder's next pack stream index. For example, with input coders of
        /// 1 and 2 streams, indices 0, 1 and 2 are used in that order.
        /// </summary>
        private void BindPackStreams(Folder folder, PackList packs, ArchiveStream stream)
        {
            IndexList inputCoders = this.GetInputCoders();
            int packIndex = 0;
            for (int n = 0; n < inputCoders.v(); n++)
            {
                Coder coder = this.coders.GetCoderAt(inputCoders.P(n));
                CoderInfo info = coder.GetInfo();
                for (int streamIndex = 0; streamIndex < info.numInStreams; streamIndex++)
                {
                    PackSegment segment = packs.K(folder.PackStreamIndices.P(packIndex));
                    packIndex++;
                    WindowStream window = new WindowStream(stream, segment.Offset, segment.Size);
                    coder.SetInStream(streamIndex, window);
                    window.SetSourceSynced(info.numInStreams == 1);
                }
            }
        }

        private void AddOutput(IOutputStream output)
        {
            this.outputs.L(output);
        }

        /// <summary>
        /// Creates one segment per output, taking StreamIndex from the output's checksum and Size
        /// from its written byte count.
        /// </summary>
        private PackList BuildPackSegments()
        {
            PackList result = new PackList();
            for (int index = 0; index < this.outputs.v(); index++)
            {
                IOutputStream output = this.outputs.GetFolderAt(index);
                PackSegment segment = new PackSegment();
                segment.StreamIndex = output.GetChecksum();
                segment.Size = output.GetWrittenCount();
                result.L(segment);
            }
            return result;
        }

        /// <summary>
        /// Appends the folder's coders and, when present, its extra properties as bindings; with no
        /// bindings, WireCoders chains the coders.
        /// </summary>
        private void LoadCoders(Folder folder)
        {
            CoderList folderCoders = folder.Coders;
            for (int index = 0; index < folderCoders.v(); index++)
            {
                this.AddCoder(folderCoders.GetCoderAt(index));
            }
            if (folder.ExtraProperties != null)
            {
                this.bindings.F(folder.ExtraProperties);
            }
        }

        /// <summary>
        /// Assigns reported lengths in execution order, one size per output stream of each coder,
        /// and throws if the sizes run out. For example, order 0,1 with one output each uses
        /// sizes[0] for coder 0 and sizes[1] for coder 1.
        /// </summary>
        private void ApplyUnpackSizes(NumberList sizes)
        {
            int sizeIndex = 0;
            for (int index = 0; index < this.executionOrder.v(); index++)
            {
                Coder coder = this.coders.GetCoderAt(this.executionOrder.P(index));
                for (int streamIndex = 0; streamIndex < coder.GetInfo().numOutStreams; streamIndex++)
                {
                    if (sizeIndex >= sizes.v())
                    {
                        throw new ArchiveException("unpacked size invalid");
                    }
                    coder.GetOutStream(streamIndex).SetReportedLength(sizes.C(sizeIndex));
                    sizeIndex++;
                }
            }
        }

        /// <summary>
        /// Turns each binding into flat stream numbers. OutIndex is the count of output streams of
        /// all earlier coders plus the source index, and InIndex is built the same way from input
        /// streams. With one input and one output per coder, binding 0→1 gives OutIndex 0 and
        /// InIndex 1.
        /// </summary>
        public BindOffsetList BuildBindOffsets()
        {
            BindOffsetList result = new BindOffsetList();
            for (int index = 0; index < this.bindings.v(); index++)
            {
                BindPair pair = new BindPair();
                CoderBinding binding = this.bindings.GetPropertyAt(index);
                for (int l = 0; l < binding.SourceCoder; l++)
                {
                    pair.OutIndex += this.coders.GetCoderAt(l).GetInfo().numOutStreams;
                }
                pair.OutIndex += binding.SourceIndex;
                for (int n = 0; n < binding.TargetCoder; n++)
                {
                    pair.InIndex += this.coders.GetCoderAt(n).GetInfo().numInStreams;
                }
                pair.InIndex += binding.TargetIndex;
                result.L(pair);
            }
            return result;
        }

        /// <summary>
        /// Returns a copy, so a later ResetState does not empty the list stored in the folder.
        /// </summary>
        public NumberList GetUnpackSizes()
        {
            NumberList result = new NumberList();
            result.F(this.unpackSizes);
            return result;
        }

        public void SetTempPath(string path)
        {
            this.tempPath = path;
        }

        public void ClearState()
        {
        }

        /// <summary>
        /// Encoding path: load the coders, set the source, and add the caller's output before
        /// scheduling so wiring attaches it, then run. Folder records are built after Flush but
        /// before MergeOutputs, so each pack segment describes its own output before extra outputs
        /// are appended to the first.
        /// </summary>
        public void ExecuteFolder(Folder folder, IInputStream source, IOutputStream output)
        {
            this.LoadCoders(folder);
            this.SetInput(source);
            this.AddOutput(output);
            this.ScheduleCoders();
            try
            {
                this.RunCoders();
                output.Flush();
                folder.FolderPackStreams = this.BuildPackSegments();
                folder.BindPairs = this.BuildBindOffsets();
                folder.UnpackSizes = this.GetUnpackSizes();
                this.MergeOutputs();
            }
            finally
            {
                this.CloseOutputs();
            }
        }

        /// <summary>
        /// Must be called before ScheduleCoders, since WireCoders attaches the input only during
        /// wiring.
        /// </summary>
        public void SetInput(IInputStream source)
        {
            this.input = source;
        }
    }
}
