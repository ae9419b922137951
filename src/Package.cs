using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PelriDor
{
    /// <summary>
    /// A PAK archive, version 1: a header of entries, each a little-endian 32 bit offset of the
    /// entry's data followed by its zero-terminated ASCII name, closed by one more offset that
    /// equals the archive's size; the entries' data follows the header.
    /// </summary>
    class Package
    {
        // The list position is the entry's index; a removed entry leaves null so that every
        // other entry keeps its index.
        private List<Content> entries = new List<Content>();

        public void New()
        {
            entries.Clear();
        }

        public bool Open(string fileName)
        {
            New();
            byte[] archive;
            try
            {
                archive = File.ReadAllBytes(fileName);
            }
            catch
            {
                return false;
            }
            if (archive.Length < 4)
            {
                return false;
            }

            // The header ends where the first entry's data begins.
            long headerEnd = BitConverter.ToUInt32(archive, 0);
            if (headerEnd < 4 || headerEnd > archive.Length)
            {
                return false;
            }

            List<string> names = new List<string>();
            List<long> offsets = new List<long>();
            int pos = 0;
            for (;;)
            {
                long offset = BitConverter.ToUInt32(archive, pos);
                if (offset < headerEnd || offset > archive.Length ||
                    (offsets.Count != 0 && offset < offsets[offsets.Count - 1]))
                {
                    return false;
                }
                offsets.Add(offset);
                pos += 4;
                if (pos == headerEnd)
                {
                    break;
                }

                int end = Array.IndexOf(archive, (byte)0, pos, (int)headerEnd - pos);
                // The name must end inside the header and leave room for the next offset.
                if (end == -1 || end + 1 + 4 > headerEnd)
                {
                    return false;
                }
                names.Add(Encoding.ASCII.GetString(archive, pos, end - pos));
                pos = end + 1;
            }
            if (offsets[offsets.Count - 1] != archive.Length)
            {
                return false;
            }

            for (int i = 0; i != names.Count; i++)
            {
                Content content = new Content();
                content.fileName = names[i];
                content.data = new byte[offsets[i + 1] - offsets[i]];
                Buffer.BlockCopy(archive, (int)offsets[i], content.data, 0, content.data.Length);
                Add(content);
            }
            return true;
        }

        public Content Get(int index)
        {
            Content content = new Content();
            if (index >= 0 && index < entries.Count && entries[index] != null)
            {
                content.fileName = entries[index].fileName;
                content.data = entries[index].data;
                content.index = index;
            }
            return content;
        }

        public int Add(Content content)
        {
            Content entry = new Content();
            entry.fileName = content.fileName;
            entry.data = content.data;
            entry.index = entries.Count;
            entries.Add(entry);
            return entry.index;
        }

        public void Set(int index, Content content)
        {
            Content entry = entries[index];
            if (content.fileName != null)
            {
                entry.fileName = content.fileName;
            }
            if (content.data != null)
            {
                entry.data = content.data;
            }
        }

        public void Remove(int index)
        {
            entries[index] = null;
        }

        public bool Save(string fileName)
        {
            List<Content> kept = entries.FindAll(entry => entry != null);

            long offset = 4;
            foreach (Content entry in kept)
            {
                offset += 4 + Encoding.ASCII.GetByteCount(entry.fileName) + 1;
            }

            try
            {
                using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
                {
                    foreach (Content entry in kept)
                    {
                        writer.Write((uint)offset);
                        writer.Write(Encoding.ASCII.GetBytes(entry.fileName));
                        writer.Write((byte)0);
                        offset += entry.data.Length;
                    }
                    writer.Write((uint)offset);
                    foreach (Content entry in kept)
                    {
                        writer.Write(entry.data);
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
