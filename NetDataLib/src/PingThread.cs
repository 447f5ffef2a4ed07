/*
 * Finds which of several hosts answer ping fastest. Callers add hosts, then Start a background
 * thread that runs rounds of asynchronous pings to every host, up to eight rounds. Completion
 * callbacks record each round trip, and the last completion of a round wakes the thread. The
 * thread stops early once a host has answered within 2 ms in two consecutive rounds. It then sorts
 * the operations by the sum of their last two results, fastest first, and sets mPingDone. The
 * operation list is the lock that the thread and the callbacks share.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Threading;

namespace NetDataLib
{
    public class PingOperation
    {
        public String mHost;
        public IPAddress mLocalAddress;
        /// <summary>
        /// Round trip in ms of the latest round, or the timeout value when no reply came; -1 before
        /// any round.
        /// </summary>
        public int mPing = -1;
        public int mPreviousPing = -1;
        /// <summary>
        /// Sum of the latest and previous results, used as the sort key; after the first round it
        /// includes the initial -1.
        /// </summary>
        public int mAccumulatedPing = -1;
        public bool mPingDone = false;

        public PingOperation(String aHost, IPAddress aLocalAddress)
        {
            mHost = aHost;
            mLocalAddress = aLocalAddress;
        }
    }

    /// <summary>
    /// Orders nulls first, then by accumulated ping ascending, so the fastest pair of results comes
    /// first.
    /// </summary>
    class PingOperationComparer : IComparer<PingOperation>
    {
        public int Compare(PingOperation x, PingOperation y)
        {
            if (x == null)
            {
                if (y == null)
                    return 0;
                return -1;
            }
            if (y == null)
                return 1;

            return x.mAccumulatedPing.CompareTo(y.mAccumulatedPing);
        }
    }


    public class PingThread
    {
        public List<PingOperation> pingOperations;
        private Thread mThread;
        private AutoResetEvent waiter;
        private int mPingTimeout = 4000;
        private int mNumberOfPings = 16;
        private PingOperationComparer mPingOperationComparer = new PingOperationComparer();
        public bool mPingDone = false;

        public PingThread()
        {
            this.mThread = new Thread(run);
            this.mThread.IsBackground = true;
            this.mThread.Name = "PingThread";
            this.waiter = new AutoResetEvent(false);
            this.pingOperations = new List<PingOperation>();
            this.mPingDone = false;

            // Both settings are optional; a present but non-numeric value makes Int32.Parse throw
            // from the constructor.
            String configItem = ConfigurationManager.AppSettings["pingMaxTimeout"];
            if (configItem != null && configItem != "")
                mPingTimeout = Int32.Parse(configItem);

            configItem = ConfigurationManager.AppSettings["numberOfPings"];
            if (configItem != null && configItem != "")
                mNumberOfPings = Int32.Parse(configItem);
        }

        public void Start()
        {
            this.mThread.Start();
        }

        public void Abort()
        {
            this.mThread.Abort();
        }


        public void add(string host, System.Net.IPAddress localAddress)
        {
            if (host.Contains("://"))
                host = host.Substring(host.IndexOf("://") + 3);
            if (host.Contains("/"))
                host = host.Substring(0, host.IndexOf("/"));
            if (host.Contains(":"))
                host = host.Substring(0, host.IndexOf(":"));

            lock (this.pingOperations)
            {
                this.pingOperations.Add(new PingOperation(host, localAddress));
            }
        }


        /// <summary>
        /// Each pass sends one ping per host and waits for all replies or the timeout; the list is
        /// locked while sending, so completion callbacks wait until every ping of the round has
        /// been sent.
        /// </summary>
        public void run()
        {
            int pingIterationsNeeded = 8;

            while (pingIterationsNeeded > 0)
            {
                lock (pingOperations)
                {
                    // A reply that came after the previous round's wait must not end this round's wait.
                    waiter.Reset();
                    foreach (PingOperation pingOperation in this.pingOperations)
                    {
                        System.Net.NetworkInformation.Ping pingSender = null;
                        try
                        {
                            pingSender = new System.Net.NetworkInformation.Ping();
                            pingSender.PingCompleted += new System.Net.NetworkInformation.PingCompletedEventHandler(PingCompletedCallback);
                            // The operation is passed as user state so the callback knows which
                            // host answered.
                            pingSender.SendAsync(pingOperation.mHost, mPingTimeout, pingOperation);
                        }
                        catch (Exception e)
                        {
                            ClientWarningManager.get().reportException(e, "Ping exception");
                            if (pingSender != null)
                                pingSender.Dispose();
                            // A ping that could not even be sent counts as a timeout for this
                            // round and is marked done, so it does not hold up the round.
                            pingOperation.mPreviousPing = pingOperation.mPing;
                            pingOperation.mPing = mPingTimeout;
                            pingOperation.mAccumulatedPing = pingOperation.mPreviousPing + pingOperation.mPing;
                            pingOperation.mPingDone = true;
                        }
                    }
                }
                // Wait for world to change
                if (pingOperations.Count > 0)
                    waiter.WaitOne(mPingTimeout + 20);
              
                lock (pingOperations)
                {
                    foreach (var o in pingOperations)
                    {
                        // Clearing the done flags lets the next round count completions from zero.
                        o.mPingDone = false;
                        // Two consecutive replies within 2 ms end the search; setting the counter
                        // to 0 makes the decrement below push it to -1 and stop the loop.
                        if (o.mPing >= 0 && o.mPing <= 2 && o.mPreviousPing >= 0 && o.mPreviousPing <= 2)
                        {
                            pingIterationsNeeded = 0;
                        }
                    }
                    pingIterationsNeeded--;
                }
            }

            lock (pingOperations)
            {
                // Sorted only once, after the last round, so readers should wait for mPingDone
                // before using the order.
                pingOperations.Sort(mPingOperationComparer);
            }
            mPingDone = true;
        }

        /// <summary>
        /// Records one reply under the list lock and sets the waiter once every operation is marked
        /// done. A null reply or any non-success status counts as a timeout.
        /// </summary>
        private void DoPingCompleted(PingOperation operation, System.Net.NetworkInformation.PingReply reply)
        {
            lock (pingOperations)
            {
                operation.mPingDone = true;
                operation.mPreviousPing = operation.mPing;
                operation.mPing = mPingTimeout;

                if (reply != null && reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    operation.mPing = (int)reply.RoundtripTime;
                }
                // A timeout counts as mPingTimeout, so a host that never replies sorts last.
                operation.mAccumulatedPing = operation.mPreviousPing + operation.mPing;

                int numPingsDone = 0;
                foreach (PingOperation pingOperation in this.pingOperations)
                {
                    if (pingOperation.mPingDone)
                        numPingsDone++;
                }

                // Only the last completion of a round wakes run; earlier ones just mark their
                // operation.
                if (numPingsDone == pingOperations.Count)
                    waiter.Set();
            }
            // Logging is done after the lock is released so console output does not hold up other
            // callbacks.
            if (reply != null && reply.Status == System.Net.NetworkInformation.IPStatus.Success)
            {
                Console.WriteLine("Ping: from " + operation.mLocalAddress + " to " + operation.mHost + " returned " + reply.RoundtripTime);
            }
            else
            {
                Console.WriteLine("Ping: from " + operation.mLocalAddress + " to " + operation.mHost + " timed out ");
            }
        }

        private void PingCompletedCallback(object sender, System.Net.NetworkInformation.PingCompletedEventArgs e)
        {
            // If the operation was canceled, display a message to the user.
            if (e.Cancelled)
            {
                Console.WriteLine("Ping canceled.");
            }

            // Even after a cancel or an error, the operation is still recorded below, so the round
            // can still complete.
            if (e.Error != null)
            {
                Console.WriteLine("Ping failed:");
                Console.WriteLine(e.Error.ToString());
            }
            System.Net.NetworkInformation.PingReply reply = e.Reply;
            PingOperation po = (PingOperation)e.UserState;

            DoPingCompleted(po, reply);

            // Each round creates a new Ping per host, so the sender is disposed here once its
            // single reply has been handled.
            try { ((System.Net.NetworkInformation.Ping)sender).Dispose(); }
            catch (Exception ex) { ClientWarningManager.get().reportException(ex); }
        }
    }
}
