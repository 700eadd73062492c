/*
 * Keeps one encrypted TCP session to a device on a BackgroundWorker thread and runs queued jobs
 * over it. The loop in workerTask connects, reads a 4-byte key and sets up the cipher with the
 * authentication string. It then alternates between a periodic status poll and running one job at
 * a time from a 16-slot queue, and reconnects after errors until Disconnect clears the flags.
 * Results reach the caller's callbacks through ReportProgress, with a message code in the
 * percentage field, and the worker thread then waits in waitReport until workerProgress sets the
 * reported flag. syncLock guards the flags and queue slots shared with the caller's thread, and
 * reportLock guards the reported flag.
 */
using System;
using System.Net.Sockets;
using static BINProtocol.InterfaceControl;

namespace BINProtocol
{
    internal class InternalWorker
    {
        /// <summary>
        /// Used only by waitReport, as the number of 1 ms waits before it gives up on a callback.
        /// </summary>
        private const int CONNECT_TOUT = 3000;
        /// <summary>
        /// Socket timeouts in milliseconds; a Receive that waits longer throws, which ends the
        /// session and leads to a reconnect.
        /// </summary>
        private const int RECEIVE_TOUT = 2500;
        private const int SEND_TOUT = 2000;

        /// <summary>
        /// Message codes passed as the ProgressPercentage of ReportProgress and decoded in
        /// workerProgress.
        /// </summary>
        private const int REPORT_CONNECTED = 1;
        private const int REPORT_RECONNECTING = 2;
        private const int REPORT_STATUS = 3;
        private const int REPORT_CON_FAIL = 4;
        private const int REPORT_APP_FAIL = 5;
        private const int REPORT_PROGRESS_DATA = 6;
        private const int REPORT_FINISH_DATA = 7;

        private InterfaceProtocol.OnConnect onConnect;
        private InterfaceProtocol.OnReconnect onReconnect;
        private InterfaceProtocol.OnStatus onStatus;
        private InterfaceProtocol.OnDisconnect onDisconnect;
        private InterfaceProtocol.OnFail onFail;

        private string deviceIP;
        private int devicePort;

        private string authentication;

        /// <summary>
        /// Index of the slot being run or last scanned; findWork moves it, and workerProgress uses
        /// it to find the job a report belongs to.
        /// </summary>
        private int currentWork = 0;

        private object syncLock = new object();
        private object reportLock = new object();
        private System.ComponentModel.BackgroundWorker bgWorker = null;
        private Socket socket = null;
        /// <summary>
        /// connected: the key exchange is done for the current socket. running: keep the inner job
        /// loop going. reconnect: keep the outer connect loop going. reported: the last
        /// ReportProgress has been handled.
        /// </summary>
        private bool connected = false;
        private bool running = false;
        private bool reconnect = true;
        private bool reported = false;


        /// <summary>
        /// A slot is free when ID is 0 and work is null. A pending job has both set, and a running
        /// job keeps work but has ID 0.
        /// </summary>
        private class WorkList
        {
            public int ID;
            public WorkerInterface work;
        }

        private WorkList[] workList = new WorkList[16];

        private CryptUtils cryptUtils = new CryptUtils();


        internal InternalWorker()
        {
            try
            {
                bgWorker = new System.ComponentModel.BackgroundWorker();
                bgWorker.WorkerReportsProgress = true;
                bgWorker.WorkerSupportsCancellation = false;
                // DoWork runs workerTask on a pool thread, while ProgressChanged and
                // RunWorkerCompleted are raised on the synchronization context that was current
                // when RunWorkerAsync was called.
                bgWorker.DoWork += workerTask;
                bgWorker.ProgressChanged += workerProgress;
                bgWorker.RunWorkerCompleted += workerCompleted;

                for (int i = 0; i < workList.Length; i++)
                    workList[i] = new WorkList();
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        //FUNCOES PRIVADAS
        //----------------------------------------------------------------------
        internal bool Connect(string ip, int port, string auth, InterfaceProtocol.OnConnect onConnect, InterfaceProtocol.OnReconnect onReconnect, InterfaceProtocol.OnStatus onStatus, InterfaceProtocol.OnDisconnect onDisconnect, InterfaceProtocol.OnFail onFail)
        {
            try
            {
                this.onConnect = onConnect;
                this.onReconnect = onReconnect;
                this.onStatus = onStatus;
                this.onDisconnect = onDisconnect;
                this.onFail = onFail;

                this.deviceIP = ip;
                this.devicePort = port;

                this.authentication = auth;

                lock (syncLock)
                {                        
                    // Turns reconnection back on; if the loop is still alive after a Disconnect,
                    // it connects again instead of ending.
                    reconnect = true;
                }

                // When the loop is already running, the new address, port and key take effect at
                // its next connection attempt, and the current session is not dropped.
                if (bgWorker.IsBusy)
                    return true;

                bgWorker.RunWorkerAsync();
                return true;
            }
            catch (InvalidOperationException e)
            {
                onFail(e.Message);
                return false;
            }
        }

        internal void SetConnectionCallback(InterfaceProtocol.OnConnect onConnect, InterfaceProtocol.OnReconnect onReconnect, InterfaceProtocol.OnStatus onStatus, InterfaceProtocol.OnDisconnect onDisconnect, InterfaceProtocol.OnFail onFail)
        {
            this.onConnect = onConnect;
            this.onReconnect = onReconnect;
            this.onStatus = onStatus;
            this.onDisconnect = onDisconnect;
            this.onFail = onFail;
        }

        internal void Disconnect()
        {
            lock (syncLock)
            {
                // Clearing running ends the inner job loop after its current step, and clearing
                // reconnect stops the outer loop; workerCompleted then reports a null error.
                reconnect = false;
                running = false;
            }
        }

        internal bool isConnected()
        {
            lock (syncLock)
            {
                return connected;
            }
        }
 
        internal bool Create(int workID, WorkerInterface work)
        {
            return addWork(workID, work);
        }


        void workerTask(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            string error = null;
            bool outMsgDevice = false;
            bool firstBreak = true;            

            while (reconnect)
            {
                try
                {
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.SendTimeout = SEND_TOUT;
                    socket.ReceiveTimeout = RECEIVE_TOUT;
                    bool success = false;

                    socket.Connect(deviceIP, devicePort);

                    // The device opens each session by sending a 4-byte key, read little-endian; a
                    // reply of any other length counts as a failed attempt.
                    byte[] buffer = new byte[5];
                    int rBytes = socket.Receive(buffer);

                    uint decryptKey = 0;

                    if (rBytes == 4)
                    {
                        decryptKey = CopyUtils.bytesToUint32(buffer, 0);
                        success = true;
                    }

                    // The cipher is keyed from the authentication string and the received key
                    // before the success check.
                    cryptUtils.RC4SetKey(authentication, decryptKey);

                    if (success == false)
                    {
                        socket.Dispose();
                        continue;
                    }

                    lock (syncLock)
                    {
                        running = true;
                        connected = true;
                    }

                    lock (reportLock)
                    {
                        reported = false;
                    }

                    // Starting at 10 makes the first pass poll status at once. After that the poll
                    // runs every 11th pass, about every 1.1 s when idle, since each idle pass
                    // sleeps 100 ms.
                    int checkDevice = 10;
                    outMsgDevice = false;                    
                    bgWorker.ReportProgress(REPORT_CONNECTED, null);
                    // Emptying the queue here drops any job queued before this session without
                    // calling its callbacks.
                    cleanAllWork();

                    // The first failure after this point is reported to the caller; later failed
                    // reconnect attempts stay silent until a session succeeds again.
                    firstBreak = true;


                    while (running)
                    {
                        if (checkDevice >= 10)
                        {
                            checkDevice = 0;

                            // An error text returned here ends the session for good, while an
                            // exception thrown from internalStatus goes to the catch below and
                            // leads to a reconnect.
                            error = internalStatus();
                            if (error != null)
                            {
                                lock (syncLock)
                                {
                                    outMsgDevice = true;
                                    running = false;
                                    reconnect = false;
                                    // continue re-tests running, which is now false, so the inner
                                    // loop ends.
                                    continue;
                                }
                            }
                        }
                        else checkDevice++;

                        if (findWork())
                        {
                            // Runs the job synchronously on this thread. The job talks to the
                            // device through sendCommand and reports through reportProgress, and
                            // status polling waits until it returns.
                            object resp = workList[currentWork].work.workerTask(sendCommand, reportProgress);
                            lock (reportLock)
                            {
                                reported = false;
                            }
                            // workerProgress frees the slot after completedCallback has run.
                            bgWorker.ReportProgress(REPORT_FINISH_DATA, resp);
                            waitReport();
                        }
                        else System.Threading.Thread.Sleep(100);
                    }                    
                }
                catch (Exception err)
                {
                    // Reports the failure to onFail, then fails the job in the current slot, if
                    // there is one, with the same message.
                    if (firstBreak)
                    {
                        firstBreak = false;
                        bgWorker.ReportProgress(REPORT_CON_FAIL, err.Message);
                        lock (reportLock)
                        {
                            reported = false;
                        }
                        bgWorker.ReportProgress(REPORT_APP_FAIL, err.Message);
                        waitReport();
                    }
                }
                lock (syncLock)
                {
                    connected = false;
                }
                try
                {
                    socket.Dispose();
                }
                catch { }
                
                // onReconnect fires once per lost session, and not when the loop is ending or the
                // session ended with a device error.
                if (!outMsgDevice && reconnect)
                {
                    outMsgDevice = true;
                    bgWorker.ReportProgress(REPORT_RECONNECTING, null);                    
                }
                System.Threading.Thread.Sleep(100);
            }

            e.Result = error; // error == null - Disconnect by client
        }

        string internalStatus()
        {
            byte[] data = new byte[20];
            data[0] = (byte)DeviceCmd.REQUIRE_STATUS;
            int rBytes = 0;

            // The request is a single command byte; the 20-byte buffer then takes the reply.
            byte[] aData = cryptUtils.RC4Encrypt(data, 1);
            socket.Send(aData, aData.Length, SocketFlags.None);

            rBytes = socket.Receive(data, data.Length, SocketFlags.None);
            if (rBytes > 0)
            {
                byte[] dData = cryptUtils.RC4Decrypt(data, (ushort)rBytes);
                // A null from decryption becomes an error text, which ends the session without
                // reconnecting.
                if (dData == null)
                    return "Senha Invalida";

                // The decrypted length must be 1 to 20 bytes so it fits back into data.
                if ((dData.Length == 0) || (data.Length < dData.Length))
                    return "Internal status error";

                // The plaintext is copied over the received bytes, so from here on data holds the
                // decoded reply.
                CopyUtils.bytesToBytes(data, 0, dData, 0, dData.Length);
                rBytes = dData.Length;


                // A success reply must be exactly STATUS_LENGTH bytes long, laid out as in the
                // table below.
                if (data[0] == (byte)DeviceCmd.REQUIRE_STATUS && data[1] == (byte)CmdError.OK && rBytes == STATUS_LENGTH)
                {
                    //Response
                    /* offset | description                       | size(B)
                     * 0        //PROT_OK                          | 1 
                     * 1        //PROT_SUCCESS                     | 1 
                     * 2        //DEVICE_MODE                      | 1 
                     * 3        //WIFI_RSSI                        | 1 
                     * 4        // NULL                            | 1
                     * 5        // NULL                            | 1
                     */
                    if (rBytes == STATUS_LENGTH)
                    {
                        InterfaceProtocol.StatusData status = new InterfaceProtocol.StatusData();
                        status.deviceMode = (DeviceMode)data[2];
                        status.wifiRssi = (sbyte)data[3];
                        
                        // Unlike job reports, this report is not waited on.
                        bgWorker.ReportProgress(REPORT_STATUS, status);
                    }
                }
                else if (data[0] == (byte)DeviceCmd.REQUIRE_STATUS && data[1] != (byte)CmdError.OK && rBytes == 2)
                {
                    // A busy device ends the session with a message; any other error code throws
                    // and leads to a reconnect.
                    if (data[1] == (byte)CmdError.OCCUPIED)
                        return "Dispositivo ocupado no momento";                    
                    else 
                        throw new Exception("Internal status error");
                }                
                else
                    throw new Exception("Internal status error");
            }
            else
            {
                if (rBytes == 0)
                {
                    // Receive returning 0 means the device closed the connection.
                    throw new Exception("TCP Connection was closed");
                }
                else
                {
                    throw new Exception("TCP Connection error");
                }
            }

            return null;
        }

        int sendCommand(byte[] data, int len)
        {
            // Only the first len bytes of data are encrypted and sent, for example len + 9 for a
            // flash chunk. The reply overwrites data from index 0, and the returned count is the
            // decrypted length.
            byte[] aData = cryptUtils.RC4Encrypt(data, (ushort)len);
            socket.Send(aData, aData.Length, SocketFlags.None);

            int rBytes = socket.Receive(data, data.Length, SocketFlags.None);
            if (rBytes > 0)
            {
                byte[] dData = cryptUtils.RC4Decrypt(data, (ushort)rBytes);
                // These exceptions unwind out of the running job into workerTask's catch, which
                // fails the job if this is the session's first failure.
                if (dData == null)
                    throw new Exception("Senha Invalida");

                if (dData.Length == 0)
                    throw new Exception("Invalid packet frame");
                else if (data.Length < dData.Length)
                    throw new Exception("Packet frame too large");

                CopyUtils.bytesToBytes(data, 0, dData, 0, dData.Length);
                return dData.Length;
            }
            else
            {
                if (rBytes == 0)
                {
                    throw new Exception("TCP Connection was closed");
                }
                else
                {
                    throw new Exception("TCP Connection error");
                }
            }
        }

        void reportProgress(object data)
        {
            lock (reportLock)
            {
                // Cleared before reporting, so waitReport blocks until workerProgress has handled
                // this report.
                this.reported = false;
            }
            bgWorker.ReportProgress(REPORT_PROGRESS_DATA, data);
            waitReport();
        }

        void workerProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Runs on the context that started the worker and ends by setting reported, which
            // releases waitReport on the worker thread.
            switch (e.ProgressPercentage)
            {
                case REPORT_CONNECTED:
                    onConnect();
                    break;
                case REPORT_STATUS:
                    onStatus((InterfaceProtocol.StatusData)e.UserState);
                    break;
                case REPORT_RECONNECTING:
                    onReconnect();
                    break;
                case REPORT_CON_FAIL:
                    onFail((string)e.UserState);
                    break;
                case REPORT_APP_FAIL:
                    // Fails the job in the current slot with the message and frees the slot for
                    // new work.
                    if (workList[currentWork].work != null)
                    {
                        workList[currentWork].work.completedCallback(true, e.UserState);
                        lock (syncLock)
                        {
                            workList[currentWork].ID = 0;
                            workList[currentWork].work = null;
                        }
                    }
                    break;
                case REPORT_PROGRESS_DATA:
                    if (workList[currentWork].work != null)
                        workList[currentWork].work.progressCallback(e.UserState);
                    break;
                case REPORT_FINISH_DATA:
                    // currentWork still points at the job just run, because findWork only moves it
                    // when it picks work or finds none.
                    if (workList[currentWork].work != null)
                    {
                        workList[currentWork].work.completedCallback(false, e.UserState);
                        lock (syncLock)
                        {
                            workList[currentWork].ID = 0;
                            workList[currentWork].work = null;
                        }
                    }
                    break;
                default: break;
            }
            lock (reportLock)
            {
                this.reported = true;
            }
        }

        //last function call is disconnect event
        void workerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Runs once after workerTask exits; Result holds the error text from the last status
            // poll, or null when the loop ended through Disconnect.
            onDisconnect((string)e.Result);
        }

        //PROCESS EXECUTE
        //----------------------------------------------------------------------
        bool findWork()
        {
            // Scans from the current slot to the end, and if nothing is pending it wraps
            // currentWork to 0 so the next call scans every slot. For example, with currentWork 5
            // and a job only in slot 2, this call returns false and the next call picks slot 2.
            int i = currentWork;
            for (; i < workList.Length; i++)
            {
                lock (syncLock)
                {
                    if (workList[i].ID != 0)
                    {
                        currentWork = i;
                        // Clearing only ID marks the job as taken while work stays set, so addWork
                        // cannot reuse the slot until the completion report frees it.
                        workList[i].ID = 0; //async execute
                        return true;
                    }
                }
            }
            // Always true here, because the loop only ends early by returning.
            if (i == workList.Length)
                currentWork = 0;
            return false;
        }

        void cleanAllWork()
        {
            // Empties every slot without calling any callbacks.
            for (int i = 0; i < workList.Length; i++)
            {
                lock (syncLock)
                {
                    workList[i].ID = 0;
                    workList[i].work = null;
                }
            }
            currentWork = 0;
        }

        bool addWork(int workID, WorkerInterface work)
        {
            // Takes the lowest free slot; with all 16 slots taken it returns false, and the
            // matching Run returns false too.
            for (int i = 0; i < workList.Length; i++)
            {
                lock (syncLock)
                {
                    if (workList[i].ID == 0 && workList[i].work == null) // a running work keeps its slot until completed
                    {
                        workList[i].ID = workID;
                        workList[i].work = work;
                        return true;
                    }
                }
            }
            return false;
        }

        void waitReport()
        {
            // Waits up to 3000 passes of a 1 ms sleep, so at least 3 s, then returns even if the
            // callback has not run.
            int outWait = CONNECT_TOUT;

            while (!reported)
            {
                outWait--;

                if (outWait == 0)
                {
                    return;
                } 

                System.Threading.Thread.Sleep(1);
            }
        }

        //----------------------------------------------------------------------
    }
}
