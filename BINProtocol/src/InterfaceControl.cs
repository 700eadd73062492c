/*
 * Holds the byte codes shared by the command workers. DeviceCmd values go into byte 0 of a request
 * and must come back in byte 0 of the reply. CmdError values arrive in byte 1, where only OK lets
 * a reply be parsed.
 */
namespace BINProtocol
{
    public class InterfaceControl
    {
        /* Status reply: [REQUIRE_STATUS, OK, device mode, Wi-Fi RSSI, 0, 0] */
        internal const int STATUS_LENGTH = 6;

        /* Device commands supported */
        internal enum DeviceCmd
        {
            REQUIRE_STATUS = 0x00,
            GET_SYS_INFO = 0x01,
            GET_DEV_CONF = 0x02,
            SET_DEV_CONF = 0x03,
            RST_DEV_CONF = 0x04,
            GET_FINDER_INFO = 0x05,
            UPDATER_MODE = 0xE1,
            APP_MODE = 0xE2,
            CONFIG_MODE = 0xE3,
            FLASH_START = 0xF1,
            FLASH_WRITE = 0xF2,
            FLASH_MD5 = 0xF3
        }

        internal enum CmdError
        {
            /// <summary>
            /// Non-OK codes appear in worker error messages as decimal numbers. For example,
            /// FRAME_INVALID shows as "Internal error [3]" and ADDR_RANGE as "Internal error
            /// [241]".
            /// </summary>
            OK = 0x00,
            OCCUPIED = 0x01,
            CMD_INVALID = 0x02,
            FRAME_INVALID = 0x03,
            ADDR_RANGE = 0xF1,
            ADDR_ALIGN = 0xF2,
            LEN_RANGE = 0xF3,
            LEN_ALIGN = 0xF4,
            FLASH_WRITE = 0xF5,
            FLASH_READ = 0xF6,
            FLASH_ERASE = 0xF7,
            FLASH_MD5 = 0xF8
        }

        public enum DeviceMode
        {
            UPDATER = 0x00,
            APP = 0x01,
            CONFIG = 0x02
        }

        public enum WifiMode
        {
            STATION = 0x01,
            ROUTER = 0x02
        }
    }
}
