/*
 * Asks the device to restart in updater, application or configuration mode and reports the outcome
 * through callbacks. The outer class stores the requested mode and the callbacks. MyWorker's
 * workerTask maps the mode to a one-byte command and sends it through the supplied command
 * function. completedCallback then passes the OutputData result to onSuccess or onFail, or passes
 * data to onFail as the error text when an exception occurred.
 */
namespace BINProtocol
{
    public class RestartDeviceMode
    {
        public delegate void OnSuccess();
        public delegate void OnFail(string error);

        internal InputData inputData;
        internal OnSuccess onSuccess;
        internal OnFail onFail;

        public RestartDeviceMode(
            InputData inputData,
            OnSuccess onSuccess,
            OnFail onFail
            )
        {
            this.inputData = inputData;
            this.onSuccess = onSuccess;
            this.onFail = onFail;
        }

        public class InputData
        {
            /// <summary>
            /// Selects which mode command workerTask sends. Only UPDATER, APP and CONFIG are mapped
            /// to a command.
            /// </summary>
            public InterfaceControl.DeviceMode deviceMode;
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
            private InputData inputData;
            private OutputData outputData;

            public MyWorker(
                InputData inputData,
                OnSuccess onSuccess,
                OnFail onFail
                )
            {
                this.inputData = inputData;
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
                        onFail(finalData.error);
                }
                else
                    onFail((string)data);
            }

            public void progressCallback(object data)
            {
                
            }

            public object workerTask(System.Func<byte[], int, int> command, System.Action<object> progress)
            {
                byte[] dataTx = new byte[32];

                outputData = new OutputData();

                // If deviceMode matches none of these branches, dataTx[0] keeps its initial 0 and
                // that byte is sent.
                if (inputData.deviceMode == InterfaceControl.DeviceMode.UPDATER)
                    dataTx[0] = (byte)InterfaceControl.DeviceCmd.UPDATER_MODE;
                else if (inputData.deviceMode == InterfaceControl.DeviceMode.APP)
                    dataTx[0] = (byte)InterfaceControl.DeviceCmd.APP_MODE;
                else if (inputData.deviceMode == InterfaceControl.DeviceMode.CONFIG)
                    dataTx[0] = (byte)InterfaceControl.DeviceCmd.CONFIG_MODE;

                // Neither the returned length nor the reply bytes are read, so success is reported
                // whatever the device answers.
                command(dataTx, 1);

                outputData.error = "";
                outputData.success = true;
                return outputData;
            }

        }

    }
}
