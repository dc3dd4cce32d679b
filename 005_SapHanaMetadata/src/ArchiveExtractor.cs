/*
 * Drives extraction of an archive on behalf of an updater object. Open builds an ArchiveReader
 * over the stream and parses its metadata. The file accessors, ExtractFolders and ExtractFile then
 * read that reader's Folders and Files. ExtractFolders decodes only folders that hold at least one
 * file the updater reports as needing an update, sending output through a ChunkedWriteStream.
 * ExtractFile handles entries without data by writing an empty item. Open must run before any
 * other member, because reader stays null until then.
 */
using SapHana.Metadata;

namespace SapHana.Metadata
{
    internal sealed class ArchiveExtractor
    {
        private ArchiveReader reader;

        public ArchiveExtractor()
        {
        }

        public void Open(ArchiveStream stream, string password)
        {
            reader = new ArchiveReader(stream, password);
            reader.ReadDatabase();
        }

        public int GetFileCount()
        {
            return reader.Files.v();
        }

        public FileTimeInfo GetFile(int index)
        {
            return reader.Files.H(index);
        }

        /// <summary>
        /// A folder is decoded whole or not at all: one file in it that needs an update is enough
        /// to decode the entire folder, with coders prepared against the updater first.
        /// </summary>
        public void ExtractFolders(ArchiveUpdateBase updater, string tempPath, ArchiveStream input)
        {
            for (int i = 0; i < reader.Folders.v(); i++)
            {
                Folder folder = reader.Folders.i(i);
                bool flag = false;
                for (int j = 0; j < folder.FileIndices.v(); j++)
                {
                    if (updater.NeedsUpdate(folder.FileIndices.P(j)))
                    {
                        flag = true;
                        break;
                    }
                }
                if (flag)
                {
                    ArchiveReader.PrepareFolderDecryption(folder, i, updater, false, "");
                    ChunkedWriteStream output = new ChunkedWriteStream(folder, reader.Files, updater);
                    ArchiveReader.DecodeFolder(folder, folder.FolderPackStreams, tempPath, input, output);
                    output.Close();
                }
            }
        }

        /// <summary>
        /// Only entries without data are accepted. A directory gets no WriteData call, while a
        /// plain file gets one zero-length write before FinishItem.
        /// </summary>
        public void ExtractFile(ArchiveUpdateBase updater, int index)
        {
            FileTimeInfo file = GetFile(index);
            if (file.HasData())
            {
                throw new ArchiveException("The file is not empty:" + file.Name);
            }
            if (!updater.NeedsUpdate(index))
            {
                return;
            }
            updater.OpenItemStream(index, file.IsDirectory);
            if (!file.IsDirectory)
            {
                byte[] bs = new byte[0];
                updater.WriteData(index, bs, 0, 0);
            }
            updater.FinishItem(index, -1);
        }

        public void Close()
        {
            reader.Rewind();
        }

        public void SetStream(ArchiveStream stream)
        {
            reader.SetStream(stream);
        }
    }
}
