/*
 * Sends the command that resets the device configuration and reports the outcome through success
 * or failure callbacks. The outer class only stores the callbacks, and MyWorker does the work.
 * workerTask sends a one-byte command through the supplied command function and turns the two-byte
 * reply into an OutputData. completedCallback then routes that result to onSuccess or onFail, or,
 * when an exception occurred, passes data to onFail as the error text.
 */
using System;

namespace BINProtocol
{
    public class ResetDefaultConfigs
    {
        public delegate void OnSuccess();
        public delegate void OnFail(string error);

        internal OnSuccess onSuccess;
        internal OnFail onFail;

        public ResetDefaultConfigs(
            OnSuccess onSuccess,
            OnFail onFail
            )
        {
            this.onSuccess = onSuccess;
            this.onFail = onFail;
        }

        public class OutputData
        {
            internal bool success;
            internal string error;
        }

        internal class MyWorker : WorkerInterface
        {
            private OnSuccess onSuccess;
            private OnFail onFail;
            /// <summary>
            /// This field is created in workerTask, so it stays null until workerTask has run.
            /// </summary>
            private OutputData outputData;

            public MyWorker(
                OnSuccess onSuccess,
                OnFail onFail
                )
            {
                this.onSuccess = onSuccess;
                this.onFail = onFail;
            }

            public void completedCallback(bool exception, object data)
            {
                if (!exception)
                {
                    OutputData finalData = (OutputData)data;
                    if (finalData.success)
                        onSuccess();
                    else
                        onFail(outputData.error);
                }
                else
                    onFail((String)data);
            }

            public void progressCallback(object data)
            {
                
            }

            public object workerTask(Func<byte[],int,int> command, Action<object> progress)
            {
                byte[] dataTx = new byte[32];
                int rxLen;

                outputData = new OutputData();

                dataTx[0] = (byte)InterfaceControl.DeviceCmd.RST_DEV_CONF;

                // The reply is read back from dataTx, so command has to write the response into
                // the same buffer and return its length. A valid reply is exactly 2 bytes: the
                // echoed command code followed by a status.
                rxLen = command(dataTx, 1);
                if ((rxLen != 2) || (dataTx[0] != (byte)InterfaceControl.DeviceCmd.RST_DEV_CONF))
                {
                    outputData.success = false;
                    outputData.error = "Protocol frame invalid";
                    return outputData;
                }

                // Any status other than OK is reported with its number; for example, status 3
                // gives "Internal error [3]".
                if (dataTx[1] != (byte)InterfaceControl.CmdError.OK)
                {
                    outputData.success = false;
                    outputData.error = "Internal error [" + dataTx[1].ToString() + "]";
                    return outputData;
                }

                outputData.success = true;
                return outputData;
            }

        }

    }
}
