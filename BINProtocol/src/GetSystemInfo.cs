/*
 * Requests system diagnostics (reset reasons, reset counters and exception addresses) and decodes
 * them according to the board family. After GET_SYS_INFO is sent, the reply is validated by its
 * echoed command and status byte. The layout is then chosen only by the total reply length: 58
 * bytes selects ESP8266, 26 selects RP2040 and 22 selects STM32F0. Any other length fails.
 * completedCallback passes a result to onSuccess when a type was decoded, and otherwise passes its
 * error text to onFail.
 */
using System;

namespace BINProtocol
{
    public class GetSystemInfo
    {
        public delegate void OnSuccess(OutputData data);
        public delegate void OnFail(string error);
        internal OnSuccess onSuccess;
        internal OnFail onFail;
        public GetSystemInfo(OnSuccess onSuccess, OnFail onFail)
        {
            this.onSuccess = onSuccess;
            this.onFail = onFail;
        }
        /// <summary>
        /// SYS_INFO_TYPE_NONE is the failure marker: workerTask sets it together with error, and
        /// completedCallback then calls onFail.
        /// </summary>
        public enum SysInfoType
        {
            SYS_INFO_TYPE_NONE = 0x00,
            SYS_INFO_TYPE_ESP8266 = 0x01,
            SYS_INFO_TYPE_STM32F0 = 0x02,
            SYS_INFO_TYPE_STM32F4 = 0x03,
            SYS_INFO_TYPE_RP2040 = 0x04
        }

        /// <summary>
        /// Every ESP8266 field is a 32-bit word read in sequence from offset 2.
        /// </summary>
        public class Esp8266SysInfo
        {
            public uint reason { get; internal set; }
            public uint exccause { get; internal set; }
            public uint epc1 { get; internal set; }
            public uint epc2 { get; internal set; }
            public uint epc3 { get; internal set; }
            public uint excvaddr { get; internal set; }
            public uint depc { get; internal set; }
            public uint device_mode { get; internal set; }
            public uint hard_wdt_rst_cnt { get; internal set; }
            public uint exception_rst_cnt { get; internal set; }
            public uint soft_wdt_rst_cnt { get; internal set; }
            public uint system_rst_cnt { get; internal set; }
            public uint awake_rst_cnt { get; internal set; }
            public uint extern_rst_cnt { get; internal set; }
        }

        /// <summary>
        /// device_mode and reason_reset are unpacked from a single reply byte, so each holds only
        /// the values 0-15.
        /// </summary>
        public class STM32F0SysInfo
        {
            public byte device_mode { get; internal set; }
            /* 'PORRST','PINRST','SFTRST', 'IWDGRST','WWDGRST','LPWRRST' */
            /* 0x01    , 0x02   , 0x04   , 0x08    , 0x10   , 0x20    , */
            public byte reason_reset { get; internal set; }

            public byte software_rst_cnt { get; internal set; }
            public byte wwatchdog_rst_cnt { get; internal set; }
            public byte iwatchdog_rst_cnt { get; internal set; }
            public byte lowporpdr_rst_cnt { get; internal set; }

            public byte general_status_1 { get; internal set; }
            public byte general_status_2 { get; internal set; }
            public byte exception_number { get; internal set; }
            public UInt32 stack_addr { get; internal set; }
            public UInt32 exec_addr { get; internal set; }
        }
        public class STM32F4SysInfo
        {
            public byte device_mode { get; internal set; }
            /* 'PORRST','PINRST','SFTRST', 'IWDGRST','WWDGRST','LPWRRST' */
            /* 0x01    , 0x02   , 0x04   , 0x08    , 0x10   , 0x20    , */
            public byte reason_reset { get; internal set; }

            public byte software_rst_cnt { get; internal set; }
            public byte wwatchdog_rst_cnt { get; internal set; }
            public byte iwatchdog_rst_cnt { get; internal set; }
            public byte lowporpdr_rst_cnt { get; internal set; }

            public byte general_status_1 { get; internal set; }
            public byte general_status_2 { get; internal set; }
            public byte exception_number { get; internal set; }
            public UInt32 stack_addr { get; internal set; }
            public UInt32 exec_addr { get; internal set; }
        }

        /// <summary>
        /// workerTask reads the RP2040 single-byte fields from offsets 2 to 8 and the four words
        /// from 10. reserved1 is never assigned and stays 0.
        /// </summary>
        public class RP2040SysInfo
        {
            public byte device_mode { get; internal set; }
            public byte reason_reset { get; internal set; }
            public sbyte exception_number { get; internal set; }
            public byte software_rst_cnt { get; internal set; }
            public byte watchdog_rst_cnt { get; internal set; }
            public byte others_rst_cnt { get; internal set; }
            public byte cpu_exception { get; internal set; }
            public byte reserved1 { get; internal set; }
            public UInt32 device_uptime { get; internal set; }
            public UInt32 STACK_addr { get; internal set; }
            public UInt32 PC_addr { get; internal set; }
            public UInt32 LR_addr { get; internal set; }
        }

        /// <summary>
        /// Only the object matching sysinfotype is created; the others stay null.
        /// </summary>
        public class OutputData
        {
            public SysInfoType sysinfotype;
            public Esp8266SysInfo esp8266SysInfo;
            public STM32F0SysInfo stm32F0SysInfo;
            public STM32F4SysInfo stm32F4SysInfo;
            public RP2040SysInfo rp2040SysInfo;
            public string error;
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
                // When exception is true, data must be a string. Otherwise it must be the
                // OutputData returned by workerTask.
                if (!exception)
                {
                    OutputData res = (OutputData)data;
                    if(res.sysinfotype != SysInfoType.SYS_INFO_TYPE_NONE)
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
                // A fresh 256-byte buffer per call holds both the one-byte request and the reply.
                byte[] buf = new byte[256];
                outputData = new OutputData();

                buf[0] = (byte)InterfaceControl.DeviceCmd.GET_SYS_INFO;
                // buflen is taken to be the whole reply including the two header bytes. The
                // ESP8266 layout, 14 words from offset 2, ends exactly at 58.
                int buflen = command(buf, 1);
                
                // A reply whose byte 0 is not the echoed command is rejected before the status
                // byte is looked at.
                if(buf[0] != (byte)InterfaceControl.DeviceCmd.GET_SYS_INFO)
                {
                    outputData.sysinfotype = SysInfoType.SYS_INFO_TYPE_NONE;
                    outputData.error = "Protocol frame invalid";
                    return outputData;
                }
                /* check cmd execution */
                if (buf[1] != (byte)InterfaceControl.CmdError.OK)
                {
                    outputData.sysinfotype = SysInfoType.SYS_INFO_TYPE_NONE;
                    outputData.error = "Internal error [" + buf[1].ToString() + "]";
                    return outputData;
                }

                // ESP8266
                if (buflen == 58) {
                    // 58 = 2 header bytes + 14 × 4-byte words, read in field order.
                    outputData.sysinfotype = SysInfoType.SYS_INFO_TYPE_ESP8266;
                    outputData.esp8266SysInfo = new Esp8266SysInfo();
                    outputData.esp8266SysInfo.reason = CopyUtils.bytesToUint32(buf, 2);
                    outputData.esp8266SysInfo.exccause = CopyUtils.bytesToUint32(buf, 6);
                    outputData.esp8266SysInfo.epc1 = CopyUtils.bytesToUint32(buf, 10);
                    outputData.esp8266SysInfo.epc2 = CopyUtils.bytesToUint32(buf, 14);
                    outputData.esp8266SysInfo.epc3 = CopyUtils.bytesToUint32(buf, 18);
                    outputData.esp8266SysInfo.excvaddr = CopyUtils.bytesToUint32(buf, 22);
                    outputData.esp8266SysInfo.depc = CopyUtils.bytesToUint32(buf, 26);
                    outputData.esp8266SysInfo.device_mode = CopyUtils.bytesToUint32(buf, 30);
                    outputData.esp8266SysInfo.hard_wdt_rst_cnt = CopyUtils.bytesToUint32(buf, 34);
                    outputData.esp8266SysInfo.exception_rst_cnt = CopyUtils.bytesToUint32(buf, 38);
                    outputData.esp8266SysInfo.soft_wdt_rst_cnt = CopyUtils.bytesToUint32(buf, 42);
                    outputData.esp8266SysInfo.system_rst_cnt = CopyUtils.bytesToUint32(buf, 46);
                    outputData.esp8266SysInfo.awake_rst_cnt = CopyUtils.bytesToUint32(buf, 50);
                    outputData.esp8266SysInfo.extern_rst_cnt = CopyUtils.bytesToUint32(buf, 54);
                    return outputData;
                } else if(buflen == 26)
                {
                    // RP2040
                    outputData.sysinfotype = SysInfoType.SYS_INFO_TYPE_RP2040;
                    // Byte 9 is skipped. The uptime word and the three address words occupy 10-25,
                    // which fills the 26-byte reply.
                    outputData.rp2040SysInfo = new RP2040SysInfo();

                    outputData.rp2040SysInfo.device_mode = buf[2];
                    outputData.rp2040SysInfo.reason_reset = buf[3];
                    // The byte is reinterpreted as signed, so 0xFF becomes -1.
                    outputData.rp2040SysInfo.exception_number = (sbyte)buf[4];

                    outputData.rp2040SysInfo.software_rst_cnt = buf[5];
                    outputData.rp2040SysInfo.watchdog_rst_cnt = buf[6];
                    outputData.rp2040SysInfo.others_rst_cnt = buf[7];
                    outputData.rp2040SysInfo.cpu_exception = buf[8];

                    outputData.rp2040SysInfo.device_uptime = CopyUtils.bytesToUint32(buf, 10);
                    outputData.rp2040SysInfo.STACK_addr = CopyUtils.bytesToUint32(buf, 14);
                    outputData.rp2040SysInfo.PC_addr = CopyUtils.bytesToUint32(buf, 18);
                    outputData.rp2040SysInfo.LR_addr = CopyUtils.bytesToUint32(buf, 22);

                    return outputData;
                } else if(buflen == 22) {
                    // The 22-byte reply uses the STM32F0 layout.
                    outputData.sysinfotype = SysInfoType.SYS_INFO_TYPE_STM32F0;
                    outputData.stm32F0SysInfo = new STM32F0SysInfo();
                    // The low nibble is the mode and the high nibble is the reset reason. For
                    // example, 0x21 gives mode 1 and reason 2.
                    outputData.stm32F0SysInfo.device_mode = (byte)(buf[2] & 0x0F);
                    outputData.stm32F0SysInfo.reason_reset = (byte)((buf[2] & 0xF0) >> 4);

                    outputData.stm32F0SysInfo.software_rst_cnt = buf[3];
                    outputData.stm32F0SysInfo.wwatchdog_rst_cnt = buf[4];
                    outputData.stm32F0SysInfo.iwatchdog_rst_cnt = buf[5];
                    outputData.stm32F0SysInfo.lowporpdr_rst_cnt = buf[6];

                    outputData.stm32F0SysInfo.general_status_1 = buf[7];
                    outputData.stm32F0SysInfo.general_status_2 = buf[8];
                    outputData.stm32F0SysInfo.exception_number = buf[9];

                    // The two words end at byte 17. Bytes 18-21 of the 22-byte reply are not read.
                    outputData.stm32F0SysInfo.stack_addr = CopyUtils.bytesToUint32(buf, 10);
                    outputData.stm32F0SysInfo.exec_addr = CopyUtils.bytesToUint32(buf, 14);

                    return outputData;
                }
                else
                {
                    // Any length not listed above fails, even when the status byte is OK.
                    outputData.sysinfotype = SysInfoType.SYS_INFO_TYPE_NONE;
                    outputData.error = "Protocol frame invalid";
                    return outputData;
                }
            }
        }
    }
}
