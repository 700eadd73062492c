/*
 * Searches the local network for devices by sending a fixed UDP broadcast query from each IPv4
 * address of every Ethernet or Wi-Fi interface that is up, then parsing the key=value lines of
 * each reply into FinderDevice objects. Two searchers do this. FinderProtocol_ uses one reused
 * BackgroundWorker that queries up to five addresses in turn. FinderProtocol starts a new worker
 * per search, which runs one thread per address and joins them. In both, a busy flag blocks
 * overlapping searches, devices are kept once per id and type, and the completed handler calls
 * onSuccess with the list, or onFail with the stored message when the result is null.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System;
using System.Net.NetworkInformation;
using System.ComponentModel;

namespace ObviNix
{
    /// <summary>
    /// Holds the seven string values copied from one reply's key=value lines; the setters are
    /// internal, so only this assembly fills them in.
    /// </summary>
    public class FinderDevice
    {
        public string id { get; internal set; }
        public string type { get; internal set; }
        public string subtype { get; internal set; }
        public string name { get; internal set; }
        public string ip { get; internal set; }
        public string mac { get; internal set; }
        public string version { get; internal set; }
    }

    /// <summary>
    /// The address both searchers send their query to: the environment variable
    /// OBVINIX_FINDER_ADDRESS when it is set, else the broadcast address.
    /// </summary>
    internal static class FinderSettings
    {
        internal static IPAddress QueryAddress()
        {
            string address = Environment.GetEnvironmentVariable("OBVINIX_FINDER_ADDRESS");
            return string.IsNullOrEmpty(address) ? IPAddress.Broadcast : IPAddress.Parse(address);
        }
    }

    public class FinderProtocol_
    {
        /// <summary>
        /// Serves both as the local port each socket binds to and as the destination port of the
        /// broadcast query.
        /// </summary>
        private const int FINDER_PORT = 3994;

        public delegate void OnSuccess(List<FinderDevice> devices);
        public delegate void OnFail(string error);

        private OnSuccess onSuccess;
        private OnFail onFail;
        /// <summary>
        /// Written by bgDoWork just before it leaves a null result, and read by bgWorkerCompleted
        /// to pass to onFail.
        /// </summary>
        private string errorString;
        private BackgroundWorker bgWorker = null;

        /// <summary>
        /// Set before the worker starts and cleared in bgWorkerCompleted, so a second searchDevices
        /// call during a search returns false.
        /// </summary>
        private bool working = false;

        /// <summary>
        /// The single worker and its two handlers are wired once here and reused by every search
        /// this instance runs.
        /// </summary>
        public FinderProtocol_()
        {
            bgWorker = new BackgroundWorker();
            bgWorker.WorkerReportsProgress = false;
            bgWorker.WorkerSupportsCancellation = false;
            bgWorker.DoWork += new DoWorkEventHandler(bgDoWork);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorkerCompleted);
        }

        /// <summary>
        /// Stores the callbacks and starts the background search, returning true; it returns false
        /// when a search is still running or the start throws.
        /// </summary>
        public bool searchDevices(OnSuccess onSuccess, OnFail onFail)
        {
            if (!working)
            {
                this.onSuccess = onSuccess;
                this.onFail = onFail;

                try 
                {
                    working = true;
                    bgWorker.RunWorkerAsync();
                    return true;
                }
                catch { }
            }

            return false;
        }

        /// <summary>
        /// Runs on the worker thread: opens one bound broadcast socket per IPv4 address, sends the
        /// query in rounds, drains replies into deviceList and leaves the list or null in e.Result.
        /// </summary>
        private void bgDoWork(object sender, DoWorkEventArgs e)
        {
            List<FinderDevice> deviceList = new List<FinderDevice>();
            Socket[] sockets = new Socket[5];   // Max 5 interfaces
            int socketsCount = 0;

            try
            {
                IPEndPoint sendEp = new IPEndPoint(FinderSettings.QueryAddress(), FINDER_PORT);
                NetworkInterface[] ifs = NetworkInterface.GetAllNetworkInterfaces();

                for (int n = 0; n < ifs.Length; n++)
                {
                    if (ifs[n].NetworkInterfaceType != NetworkInterfaceType.Ethernet &&
                        ifs[n].NetworkInterfaceType != NetworkInterfaceType.Wireless80211)
                        continue;

                    if (!ifs[n].Supports(NetworkInterfaceComponent.IPv4))
                        continue;

                    if (ifs[n].OperationalStatus != OperationalStatus.Up)
                        continue;

                    IPInterfaceProperties properties = ifs[n].GetIPProperties();

                    // Each IPv4 address gets its own socket, so an interface with two IPv4
                    // addresses uses two of the five slots.
                    foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            sockets[socketsCount] = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                            sockets[socketsCount].SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                            // With this timeout, Receive throws a SocketException with TimedOut
                            // after 200 ms of silence; the catch below ignores it, and that is how
                            // the reply loop for a socket ends.
                            sockets[socketsCount].ReceiveTimeout = 200;

                            IPEndPoint localEp = new IPEndPoint(ip.Address, FINDER_PORT);
                            // Binding to the interface address on the query port ties sends and
                            // receives on this socket to that local address; if the bind fails,
                            // the outer catch ends the whole search.
                            sockets[socketsCount].Bind(localEp);
                            socketsCount++;

                            // The check here and the one after the foreach stop both loops once
                            // all five slots are filled.
                            if (socketsCount == sockets.Length)
                                break;
                        }
                    }

                    if (socketsCount == sockets.Length)
                        break;
                }

                // Start querying devices
                string[] paramList = { "id", "type", "subtype", "name", "ip", "mac", "version" };
                // Indexes match paramList, so slot 0 is id, 1 is type and so on up to 6 for
                // version.
                string[] searchResult = new string[paramList.Length];
                byte[] sendBuf = Encoding.ASCII.GetBytes("BTFND?");
                int numBytes = 0;
                byte[] recvBuf = new byte[256];

                // Five rounds, each sending the query from every socket and draining its replies.
                // With two sockets and no replies, each drain waits out one 200 ms timeout, so the
                // search takes about 5 × 2 × 200 ms = 2 s.
                for (int c = 0; c < 5; c++)
                {
                    for (int n = 0; n < socketsCount; n++)
                    {
                        try
                        {
                            sockets[n].SendTo(sendBuf, sendEp);

                            // At most 100 replies are read per send before moving to the next
                            // socket.
                            for (int i = 0; i < 100; i++)
                            {
                                numBytes = sockets[n].Receive(recvBuf);

                                if (numBytes < 1)
                                    break;

                                string sRecv = Encoding.UTF8.GetString(recvBuf, 0, numBytes);

                                // A valid reply has "BTFND=OK" on its first line, then
                                // CRLF-separated key=value lines. For example,
                                // "BTFND=OK\r\nid=7\r\ntype=A\r\n" splits into three entries, and
                                // blank lines are dropped.
                                string[] sSplit = sRecv.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                                if (sSplit.Length < 2)
                                    continue;

                                if (!sSplit[0].Equals("BTFND=OK"))
                                    continue;

                                // Clear Results: each reply starts from blank values.
                                for (int k = 0; k < searchResult.Length; k++) searchResult[k] = "";

                                // Counts the lines with exactly one '=' and a known key, and stops
                                // after seven. A line whose value holds a second '=' splits into
                                // three parts and is skipped.
                                UInt32 valuesParsed = 0;
                                for (int idx = 1; idx < sSplit.Length; idx++)
                                {
                                    if (valuesParsed == paramList.Length)
                                        break;

                                    string[] recvParam = sSplit[idx].Split('=');
                                    if (recvParam.Length != 2) continue;

                                    for (int j = 0; j < paramList.Length; j++)
                                    {
                                        if (recvParam[0].Equals(paramList[j]))
                                        {
                                            searchResult[j] = recvParam[1];
                                            valuesParsed++;
                                        }
                                    }
                                }

                                // Insert this device in list
                                bool idAlreadyFound = false;
                                // A device counts as already found when both id and type match a
                                // listed entry, so one device answering in several rounds or on
                                // several interfaces is listed once.
                                for (int devIdx = 0; devIdx < deviceList.Count; devIdx++)
                                {
                                    FinderDevice f = deviceList[devIdx];
                                    if (f.id.Equals(searchResult[0]) && f.type.Equals(searchResult[1]))
                                    {
                                        idAlreadyFound = true;
                                        break;
                                    }
                                }

                                if (!idAlreadyFound)
                                {
                                    FinderDevice fDevice = new FinderDevice();

                                    fDevice.id = searchResult[0];
                                    fDevice.type = searchResult[1];
                                    fDevice.subtype = searchResult[2];
                                    fDevice.name = searchResult[3];
                                    fDevice.ip = searchResult[4];
                                    fDevice.mac = searchResult[5];
                                    fDevice.version = searchResult[6];

                                    deviceList.Add(fDevice);
                                }
                            }
                        }
                        catch (SocketException ex)
                        {
                            // Ignorar excessão de timeout (Mono on Linux reports it as WouldBlock,
                            // mono/mono#20381)
                            if (ex.SocketErrorCode != SocketError.TimedOut && ex.SocketErrorCode != SocketError.WouldBlock)
                            {
                                // Any socket error other than a timeout aborts the whole search
                                // with a null result and saves the message for onFail.
                                e.Result = null;
                                errorString = ex.Message;
                                return;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any other exception while sending or parsing ends the search the
                            // same way.
                            e.Result = null;
                            errorString = ex.Message;
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers interface enumeration and socket creation or binding, which run outside
                // the per-send try.
                e.Result = null;
                errorString = ex.Message;
                return;
            }
            finally
            {
                // The bound sockets are closed however the search ends.
                for (int n = 0; n < socketsCount; n++)
                {
                    sockets[n].Close();
                    sockets[n].Dispose();
                }
            }
            // Set even when the list is empty, so a search that finds nothing still goes to
            // onSuccess.
            e.Result = deviceList;
        }

        private void bgWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The flag is cleared before the callback runs, so a callback may start a new search.
            working = false;

            if (e.Result != null)
                onSuccess((List<FinderDevice>)e.Result);
            else
                onFail(errorString);
        }
    }

    /// <summary>
    /// Does the same search as FinderProtocol_, but with a new BackgroundWorker per call and one
    /// thread per local IPv4 address, so interfaces are queried in parallel with no limit on their
    /// number.
    /// </summary>
    public class FinderProtocol
    {
        private const int FINDER_PORT = 3994;

        public delegate void OnSuccess(List<FinderDevice> devices);
        public delegate void OnFail(string error);

        //********************
        // PRIVATE VARIABLES
        //********************
        private object syncLock = new object();
        private OnSuccess onSuccess;
        private OnFail onFail;

        /// <summary>
        /// Shared by every worker thread of a search; reads and adds go through syncLock. Each
        /// search starts a new list.
        /// </summary>
        private List<FinderDevice> deviceList = new List<FinderDevice>();
        private string errorString = "";
        private int failedBinds = 0;
        private bool isWorking = false;

        /// <summary>
        /// Each call builds its own worker. isWorking is set right after the start, and
        /// bgWorkerCompleted clears it.
        /// </summary>
        public bool searchDevices(OnSuccess onSuccess, OnFail onFail)
        {
            if (!isWorking)
            {
                this.onSuccess = onSuccess;
                this.onFail = onFail;
                deviceList = new List<FinderDevice>();
                failedBinds = 0;

                BackgroundWorker bgWorker = new BackgroundWorker();
                bgWorker.WorkerReportsProgress = false;
                bgWorker.WorkerSupportsCancellation = false;
                bgWorker.DoWork += new DoWorkEventHandler(bgDoWork);
                bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgWorkerCompleted);
                bgWorker.RunWorkerAsync();
                isWorking = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns one endpoint on the query port for each IPv4 address of an up Ethernet or Wi-Fi
        /// interface. If enumeration throws, it returns the endpoints gathered so far, possibly
        /// none.
        /// </summary>
        private List<IPEndPoint> getActiveInterfacesList()
        {
            List<IPEndPoint> listIps = new List<IPEndPoint>();

            try
            {
                NetworkInterface[] ifs = NetworkInterface.GetAllNetworkInterfaces();

                for(int n = 0; n < ifs.Length; n ++)
                {
                    if (ifs[n].NetworkInterfaceType != NetworkInterfaceType.Ethernet &&
                        ifs[n].NetworkInterfaceType != NetworkInterfaceType.Wireless80211)
                        continue;

                    if (!ifs[n].Supports(NetworkInterfaceComponent.IPv4))
                        continue;

                    if (ifs[n].OperationalStatus != OperationalStatus.Up)
                        continue;

                    IPInterfaceProperties properties = ifs[n].GetIPProperties();

                    foreach (UnicastIPAddressInformation ip in properties.UnicastAddresses)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                            listIps.Add(new IPEndPoint(ip.Address, FINDER_PORT));
                    }
                }
            }
            catch { }

            return listIps;
        }

        /// <summary>
        /// Starts one thread per endpoint and joins them all, so the result is ready only when the
        /// slowest thread ends.
        /// </summary>
        private void bgDoWork(object sender, DoWorkEventArgs evnt)
        {
            List<IPEndPoint> activeInterfacesList = getActiveInterfacesList();

            if (activeInterfacesList.Count > 0)
            {
                Thread[] threadList = new Thread[activeInterfacesList.Count];               
               
                for(int n = 0; n < activeInterfacesList.Count; n ++)
                {
                    threadList[n] = new Thread(new ParameterizedThreadStart(workerThread));
                    threadList[n].Start(activeInterfacesList[n]);
                }

                // Join blocks this worker thread until every thread has finished.
                for (int n = 0; n < activeInterfacesList.Count; n++)
                    threadList[n].Join();

                // When no address could be bound, the search fails with the last bind error.
                evnt.Result = failedBinds < activeInterfacesList.Count ? deviceList : null;
            }
            else
            {
                // With no usable address, no query is sent and the search ends through onFail with
                // this message.
                evnt.Result = null;
                errorString = "Nenhuma interface de rede ativa!";
            }
        }

        private void bgWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            isWorking = false;

            if (e.Result != null)
                onSuccess((List<FinderDevice>)e.Result);
            else
                onFail(errorString);
        }

        /// <summary>
        /// Runs on its own thread for one local endpoint. A socket error other than a timeout, or
        /// any other exception, ends only this thread, and the devices it has already added stay in
        /// the list.
        /// </summary>
        private void workerThread(object obj)
        {
            IPEndPoint localEp = (IPEndPoint)obj;
            IPEndPoint sendEp = new IPEndPoint(FinderSettings.QueryAddress(), FINDER_PORT);

            string[] paramList = { "id", "type", "subtype", "name", "ip", "mac", "version" };
            string[] searchResult = new string[paramList.Length];
            byte[] sendBuf = Encoding.ASCII.GetBytes("BTFND?");
            int numBytes = 0;
            byte[] recvBuf = new byte[256];

            try
            {
                Socket bindSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                bindSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                // A 500 ms timeout over six rounds means a silent network keeps each thread busy
                // for about 6 × 500 ms = 3 s.
                bindSocket.ReceiveTimeout = 500;

                // If the bind fails, the outer catch counts it and this address adds no devices;
                // the search fails only when every address failed.
                bindSocket.Bind(localEp);

                for (int c = 0; c < 6; c ++)
                {
                    try
                    {
                        bindSocket.SendTo(sendBuf, sendEp);

                        // At most 256 replies are read per send. The loop normally ends when the
                        // timeout exception reaches the catch below.
                        for (int i = 0; i < 256; i ++)
                        {
                            numBytes = bindSocket.Receive(recvBuf);

                            if (numBytes < 1)
                                break;

                            string sRecv = Encoding.UTF8.GetString(recvBuf, 0, numBytes);

                            // Uses the same reply format as FinderProtocol_: a "BTFND=OK" first
                            // line, then key=value lines.
                            string[] sSplit = sRecv.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                            if (sSplit.Length < 2)
                                continue;

                            if (!sSplit[0].Equals("BTFND=OK"))
                                continue;

                            // Clear Results: each reply starts from blank values.
                            for(int k = 0; k < searchResult.Length; k ++) searchResult[k] = "";

                            UInt32 valuesParsed = 0;
                            for (int idx = 1; idx < sSplit.Length; idx ++)
                            {
                                if (valuesParsed == paramList.Length)
                                    break;

                                string[] recvParam = sSplit[idx].Split('=');
                                if (recvParam.Length != 2) continue;

                                for (int j = 0; j < paramList.Length; j ++)
                                {
                                    if (recvParam[0].Equals(paramList[j]))
                                    {
                                        searchResult[j] = recvParam[1];
                                        valuesParsed++;
                                    }
                                }
                            }

                            // Insert this device in list
                            // The check and the add share the lock, because several threads may
                            // read and add to the same list at the same time.
                            lock (syncLock)
                            {
                                bool idAlreadyFound = false;
                                // Matches on id and type, as in FinderProtocol_, so duplicates found
                                // by other threads or in later rounds are skipped.
                                for (int devIdx = 0; devIdx < deviceList.Count; devIdx++)
                                {
                                    FinderDevice f = deviceList[devIdx];
                                    if (f.id.Equals(searchResult[0]) && f.type.Equals(searchResult[1]))
                                    {
                                        idAlreadyFound = true;
                                        break;
                                    }
                                }

                                if (!idAlreadyFound)
                                {
                                    FinderDevice fDevice = new FinderDevice();

                                    fDevice.id          = searchResult[0];
                                    fDevice.type        = searchResult[1];
                                    fDevice.subtype     = searchResult[2];
                                    fDevice.name        = searchResult[3];
                                    fDevice.ip          = searchResult[4];
                                    fDevice.mac         = searchResult[5];
                                    fDevice.version     = searchResult[6];

                                    deviceList.Add(fDevice);
                                }
                            }
                        }
                    }
                    catch(SocketException ex)
                    {
                        // Ignorar excessão de timeout (Mono on Linux reports it as WouldBlock,
                        // mono/mono#20381)
                        if (ex.SocketErrorCode != SocketError.TimedOut && ex.SocketErrorCode != SocketError.WouldBlock)
                        {
                            break;
                        }
                    }
                    catch
                    {
                        break;
                    }
                }

                // The socket is released after the six rounds, or after the error that ended them.
                bindSocket.Close();
                bindSocket.Dispose();
            }
            catch (Exception ex)
            {
                lock (syncLock) { errorString = ex.Message; failedBinds++; }
            }
        }
    }
}
