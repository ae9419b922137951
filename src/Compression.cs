using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace PelriDor
{
    /// <summary>
    /// Detects, extracts the palette from, decompresses and compresses data that begins with a 10
    /// byte header of five little-endian 16 bit fields, followed by the palette and then the
    /// encoded stream.
    /// </summary>
    class Compression
    {
        #region Low Detection

        // This function will detect the type of compression used within the data. Returns
        // a string representing the type of compression found. Will return "compressionX"
        // where X is the number representing the type of compression. Returns "compressionUnknown"
        // if the compression type is unknown. Returns empty if it is not a compressed file.
        // NOTE: Only checks is a header exists and what header. Does not decompress data to confirm
        // compression.
        public string Detect(Content c)
        {
            // All current possible headers are at least 10 bytes in length.
            if (c.data.Length < 10)
            {
                // Less bytes than header exist, cannot be compressed.
                return "";
            }

            // The header is read before any field is checked, so this relies on the length test
            // above to guarantee at least 10 readable bytes.
            Header Temp = GetHeader(c.data);

            // If compressed file then at least one data size field
            // match the data sizes.
            if (Temp.compressedSize + 2 != c.data.Length &&
                Temp.compressedSize != c.data.Length)
            {
                // No size fields, not compressed.
                return "";
            }

            // A nonzero fourth header word means the file has no header of this kind, even when
            // the size fields happen to match.
            if (Temp.unused != 0)
            {
                // Unused header data values, not compressed.
                return "";
            }

            // The palette length must be one of these byte counts. Zero means the file has no
            // palette.
            if (Temp.paletteSize != 000 &&
                Temp.paletteSize != 064 &&
                Temp.paletteSize != 128 &&
                Temp.paletteSize != 192 &&
                Temp.paletteSize != 256 &&
                Temp.paletteSize != 768)
            {
                // Not a valid size of palette, so not compressed.
                return "";
            }

            // Determine compression type
            if (Temp.compressedSize == c.data.Length
                || Temp.compressedSize + 2 == c.data.Length)
            {
                // Method 0 is accepted with either size convention, so a stored file reports its
                // size with or without the two extra bytes.
                if (Temp.compressionMethod == 0x0000)
                {
                    return "compression0";
                }
            }
            // Methods 1 to 3 are accepted only when the size field equals the whole file length.
            if (Temp.compressedSize == c.data.Length)
            {
                if (Temp.compressionMethod == 0x0001)
                {
                    return "compression1";
                }
                if (Temp.compressionMethod == 0x0002)
                {
                    return "compression2";
                }
                if (Temp.compressionMethod == 0x0003)
                {
                    return "compression3";
                }
            }
            // Method 4 is accepted only when the size field is two less than the file length.
            // Compress4 writes its header to match this.
            if (Temp.compressedSize + 2 == c.data.Length)
            {
                if (Temp.compressionMethod == 0x0004)
                {
                    return "compression4";
                }
            }

            // The header looked valid but the method number or the size convention matched none of
            // the known cases.
            return "compressionUnknown";
        }

        #endregion

        #region Header Functions

        // Returns the palette from the compressed data file. Returns NULL if the data does not have valid
        // compressed data.
        public byte[] GetPalette(Content c)
        {
            // The header is read without the length checks that Detect performs, so callers should
            // pass data that Detect has accepted.
            Header Temp = GetHeader(c.data);
            // A palette that runs past the end of the data cannot be read either.
            if (Temp.paletteSize == 0 || 10 + Temp.paletteSize > c.data.Length)
            {
                // No Palette Data
                return null;
            }

            // The palette is taken from the bytes directly after the 10 byte header. For example,
            // a palette size of 768 copies bytes 10 to 777.
            byte[] Palette = new byte[Temp.paletteSize];
            Buffer.BlockCopy(c.data, 10, Palette, 0, Temp.paletteSize);

            return Palette;
        }
        #endregion

        #region Compression External Functions
        #region Decompression External Handler
        // Decompresses the data using the compression method specified within the header.
        public byte[] Decompress(Content c)
        {
            // Dispatch relies on Detect, so a file that Detect rejects always produces null here
            // rather than an exception.
            string CompressionType = Detect(c);

            if (CompressionType == "compression0")
            {
                return Decompress0(c);
            }
            if (CompressionType == "compression1")
            {
                return Decompress1(c);
            }
            if (CompressionType == "compression2")
            {
                return Decompress2(c);
            }
            if (CompressionType == "compression3")
            {
                return Decompress3(c);
            }
            if (CompressionType == "compression4")
            {
                // The first pass treats 0xFE as a run token. If that decode fails, the stream is
                // decoded again with 0xFE read as a 0xC0-class reference.
                byte[] Data = Decompress4(c,false);
                if (Data == null)
                {
                    Data = Decompress4(c, true);
                }
                return Data;
            }

            // Unknown compression
            return null;
        }
        #endregion
        
        #region Compression External Handler
        public byte[] Compress(byte[] data, int method, byte[] palette)
        {
            // Every size field in the header is 16 bits wide, so larger inputs cannot be described
            // and are refused.
            if (data.Length > 65535)
            {
                return null;
            }

            if (method == 0)
            {
                return Compress0(data, palette);
            }
            if (method == 1)
            {
                return Compress1(data, palette);
            }
            if (method == 2)
            {
                return Compress2(data, palette);
            }
            if (method == 3)
            {
                return Compress3(data, palette);
            }
            if (method == 4)
            {
                return Compress4(data, palette);
            }
            // Any method number outside 0 to 4 returns null.
            return null;
        }
        #endregion
        #endregion

        #region Decompression Functions

        #region Method0
        // Decompresses the data using method 0 and returns the decompressed data.
        // NOTE: This function assumes that c is compression type 0.
        private byte[] Decompress0(Content c)
        {
            Header Temp = GetHeader(c.data);
            // The output buffer is sized from the header, and the length check below rejects any
            // file whose payload does not match that size.
            byte[] Data = new byte[Temp.originalSize];

            // The payload is valid only if it exactly fills the file after the header and palette.
            // Trailing bytes count as corruption.
            if (c.data.Length - (10 + Temp.paletteSize) != Temp.originalSize)
            {
                // Data is corrupt, log the error.
                return null;
            }

            Buffer.BlockCopy(c.data, 10 + Temp.paletteSize, Data, 0, Temp.originalSize);

            return Data;
        }
        #endregion
        #region Method1
        // Decompresses the data using method 1 and returns the decompressed data.
        // NOTE: This function assumes that c is compression type 1.
        private byte[] Decompress1(Content c)
        {
            Header Temp = GetHeader(c.data);
            // Method 1 stores a sequence of 12 bit cells. Each cell is either a literal byte (high
            // nibble 0) or a pointer to an earlier cell, stored as the cell index plus 0x100.
            byte[] Data = new byte[Temp.originalSize];

            int Count = 10 + Temp.paletteSize;
            int CountData = 0;
            bool HalfByte = false;
            // This is room for the unpacked cells, two bytes per cell. Every 3 packed bytes hold
            // two 12 bit cells. For example, 31 payload bytes give (30*2/3)*2 = 40 bytes, which is
            // 20 cells. A palette that runs past the file leaves no room, and the stream is
            // refused.
            byte[] CData = new byte[Math.Max(0, (c.data.Length - (Count + 1)) * 2 / 3 * 2)];

            // Check for corrupt data
            if (c.data[c.data.Length - 1] != 0)
            {
                // Corrupt compression, log error.
                return null; // Not compressed file (at least not compression 1).
            }

            // Get all of the 12bit compression pointers in compression area. Last 2
            // bytes aren't a pointer, hence the -1s. They are used to determine if
            // there is potentially an unknown byte at the end (1 byte or 2).
            while (true)
            {
                // The final byte is a zero terminator and is never part of a cell, so reaching it
                // before the end marker means the stream is truncated.
                if (Count >= c.data.Length - 1)
                {
                    // Corrupt compression, log error.
                    return null;
                }

                byte[] temp = new byte[3];

                // Each cell is three nibbles. HalfByte persists across cells, so a cell can begin
                // in the middle of a byte.
                for (int CloopA = 0; CloopA != 3; CloopA++)
                {
                    if (!HalfByte)
                    {
                        temp[CloopA] = (byte)(c.data[Count] >> 4);
                        HalfByte = true;
                    }
                    else
                    {
                        temp[CloopA] = (byte)(c.data[Count] & 0x0F);
                        HalfByte = false;
                        Count++;
                    }
                }

                // The unpacked buffer must hold the current cell. Overrunning it means the stream
                // has no end marker.
                if (CountData + 1 >= CData.Length)
                {
                    // Corrupt compression, log error.
                    return null;
                }
                // Each cell is unpacked as a high byte that holds only the top nibble, then a low
                // byte. A literal therefore always has a high byte of 0.
                CData[CountData] = temp[0];
                CData[CountData + 1] = (byte)((temp[1]<<4) | temp[2]);

                // End of 12bit pointer data indicator
                if (CData[CountData] == 0x0F && CData[CountData + 1] == 0xFF)
                {
                    break;
                }

                CountData += 2;
            }

            // Check for possible unknown 12 bit pointer at the end of the file
            if (Count + 1 != c.data.Length &&
                Count + 2 != c.data.Length &&
                CountData + 2 != CData.Length)
            {
                // Corrupt compression, log error.
                return null;
            }


            // Decompress 12 Bit pointers
            Count = 0;
            // In this second pass, Count walks the cells in steps of two bytes and CountData is
            // the write position in the output.
            CountData = 0;
            // The terminating 0x0FFF cell is excluded, so it is never expanded.
            for (; Count != CData.Length - 2; Count+=2)
            {
                // Counts the number of reads we will/have to make
                int CCount = Count;
                int MCount = 0;

                // Gets the byte to replace the pointer with (first)
                while (CData[CCount] != 0)
                {
                    // Converts a pointer cell into the byte offset of its target. For example, a
                    // cell value of 0x105 gives (1*256+5)*2 = 522, which is cell 261.
                    CCount = ((CData[CCount] - 1) * 256 + CData[CCount + 1]) * 2;

                    // A pointer must refer to a strictly earlier cell. This also guarantees that
                    // each chain ends.
                    if (CCount >= Count)
                    {
                        // This jumps outside the file which is illegal, log the error.
                        return null;
                    }

                    // MCount records how many pointer hops were needed to reach a literal. Each
                    // hop contributes one more output byte after the first.
                    MCount++;
                }

                if (CountData == Data.Length)
                {
                    // Corrupt compression, log error.
                    return null;
                }
                // The low byte of a literal cell is the output byte.
                Data[CountData] = CData[CCount + 1];
                CountData++;

                // If there are no indirect bytes to deal with skip to the next
                // 12bit pointer.
                if (MCount == 0)
                {
                    continue;
                }

                // A pointer to cell k expands to the expansion of cell k followed by the expansion
                // of cell k+1, so every hop adds the cell after its target.
                do
                {
                    // 12bit pointer after current is the indirect location.
                    CCount += 2;
                    int CC = CCount;
                    while (CData[CCount] != 0)
                    {
                        // The cell that follows a target can itself be a pointer, so it is
                        // followed down to its literal as well. Jumps must stay behind the
                        // starting cell CC.
                        CCount = ((CData[CCount] - 1) * 256 + CData[CCount + 1]) * 2;

                        // Check to see if illegal jump
                        if (CCount >= CC)
                        {
                            //Corrupt compression, log the error.
                            return null;
                        }
                    }
                    if (CountData == Data.Length)
                    {
                        //Corrupt compression, log the error.
                        return null;
                    }
                    Data[CountData] = CData[CCount + 1];
                    CountData++;
                    MCount--;


                    // Follow the chain back to the tail of the next direct byte.
                    CCount = Count;
                    // The chain is walked again from the current cell for MCount hops, so that
                    // CCount lands on the cell whose successor is needed next.
                    for (int Cloop = 0; Cloop != MCount; Cloop++)
                    {
                        CCount = ((CData[CCount] - 1) * 256 + CData[CCount + 1]) * 2;

                        // Check to see if illegal jump
                        if (CCount >= Count)
                        {
                            //Corrupt compression, log the error.
                            return null;
                        }
                    }
                }
                while (MCount != 0);
            }

            return Data;
        }
        #endregion
        #region Method2
        // Decompresses the data using method 2 and returns the decompressed data.
        // NOTE: This function assumes that c is compression type 2.
        private byte[] Decompress2(Content c)
        {
            Header Temp = GetHeader(c.data);
            // Method 2 has the same cell scheme as method 1, but each cell is 14 bits wide.
            byte[] Data = new byte[Temp.originalSize];

            int Count = 10 + Temp.paletteSize;
            int CountData = 0;
            int halfBit = 1;
            // This is room for the unpacked cells, two bytes per cell, at 3.5 packed bytes for
            // every two 14 bit cells.
            byte[] CData = new byte[Math.Max(0, (int)(((c.data.Length - (Count + 1)) * 2) / 3.5) * 2)];

            // Check for corrupt data
            if (c.data[c.data.Length - 1] != 0)
            {
                // Corrupt compression, log error.
                return null; // Not compressed file (at least not compression 2).
            }


            // Get all of the 14bit compression pointers in compression area. Last 2
            // bytes aren't a pointer, hence the -1s. They are used to determine if
            // there is potentially an unknown byte at the end (1 byte or 2).
            while (true)
            {
                byte bytes = 0;
                byte bytes1 = 0;

                // CloopA runs from 1 to 0x2000, one step per bit, which is 14 steps. The first 6
                // bits fill the high byte and the last 8 bits fill the low byte. The input is read
                // most significant bit first.
                for (int CloopA = 1; CloopA != 0x4000; CloopA *= 2)
                {
                    if (Count >= c.data.Length - 1)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }


                    if (CloopA < 0x40)
                    {
                        // halfBit selects the next bit in the current input byte, moving from 0x80
                        // down to 0x01 before Count advances.
                        if ((c.data[Count] & 0x80 / halfBit) != 0)
                        {
                            bytes += (byte)(0x20 / CloopA);
                        }
					}
                    else
                    {
                        if ((c.data[Count] & 0x80 / halfBit) != 0)
                        {
                            bytes1 += (byte)(0x80 / (CloopA / 0x40));
                        }
                    }

                    halfBit *= 2;
                    if (halfBit == 0x0100)
                    {
                        Count++;
                        halfBit = 1;
                    }
                }

                if (CountData + 1 >= CData.Length)
                {
                    // Corrupt compression, log error.
                    return null;
                }
                CData[CountData] = bytes;
                CData[CountData + 1] = bytes1;

                // End of 14bit pointer data indicator
                if (CData[CountData] == 0x3F && CData[CountData + 1] == 0xFF)
                {
                    break;
                }

                CountData += 2;
            }

            // Check for possible unknown 14 bit pointer at the end of the file
            if (Count + 1 != c.data.Length &&
                Count + 2 != c.data.Length &&
                CountData + 2 != CData.Length)
            {
                // Corrupt compression, log error.
                return null;
            }


            // Decompress 14 Bit pointers
            Count = 0;
            CountData = 0;
            // From here on, the expansion is identical to method 1. Any change to the chain walk
            // must be made in both places.
            for (; Count != CData.Length - 2; Count += 2)
            {
                // Counts the number of reads we will/have to make
                int CCount = Count;
                int MCount = 0;

                // Gets the byte to replace the pointer with (first)
                while (CData[CCount] != 0)
                {
                    CCount = ((CData[CCount] - 1) * 256 + CData[CCount + 1]) * 2;

                    if (CCount >= Count)
                    {
                        // This jumps outside the file which is illegal, log the error.
                        return null;
                    }

                    MCount++;
                }

                if (CountData == Data.Length)
                {
                    // Corrupt compression, log error.
                    return null;
                }
                Data[CountData] = CData[CCount + 1];
                CountData++;

                // If there are no indirect bytes to deal with skip to the next
                // 14bit pointer.
                if (MCount == 0)
                {
                    continue;
                }

                do
                {
                    // 14bit pointer after current is the indirect location.
                    CCount += 2;
                    int CC = CCount;
                    while (CData[CCount] != 0)
                    {
                        CCount = ((CData[CCount] - 1) * 256 + CData[CCount + 1]) * 2;

                        // Check to see if illegal jump
                        if (CCount >= CC)
                        {
                            //Corrupt compression, log the error.
                            return null;
                        }
                    }
                    if (CountData == Data.Length)
                    {
                        //Corrupt compression, log the error.
                        return null;
                    }
                    Data[CountData] = CData[CCount + 1];
                    CountData++;
                    MCount--;


                    // Follow the chain back to the tail of the next direct byte.
                    CCount = Count;
                    for (int Cloop = 0; Cloop != MCount; Cloop++)
                    {
                        CCount = ((CData[CCount] - 1) * 256 + CData[CCount + 1]) * 2;

                        // Check to see if illegal jump
                        if (CCount >= Count)
                        {
                            //Corrupt compression, log the error.
                            return null;
                        }
                    }
                }
                while (MCount != 0);
            }

            return Data;
        }
        #endregion
        #region Method3
        // Decompresses the data using method 3 and returns the decompressed data.
        // NOTE: This function assumes that c is compression type 3.
        private byte[] Decompress3(Content c)
        {
            Header Temp = GetHeader(c.data);
            // Method 3 is run-length encoded. 0x00 starts a long run, 0x01 to 0x7F start a literal
            // copy, and 0x80 to 0xFF start a short repeat.
            byte[] Data = new byte[Temp.originalSize];

            int Count = 10 + Temp.paletteSize;
            int CountData = 0;

            // Each token checks that its bytes lie within the file, so Count stops exactly at the
            // file length.
            while (Count != c.data.Length)
            {
                // Too many bytes were read.
                if (Count > c.data.Length)
                {
                    // Corrupt compression, log error.
                    return null;
                }

                if (c.data[Count] == 0x00)
                {
                    // Decode long runs
                    if (Count + 3 >= c.data.Length)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }
                    // A long run is 0x00, then a big-endian 16 bit count, then the byte to repeat.
                    // For example, 00 01 2C 41 writes 300 copies of 0x41.
                    if (CountData + ((c.data[Count + 1] * 256) + c.data[Count + 2])
                        > Temp.originalSize)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }

                    for (int Cloop = 0; Cloop != ((c.data[Count + 1] * 256) + c.data[Count + 2]); Cloop++)
                    {
                        Data[CountData] = c.data[Count + 3];
                        CountData++;
                    }
                    Count += 4;
                }
                else if ((c.data[Count] & 0x80) == 0x00)
                {
                    // Copy bytes
                    if (Count + (c.data[Count]) >= c.data.Length)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }
                        if (CountData + (c.data[Count]) > Temp.originalSize)
                        {
                            // Corrupt compression, log error.
                            return null;
                        }
                    
                    // The token value is the number of literal bytes that follow it, from 1 to
                    // 127.
                    for (int Cloop = 0; Cloop != c.data[Count]; Cloop++)
                    {
                        Data[CountData] = c.data[Count + Cloop + 1];
                        CountData++;
                    }
                    Count += c.data[Count] + 1;
                }
                else
                {
                    // Repeat bytes
                    if (Count + 1 >= c.data.Length)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }
                    // A short repeat writes 256 minus the token value copies. For example, 0xFE
                    // writes 2 copies and 0x80 writes 128.
                    if (CountData + (255 - c.data[Count]) + 1 > Temp.originalSize)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }
                    
                    for (int Cloop = 0; Cloop != (255 - c.data[Count]) + 1; Cloop++)
                    {
                        Data[CountData] = c.data[Count + 1];
                        CountData++;
                    }
                    Count += 2;
                }
            }

            // The runs must fill the output exactly. A short result is rejected even when no token
            // overflowed.
            if (CountData != Temp.originalSize)
            {
                // Data is corrupt, log the error.
                return null;
            }

            return Data;
        }
        #endregion
        #region Method4
        // Decompresses the data using method 4 and returns the decompressed data. If alternate is
        // false then it will use compression 0xFE otherwise 0xFE will be treated as another long
        // run.
        // NOTE: This function assumes that c is compression type 4.
        private byte[] Decompress4(Content c, bool alternate)
        {
            Header Temp = GetHeader(c.data);
            // Method 4 mixes literal copies with references back into the bytes already written.
            // 16 bit fields are little-endian and the stream ends with 0x80.
            byte[] Data = new byte[Temp.originalSize];

            int Count = 10 + Temp.paletteSize;
            int CountData = 0;

            // Loop till end of compression (0x80 byte in stream).
            while (Count >= c.data.Length || c.data[Count] != 0x80)
            {
                // Too many bytes read
                if (Count >= c.data.Length)
                {
                    // Data is corrupt, log the error
                    return null;
                }

                // Get compression type for next bytes
                if (c.data[Count] == 0xFF)
                {
                    // Copy decompressed bytes from earlier in file

                    if (Count + 4 >= c.data.Length)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }
                    // Token 0xFF is followed by a 16 bit length and then a 16 bit absolute source
                    // offset. The source must start before the current write position.
                    if (CountData + ((c.data[Count + 2] * 256) + c.data[Count + 1])
                        > Temp.originalSize)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }
                    if (((c.data[Count + 4] * 256) + c.data[Count + 3]) >= CountData)
                    {
                        // Corrupt compression, log error
                        return null;
                    }

                    for (int Cloop = 0;
                        Cloop != ((c.data[Count + 2] * 256) + c.data[Count + 1]);
                        Cloop++)
                    {
                        // The copy is made one byte at a time, so the source may overlap the bytes
                        // being written and repeat them.
                        Data[CountData] = Data[((c.data[Count + 4] * 256) + c.data[Count + 3])
                            + Cloop];
                        CountData++;
                    }

                    Count += 5;
                }
                else if (!alternate && c.data[Count] == 0xFE)
                {
                    // Repeated bytes

                    if (Count + 3 >= c.data.Length)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }
                    // Token 0xFE is followed by a 16 bit count and a fill byte. Compress4 emits it
                    // for runs of at least 65.
                    if (CountData + ((c.data[Count + 2] * 256) + c.data[Count + 1])
                        > Temp.originalSize)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }

                    for (int Cloop = 0;
                        Cloop != ((c.data[Count + 2] * 256) + c.data[Count + 1]);
                        Cloop++)
                    {
                        Data[CountData] = c.data[Count + 3];
                        CountData++;
                    }

                    Count += 4;
                }
                else if ((c.data[Count] & 0xC0) == 0xC0)
                {
                    // Copy n+3 decompressed bytes from earlier in file

                    if (Count + 2 >= c.data.Length)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }
                    // Tokens 0xC0 to 0xFD copy (low 6 bits + 3) bytes from a 16 bit absolute
                    // offset. For example, C2 10 00 copies 5 bytes from offset 16.
                    if (CountData + (c.data[Count] & 0x3F) + 3 > Temp.originalSize)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }
                    if (((c.data[Count + 2] * 256) + c.data[Count + 1]) >= CountData)
                    {
                        // Corrupt compression, log error
                        return null;
                    }

                    for (int Cloop = 0; Cloop != (c.data[Count] & 0x3F) + 3; Cloop++)
                    {
                        Data[CountData] = Data[((c.data[Count + 2] * 256) + c.data[Count + 1])
                            + Cloop];
                        CountData++;
                    }
                    Count += 3;
                }
                else if ((c.data[Count] & 0x80) == 0x00)
                {
                    // Copy decompressed bytes from earlier in file

                    if (Count + 1 >= c.data.Length)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }
                    if (CountData + (c.data[Count] >> 4) + 3 > Temp.originalSize)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }
                    // Tokens 0x00 to 0x7F hold a length (high nibble + 3) and a 12 bit distance
                    // back from the write position. For example, 21 05 copies 5 bytes from 0x105
                    // bytes back.
                    if (CountData - (((c.data[Count] & 0xF) * 256)
                        + c.data[Count + 1]) < 0)
                    {
                        // Corrupt compression, log error
                        return null;
                    }

                    // A distance of 0 fails the check above only when CountData is 0. Otherwise it
                    // reads the slot being written, which is still zero.
                    for (int Cloop = 0; Cloop != (c.data[Count] >> 4) + 3; Cloop++)
                    {
                        Data[CountData] = Data[CountData - (((c.data[Count] & 0xF) * 256)
                            + c.data[Count + 1])];
                        
                        CountData++;
                    }
                    Count += 2;
                }
                else
                {
                    // Copy decompressed bytes from earlier in file

                    if (Count + (c.data[Count] & 0x3F) >= c.data.Length)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }
                    // Tokens 0x81 to 0xBF are followed by (low 6 bits) literal bytes. 0x80 itself
                    // is the end marker and never reaches here.
                    if (CountData + (c.data[Count] & 0x3F) > Temp.originalSize)
                    {
                        // Corrupt compression, log error.
                        return null;
                    }

                    Buffer.BlockCopy(c.data, Count + 1, Data, CountData, c.data[Count] & 0x3F);

                    CountData += (c.data[Count] & 0x3F);
                    Count += (c.data[Count] & 0x3F) + 1;
                }
            }

            // After the 0x80 end marker, exactly one more byte must remain. The header counts this
            // pair as the two bytes beyond compressedSize.
            if (Count + 1 != c.data.Length)
            {
                // Check for extra bytes, if not there the data is corrupt
                return null;
            }

            if (CountData != Temp.originalSize)
            {
                // Data is corrupt, log the error.
                return null;
            }

            return Data;            
        }
        #endregion
        #endregion

        #region Compression Functions
        private byte[] Compress0(byte[] data, byte[] palette)
        {
            int paletteSize = 0;
            if (palette != null)
            {
                paletteSize = palette.Length;
            }
            // The size field is 16 bits wide, so an input plus palette larger than 65535 bytes
            // cannot be described and is refused.
            if (data.Length + 10 + paletteSize > 0xFFFF)
            {
                return null;
            }
            Header Temp;
            Temp.compressedSize = (ushort)(data.Length + 10 + paletteSize);
            Temp.compressionMethod = 0;
            Temp.originalSize = (ushort)(data.Length);
            Temp.paletteSize = (ushort)(paletteSize);
            Temp.unused = 0;

            byte[] dataComp = new byte[data.Length + 10 + paletteSize];
            GCHandle gch = GCHandle.Alloc(dataComp, GCHandleType.Pinned);
            // The header struct is packed and sequential, so it is written directly over the first
            // 10 bytes of the array.
            Marshal.StructureToPtr(Temp, gch.AddrOfPinnedObject(), true);
            gch.Free();
            if (palette != null)
            {
                Buffer.BlockCopy(palette, 0, dataComp, 10, paletteSize);
            }
            Buffer.BlockCopy(data, 0, dataComp, 10 + paletteSize, data.Length);

            return dataComp;
        }
        #region Compress1
        /// <summary>
        /// This is a node in the list of cells. An offset of -1 marks a literal holding color. Any
        /// other value is the index of the earlier cell referenced, and link points to that cell's
        /// node.
        /// </summary>
        private class CPixelList
        {
            public int offset = -1;
            public int index;
            public byte color;
            public LinkedListNode<CPixelList> link;
        }

        /// <summary>
        /// The input is built into a list of 12 bit cells. At each position, the longest match
        /// reachable by pointing at an earlier literal and its pointer chains is emitted as one
        /// pointer cell.
        /// </summary>
        private byte[] Compress1(byte[] data, byte[] palette)
        {
            LinkedList<CPixelList> pList = new LinkedList<CPixelList>();

            int i = 0;
            while (i != data.Length)
            {
                int[] large = new int[2];
                large[0] = 0;

                for (LinkedListNode<CPixelList> start = pList.First;
                    start != null;
                    start = start.Next)
                {
                    if (start.Value.offset == -1 && start.Value.color == data[i])
                    {
                        large[0] = 1;
                        // A search that extends beyond a single byte stops at the first literal
                        // that produced a match. Later candidates are never compared against it.
                        large = C12Recursion(start, data, i, large, 1);
                        if (large[0] != 1)
                        {
                            break;
                        }
                    }
                }

                CPixelList temp = new CPixelList();
                if (pList.Count == 0)
                {
                    temp.index = 0;
                }
                else
                {
                    temp.index = pList.Last.Value.index + 1;
                }

                // A match of length 1 gains nothing over a literal, so a pointer is written only
                // for matches of 2 or more.
                if (large[0] < 2)
                {
                    temp.color = data[i];
                    i++;
                }
                else
                {
                    temp.offset = large[1];
                    LinkedListNode<CPixelList> temp2 = pList.First;
                    // This linear scan finds the node whose index the match refers to. Indexes are
                    // contiguous from 0, so the node always exists.
                    while (temp2.Value.index != large[1])
                    {
                        temp2 = temp2.Next;
                    }
                    temp.link = temp2;
                    i += large[0];
                }
                pList.AddLast(temp);
            }
            CPixelList end = new CPixelList();
            // The end marker is stored as 0xEFF, so the 0x100 bias applied while packing makes it
            // 0xFFF.
            end.offset = 0xEFF;
            pList.AddLast(end);

            // This is about 1.5 bytes per cell plus slack for a half byte and the trailing zero.
            byte[] compData = new byte[pList.Count * 12 / 8 + 3];
            bool halfByte = false;
            int compCount = 0;
            for (LinkedListNode<CPixelList> start = pList.First;
                start != null;
                start = start.Next)
            {
                // Cells are packed as three nibbles. An even cell fills a byte and the top nibble
                // of the next byte. An odd cell fills the remaining nibble and one more byte.
                if (!halfByte)
                {
                    if (start.Value.offset == -1)
                    {
                        compData[compCount] = (byte)(start.Value.color >> 4);
                    }
                    else
                    {
                        // Pointers are biased by 0x100, which keeps their high nibble nonzero and
                        // separates them from literals.
                        compData[compCount] = (byte)((start.Value.offset + 0x100) >> 4);
                    }

					compCount++;

                    if (start.Value.offset == -1)
                    {
                        compData[compCount] = (byte)((start.Value.color & 0x0F) << 4);
                    }
                    else
                    {
                        compData[compCount] = (byte)(((start.Value.offset + 0x100) & 0x0F) << 4);
                    }

                    halfByte = true;
                }
                else
                {
                    if (start.Value.offset != -1)
                    {
                        compData[compCount] = (byte)(compData[compCount]
                            | (start.Value.offset + 0x100) >> 8);
                    }
                    compCount++;
                    if (start.Value.offset != -1)
                    {
                        compData[compCount] = (byte)((start.Value.offset + 0x100) & 0xFF);
                    }
                    else
                    {
                        compData[compCount] = start.Value.color;
                    }
                    compCount++;
                    halfByte = false;
                }
            }
            // A trailing half byte still takes up a whole byte.
            if (halfByte)
            {
                compCount++;
            }
            if (compCount + 1 >= compData.Length)
            {
                return null;
            }
            // The stream ends with a zero byte, which Decompress1 requires as the final byte.
            compData[compCount] = 0x00;
            compCount++;

            int paletteSize = 0;
            if (palette != null)
            {
                paletteSize = palette.Length;
            }
            if (compCount + 10 + paletteSize > 0xFFFF)
            {
                // The 16 bit size field cannot describe the output, return null.
                return null;
            }
            Header Temp;
            Temp.compressedSize = (ushort)(compCount + 10 + paletteSize);
            Temp.compressionMethod = 1;
            Temp.originalSize = (ushort)(data.Length);
            Temp.paletteSize = (ushort)(paletteSize);
            Temp.unused = 0;

            byte[] dataComp = new byte[compCount + 10 + paletteSize];
            GCHandle gch = GCHandle.Alloc(dataComp, GCHandleType.Pinned);
            Marshal.StructureToPtr(Temp, gch.AddrOfPinnedObject(), true);
            gch.Free();
            if (palette != null)
            {
                Buffer.BlockCopy(palette, 0, dataComp, 10, paletteSize);
            }
            Buffer.BlockCopy(compData, 0, dataComp, 10 + paletteSize, compCount);

            return dataComp;
        }

        // Used for Compress1 and Compress2.
        private int[] C12Recursion(LinkedListNode<CPixelList> cNode,
            byte[] data,
            int dataPos,
            int[] retLow,
            byte method)
        {
            // Pointer indexes stop below the end marker value for each method, 0xEFF for 12 bit
            // cells and 0x3EFF for 14 bit cells, so higher cells are never used as targets.
            if (method == 1 && cNode.Value.index >= 0xEFF)
            {
                return retLow;
            }
            if (method == 2 && cNode.Value.index >= 0x3EFF)
            {
                return retLow;
            }

            // At the last node or the end of the input, the match can be extended by at most one
            // more byte, using the first byte of the current match.
            if (cNode.Next == null || dataPos + retLow[0] == data.Length)
            {
                if (dataPos + retLow[0] != data.Length)
                {
                    if (data[dataPos] == data[dataPos + retLow[0]])
                    {
                        retLow[0]++;
                        retLow[1] = cNode.Value.index;
                    }
                }
                return retLow;
            }

            // The cell after cNode is resolved through its links to its first literal, so that it
            // can be compared with the next input byte.
            LinkedListNode<CPixelList> cNext = cNode.Next;

            // Get next -1 offset node.
            while (cNext.Value.offset != -1)
            {
                cNext = cNext.Value.link;
            }

            // Check that they still match
            if (cNext.Value.color != data[dataPos + retLow[0]])
            {
                return retLow;
            }

            retLow[0]++;
            retLow[1] = cNode.Value.index;
            int[] large = new int[2];
            large[0] = retLow[0];
            large[1] = cNode.Value.index;

            // Later pointer cells that refer to cNode extend its expansion, so each is tried
            // recursively. The first one that gives a longer match is taken.
            cNext = cNode.Next;
            while (cNext != null)
            {
                if (cNext.Value.offset == cNode.Value.index)
                {
                    int[] retLow2 = new int[2];
                    // retLow is passed and updated by reference, so sibling attempts share the
                    // same partly built match.
                    retLow2 = C12Recursion(cNext, data, dataPos, retLow, method);

                    if (retLow2[0] > large[0])
                    {
                        large[0] = retLow2[0];
                        large[1] = retLow2[1];
                        break;
                    }
                }

                cNext = cNext.Next;
            }

            return large;
        }
        #endregion
        #region Compress2
        private byte[] Compress2(byte[] data, byte[] palette)
        {
            LinkedList<CPixelList> pList = new LinkedList<CPixelList>();

            int i = 0;
            while (i != data.Length)
            {
                int[] large = new int[2];
                large[0] = 0;

                for (LinkedListNode<CPixelList> start = pList.First;
                    start != null;
                    start = start.Next)
                {
                    if (start.Value.offset == -1 && start.Value.color == data[i])
                    {
                        large[0] = 1;
                        large = C12Recursion(start, data, i, large, 2);
                        if (large[0] != 1)
                        {
                            break;
                        }
                    }
                }

                CPixelList temp = new CPixelList();
                if (pList.Count == 0)
                {
                    temp.index = 0;
                }
                else
                {
                    temp.index = pList.Last.Value.index + 1;
                }

                if (large[0] < 2)
                {
                    temp.color = data[i];
                    i++;
                }
                else
                {
                    temp.offset = large[1];
                    LinkedListNode<CPixelList> temp2 = pList.First;
                    while (temp2.Value.index != large[1])
                    {
                        temp2 = temp2.Next;
                    }
                    temp.link = temp2;
                    i += large[0];
                }
                pList.AddLast(temp);
            }
            CPixelList end = new CPixelList();
            // This becomes 0x3FFF after the 0x100 bias, which is the end marker Decompress2 looks
            // for.
            end.offset = 0x3EFF;
            pList.AddLast(end);

            byte[] compData = new byte[pList.Count * 14 / 8 + 3];
            int halfByte = 1;
            int compCount = 0;
            for (LinkedListNode<CPixelList> start = pList.First;
                start != null;
                start = start.Next)
            {
                // Each cell is written as 14 bits, most significant first. A literal puts its byte
                // in the last 8 bits and leaves the top 6 bits zero.
                for (int temp = 1; temp != 0x4000; temp *= 2)
                {
                    if (start.Value.offset != -1)
                    {
                        if (((start.Value.offset + 0x100) & (0x2000/temp)) != 0)
                        {
                            // XOR on a byte still zero acts as a bit set, because each bit
                            // position is visited only once.
                            compData[compCount] ^= (byte)(0x80/halfByte);
                        }
                    }
                    else
                    {
                        if (temp >= 0x40)
                        {
                            if ((start.Value.color & (0x80/(temp/0x40))) != 0)
                            {
                                compData[compCount] ^= (byte)(0x80/halfByte);
                            }
                        }
                    }

                    halfByte *= 2;
                    if (halfByte == 0x0100)
                    {
                        compCount++;
                        halfByte = 1;
                    }
                }
            }
            if (halfByte != 1)
            {
                compCount++;
            }
            if (compCount + 1 >= compData.Length)
            {
                return null;
            }
            compData[compCount] = 0x00;
            compCount++;

            int paletteSize = 0;
            if (palette != null)
            {
                paletteSize = palette.Length;
            }
            if (compCount + 10 + paletteSize > 0xFFFF)
            {
                // The 16 bit size field cannot describe the output, return null.
                return null;
            }
            Header Temp;
            Temp.compressedSize = (ushort)(compCount + 10 + paletteSize);
            Temp.compressionMethod = 2;
            Temp.originalSize = (ushort)(data.Length);
            Temp.paletteSize = (ushort)(paletteSize);
            Temp.unused = 0;

            byte[] dataComp = new byte[compCount + 10 + paletteSize];
            GCHandle gch = GCHandle.Alloc(dataComp, GCHandleType.Pinned);
            Marshal.StructureToPtr(Temp, gch.AddrOfPinnedObject(), true);
            gch.Free();
            if (palette != null)
            {
                Buffer.BlockCopy(palette, 0, dataComp, 10, paletteSize);
            }
            Buffer.BlockCopy(compData, 0, dataComp, 10 + paletteSize, compCount);

            return dataComp;
        }
        #endregion
        #region Compress3
        private byte[] Compress3(byte[] data, byte[] palette)
        {
            // Room for twice the input length is the most the output may need. Each write below
            // checks this bound and returns null rather than overflowing.
            byte[] compData = new byte[data.Length * 2];
            int count = 0; // Position in data
            int compCount = 0; // Position in compressed data

            while (count != data.Length)
            {
                // Count length of run.
                int run = 0;
                // The run scan is not capped, so a long run can span the whole input.
                for (; (count + run != data.Length) && (data[count + run] == data[count]); run++) ;

                // Runs over 128 use the 4 byte long-run token. Runs of 2 to 128 use the 2 byte
                // repeat token.
                if (run > 128)
                {
                    // Run Length Encoding
                    if ((compCount + 4) > compData.Length)
                    {
                        // Not enough room in compData, return null
                        return null;
                    }

                    // Set the run length to write
                    compData[compCount] = 0x00;
                    compData[compCount + 1] = (byte)(run >> 8);
                    compData[compCount + 2] = (byte)(run & 0x00FF);
                    compData[compCount + 3] = data[count];
                    count += run;
                    compCount += 4;
                }
                else if (run == 1)
                {
                    // Copy some bytes as is.
                    run = 1;
                    // The literal block grows until two adjacent bytes are equal or the block
                    // reaches 127 bytes. That equal pair is left for a repeat token.
                    for (; ((count + run + 1) < data.Length) && (data[count + run] != data[count + run + 1]) && run != 127; run++) ; // Count run length (max 127)

                    compData[compCount] = (byte)(run);
                    compCount++;

                    // Copy the bytes.
                    for (; run != 0; run--)
                    {
                        if ((compCount + 1) > compData.Length)
                        {
                            // Not enough room in compData, return null.
                            return null;
                        }

                        compData[compCount] = data[count];
                        count++;
                        compCount++;
                    }
                }
                else
                {
                    // Repeat a byte.

                    if ((compCount + 2) > compData.Length)
                    {
                        // No enough room in compData, return null.
                        return null;
                    }

                    // Encodes a run of n as 256-n. For example, a run of 2 gives 0xFE and a run of
                    // 128 gives 0x80.
                    compData[compCount] = (byte)(255 - (run - 1));
                    compData[compCount + 1] = data[count];

                    count += run;
                    compCount += 2;
                }
            }

            int paletteSize = 0;
            if (palette != null)
            {
                paletteSize = palette.Length;
            }
            if (compCount + 10 + paletteSize > 0xFFFF)
            {
                // The 16 bit size field cannot describe the output, return null.
                return null;
            }
            Header Temp;
            Temp.compressedSize = (ushort)(compCount + 10 + paletteSize);
            Temp.compressionMethod = 3;
            Temp.originalSize = (ushort)(data.Length);
            Temp.paletteSize = (ushort)(paletteSize);
            Temp.unused = 0;

            byte[] dataComp = new byte[compCount + 10 + paletteSize];
            GCHandle gch = GCHandle.Alloc(dataComp, GCHandleType.Pinned);
            Marshal.StructureToPtr(Temp, gch.AddrOfPinnedObject(), true);
            gch.Free();
            if (palette != null)
            {
                Buffer.BlockCopy(palette, 0, dataComp, 10, paletteSize);
            }
            Buffer.BlockCopy(compData, 0, dataComp, 10 + paletteSize, compCount);

            return dataComp;
        }
        #endregion
        #region Compress4
        private byte[] Compress4(byte[] data, byte[] palette)
        {
            // pList holds one list per byte value, with every input position in ascending order,
            // so back-reference candidates can be found by value.
            LinkedList<CPixelList>[] pList = new LinkedList<CPixelList>[256];
            for (int CpList = 0; CpList != 256; CpList++)
            {
                pList[CpList] = new LinkedList<CPixelList>();
            }

            for (int i = 0; i != data.Length; i++)
            {
                CPixelList temp = new CPixelList();
                temp.offset = i;
                pList[data[i]].AddLast(temp);
            } // CPixelList initialized and complete

            // Begin compression.

            byte[] compData = new byte[data.Length];
            int countIndicator = -1;
            int count = 0; // Position within data.
            int compCount = 0; // Position within compData.

            while (count != data.Length)
            {
                // Count run length. (Useable by run times 0xFF)
                int run = 1;
                // This is the length of the run starting at count, capped at 0xFFFF to fit a 16
                // bit field.
                for (; ((count + run != data.Length) &&
                    (data[count + run] == data[count]) &&
                    run != 0xFFFF); run++) ;
                
                // Count potential back reference. (Useable by run times 0xFFFF)
                int back = 0;
                int backP = -1;
                // A back-reference is searched for only when the run does not reach the end of the
                // input.
                if (count + run != data.Length)
                {
                    // Positions of data[count] are scanned in ascending order. The current
                    // position always ends the loop, so start never becomes null.
                    for (LinkedListNode<CPixelList> start = pList[data[count]].First;
                        start.Value.offset < count; start = start.Next)
                    {
                        int temp = 1;
                        for (; (count + temp != data.Length) &&
                            (data[count + temp] == data[start.Value.offset + temp]) &&
                            temp != 0xFFFF; temp++) ;

                        // With >=, a later candidate of equal length wins, which gives the
                        // smallest distance. Offsets above 0xFFFF cannot be encoded and are
                        // skipped.
                        if (temp >= back && start.Value.offset <= 0xFFFF)
                        {
                            back = temp;
                            backP = start.Value.offset;
                        }
                    }
                }

                // Long matches use the 5 byte 0xFF token, unless the plain run is at least as
                // long.
                if (back >= 65 && back - 1 > run)
                {
                    // Use reference and repeated reference.
                    if (compCount + 5 >= compData.Length)
                    {
                        // There is not enough room for this in compData, return null.
                        return null;
                    }

                    countIndicator = -1; // Stop potential run length encoding

                    compData[compCount] = 0xFF;
                    compData[compCount + 1] = (byte)(back & 0xFF);
                    compData[compCount + 2] = (byte)((back & 0xFF00) >> 8);
                    compData[compCount + 3] = (byte)(backP & 0x00FF);
                    compData[compCount + 4] = (byte)((backP & 0xFF00) >> 8);

                    count += back;

                    compCount += 5;
                }
                else if (run >= 65)
                {
                    // Use repeated bytes
                    if (compCount + 4 >= compData.Length)
                    {
                        // There is not enough room for this in compData, return null.
                        return null;
                    }

                    countIndicator = -1; // Stop potential run length encoding

                    compData[compCount] = 0xFE;
                    compData[compCount + 1] = (byte)(run & 0x00FF);
                    compData[compCount + 2] = (byte)((run & 0xFF00) >> 8);
                    compData[compCount + 3] = data[count];

                    count += run;

                    compCount += 4;
                }
                else if ((back >= 3 && back <= 10 && (count - backP) <= 4095
                    && (count == 0 || data[count - 1] != data[count])) ||
                    (back >= 3 && back <= 10 && (count - backP) <= 4095 && back >= run) ||
                    (count != 0 && data[count - 1] == data[count] &&
                    run >= 3 && run <= 10 && run > back))
                {
                    int bk = back;
                    int prevsh = count - backP;

                    // Use small reference

                    if (count != 0 && data[count - 1] == data[count] && run > back)
                    {
                        // When the current byte repeats the one before, a distance of 1 encodes
                        // the run as a self-overlapping copy.
                        bk = run;
                        prevsh = 0x0001;
                    }

                    if (compCount + 2 >= compData.Length)
                    {
                        // There is not enough room for this in compData, return null.
                        return null;
                    }

                    countIndicator = -1; // Stop potential run length encoding

                    compData[compCount] = (byte)(((bk - 3) << 4) | (prevsh >> 8));
                    compData[compCount + 1] = (byte)(prevsh & 0x00FF);

                    count += bk;

                    compCount += 2;
                } 
                else if ((back >= 3 && (count == 0 || data[count - 1] != data[count])) ||
                    (back >= 3 && back >= run) ||
                    (count != 0 && data[count - 1] == data[count] &&
                    run >= 3))
                {
                    int bk = back;
                    int prevsh = backP;

                    // Use large reference

                    if (count != 0 && data[count - 1] == data[count] && run > back)
                    {
                        bk = run;
                        prevsh = count - 0x01;
                    }

                    if (compCount + 3 >= compData.Length)
                    {
                        // There is not enough room for this in compData, return null.
                        return null;
                    }
                    
                    countIndicator = -1; // Stop potential run length encoding

                    // 0xC0 | (n-3) with a 16 bit absolute offset. This path can receive lengths
                    // above 63 that do not fit in 6 bits.
                    compData[compCount] = (byte)(0xC0 | (bk - 3));
                    compData[compCount + 1] = (byte)(prevsh & 0xFF);
                    compData[compCount + 2] = (byte)((prevsh & 0xFF00) >> 8);

                    count += bk;

                    compCount += 3;
                }
                else
                {
                    // Copy byte.

                    // Get an indicator if it hasn't been started already.
                    if (countIndicator == -1)
                    {
                        if (compCount + 1 >= compData.Length)
                        {
                            // There is not enough room for this in compData, return null.
                            return null;
                        }

                        // Literal bytes are grouped under one 0x80+n header, which is opened on
                        // demand and closed by any other token.
                        countIndicator = compCount;
                        compData[countIndicator] = 0x80;
                        compCount++;
                    }

                    // Increment the indicator.
                    compData[countIndicator]++;
                    // 0xBF is reached after 63 literals, the most one header can hold.
                    if (compData[countIndicator] == 0xBF)
                    {
                        // Indicator is at max, stop incrementing.
                        countIndicator = -1;
                    }


                    if (compCount + 1 >= compData.Length)
                    {
                        // There is not enough room for this in compData, return null.
                        return null;
                    }

                    compData[compCount] = data[count];
                    count++;
                    compCount++;
                }
            }
            if (compCount + 1 >= compData.Length)
            {
                // There is not enough room for this in compData, return null.
                return null;
            }

            // 0x80 is the end marker for Decompress4.
            compData[compCount] = 0x80;
            compCount++;


            int paletteSize = 0;
            if (palette != null)
            {
                paletteSize = palette.Length;
            }
            if (compCount + 8 + paletteSize > 0xFFFF)
            {
                // The 16 bit size field cannot describe the output, return null.
                return null;
            }
            Header Temp;
            // The size is recorded as the payload length plus 8 rather than 10, the two-byte
            // offset that Detect expects for method 4.
            Temp.compressedSize = (ushort)(compCount + 8 + paletteSize);
            Temp.compressionMethod = 4;
            Temp.originalSize = (ushort)(data.Length);
            Temp.paletteSize = (ushort)(paletteSize);
            Temp.unused = 0;

            byte[] dataComp = new byte[compCount + 10 + paletteSize];
            GCHandle gch = GCHandle.Alloc(dataComp, GCHandleType.Pinned);
            Marshal.StructureToPtr(Temp, gch.AddrOfPinnedObject(), true);
            gch.Free();
            if (palette != null)
            {
                Buffer.BlockCopy(palette, 0, dataComp, 10, paletteSize);
            }
            Buffer.BlockCopy(compData, 0, dataComp, 10 + paletteSize, compCount);

            return dataComp;
        }
        #endregion
        #endregion

        #region Misc Functions

        // Returns the header of c as Header structure.
        private Header GetHeader(byte[] b)
        {
            // The array is pinned only while the struct is marshalled. It must hold at least 10
            // bytes, or the read runs past its end.
            GCHandle gch = GCHandle.Alloc(b, GCHandleType.Pinned);
            Header Temp = (Header)Marshal.PtrToStructure(gch.AddrOfPinnedObject(),
            typeof(Header));
            gch.Free();
            return Temp;
        }

        // Structure used for holding compressed data headers.
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Header
        {
            /// <summary>
            /// The five fields are packed with no padding and match the 10 byte on-disk header, so
            /// their order must not change.
            /// </summary>
            public UInt16 compressedSize;
            public UInt16 compressionMethod;
            public UInt16 originalSize;
            public UInt16 unused;
            public UInt16 paletteSize;
        }

        #endregion
    }
}
