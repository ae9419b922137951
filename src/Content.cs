/*
 * Carries one file's name and raw bytes; Compression reads the header and payload from data.
 */
namespace PelriDor
{
    class Content
    {
        public string fileName;
        public byte[] data;
        public int index = -1;
    }
}
