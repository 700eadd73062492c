/*
 * Writes a Wi-Fi or Ethernet network configuration to the device and reports the outcome through
 * callbacks. The caller fills InputData with a type code and the matching settings object.
 * MyWorker's workerTask packs those settings at fixed offsets into one command frame, sends it
 * through the supplied command function, and checks the two-byte reply. completedCallback then
 * routes the OutputData result to onSuccess or onFail, or passes data to onFail as the error text
 * when an exception occurred.
 */
using System;

namespace BINProtocol
{
    public class SetDeviceConfigs
    {
        public delegate void OnSuccess();
        public delegate void OnFail(string error);

        internal InputData inputData;
        internal OnSuccess onSuccess;
        internal OnFail onFail;

        public SetDeviceConfigs(
            InputData inputData,
            OnSuccess onSuccess,
            OnFail onFail
            )
        {
            this.inputData = inputData;
            this.onSuccess = onSuccess;
            this.onFail = onFail;
        }

        /// <summary>
        /// These are the Wi-Fi settings. workerTask packs each string into a fixed-width field, for
        /// example 32 bytes for hostName and wifiSSID and 64 bytes for wifiPass and authentication.
        /// The numeric fields become 4-byte values.
        /// </summary>
        public class InputDataWifi
        {
            public string hostName { get; set; }
            public string wifiSSID { get; set; }
            public string wifiPass { get; set; }
            public uint wifiChn { get; set; }
            public uint wifiMode { get; set; }

            public uint netDhcp { get; set; }
            public string netIP { get; set; }
            public string netMask { get; set; }
            public string netGtw { get; set; }
            public string netDNS { get; set; }

            public string authentication { get; set; }
        }

        /// <summary>
        /// These are the Ethernet settings. The two flags are sent as single bytes and the strings
        /// as fixed-width fields of 16, 36 or 24 bytes.
        /// </summary>
        public class InputDataEth
        {
            public byte net_dhcp_en { get; set; }
            public byte net_dns_fix { get; set; }
            public string net_ip { get; set; }
            public string net_mask { get; set; }
            public string net_gtw { get; set; }
            public string net_dns { get; set; }
            public string prot_auth { get; set; }
            public string host_name { get; set; }
        }

        public class InputData
        {
            /// <summary>
            /// This value is compared with the GetDeviceConfigs type codes, and only the settings
            /// object for the matching type is read.
            /// </summary>
            public int type;
            public InputDataWifi inputDataWifi;
            public InputDataEth inputDataEth;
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
                        onFail(outputData.error);
                }
                else
                    onFail((string)data);
            }

            public void progressCallback(object data)
            {
                
            }

            public object workerTask(Func<byte[],int,int> command, Action<object> progress)
            {
                // 300 bytes are enough for the larger frame, the 273-byte Wi-Fi frame.
                byte[] dataTx = new byte[300];
                int rxLen = 0;

                outputData = new OutputData();

                dataTx[0] = (byte)InterfaceControl.DeviceCmd.SET_DEV_CONF;

                if (inputData.type == (int)GetDeviceConfigs.DeviceConfigsType.DEV_CONF_TYPE_WIFI)
                {
                    // The frame is the command byte, a 4-byte payload length of 268, and then 268
                    // payload bytes at offsets 5-272, so 1 + 4 + 268 = 273 bytes are sent. Each
                    // offset is the previous offset plus that field's width; for example, hostName
                    // at 5 plus 32 puts wifiSSID at 37.
                    CopyUtils.uint32ToBytes(dataTx, 1, 268);
                    CopyUtils.stringToBytes(dataTx, 5, inputData.inputDataWifi.hostName, 32);

                    CopyUtils.stringToBytes(dataTx, 37, inputData.inputDataWifi.wifiSSID, 32);
                    CopyUtils.stringToBytes(dataTx, 69, inputData.inputDataWifi.wifiPass, 64);
                    CopyUtils.uint32ToBytes(dataTx, 133, inputData.inputDataWifi.wifiChn);
                    CopyUtils.uint32ToBytes(dataTx, 137, inputData.inputDataWifi.wifiMode);

                    CopyUtils.uint32ToBytes(dataTx, 141, inputData.inputDataWifi.netDhcp);
                    CopyUtils.stringToBytes(dataTx, 145, inputData.inputDataWifi.netIP, 16);
                    CopyUtils.stringToBytes(dataTx, 161, inputData.inputDataWifi.netMask, 16);
                    CopyUtils.stringToBytes(dataTx, 177, inputData.inputDataWifi.netGtw, 16);
                    CopyUtils.stringToBytes(dataTx, 193, inputData.inputDataWifi.netDNS, 16);

                    CopyUtils.stringToBytes(dataTx, 209, inputData.inputDataWifi.authentication, 64);

                    rxLen = command(dataTx, 273);
                }

                if (inputData.type == (int)GetDeviceConfigs.DeviceConfigsType.DEV_CONF_TYPE_ETH)
                {
                    // The Ethernet payload is 128 bytes from offset 5, so 133 bytes are sent.
                    // Offsets 7 and 8 are never written and stay 0 from the new array, which is
                    // why net_ip starts at 9.
                    CopyUtils.uint32ToBytes(dataTx, 1, 128);
                    dataTx[5] = inputData.inputDataEth.net_dhcp_en;
                    dataTx[6] = inputData.inputDataEth.net_dns_fix;
                    CopyUtils.stringToBytes(dataTx, 9, inputData.inputDataEth.net_ip, 16);
                    CopyUtils.stringToBytes(dataTx, 25, inputData.inputDataEth.net_mask, 16);
                    CopyUtils.stringToBytes(dataTx, 41, inputData.inputDataEth.net_gtw, 16);
                    CopyUtils.stringToBytes(dataTx, 57, inputData.inputDataEth.net_dns, 16);
                    CopyUtils.stringToBytes(dataTx, 73, inputData.inputDataEth.prot_auth, 36);
                    CopyUtils.stringToBytes(dataTx, 109, inputData.inputDataEth.host_name, 24);

                    rxLen = command(dataTx, 133);
                }

                // If type matched neither branch, nothing was sent and rxLen is still 0, so this
                // reports an invalid frame. Otherwise the reply is read back from dataTx and must
                // be exactly 2 bytes: the echoed SET_DEV_CONF code followed by a status.
                if ((rxLen != 2) || (dataTx[0] != (byte)InterfaceControl.DeviceCmd.SET_DEV_CONF))
                {
                    outputData.success = false;
                    outputData.error = "Protocol frame invalid";
                    return outputData;
                }

                // A status other than OK is reported with its number in the error text.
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
