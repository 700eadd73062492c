/*
 * Reads firmware bundles, either a file on disk or a byte array already in memory, and splits them
 * into address-tagged binaries. The older format is verified with a one-byte XOR checksum and a
 * numeric device type. The newer format is verified with a trailing MD5 and an eight-byte
 * device-type string. All three loaders build a FileResult: they start it as OPEN_FILE with no
 * list, set an error and return at the first failed check, and set FILE_OK only after every
 * record's magic word has matched and its payload has been copied. The two getBinariesNew
 * overloads parse with the same steps and differ only in where the bytes come from and how
 * exceptions are mapped to errors.
 */
using System;
using System.Collections.Generic;

namespace BINProtocol
{
    public class BinaryUtils
    {
        /// <summary>
        /// Seed of the running XOR in getBinariesOld: XOR_INIT is XORed with every byte except the
        /// last, and the result must equal that last byte.
        /// </summary>
        const byte XOR_INIT = 0xEF;
        /// <summary>
        /// Required value of byte 0 of an old-format file.
        /// </summary>
        const byte MAGIC_NUM = 0xED;
        /// <summary>
        /// Every binary record in both formats must start with this 32-bit word, read through
        /// CopyUtils.bytesToUint32. One mismatch rejects the whole file.
        /// </summary>
        const uint BIN_MAGIC = 0xAA554433;

        /// <summary>
        /// Result shared by all loaders. The binaryData list is built only while parsing records,
        /// and it holds the full set of records when fileError is FILE_OK.
        /// </summary>
        public class FileResult
        {
            public FileError fileError;
            public List<BinaryData> binaryData;
        }

        /// <summary>
        /// One loaded binary: the payload bytes and the address word stored in front of them in the
        /// file.
        /// </summary>
        public class BinaryData
        {
           public uint address;
           public byte[] binary;
        }

        /**
         * return fileResult.fileError = { FILE_OK, INVALID_FILE, INVALID_TYPE, OPEN_FILE }
         **/
        public static FileResult getBinariesOld(string fileName, ushort deviceType)
        {
            // Old layout: byte 0 is MAGIC_NUM, bytes 1-2 are the device type, byte 3 is the record
            // count, records start at offset 4, and the final byte is the XOR checksum. The file
            // is read into a buffer of exactly fs.Length bytes before any check runs.
            FileResult fileResult = new FileResult();
            fileResult.fileError = FileError.OPEN_FILE;
            fileResult.binaryData = null;
            try
            {
                System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                if (!fs.CanRead)
                    return fileResult;
                byte[] buf = new byte[fs.Length];
                for (int i = 0; i < fs.Length; i++)
                    buf[i] = (byte)fs.ReadByte();
                fs.Close();
                /* integrity check */
                byte xor = XOR_INIT;
                for (int i = 0; i < buf.Length - 1; i++)
                    xor ^= buf[i];
                // The checksum check is tested before the magic byte. An empty file makes
                // buf[buf.Length - 1] index -1, which throws and ends in the catch as OPEN_FILE.
                if (xor != buf[buf.Length - 1] || buf[0] != MAGIC_NUM)
                {
                    fileResult.fileError = FileError.INVALID_FILE;
                    return fileResult;
                }
                UInt16 fileDeviceType = CopyUtils.bytesToUint16(buf, 1);
                if (fileDeviceType != deviceType)
                {
                    fileResult.fileError = FileError.INVALID_TYPE;
                    return fileResult;
                }
                // The count is an unsigned byte, so the only rejected value is 0. Up to 255
                // records are allowed.
                byte numBinaries = buf[3];
                if (numBinaries <= 0)
                {
                    fileResult.fileError = FileError.INVALID_FILE;
                    return fileResult;
                }
                fileResult.binaryData = new List<BinaryData>();
                // Each record is a 4-byte magic, a 4-byte address, a 4-byte length, then the
                // payload. For example, a first record of length 10 reads its magic at 4, its
                // address at 8 and its length at 12, takes payload bytes 16-25, and the next
                // record starts at 26.
                int off = 4;

                for (int i = 0; i < numBinaries; i++)
                {
                    UInt32 magicData = CopyUtils.bytesToUint32(buf, off);
                    if (magicData != BIN_MAGIC)
                    {
                        // Records already parsed are dropped, so a bad magic in any record returns
                        // INVALID_FILE with no partial list.
                        fileResult.binaryData.Clear();
                        fileResult.binaryData = null;
                        fileResult.fileError = FileError.INVALID_FILE;
                        return fileResult;
                    }
                    off += 4;
                    UInt32 binaryAddress = CopyUtils.bytesToUint32(buf, off);
                    off += 4;
                    UInt32 binaryLength = CopyUtils.bytesToUint32(buf, off);
                    byte[] bin = new byte[binaryLength];
                    off += 4;
                    // A length running past the end of the buffer throws here and is reported as
                    // OPEN_FILE by the catch below, not as INVALID_FILE.
                    for (int y = 0; y < binaryLength; y++)
                        bin[y] = buf[off + y];
                    BinaryData bd = new BinaryData();
                    bd.address = binaryAddress;
                    bd.binary = bin;
                    fileResult.binaryData.Add(bd);
                    off += (int)binaryLength;
                }
                fileResult.fileError = FileError.FILE_OK;
            }
            catch { fileResult.fileError = FileError.OPEN_FILE; }
            // Any exception in the try lands here with OPEN_FILE, whether it came from opening the
            // file or from parsing.
            return fileResult;
        }

        /// <summary>
        /// Parses a new-format bundle held in memory. The layout is: byte 0 is 0xBF, byte 1 is the
        /// format version, byte 2 must be 0, byte 3 is the record count (at least 1), bytes 4-11
        /// are the device type string, records start at offset 16, and the last 16 bytes are an MD5
        /// over everything before them.
        /// </summary>
        public static FileResult getBinariesNew(byte[] fileData, string deviceType)
        {
            FileResult fileResult = new FileResult();
            fileResult.fileError = FileError.OPEN_FILE;
            fileResult.binaryData = null;
            try
            {
                // fileData[0] is read before the length test, so an empty or null array throws and
                // comes out of the catch as INVALID_FILE. The array must also hold at least 53
                // bytes.
                if (fileData[0] != 0xBF || fileData.Length < 53 || fileData[3] < 1)
                {
                    fileResult.fileError = FileError.INVALID_FILE;
                    return fileResult;
                }
                // Only version 1 is understood. Every other version value returns INVALID_FILE.
                if(fileData[1] == 1) /* files version */
                {
                    if(fileData[2] != 0) /* files extension extension */
                    {
                        fileResult.fileError = FileError.INVALID_FILE;
                        return fileResult;
                    }
                    /* verify md5 */
                    byte[] md5 = CryptUtils.MD5Hash(fileData, 0, fileData.Length - 16);
                    // CryptUtils.MD5Hash is called for offset 0 and Length - 16 bytes, so the
                    // checksum covers the header and all records. The result must equal the final
                    // 16 bytes exactly.
                    if(!CopyUtils.cmpBytesToBytes(md5, 0, fileData, fileData.Length - 16, 16))
                    {
                        fileResult.fileError = FileError.INVALID_FILE;
                        return fileResult;
                    }
                    /* check device type */
                    string fileDeviceType = CopyUtils.BytesToString(fileData, 4, 8);
                    // This is a plain string equality between the decoded 8-byte field and the
                    // caller's value, so the caller must pass the string exactly as BytesToString
                    // produces it.
                    if (fileDeviceType != deviceType)
                    {
                        fileResult.fileError = FileError.INVALID_TYPE;
                        return fileResult;
                    }
                    /* load binaries */
                    fileResult.binaryData = new List<BinaryData>();
                    // Records follow the 16-byte header (offsets 0-15), and their count comes from
                    // byte 3.
                    int off = 16;
                    byte numBinaries = fileData[3];
                    for (int i = 0; i < numBinaries; i++)
                    {
                        UInt32 magicData = CopyUtils.bytesToUint32(fileData, off);
                        if (magicData != BIN_MAGIC)
                        {
                            fileResult.binaryData.Clear();
                            fileResult.binaryData = null;
                            fileResult.fileError = FileError.INVALID_FILE;
                            return fileResult;
                        }
                        // The four bytes after the magic are skipped. For example, a record at 16
                        // has its magic at 16-19, bytes 20-23 are not read, the address is at 24,
                        // the length at 28 and the payload from 32. With a length of 100 the next
                        // record starts at 132.
                        off += 8;
                        UInt32 binaryAddress = CopyUtils.bytesToUint32(fileData, off);
                        off += 4;
                        UInt32 binaryLength = CopyUtils.bytesToUint32(fileData, off);
                        off += 4;
                        byte[] bin = new byte[binaryLength];
                        // The payload goes into a fresh array sized from the length word, so the
                        // BinaryData does not share memory with fileData.
                        CopyUtils.bytesToBytes(bin, 0, fileData, off, (int)binaryLength);
                        BinaryData bd = new BinaryData();
                        bd.address = binaryAddress;
                        bd.binary = bin;
                        fileResult.binaryData.Add(bd);
                        off += (int)binaryLength;
                    }
                    fileResult.fileError = FileError.FILE_OK;
                    return fileResult;
                }
                else
                {
                    fileResult.fileError = FileError.INVALID_FILE;
                    return fileResult;
                }
            }
            catch { }
            // Reached only through the catch. Every exception maps to INVALID_FILE, and this
            // overload never returns OPEN_FILE because each return path sets another code first.
            fileResult.fileError = FileError.INVALID_FILE;
            return fileResult;
        }

        /**
         * return fileResult.fileError = { FILE_OK, INVALID_FILE, INVALID_TYPE, OPEN_FILE }
         **/
        public static FileResult getBinariesNew(string fileName, string deviceType)
        {
            // Loads the file into memory and then applies the same checks and record layout as the
            // byte-array overload. Any change to the format must be made in both places. It
            // differs in its error mapping: I/O and access failures give OPEN_FILE, and all other
            // exceptions give INVALID_FILE.
            FileResult fileResult = new FileResult();
            fileResult.fileError = FileError.OPEN_FILE;
            fileResult.binaryData = null;
            try
            {
                System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                // The buffer is sized to the file length and filled one byte at a time before the
                // stream is closed.
                byte[] buf = new byte[fs.Length];
                for (int i = 0; i < fs.Length; i++)
                    buf[i] = (byte)fs.ReadByte();
                fs.Close();
                // An empty file throws IndexOutOfRangeException on buf[0]. That is not an
                // IOException, so it ends as INVALID_FILE rather than OPEN_FILE.
                if (buf[0] != 0xBF || buf.Length < 53 || buf[3] < 1)
                {
                    fileResult.fileError = FileError.INVALID_FILE;
                    return fileResult;
                }
                if (buf[1] == 1) /* files version */
                {
                    if (buf[2] != 0) /* files extension extension */
                    {
                        fileResult.fileError = FileError.INVALID_FILE;
                        return fileResult;
                    }
                    /* verify md5 */
                    byte[] md5 = CryptUtils.MD5Hash(buf, 0, buf.Length - 16);
                    if (!CopyUtils.cmpBytesToBytes(md5, 0, buf, buf.Length - 16, 16))
                    {
                        fileResult.fileError = FileError.INVALID_FILE;
                        return fileResult;
                    }
                    /* check device type */
                    string fileDeviceType = CopyUtils.BytesToString(buf, 4, 8);
                    if(fileDeviceType != deviceType)
                    {
                        fileResult.fileError = FileError.INVALID_TYPE;
                        return fileResult;
                    }
                    /* load binaries */
                    fileResult.binaryData = new List<BinaryData>();
                    // The record walk is identical to the byte-array overload: a 16-byte record
                    // header with four unread bytes after the magic.
                    int off = 16;
                    byte numBinaries = buf[3];
                    for (int i = 0; i < numBinaries; i++)
                    {
                        UInt32 magicData = CopyUtils.bytesToUint32(buf, off);
                        if (magicData != BIN_MAGIC)
                        {
                            fileResult.binaryData.Clear();
                            fileResult.binaryData = null;
                            fileResult.fileError = FileError.INVALID_FILE;
                            return fileResult;
                        }
                        off += 8;
                        UInt32 binaryAddress = CopyUtils.bytesToUint32(buf, off);
                        off += 4;
                        UInt32 binaryLength = CopyUtils.bytesToUint32(buf, off);
                        off += 4;
                        byte[] bin = new byte[binaryLength];
                        CopyUtils.bytesToBytes(bin, 0, buf, off, (int)binaryLength);
                        BinaryData bd = new BinaryData();
                        bd.address = binaryAddress;
                        bd.binary = bin;
                        fileResult.binaryData.Add(bd);
                        off += (int)binaryLength;
                    }
                    fileResult.fileError = FileError.FILE_OK;
                    return fileResult;
                }
                else
                {
                    fileResult.fileError = FileError.INVALID_FILE;
                    return fileResult;
                }
            }
            catch (System.IO.IOException) { return fileResult; }   /* the file could not be opened or read: OPEN_FILE */
            catch (UnauthorizedAccessException) { return fileResult; }
            catch { }
            // Reached for exceptions other than IOException (which includes FileNotFoundException)
            // and UnauthorizedAccessException, such as a bad path argument or a record running
            // past the buffer.
            fileResult.fileError = FileError.INVALID_FILE;
            return fileResult;
        }
        /// <summary>
        /// Outcome codes for the loaders. INVALID_TYPE means the file is well formed but was built
        /// for another device type.
        /// </summary>
        public enum FileError {
            FILE_OK,
            INVALID_FILE,
            INVALID_TYPE,
            OPEN_FILE
        }
    }
}
