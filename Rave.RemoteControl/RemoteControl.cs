/*
 * Runs a TCP listener on a background thread that accepts remote control clients and wraps each in
 * a RemoteControlClientState, then fans editor actions out to every connected client. The clients
 * dictionary holds the connected states and is also the lock for every broadcast, removal and
 * insertion. Every broadcast uses a 500 ms TryEnter and skips the call if the lock is not
 * obtained. When a non-local client connects from an address that already has an entry, the old
 * state is aborted and removed, and its compiler is passed to the new state. Object modifications
 * are pushed to clients from a separate task.
 */
using rage.ToolLib;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Objects;
using Rave.Utils;
using Rave.RemoteControl.Infrastructure.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Rave.Instance;

namespace Rave.RemoteControl
{
    public class RemoteControl : IRemoteControl
    {
        /// <summary>
        /// Maps each connected client state to its remote IP address as a string, and serves as the
        /// monitor object for all client access; the constructor assigns it before any method can
        /// use it.
        /// </summary>
        private readonly Dictionary<IRemoteControlClientState, string> clients = null;
        /// <summary>
        /// Created in the constructor but only started by Start, and runs ListenerThreadMain.
        /// </summary>
        private Thread listenerThread;
        /// <summary>
        /// Read by the listener loop on every pass, so clearing it ends the loop within one poll
        /// interval; Abort and Shutdown clear it.
        /// </summary>
        private bool shouldThreadBeRunning = false;
        /// <summary>
        /// Static, so it is shared by every RemoteControl instance and is raised once per accepted
        /// connection, before any reconnection handling.
        /// </summary>
        public static event Action OnClientConnect;
        /// <summary>
        /// Static and raised on every RemoteClient call, whether or not the entry was removed.
        /// </summary>
        public static event Action OnClientDisconnect;
        /// <summary>
        /// Raised when any connected client state raises its own OnViewObject, by way of
        /// RccsOnViewObject.
        /// </summary>
        public event Action<IObjectInstance> OnViewObject;

        /// <summary>
        /// Pairs of (type hash, object hash) from the last SetMuteList call; null until SetMuteList
        /// has run once.
        /// </summary>
        public List<KeyValuePair<uint, uint>> CurrentMuteList { get; private set; }

        // Current solo list
        public List<KeyValuePair<uint, uint>> CurrentSoloList { get; private set; }

        // Listeners for received messages
        public IList<IRemoteMessageListener> Listeners { get; private set; }

        // Number of currently connected clients
        public int NumClients
        {
            get
            {
                // Counts client states that are registered and not yet removed.
                return this.clients.Count;
            }
        }

        /// <summary>
        /// Leaves the listener thread unstarted, so Start must be called before any client can
        /// connect; IsBackground keeps the thread from holding the process open.
        /// </summary>
        public RemoteControl()
        {
            this.Listeners = new List<IRemoteMessageListener>();
            listenerThread = new Thread(ListenerThreadMain) { IsBackground = true };
            shouldThreadBeRunning = true;
            clients = new Dictionary<IRemoteControlClientState, string>();
            // Subscribes to a static event, so every object modification anywhere reaches this
            // instance's clients.
            ObjectInstance.ObjectModified += this.ObjectInstance_OnObjectModified;
        }

        // Aborts the listener thread
        public void Abort()
        {
            shouldThreadBeRunning = false;
        }

        // Adds a message listener
        public void AddRemoteMessageListener(IRemoteMessageListener listener)
        {
            // If the lock is not taken within 500 ms the listener is not added and the call
            // returns without error; the Contains check keeps a listener from being added twice.
            if (System.Threading.Monitor.TryEnter(Listeners, 500))
            {
                try
                {
                    if (!Listeners.Contains(listener))
                    {
                        Listeners.Add(listener);
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(Listeners);
                }
            }
        }

        public void ObjectInstance_OnObjectModified(IObjectInstance modifiedObject)
        {
            Task t;
            // Runs the broadcast as a separate task so that code raising ObjectModified does not
            // wait on the clients lock or on slow clients.
            t = new Task(() => this.OnObjectModified(modifiedObject));
            t.Start();
        }

        // Calls OnObjectModified on all the remote control client states
        private void OnObjectModified(IObjectInstance modifiedObject)
        {
            // Same pattern as the other broadcasts: wait up to 500 ms for the clients lock, call
            // each client in turn, and drop the whole broadcast if the lock is not obtained.
            if (System.Threading.Monitor.TryEnter(clients, 500))
            {
                try
                {
                    foreach (IRemoteControlClientState client in clients.Keys)
                    {
                        client.OnObjectModified(modifiedObject);
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(clients);
                }
            }
        }

        // Calls PlaySound on all the remote control client states
        public void PlaySound(string soundName)
        {
            // If the lock times out, no client is told to play the sound.
            if (System.Threading.Monitor.TryEnter(clients, 500))
            {
                try
                {
                    foreach (IRemoteControlClientState client in clients.Keys)
                    {
                        client.PlaySound(soundName);
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(clients);
                }
            }
        }

        // Removes a client
        public void RemoveClient(IRemoteControlClientState client)
        {
            // If the lock times out, the entry stays in the dictionary but the disconnect event
            // below is still raised.
            if (System.Threading.Monitor.TryEnter(clients, 500))
            {
                try
                {
                    clients.Remove(client);
                }
                finally
                {
                    System.Threading.Monitor.Exit(clients);
                }
            }

            if (OnClientDisconnect != null)
            {
                OnClientDisconnect();
            }
        }

        // Removes a message listener
        public void RemoveRemoteMessageListener(IRemoteMessageListener listener)
        {
            // A listener that is not in the list is ignored by List.Remove, and a lock timeout
            // leaves the list unchanged.
            if (System.Threading.Monitor.TryEnter(Listeners, 500))
            {
                try
                {
                    Listeners.Remove(listener);
                }
                finally
                {
                    System.Threading.Monitor.Exit(Listeners);
                }
            }
        }

        // Calls SendBankPreviewUpdated on all the remote control client states
        public void SendBankPreviewUpdated(string path)
        {
            // Passes the same path string to every connected client.
            if (System.Threading.Monitor.TryEnter(clients, 500))
            {
                try
                {
                    foreach (IRemoteControlClientState client in clients.Keys)
                    {
                        client.SendBankPreviewUpdated(path);
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(clients);
                }
            }
        }

        // Sets the mute list (via bank and object name hash)
        public void SetMuteList(List<KeyValuePair<string, string>> typeNameObjectNameMutedList)
        {
            // Get the hashes
            List<KeyValuePair<uint, uint>> muteList = new List<KeyValuePair<uint, uint>>();
            // Each name pair becomes a pair of hash keys: an input of one pair ("TypeA", "ObjB")
            // yields one entry holding the Key of a Hash with Value "TypeA" and the Key of a Hash
            // with Value "ObjB". An empty input produces an empty list, which replaces any earlier
            // mute list.
            foreach (KeyValuePair<string, string> typeNameObjectNamePair in typeNameObjectNameMutedList)
            {
                Hash typeHash = new Hash() { Value = typeNameObjectNamePair.Key };
                Hash objectHash = new Hash() { Value = typeNameObjectNamePair.Value };
                muteList.Add(new KeyValuePair<uint, uint>(typeHash.Key, objectHash.Key));
            }

            // Save the current mute list
            CurrentMuteList = muteList;

            // Send the new mute list to all the connected clients
            if (System.Threading.Monitor.TryEnter(clients, 500))
            {
                try
                {
                    foreach (IRemoteControlClientState client in clients.Keys)
                    {
                        client.SetMuteList(muteList);
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(clients);
                }
            }
        }

        // Sets the solo list (via bank and object name hash)
        public void SetSoloList(List<KeyValuePair<string, string>> typeNameObjectNameSoloedList)
        {
            // Get the hashes
            List<KeyValuePair<uint, uint>> soloList = new List<KeyValuePair<uint, uint>>();
            // Same conversion as SetMuteList, turning each (type name, object name) pair into a
            // pair of hash keys.
            foreach (KeyValuePair<string, string> typeNameObjectNamePair in typeNameObjectNameSoloedList)
            {
                Hash typeHash = new Hash() { Value = typeNameObjectNamePair.Key };
                Hash objectHash = new Hash() { Value = typeNameObjectNamePair.Value };
                soloList.Add(new KeyValuePair<uint, uint>(typeHash.Key, objectHash.Key));
            }

            // Save the current solo list
            CurrentSoloList = soloList;

            // Send the new solo list to all the connected clients
            if (System.Threading.Monitor.TryEnter(clients, 500))
            {
                try
                {
                    foreach (IRemoteControlClientState client in clients.Keys)
                    {
                        client.SetSoloList(soloList);
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(clients);
                }
            }
        }

        // Shuts down the listener thread and all remote control client states
        public void Shutdown()
        {
            // Clears the flag first and pauses 100 ms before aborting the client states under the
            // clients lock.
            shouldThreadBeRunning = false;
            Thread.Sleep(100);
            Abort();
            if (System.Threading.Monitor.TryEnter(clients, 500))
            {
                try
                {
                    foreach (IRemoteControlClientState client in clients.Keys)
                    {
                        client.Abort();
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(clients);
                }
            }
        }

        // Starts the listener thread
        public void Start()
        {
            // A Thread can be started only once, so a second call throws ThreadStateException.
            listenerThread.Start();
        }

        // Calls StartAuditioningObject on all the remote control client states
        public void StartAuditioningObject(uint metadataTypeHash, uint objectNameHash)
        {
            if (System.Threading.Monitor.TryEnter(clients, 500))
            {
                try
                {
                    foreach (IRemoteControlClientState client in clients.Keys)
                    {
                        client.StartAuditioningObject(metadataTypeHash, objectNameHash);
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(clients);
                }
            }
        }

        // Calls StopAuditioningObject on all the remote control client states
        public void StopAuditioningObject(uint metadataTypeHash, uint objectNameHash)
        {
            if (System.Threading.Monitor.TryEnter(clients, 500))
            {
                try
                {
                    foreach (IRemoteControlClientState client in clients.Keys)
                    {
                        client.StopAuditioningObject(metadataTypeHash, objectNameHash);
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(clients);
                }
            }
        }

        // Calls StopSound on all the remote control client states
        public void StopSound()
        {
            if (System.Threading.Monitor.TryEnter(clients, 500))
            {
                try
                {
                    foreach (IRemoteControlClientState client in clients.Keys)
                    {
                        client.StopSound();
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(clients);
                }
            }
        }

        // Calls ViewObject on all the remote control client states
        public void ViewObject(uint metadataTypeHash, uint objectNameHash)
        {
            if (System.Threading.Monitor.TryEnter(clients, 500))
            {
                try
                {
                    foreach (IRemoteControlClientState client in clients.Keys)
                    {
                        client.ViewObject(metadataTypeHash, objectNameHash);
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(clients);
                }
            }
        }

        // Main entry point for the listener thread
        private void ListenerThreadMain()
        {
            // Listens on port 48000 on all local interfaces.
            TcpListener listener = new TcpListener(IPAddress.Any, 48000);
            try
            {
                // Start listening
                listener.Start();

                // Until we're told to stop
                while (shouldThreadBeRunning)
                {
                    // Any failure while accepting or registering one connection is logged,
                    // followed by a 100 ms pause, and the loop goes on.
                    try
                    {
                        // If there's no incoming connections, wait for 250 ms and check again
                        if (!listener.Pending())
                        {
                            // Polling Pending instead of blocking in AcceptTcpClient lets the loop
                            // see the stop flag at least every 250 ms.
                            Thread.Sleep(250);
                            continue;
                        }

                        // If we're still here, we've got a connection
                        TcpClient tcpClient = listener.AcceptTcpClient();

                        // Connect the client if possible
                        {
                            IPEndPoint sender = tcpClient.Client.RemoteEndPoint as IPEndPoint;
                            // Used below to look for an existing entry from the same address.
                            string senderAddress = sender.Address.ToString();

                            EventExtensions.Raise(OnClientConnect);

                            // Get a reference to the compiler of any client that has disconnected at the moment of
                            // connection
                            Rave.Metadata.Infrastructure.Interfaces.IXmlBankMetaDataCompiler clientDisconnectedCompiler =
                                null;

                            IPEndPoint senderEndPoint = tcpClient.Client.RemoteEndPoint as IPEndPoint;
                            IPEndPoint localEndPoint = tcpClient.Client.LocalEndPoint as IPEndPoint;
                            // The reconnection search only runs when the remote address differs
                            // from the local end's address; a connection made from this machine to
                            // itself skips it, so several such clients can stay registered at
                            // once.
                            if (senderEndPoint.Address.ToString() != localEndPoint.Address.ToString())
                            {
                                if (System.Threading.Monitor.TryEnter(clients, 500))
                                {
                                    try
                                    {
                                        // Takes the first state registered under the same address,
                                        // keeps its compiler, aborts it and removes it.
                                        foreach (IRemoteControlClientState key in clients.Keys)
                                        {
                                            string address = clients[key];
                                            if (address == senderAddress)
                                            {
                                                Debug.WriteLine("Reconnected client");
                                                clientDisconnectedCompiler = key.Compiler;
                                                key.Abort();
                                                // RemoveClient takes the clients monitor again,
                                                // which works because this thread already holds it;
                                                // it also raises OnClientDisconnect.
                                                this.RemoveClient(key);
                                                // Stops the enumeration right after the dictionary
                                                // has been changed, because going on would fail.
                                                break;
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        System.Threading.Monitor.Exit(clients);
                                    }
                                }
                            }

                            Debug.WriteLine("Client connected!");
                            // The compiler is null when no earlier client from this address was
                            // found or when the search was skipped.
                            RemoteControlClientState client = new RemoteControlClientState(this, tcpClient, clientDisconnectedCompiler);
                            // Subscribed before the client is added, so any view request from the
                            // client is forwarded to this instance's OnViewObject.
                            client.OnViewObject += this.RccsOnViewObject;
                            // Unlike the 500 ms TryEnter elsewhere, this waits as long as needed,
                            // so every accepted client is registered.
                            lock (clients)
                            {
                                // Each state is a new object, so Add never meets a duplicate key.
                                clients.Add(
                                    client,
                                    (client.TcpClient.Client.RemoteEndPoint as IPEndPoint).Address.ToString());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine(e.ToString());
                        Thread.Sleep(100);
                        continue;
                    }
                }

                // Reached only after the stop flag is cleared; it releases the port.
                listener.Stop();
            }
            catch (ThreadAbortException e)
            {
                // If the thread is aborted, the port is released and the error is passed to
                // ErrorManager.
                listener.Stop();
                ErrorManager.HandleError(e, false);
            }
            catch (Exception e)
            {
                // Any other failure outside the per-connection handling, such as the port being
                // unavailable when the listener starts, ends the thread after releasing the
                // listener.
                listener.Stop();
                ErrorManager.HandleError(e, false);
            }
        }

        private void RccsOnViewObject(IObjectInstance objectInstance)
        {
            // With no subscribers, the client's request is dropped.
            if (this.OnViewObject != null)
            {
                this.OnViewObject(objectInstance);
            }
        }
    }
}
