/*
 * Describes a firmware update job and runs it on the connection's background thread. The public
 * object holds the binaries to write and the success, progress and failure callbacks, and
 * InterfaceProtocol.Run copies these into a MyWorker that is queued on the connection.
 * MyWorker.workerTask writes each binary to device flash in chunks of up to 1024 bytes, then sends
 * an MD5 digest of the whole binary for the device to check, and it stops at the first bad reply.
 * Progress goes out through the progress delegate it is given. The returned OutputData, or an
 * exception message, comes back through completedCallback and becomes onSuccess or onFail.
 */
using System;

using static BINProtocol.InterfaceProtocol;
using static BINProtocol.InterfaceControl;

namespace BINProtocol
{
    public class FirmwareUpdate
    {
        public class InputData
        {
            public BinaryUtils.FileResult fileResult;
        }
        public class ProgressData
        {
            public int binariesNum;
            /// <summary>
            /// 1-based index of the binary being written; it is 0 in the first report, before any
            /// writing starts.
            /// </summary>
            public int writingNum;
            public uint binaryAddr;
            public uint binaryLen;
            /// <summary>
            /// Share of the current binary written so far, reset to 0 at the start of each binary.
            /// </summary>
            public int percent;
        }

        public class OutputData
        {
            /// <summary>
            /// When success is false, error holds the text passed to onFail.
            /// </summary>
            internal bool success;
            internal string error;
        }

        public delegate void OnSuccess();
        public delegate void OnProgress(ProgressData data);
        public delegate void OnFail(string error);

        internal InputData inputData;
        internal OnSuccess onSuccess;
        internal OnProgress onProgress;
        internal OnFail onFail;
        
        public FirmwareUpdate(InputData inputData, OnSuccess onSuccess, OnProgress onProgress, OnFail onFail )
        {
            this.inputData = inputData;
            this.onSuccess = onSuccess;
            this.onProgress = onProgress;
            this.onFail = onFail;
        }

        //MyWorker
        //----------------------------------------------------------------------
        internal class MyWorker : WorkerInterface
        {
            OnSuccess onSuccess;
            OnProgress onProgress;
            OnFail onFail;

            InputData inputData;

            ProgressData progressData;
            OutputData outputData;

            public MyWorker(InputData inputData, OnSuccess onSuccess, OnProgress onProgress, OnFail onFail)
            {
                this.inputData = inputData;
                this.onSuccess = onSuccess;
                this.onProgress = onProgress;
                this.onFail = onFail;
            }
            public void completedCallback(bool exception, object data)
            {
                // exception is true when the connection failed during the job; data is then the
                // error message string, not an OutputData.
                if (!exception)
                {
                    OutputData output = (OutputData)data;
                    if (output.success)
                        onSuccess();
                    else
                        onFail(output.error);
                }
                else
                {
                    onFail((string)data);
                }
            }
            public void progressCallback(object data)
            {
                ProgressData pData = (ProgressData)data;
                onProgress(pData);
            }

            public object workerTask(Func<byte[], int, int> command, Action<object> progress)
            {
                // One buffer serves both request and reply: command sends the first bytes, then
                // overwrites the buffer with the decrypted reply, so every frame is rebuilt from
                // byte 0. 1200 bytes holds the largest frame, which is 9 header bytes plus 1024
                // data bytes.
                byte[] data = new byte[1200];


                // The same ProgressData instance is reused for every report, so a callback that
                // keeps a reference to it will see later values.
                progressData = new ProgressData();
                outputData = new OutputData();

                progressData.binariesNum = inputData.fileResult.binaryData.Count;
                progressData.percent = 0;
                progressData.binaryAddr = 0;
                progressData.writingNum = 0;

                // With an empty binary list the loop below is skipped, and the job succeeds right
                // after this report.
                progress(progressData);

                int rBytes;

                for (int k = 0; k < inputData.fileResult.binaryData.Count; k++)
                {

                    uint fAddr = inputData.fileResult.binaryData[k].address;
                    byte[] fBinary = inputData.fileResult.binaryData[k].binary;
                    uint fLen = (uint)fBinary.Length;
                    uint offset = 0;

                    progressData.percent = 0;

                    progressData.binaryAddr = inputData.fileResult.binaryData[k].address;
                    progressData.binaryLen = (uint)inputData.fileResult.binaryData[k].binary.Length;
                    progressData.writingNum = k + 1;

                    progress(progressData);

                    #region isp_write_flash
                    while (fLen != 0)
                    {
                        // For example, a 2500-byte binary is sent as chunks of 1024, 1024 and 452
                        // bytes.
                        uint len = (1024 < fLen) ? 1024 : fLen;
                        // Write frame layout: command byte, target address (4 bytes,
                        // little-endian), chunk length (4 bytes), then the chunk data.
                        data[0] = (byte)DeviceCmd.FLASH_WRITE;
                        CopyUtils.uint32ToBytes(data, 1, fAddr);
                        CopyUtils.uint32ToBytes(data, 5, len);
                        CopyUtils.bytesToBytes(data, 9, fBinary, (int)offset, (int)len);

                        rBytes = command(data, (int)len + 9);


                        // A valid reply is exactly two bytes: the echoed command and a status
                        // code. Any other reply ends the whole job, and the binaries after this
                        // one are not written.
                        if (rBytes != 2 || data[0] != (byte)DeviceCmd.FLASH_WRITE)
                        {
                            outputData.success = false;
                            outputData.error = "Write flash frame error";
                            return outputData;

                        }
                        if (data[1] != (byte)CmdError.OK)
                        {
                            outputData.success = false;
                            outputData.error = "Write flash error [" + data[1] + "]";
                            return outputData;

                        }

                        // Address, remaining length and source offset advance together by the
                        // chunk size.
                        fAddr += len;
                        fLen -= len;
                        offset += len;

                        // Percent is the bytes written so far over the binary length, truncated;
                        // for a 2500-byte binary the reports read 40, 81 and 100.
                        progressData.percent = (int)(((float)fAddr - inputData.fileResult.binaryData[k].address) /
                            inputData.fileResult.binaryData[k].binary.Length * 100);
                        
                        progress(progressData);
                    }
                     #endregion

                    #region isp_check_flash
                    // The digest covers the whole binary and is sent after all its chunks are
                    // written; a zero-length binary skips the write loop but is still checked.
                    CryptUtils cUtils = new CryptUtils();
                    byte[] aFBinary = cUtils.MD5Hash(fBinary);

                    // Check frame layout: command byte, start address, total length and the
                    // 16-byte digest, 25 bytes in all.
                    data[0] = (byte)DeviceCmd.FLASH_MD5;


                    CopyUtils.uint32ToBytes(data, 1, inputData.fileResult.binaryData[k].address); //data[1]
                    CopyUtils.uint32ToBytes(data, 5, (uint)fBinary.Length); //data[5]
                    CopyUtils.bytesToBytes(data, 9, aFBinary, 0, 16);


                    rBytes = command(data, 25);


                    if (rBytes != 2 || data[0] != (byte)DeviceCmd.FLASH_MD5)
                    {
                        outputData.success = false;
                        outputData.error = "Flash check frame error";
                        return outputData;

                    }
                    if (data[1] != (byte)CmdError.OK)
                    {
                        outputData.success = false;
                        outputData.error = "Flash check error [" + data[1] + "]";
                        return outputData;

                    } 
                    #endregion
               
                }
                // Reached only when every binary has been written and checked.
                outputData.success = true;
                return outputData;
            }
        }
        //----------------------------------------------------------------------
    }
}
