/*
 * Wraps payloads in a framed, RC4-encrypted envelope and unwraps them again, and also offers MD5
 * helpers. RC4SetKey must run first. It derives the 16-byte base key from an MD5 digest of the key
 * string and stores a connection value. Until it succeeds, RC4Encrypt returns null and RC4Decrypt
 * returns an empty array. Each frame carries a fresh random value twice, once unencrypted and once
 * encrypted, so RC4Decrypt can rebuild the per-frame key and then check that decryption gave back
 * the same value and the expected connection value.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace BINProtocol
{


    class CryptUtils
    {
        /// <summary>
        /// Holds the 16-byte MD5 digest of the key string, which matches the size of key_data. It
        /// stays null until RC4SetKey succeeds and is reset to null if RC4SetKey fails.
        /// </summary>
        private Byte[] RC4Key;

        /// <summary>
        /// RC4Encrypt writes this value at frame offset 9, and RC4Decrypt rejects any frame whose
        /// decrypted offset 9 differs from it.
        /// </summary>
        private UInt32 ConnValue;

        /// <summary>
        /// These two markers bound every frame, and RC4Decrypt rejects input that does not start
        /// and end with them.
        /// </summary>
        private const Byte INI_FRAME = 0xAA;

        private const Byte END_FRAME = 0x55;

        public void RC4SetKey(string key, UInt32 ConnRandom)
        {
            try
            {
                MD5 md5Hash = MD5.Create();

                Byte[] keyData = CopyUtils.stringToBytes(key);

                Stream streamMD5Hash = new MemoryStream(keyData);
                RC4Key = md5Hash.ComputeHash(streamMD5Hash);

                ConnValue = ConnRandom;
            }
            catch (Exception e)
            {
                // Clearing the key makes later encrypt and decrypt calls fail their null checks,
                // so a stale key is never used.
                RC4Key = null;
                throw e;
            }
        }

        public Byte[] RC4Encrypt(Byte[] data, ushort length)
        {
            Byte index1, index2, temp, temp2;
            ushort ii, i;

            Byte[] s_box = new Byte[256];
            Byte[] key_data = new Byte[16];

            if (RC4Key != null && length > 0)
            {
                // The frame layout is: offset 0 is the start marker, 1-4 the random value, 5-8 the
                // same value again, 9-12 ConnValue, then the payload from offset 13, and finally
                // the end marker. For example, 10 payload bytes give a 24-byte frame.
                Byte[] sourceData = new Byte[length + 14];
                CopyUtils.bytesToBytes(sourceData, 13, data, 0, length);

                Byte[] randomBytes = new Byte[4];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    rng.GetBytes(randomBytes);
                // Clearing the top bit keeps the random value in the range 0 to 0x7FFFFFFF.
                UInt32 expect_ack_value = BitConverter.ToUInt32(randomBytes, 0) & 0x7FFFFFFF;
                /* Preenche o comeco */
                sourceData[0] = INI_FRAME;
                CopyUtils.uint32ToBytes(sourceData, 1, expect_ack_value);
                CopyUtils.uint32ToBytes(sourceData, 5, expect_ack_value);
                CopyUtils.uint32ToBytes(sourceData, 9, ConnValue);

                // The per-frame key is RC4Key XORed with frame bytes 0-3 repeated, that is
                // key_data[ii] = RC4Key[ii] ^ sourceData[ii % 4]. Those bytes are the marker plus
                // the first three bytes written at offset 1. They are never encrypted, so the
                // receiver can derive the same key from them.
                i = 0;
                for (ii = 0; ii < key_data.Length; ii++)
                {
                    key_data[ii] = (Byte)(RC4Key[ii] ^ sourceData[i]);
                    i++; if (i == 4) i = 0;
                }

                // This is the standard RC4 key schedule over the 16-byte per-frame key. Byte
                // arithmetic wraps at 256, as RC4 requires.
                for (ii = 0; ii < 256; ii++) s_box[ii] = (Byte)ii;

                index1 = 0x00;
                index2 = 0x00;
                for (ii = 0; ii < 256; ii++)
                {
                    temp = s_box[ii];
                    index2 = (Byte)(index2 + temp + key_data[index1]);
                    s_box[ii] = s_box[index2];
                    s_box[index2] = temp;

                    if (++index1 >= key_data.Length) index1 = 0x00;
                }

                index1 = 0x00;
                index2 = 0x00;
                // Encryption starts at offset 5 and stops before the end marker. With 10 payload
                // bytes, length becomes 23, so bytes 5-22 are XORed with the keystream and byte 23
                // receives END_FRAME.
                length += 13;
                for (ii = 5; ii < length; ii++)
                {
                    temp = s_box[++index1];
                    index2 += temp;
                    s_box[index1] = temp2 = s_box[index2];
                    s_box[index2] = temp;
                    sourceData[ii] ^= s_box[(Byte)(temp + temp2)];
                }
                sourceData[length] = END_FRAME;
                return sourceData;
            }
            else
                return null;
        }

        public Byte[] RC4Decrypt(Byte[] data, ushort length)
        {
            Byte index1, index2, temp, temp2;
            ushort ii, i;

            Byte[] s_box = new Byte[256];
            Byte[] key_data = new Byte[16];

            // At least 14 bytes are required: the 13-byte header plus the end marker. A missing
            // key or bad framing returns an empty array, while a failed content check below
            // returns null, so callers can tell the two cases apart.
            if (!((RC4Key == null) || (length < 14) || (data[0] != INI_FRAME) || (data[length - 1] != END_FRAME)))
            {
                // Rebuilds the same per-frame key that RC4Encrypt used, from the unencrypted bytes
                // 0-3.
                i = 0;
                for (ii = 0; ii < key_data.Length; ii++)
                {
                    key_data[ii] = (Byte)(RC4Key[ii] ^ data[i]);
                    i++; if (i == 4) i = 0;
                }

                for (ii = 0; ii < 256; ii++) s_box[ii] = (Byte)ii;

                index1 = 0x00;
                index2 = 0x00;
                for (ii = 0; ii < 256; ii++)
                {
                    temp = s_box[ii];
                    index2 = (Byte)(index2 + temp + key_data[index1]);
                    s_box[ii] = s_box[index2];
                    s_box[index2] = temp;

                    if (++index1 >= key_data.Length) index1 = 0x00;
                }

                index1 = 0x00;
                index2 = 0x00;
                length--; /* exclui o final do source data */
                // Decryption happens in place, so the caller's buffer is changed even when null is
                // returned.
                for (ii = 5; ii < length; ii++)
                {
                    temp = s_box[++index1];
                    index2 += temp;
                    s_box[index1] = temp2 = s_box[index2];
                    s_box[index2] = temp;
                    data[ii] ^= s_box[(Byte)(temp + temp2)];
                }

                /* Confere as insígnias fornecidas */
                UInt32 info_ini = CopyUtils.bytesToUint32(data, 1);
                UInt32 info_end = CopyUtils.bytesToUint32(data, 5);
                UInt32 info_ses = CopyUtils.bytesToUint32(data, 9);

                // A wrong key makes offsets 5-8 differ from the unencrypted copy at 1-4, and a
                // different session makes offset 9 differ, so either case rejects the frame.
                if (info_ini != info_end || info_ses != ConnValue)
                    return null;
                else
                {
                    // After the earlier decrement, length - 13 is the payload size. For a 24-byte
                    // frame, 23 - 13 = 10 bytes are copied from offset 13.
                    length -= 13;
                    Byte[] data_out = new Byte[length];
                    CopyUtils.bytesToBytes(data_out, 0, data, 13, length);
                    return data_out;
                }
            }
            else
                return new Byte[0];
        }

        public Byte[] MD5Hash(Byte[] data)
        {
            MD5 md5Hash = MD5.Create();
            Stream streamMD5Hash = new MemoryStream(data);
            return md5Hash.ComputeHash(streamMD5Hash);
        }

        /// <summary>
        /// This static overload hashes only length bytes starting at position, without copying that
        /// range first.
        /// </summary>
        public static Byte[] MD5Hash(Byte[] data, int position, int length)
        {
            MD5 md5Hash = MD5.Create();
            return md5Hash.ComputeHash(data, position, length);
        }

    }
}
