/*
 * Sends the GET_FINDER_INFO command and turns the device's text reply into identity fields such as
 * id, type, name, IP address, MAC address and version. The reply is a 6-byte header (command echo,
 * status, 32-bit payload length) followed by UTF-8 text lines separated by CRLF. The first line
 * must read BTFND=OK, and the following key=value lines are matched against a fixed key list.
 * completedCallback sends results with success set to onSuccess and everything else to onFail.
 */
using System;
using System.Text;

namespace BINProtocol
{
    public class GetFinderInfo
    {
        public delegate void OnSuccess(OutputData data);
        public delegate void OnFail(string error);
        internal OnSuccess onSuccess;
        internal OnFail onFail;
        public GetFinderInfo(OnSuccess onSuccess, OnFail onFail)
        {
            this.onSuccess = onSuccess;
            this.onFail = onFail;
        }

        public class OutputData
        {
            public string id { get; internal set; }
            public string type { get; internal set; }
            public string subtype { get; internal set; }
            public string name { get; internal set; }
            public string ip { get; internal set; }
            public string mac { get; internal set; }
            public string version { get; internal set; }
            /// <summary>
            /// These flags are internal, so callers see only the public fields. completedCallback
            /// uses them to choose the callback.
            /// </summary>
            internal bool success;
            internal string error;
        }

        internal class MyWorker : WorkerInterface
        {
            private OnSuccess onSuccess;
            private OnFail onFail;
            private OutputData outputData;
            public MyWorker(OnSuccess onSuccess, OnFail onFail)
            {
                this.onSuccess = onSuccess;
                this.onFail = onFail;
            }
            // worker callbacks
            public void completedCallback(bool exception, object data)
            {
                // data is an error string when exception is true, and otherwise the OutputData
                // returned by workerTask.
                if (!exception)
                {
                    OutputData res = (OutputData)data;
                    if (res.success)
                        onSuccess.Invoke(res);
                    else
                        onFail.Invoke(res.error);
                }
                else
                    onFail.Invoke((string)data);
            }
            public void progressCallback(object data)
            {

            }
            public object workerTask(Func<byte[], int, int> command, Action<object> progress)
            {
                byte[] buf = new byte[256];
                outputData = new OutputData();

                int buflen;
                int dataLen = 0;

                buf[0] = (byte)InterfaceControl.DeviceCmd.GET_FINDER_INFO;
                buflen = command(buf, 1);

                // The payload-length word at bytes 2-5 must equal buflen - 6. For example, a
                // 70-byte reply needs a length of 64. A reply of 6 bytes or fewer with a matching
                // echo skips this check and leaves dataLen at 0. Its text is then empty and fails
                // the line-count check below.
                if(buflen > 6 || buf[0] != (byte)InterfaceControl.DeviceCmd.GET_FINDER_INFO)
                {
                    dataLen = (int)CopyUtils.bytesToUint32(buf, 2);
                    if(buflen - 6 != dataLen)
                    {
                        outputData.success = false;
                        outputData.error = "Protocol frame invalid";
                        return outputData;
                    }
                }

                /* check cmd execution */
                if (buf[1] != (byte)InterfaceControl.CmdError.OK)
                {
                    outputData.success = false;
                    outputData.error = "Internal error [" + buf[1].ToString() + "]";
                    return outputData;
                }

                // Only the declared payload length is decoded, starting right after the 6-byte
                // header.
                string reply = System.Text.Encoding.UTF8.GetString(buf, 6, dataLen);
                string[] entries = reply.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // Splitting drops empty lines. At least two lines must remain, and the first must
                // be exactly BTFND=OK; both checks compare case-sensitively.
                if(entries.Length < 2)
                {
                    outputData.success = false;
                    outputData.error = "Protocol frame invalid";
                    return outputData;
                }
                /* check reply */
                if (!entries[0].Equals("BTFND=OK"))
                {
                    outputData.success = false;
                    outputData.error = "Protocol frame invalid";
                    return outputData;
                }

                // The position of each key in fields matches its slot in corresp and the order of
                // the assignments below.
                string[] fields = new string[] { "id", "type", "subtype", "name", "ip", "mac", "version" };
                string[] corresp = new string[fields.Length];
                int hits = 0;
                for (int j = 0;j < corresp.Length; j++) 
                    corresp[j] = "";
                for(int j=1;j < entries.Length; j++) 
                {
                    // The scan stops once the number of matches equals the key count. A repeated
                    // key counts again and overwrites the earlier value, so duplicates can end the
                    // scan before later keys are read.
                    if(hits == fields.Length)
                    {
                        break;
                    }
                    // A line must split into exactly two parts. A line without '=' or with a value
                    // containing '=' is ignored.
                    string[] keyValue = entries[j].Split(new char[] { '=' });
                    if(keyValue.Length != 2)
                    {
                        continue;
                    }
                    for(int f=0; f < fields.Length; f++)
                    {
                        if (keyValue[0].Equals(fields[f]))
                        {
                            corresp[f] = keyValue[1];
                            hits++;
                        }
                    }
                }
                // Keys that never appear stay as empty strings, and the result still counts as a
                // success. For example, the lines BTFND=OK, id=7 and name=A give id 7, name A and
                // every other field empty.
                outputData.id = corresp[0];
                outputData.type = corresp[1];
                outputData.subtype = corresp[2];
                outputData.name = corresp[3];
                outputData.ip = corresp[4];
                outputData.mac = corresp[5];
                outputData.version = corresp[6];
                outputData.success = true;
                return outputData;
            }
        }
    }
}
