/*
 * Public entry point for talking to a device. Connect starts the background connection kept by
 * InternalWorker and registers the connection callbacks. Each Run overload turns a request object
 * into its job worker and queues it under a numeric job ID. Run only queues the work: it returns
 * false when the connection is not up or no queue slot is free, and results arrive later through
 * the request's own callbacks.
 */
using System;

using static BINProtocol.InterfaceControl;

namespace BINProtocol
{
    public class InterfaceProtocol
    {
        /// <summary>
        /// Port used by the Connect overload that takes no port.
        /// </summary>
        public const int DEFAULT_PORT = 3994;

        /// <summary>
        /// Job IDs must stay nonzero, because InternalWorker treats ID 0 in a queue slot as no
        /// pending job.
        /// </summary>
        const int GETSYSTEMINFO = 1;
        const int GETDEVICECONFIGS = 2;
        const int SETDEVICECONFIGS = 3;
        const int RESETDEVICECONFIGS = 4;
        const int RESTARTDEVICEMODE = 5;
        const int GETFINDERINFO = 6;
        const int FIRMWAREUPDATE = 7;

        /// <summary>
        /// Owns the socket, the background thread and the job queue for this instance.
        /// </summary>
        private InternalWorker internalWorker;


        //PUBLIC DELEGATES
        //----------------------------------------------------------------------
        public delegate void OnConnect();
        public delegate void OnReconnect();
        public delegate void OnStatus(StatusData data);
        public delegate void OnDisconnect(string error);
        public delegate void OnFail(string error);

        //PUBLIC FUNCTIONS
        //----------------------------------------------------------------------
        public InterfaceProtocol()
        {
            try
            {
                internalWorker = new InternalWorker();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public bool Connect(string ip, string auth, OnConnect onConnect, OnReconnect onReconnect, OnStatus onStatus, OnDisconnect onDisconnect, OnFail onFail)
        {
            return Connect(ip, DEFAULT_PORT, auth, onConnect, onReconnect, onStatus, onDisconnect, onFail);
        }

        public bool Connect(string ip, int port, string auth, OnConnect onConnect, OnReconnect onReconnect, OnStatus onStatus, OnDisconnect onDisconnect, OnFail onFail)
        {
            try
            {
                // An exception from setting up the connection is reported through onFail instead
                // of being thrown, and the method then returns false.
                SetConnectionCallback(onConnect, onReconnect, onStatus, onDisconnect, onFail);
                // Returns true once the background loop is started or already running; it does not
                // wait for the socket, so the connection's result arrives later through onConnect
                // or onFail.
                return this.internalWorker.Connect(ip, port, auth, onConnect, onReconnect, onStatus, onDisconnect, onFail);
            }
            catch (Exception e)
            {
                onFail(e.Message);
                return false;
            }
        }

        public bool Disconnect()
        {
            // Only asks the loop to stop. The socket is closed on the background thread, and
            // OnDisconnect fires when that thread ends, so the true returned here does not mean
            // the connection is already closed.
            internalWorker.Disconnect();
            return true;
        }

        public void SetConnectionCallback(OnConnect onConnect, OnReconnect onReconnect, OnStatus onStatus, OnDisconnect onDisconnect, OnFail onFail)
        {
            // Replaces the callbacks without reconnecting; the new delegates handle the next
            // reported event.
            internalWorker.SetConnectionCallback(onConnect, onReconnect, onStatus, onDisconnect, onFail);
        }
        public bool Run(GetSystemInfo getSystemInfo)
        {
            // isConnected is true from a successful key exchange until that session ends.
            if (this.internalWorker.isConnected())
            {
                // Only the request's delegates are copied into the job, so reassigning them on the
                // request object later does not affect a queued job.
                GetSystemInfo.MyWorker myWorker = new GetSystemInfo.MyWorker(getSystemInfo.onSuccess, getSystemInfo.onFail);
                // Returns false when all queue slots are taken.
                return this.internalWorker.Create(GETSYSTEMINFO, myWorker);
            }
            else return false;
        }

        //----------------------------------------------------------------------
        public bool Run(GetDeviceConfigs getDeviceConfigs)
        {
            if (this.internalWorker.isConnected())
            {
                GetDeviceConfigs.MyWorker myWorker = new GetDeviceConfigs.MyWorker(getDeviceConfigs.onSuccess, getDeviceConfigs.onFail);
                return this.internalWorker.Create(GETDEVICECONFIGS, myWorker);
            }
            else return false;

        }

        //----------------------------------------------------------------------
        public bool Run(SetDeviceConfigs setDeviceConfigs)
        {
            if (this.internalWorker.isConnected())
            {
                // inputData is passed by reference, so the job sees the object as it is when the
                // job runs on the background thread, not as it was when queued.
                SetDeviceConfigs.MyWorker myWorker = new SetDeviceConfigs.MyWorker(setDeviceConfigs.inputData, setDeviceConfigs.onSuccess, setDeviceConfigs.onFail);
                return this.internalWorker.Create(SETDEVICECONFIGS, myWorker);
            }
            else return false;

        }

        //----------------------------------------------------------------------
        public bool Run(RestartDeviceMode restartDeviceMode)
        {
            if (this.internalWorker.isConnected())
            {
                RestartDeviceMode.MyWorker myWorker = new RestartDeviceMode.MyWorker(restartDeviceMode.inputData, restartDeviceMode.onSuccess, restartDeviceMode.onFail);
                return this.internalWorker.Create(RESTARTDEVICEMODE, myWorker);
            }
            else return false;

        }

        //----------------------------------------------------------------------
        public bool Run(ResetDefaultConfigs resetDefaultConfigs)
        {
            if (this.internalWorker.isConnected())
            {
                ResetDefaultConfigs.MyWorker myWorker = new ResetDefaultConfigs.MyWorker(resetDefaultConfigs.onSuccess, resetDefaultConfigs.onFail);
                return this.internalWorker.Create(RESETDEVICECONFIGS, myWorker);
            }
            else return false;

        }

        //----------------------------------------------------------------------
        public bool Run(GetFinderInfo getFinderInfo)
        {
            if (this.internalWorker.isConnected())
            {
                GetFinderInfo.MyWorker myWorker = new GetFinderInfo.MyWorker(getFinderInfo.onSuccess, getFinderInfo.onFail);
                return this.internalWorker.Create(GETFINDERINFO, myWorker);
            }
            else return false;
        }

        //----------------------------------------------------------------------
        public bool Run(FirmwareUpdate firmwareUpdate)
        {
            if (this.internalWorker.isConnected())
            {
                // A firmware update runs to the end inside the connection loop, so status polling
                // pauses until all binaries are written.
                FirmwareUpdate.MyWorker myWorker = new FirmwareUpdate.MyWorker(firmwareUpdate.inputData, firmwareUpdate.onSuccess, firmwareUpdate.onProgress, firmwareUpdate.onFail);
                return this.internalWorker.Create(FIRMWAREUPDATE, myWorker);
            }
            else return false;
        }
        //----------------------------------------------------------------------
        public class StatusData
        {
            /// <summary>
            /// Filled from the status reply: deviceMode comes from byte 2, and wifiRssi from byte 3
            /// read as a signed value.
            /// </summary>
            public DeviceMode deviceMode { get; internal set; }
            public sbyte wifiRssi { get; internal set; }
            public byte reserved1 { get; internal set; }
            public byte reserved2 { get; internal set; }
        }
        //----------------------------------------------------------------------
    }
}
