using System;
using System.IO;
using System.Text;
using MELTAZA.LANLEBEX.ViennaRemoting.UNE.Model;

namespace MELTAZA.LANLEBEX.ViennaRemoting.UNE.Data
{
    /// <summary>
    /// Converts between device hex text, byte arrays, text encodings and pictograms.
    /// </summary>
    public class DataConverter
    {
        /// <summary>
        /// Converts a hex string of unsigned 8 bit to an int value.
        /// Also there are returned only positive values
        /// </summary>
        /// <returns>converted value as int</returns>
        public static int Unsigned8BitHexToInt(string hexString)
        {
            // Parsing into Int16 lets values above FF reach the range check; only text above FFFF
            // makes Convert throw.
            var result = Convert.ToInt16(hexString, 16);

            if ((result >= 0) && (result <= 0xFF))
                return result;

            throw new OverflowException("Value must be between 0 and FF");
        }

        /// <summary>
        /// Converts a hex string of signed 16 bit to an int value.
        /// </summary>
        public static int Signed16BitHexToInt(string hexString) { return Convert.ToInt16(hexString, 16); }
        /// <summary>
        /// The bytes are read as windows-1252 text first, so they must be hex digit characters.
        /// </summary>
        public static int Signed16BitHexToInt(byte[] hexBytes) { return Signed16BitHexToInt(DataConverter.BytesToText(hexBytes, false)); }

        public static string IntToSigned16BitHex(int value)
        {
            if ((value >= Int16.MinValue) && (value <= Int16.MaxValue))
                return ((Int16) value).ToString("X04");
            throw new OverflowException("Value must be between -32768 and 32767");
        }

        /// <summary>
        /// Text above FFFF makes Convert throw OverflowException.
        /// </summary>
        public static int Unsigned16BitHexToInt(string hexString) { return Convert.ToUInt16(hexString, 16); }

        public static byte[] TextToBytes(string text, bool utfEncoding = false)
        {
            if (utfEncoding)
            {
                return Encoding.UTF8.GetBytes(text);
            }
            else
            {
                // GetEncoding may throw on platforms that lack the windows-1252 code page.
                return Encoding.GetEncoding("windows-1252").GetBytes(text);
            }
        }

        public static string BytesToText(byte[] byteArr, bool utfEncoding)
        {
            if (utfEncoding)
            {
                return Encoding.UTF8.GetString(byteArr, 0, byteArr.Length);
            }
            else
            {
                return Encoding.GetEncoding("windows-1252").GetString(byteArr, 0, byteArr.Length);
            }
        }


        public static byte[] HexStringToBytes(string hexString)
        {
            // An odd trailing character is ignored; e.g. "ABC" gives one byte, 0xAB.
            var bytes = new byte[hexString.Length/2];

            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte) Unsigned8BitHexToInt(hexString.Substring(i*2, 2));
            }

            return bytes;
        }

        //
        // create the PictureImage out of a XML command-4 bytecode
        //
        // byte[XX] :
        // byte[0] = width of picture
        // byte[1] = height of picture
        // byte[n] = data (n=2->(8*( ( height + 7) / 8)) * width) +1) 
        //
        public static PictogramImage PictogramFromBytes(byte[] bytes)
        {
            try
            {
                var image = new PictogramImage {Width = bytes[0], Height = bytes[1]};

                image.Data = new byte[image.Height][];
                for (var idxHeight = 0; idxHeight < image.Height; idxHeight++)
                {
                    image.Data[idxHeight] = new byte[image.Width];
                }

                // e.g. height 10 gives two pages; in the second page only bits 0 and 1 are used.
                for (var idxHeight = 0; idxHeight < image.Height; idxHeight += 8)
                {
                    for (var idxWidth = 0; idxWidth < image.Width; idxWidth++) // byte from each row
                    {
                        // Page offset is page number times width; e.g. page 1, width 16, column 3
                        // is bytes[2 + 19].
                        byte currentBS = bytes[2 + ((idxHeight/8*image.Width) + idxWidth)];
                        for (int idxBit = 0; (idxBit < 8) && ((idxHeight + idxBit) < image.Height); idxBit++)
                        {
                            int mask = (currentBS & (0x0001 << idxBit));
                            image.Data[idxHeight + idxBit][idxWidth] = (byte) ((mask == 0) ? 0 : 1);
                        }
                    }
                }

                return image;
            }
            catch (Exception)
            {
                // Short or missing input gives null instead of an exception, so callers must check
                // for null.
                return null;
            }
        }


        /// <summary>
        /// Copies the content of a memory stream into a byte buffer.
        /// </summary>
        /// <param name="memstream">memory stream to copy from</param>
        /// <param name="ignoredBytes">number of ignored bytes, e.g 4 bytes echo</param>
        /// <param name="maximumBufferSize">maximum number of bytes, where 0 means all</param>
        /// <returns>byte buffer or null</returns>
        public static byte[] MemoryStreamToByteBuffer(MemoryStream memstream, int ignoredBytes, uint maximumBufferSize)
        {
            // Null is returned unless data exists beyond the skipped bytes.
            if (memstream.Length <= ignoredBytes)
                return null;

            long resultSize = memstream.Length - ignoredBytes;
            // A maximum of 0 means no limit.
            if ((maximumBufferSize > 0) && (resultSize > maximumBufferSize))
                resultSize = maximumBufferSize;

            var resultBuffer = new byte[resultSize];
            // Reads from the current Position, so callers rewind first when the skip count starts
            // at the stream's beginning.
            for (long idx = 0; idx < (ignoredBytes + resultSize); idx++)
            {
                byte temp = (byte) memstream.ReadByte();
                if (idx >= ignoredBytes)
                    resultBuffer[idx - ignoredBytes] = temp;
            }

            return resultBuffer;
        }
    }
}
