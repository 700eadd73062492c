/*
 * Asks a device for its stored network configuration and turns the fixed-offset reply into either
 * a Wi-Fi or an Ethernet configuration object. MyWorker.workerTask writes the GET_DEV_CONF code
 * into byte 0 of a buffer and passes it to the supplied command function, which fills the same
 * buffer with the reply. It then checks the echoed command and status byte and picks a layout from
 * the 32-bit type word at offset 2. completedCallback takes either the OutputData that workerTask
 * returns or an error string, and it calls onSuccess only when a configuration type was
 * recognised.
 */
using System;

namespace BINProtocol
{
    public class GetDeviceConfigs
    {
        public delegate void OnSuccess(OutputData data);
        public delegate void OnFail(string error);
        /// <summary>
        /// The callbacks are kept on the outer object. MyWorker receives its own copies through its
        /// constructor and invokes only those copies.
        /// </summary>
        internal OnSuccess onSuccess;
        internal OnFail onFail;
        public GetDeviceConfigs(OnSuccess onSuccess, OnFail onFail)
        {
            this.onSuccess = onSuccess;
            this.onFail = onFail;
        }

        /// <summary>
        /// DEV_CONF_TYPE_NONE also marks failure. completedCallback sends any result of this type
        /// to onFail together with its error text.
        /// </summary>
        public enum DeviceConfigsType
        {
            DEV_CONF_TYPE_NONE = 0,
            DEV_CONF_TYPE_WIFI = 1,
            DEV_CONF_TYPE_ETH = 2
        }

        /// <summary>
        /// Filled from the Wi-Fi reply layout. String fields come from fixed-width byte fields, and
        /// the numeric fields are 32-bit words.
        /// </summary>
        public class DeviceConfigsWifi
        {
            public string hostName { get; internal set; }
            public string wifiSSID { get; internal set; }
            public string wifiPass { get; internal set; }
            public UInt32 wifiChn { get; internal set; }
            public UInt32 wifiMode { get; internal set; }
            public UInt32 netDhcp { get; internal set; }
            public string netIP { get; internal set; }
            public string netMask { get; internal set; }
            public string netGtw { get; internal set; }
            public string netDNS { get; internal set; }
            public string authentication { get; internal set; }
        }

        public class DeviceConfigsEth
        {
            public byte net_dhcp_en { get; internal set; }
            public byte net_dns_fix { get; internal set; }
            public string net_ip { get; internal set; }
            public string net_mask { get; internal set; }
            public string net_gtw { get; internal set; }
            public string net_dns { get; internal set; }
            public string prot_auth { get; internal set; }
            public string host_name { get; internal set; }
        }

        /// <summary>
        /// Only the object matching devconftype is created; the other one stays null. The error
        /// field is set only when devconftype is NONE.
        /// </summary>
        public class OutputData
        {
            public DeviceConfigsType devconftype;
            public DeviceConfigsWifi deviceConfigsWifi;
            public DeviceConfigsEth deviceConfigsEth;
            public string error;
        }

        /// <summary>
        /// Performs the request on the worker side. outputData is rebuilt on every workerTask call.
        /// </summary>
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
                // When exception is true, data must be a string, and it is passed straight to
                // onFail. Otherwise data must be the OutputData returned by workerTask.
                if (!exception)
                {
                    OutputData res = (OutputData)data;
                    if(res.devconftype != DeviceConfigsType.DEV_CONF_TYPE_NONE) { 
                        onSuccess.Invoke(res);
                    }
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
                // 300 bytes covers the largest layout read below: the Wi-Fi authentication field
                // ends at byte 273.
                byte[] buf = new byte[300];
                outputData = new OutputData();
                
                buf[0] = (byte)InterfaceControl.DeviceCmd.GET_DEV_CONF;
                // The request is one byte long. The reply is read back from the same buffer, and
                // the returned length is not used by this parser.
                int buflen = command(buf, 1);

                // The device must echo the command code in byte 0. Any other value is reported as
                // an invalid frame.
                if (buf[0] != (byte)InterfaceControl.DeviceCmd.GET_DEV_CONF)
                {
                    outputData.devconftype = DeviceConfigsType.DEV_CONF_TYPE_NONE;
                    outputData.error = "Protocol frame invalid";
                    return outputData;
                }
                /* check cmd execution */
                if (buf[1] != (byte)InterfaceControl.CmdError.OK)
                {
                    outputData.devconftype = DeviceConfigsType.DEV_CONF_TYPE_NONE;
                    outputData.error = "Internal error [" + buf[1].ToString() + "]";
                    return outputData;
                }

                // The type word at bytes 2-5 selects the layout: 268 gives Wi-Fi and 128 gives
                // Ethernet. Fields start at offset 6 in both.
                UInt32 confType = CopyUtils.bytesToUint32(buf, 2);
                if (confType == 268)
                {
                    /* WI-FI */
                    outputData.devconftype = DeviceConfigsType.DEV_CONF_TYPE_WIFI;
                    outputData.deviceConfigsWifi = new DeviceConfigsWifi();
                    // The Wi-Fi fields sit back to back: host name 6-37, SSID 38-69, password
                    // 70-133, three words at 134, 138 and 142, four 16-byte address strings from
                    // 146 to 209, and authentication 210-273.
                    outputData.deviceConfigsWifi.hostName = CopyUtils.BytesToString(buf, 6, 32);
                    outputData.deviceConfigsWifi.wifiSSID = CopyUtils.BytesToString(buf, 38, 32);
                    outputData.deviceConfigsWifi.wifiPass = CopyUtils.BytesToString(buf, 70, 64);
                    outputData.deviceConfigsWifi.wifiChn = CopyUtils.bytesToUint32(buf, 134);
                    outputData.deviceConfigsWifi.wifiMode = CopyUtils.bytesToUint32(buf, 138);
                    outputData.deviceConfigsWifi.netDhcp = CopyUtils.bytesToUint32(buf, 142);
                    outputData.deviceConfigsWifi.netIP = CopyUtils.BytesToString(buf, 146, 16);
                    outputData.deviceConfigsWifi.netMask = CopyUtils.BytesToString(buf, 162, 16);
                    outputData.deviceConfigsWifi.netGtw = CopyUtils.BytesToString(buf, 178, 16);
                    outputData.deviceConfigsWifi.netDNS = CopyUtils.BytesToString(buf, 194, 16);
                    outputData.deviceConfigsWifi.authentication = CopyUtils.BytesToString(buf, 210, 64);
                    return outputData;
                }
                else if (confType == 128)
                {
                    /* ETHERNET */
                    outputData.devconftype = DeviceConfigsType.DEV_CONF_TYPE_ETH;
                    outputData.deviceConfigsEth = new DeviceConfigsEth();
                    // Two flag bytes sit at 6 and 7. Bytes 8-9 are not read, and the strings run
                    // from 10 to 133.
                    outputData.deviceConfigsEth.net_dhcp_en = buf[6];
                    outputData.deviceConfigsEth.net_dns_fix = buf[7];
                    outputData.deviceConfigsEth.net_ip = CopyUtils.BytesToString(buf, 10, 16);
                    outputData.deviceConfigsEth.net_mask = CopyUtils.BytesToString(buf, 26, 16);
                    outputData.deviceConfigsEth.net_gtw = CopyUtils.BytesToString(buf, 42, 16);
                    outputData.deviceConfigsEth.net_dns = CopyUtils.BytesToString(buf, 58, 16);
                    outputData.deviceConfigsEth.prot_auth = CopyUtils.BytesToString(buf, 74, 36);
                    outputData.deviceConfigsEth.host_name = CopyUtils.BytesToString(buf, 110, 24);
                    return outputData;
                }
                else
                {
                    // An unrecognised type word is reported as error -1, which keeps it apart from
                    // the device status codes shown in the other message.
                    outputData.devconftype = DeviceConfigsType.DEV_CONF_TYPE_NONE;
                    outputData.error = "Internal error [-1]";
                    return outputData;
                }
            }
        }
    }
}
