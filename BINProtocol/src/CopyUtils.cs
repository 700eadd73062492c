/*
 * Converts between byte arrays and strings or unsigned integers for the device frames built
 * elsewhere in this namespace. Integers are written and read in little-endian order, lowest byte
 * first, and strings use one byte per character. The positional overloads read from or write into
 * a caller's buffer at an offset and do no bounds checks, so an out-of-range position raises
 * IndexOutOfRangeException. The overloads that return an array allocate a new array of exactly the
 * needed size.
 */
namespace BINProtocol
{
    class CopyUtils
    {
        //ARRAY
        public static void bytesToBytes(byte[] dest, int dpos, byte[] src, int psrc, int len)
        {
            // Copies len bytes one at a time from src, starting at psrc, into dest, starting at
            // dpos; a len of zero copies nothing.
            for (int i = 0; i < len; i++) { dest[i + dpos] = src[i + psrc]; }
        }

        //STRING
        public static void stringToBytes(byte[] result, int position, string value, int length)
        {
            int i = 0;
            // Each character keeps only its low 8 bits, so 'A' (0x41) stays 0x41 but U+20AC
            // becomes 0xAC; copying stops at the shorter of the string and the field length.
            for (; i < value.Length && i < length; i++) { result[i + position] = (byte)(value[i] & 0xFF); }
            // Zero-fills the rest of the fixed-size field, so "AB" with length 4 gives 41 42 00
            // 00, and BytesToString can find the end.
            for (; i < length; i++) { result[i + position] = 0; }
        }
        public static void stringToBytes(byte[] result, int position, string value)
        {
            // Writes exactly value.Length bytes with no padding or terminating zero, so the caller
            // must size and terminate the field.
            for (int i = 0; i < value.Length; i++) { result[i + position] = (byte)(value[i] & 0xFF); }
        }
        public static byte[] stringToBytes(string value)
        {
            // An empty string gives an empty array.
            byte[] result = new byte[value.Length];
            for (int i = 0; i < value.Length; i++) { result[i] = (byte)(value[i] & 0xFF); }
            return result;
        }
        public static string BytesToString(byte[] value, int position, int max)
        {
            string output = "";
            for (int i = 0; i < max; i++)
            {
                // A zero byte ends the string early; if there is none, exactly max bytes are read.
                if (value[i + position] == 0)
                {
                    break;
                }
                // Each byte maps to the character with the same code, which reverses the low-8-bit
                // mapping in stringToBytes for characters up to 0xFF.
                output += ((char)(value[i + position] & 0xFF)).ToString();
            }
            return output;
        }

        //UINT16
        public static void uint16ToBytes(byte[] result, int position, ushort value)
        {
            for (int i = 0; i < 2; i++)
            {
                // The lowest byte goes first, so 0x1234 is stored as 34 12.
                result[i + position] = (byte)(value & 0xFF);
                value = (ushort)(value >> 8);
            }
        }
        public static byte[] uint16ToBytes(ushort value)
        {
            byte[] result = new byte[2];
            for (int i = 0; i < 2; i++)
            {
                result[i] = (byte)(value & 0xFF);
                value = (ushort)(value >> 8);
            }
            return result;
        }
        public static ushort bytesToUint16(byte[] value)
        {
            ushort result = 0;
            // Starts at the high byte, index 1, and shifts left while walking down, so the bytes
            // 34 12 rebuild 0x1234.
            int pos = 1;
            for (int i = 0; i < 2; i++)
            {
                result = (ushort)(result << 8);
                result = (ushort)(result + (value[pos] & 0xFF));
                pos--;
            }
            return result;
        }
        public static ushort bytesToUint16(byte[] value, int position)
        {
            ushort result = 0;
            // Decodes the same way as the overload above, but reads value[position] and
            // value[position + 1].
            int pos = 1 + position;
            for (int i = 0; i < 2; i++)
            {
                result = (ushort)(result << 8);
                result = (ushort)(result + (value[pos] & 0xFF));
                pos--;
            }
            return result;
        }

        //UINT32
        public static void uint32ToBytes(byte[] result, int position, uint value)
        {
            for (int i = 0; i < 4; i++)
            {
                // Four bytes, lowest first: 0x12345678 becomes 78 56 34 12.
                result[i + position] = (byte)(value & 0xFF);
                value = value >> 8;
            }
        }


        public static byte[] uint32ToBytes(uint value)
        {
            byte[] result = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                result[i] = (byte)(value & 0xFF);
                value = value >> 8;
            }
            return result;
        }
        public static uint bytesToUint32(byte[] value)
        {
            uint result = 0;
            // Reads index 3 down to 0, shifting the running value left by 8 and adding the next
            // lower byte at each step, so 78 56 34 12 gives 0x12345678.
            int pos = 3;
            for (int i = 0; i < 4; i++)
            {
                result = result << 8;
                result = result + (uint)(value[pos] & 0xFF);
                pos--;
            }
            return result;
        }
        public static uint bytesToUint32(byte[] value, int position)
        {
            uint result = 0;
            // Reads value[position] through value[position + 3]; InternalWorker uses it to read
            // the 4-byte key at the start of a session.
            int pos = 3 + position;
            for (int i = 0; i < 4; i++)
            {
                result = result << 8;
                result = result + ((uint)(value[pos] & 0xFF));
                pos--;
            }
            return result;
        }

        //UINT64
        public static void Uint64ToBytes(byte[] result, int position, ulong value)
        {
            for (int i = 0; i < 8; i++)
            {
                // Eight bytes, lowest first, in the layout bytesToUInt64 reads back.
                result[i + position] = (byte)(value & 0xFF);
                value >>= 8;
            }
        }
        public static byte[] uint64ToBytes(ulong value)
        {
            byte[] result = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                result[i] = (byte)(value & 0xFF);
                value >>= 8;
            }
            return result;
        }
        public static ulong bytesToUInt64(byte[] value)
        {
            ulong result = 0;
            int pos = 7;
            for (int i = 0; i < 8; i++)
            {
                result <<= 8;
                result += ((ulong)(value[pos] & 0xFF));
                pos--;
            }
            return result;
        }
        public static ulong bytesToUInt64(byte[] value, int position)
        {
            ulong result = 0;
            // Walks from value[position + 7] down to value[position], building the value most
            // significant byte first.
            int pos = 7 + position;
            for (int i = 0; i < 8; i++)
            {
                result <<= 8;
                result += (ulong)(value[pos] & 0xFF);
                pos--;
            }
            return result;
        }



        //OTHERS
        /* array cmp
        */
        public static bool cmpBytesToBytes(byte[] bytes1, int offset1, byte[] bytes2, int offset2, int len)
        {
            // Returns false at the first byte that differs; a len of zero returns true.
            for (int i = 0; i < len; i++)
            {
                if (bytes1[i + offset1] != bytes2[i + offset2])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
