// Stand-in for tar_cs (tar-cs library): TarWriter and TarReader as a thin adapter over
// System.Formats.Tar (ustar entries; pax for names longer than 100 bytes).
using System;
using System.IO;
using System.Text;
using System.Formats.Tar;

namespace tar_cs
{
    public interface ITarHeader
    {
        string FileName { get; }
    }

    internal sealed class EntryHeader : ITarHeader
    {
        public EntryHeader(TarEntry entry)
        {
            Entry = entry;
        }

        public TarEntry Entry { get; private set; }

        public string FileName => Entry.Name;
    }

    public class TarWriter : IDisposable
    {
        private readonly System.Formats.Tar.TarWriter _writer;

        public TarWriter(Stream writeStream)
        {
            _writer = new System.Formats.Tar.TarWriter(writeStream, TarEntryFormat.Ustar, leaveOpen: true);
        }

        public void Write(Stream data, long size, string name)
        {
            var entry = CreateEntry(TarEntryType.RegularFile, name);
            entry.ModificationTime = DateTimeOffset.Now;
            if (data.CanSeek && data.Length - data.Position == size)
            {
                entry.DataStream = data;
            }
            else
            {
                var copy = new MemoryStream();
                var buffer = new byte[81920];
                var left = size;
                while (left > 0)
                {
                    var read = data.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                    if (read <= 0)
                    {
                        break;
                    }
                    copy.Write(buffer, 0, read);
                    left -= read;
                }
                copy.Position = 0;
                entry.DataStream = copy;
            }
            _writer.WriteEntry(entry);
        }

        public void WriteDirectoryEntry(string path)
        {
            path = path.Replace(Path.DirectorySeparatorChar, '/');
            if (!path.EndsWith("/"))
            {
                path += "/";
            }
            var entry = CreateEntry(TarEntryType.Directory, path);
            entry.ModificationTime = DateTimeOffset.Now;
            _writer.WriteEntry(entry);
        }

        private static TarEntry CreateEntry(TarEntryType type, string name)
        {
            if (Encoding.UTF8.GetByteCount(name) <= 100)
            {
                return new UstarTarEntry(type, name);
            }
            return new PaxTarEntry(type, name);
        }

        // Writes the end-of-archive blocks; the stream itself stays open, as with tar_cs.
        public void Dispose()
        {
            _writer.Dispose();
        }
    }

    public class TarReader
    {
        private readonly System.Formats.Tar.TarReader _reader;
        private EntryHeader _current;

        public TarReader(Stream tarredData)
        {
            _reader = new System.Formats.Tar.TarReader(tarredData, leaveOpen: true);
        }

        public ITarHeader FileInfo => _current;

        // Moves to the next entry; with skipData the entry's data is passed over unread.
        public bool MoveNext(bool skipData)
        {
            while (true)
            {
                var entry = _reader.GetNextEntry(copyData: false);
                if (entry == null)
                {
                    _current = null;
                    return false;
                }
                if (entry.EntryType == TarEntryType.GlobalExtendedAttributes)
                {
                    continue;
                }
                _current = new EntryHeader(entry);
                return true;
            }
        }

        // Copies the current entry's data into the stream.
        public void Read(Stream dataDestination)
        {
            if (_current != null && _current.Entry.DataStream != null)
            {
                _current.Entry.DataStream.CopyTo(dataDestination);
            }
        }

        // Extracts every remaining entry under destDirectory, creating folders as needed.
        public void ReadToEnd(string destDirectory)
        {
            while (MoveNext(false))
            {
                var name = FileInfo.FileName;
                var totalPath = destDirectory + Path.DirectorySeparatorChar + name;
                if (_current.Entry.EntryType == TarEntryType.Directory || name.EndsWith("/") || name.EndsWith("\\"))
                {
                    Directory.CreateDirectory(totalPath);
                    continue;
                }
                var directory = Path.GetDirectoryName(totalPath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                using (var file = File.Create(totalPath))
                {
                    Read(file);
                }
            }
        }
    }
}
