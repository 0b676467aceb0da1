/*
 * Implements the shared socket interface on Android with a java.net socket. Connect blocks the
 * caller for up to 10 seconds, optionally after binding the socket to the WiFi network, and then
 * starts a background task. After one second that task marks the connection Connected, raises
 * OnStart and reads chunks of at most 4096 bytes, handing each to OnRecive. State is shared
 * between the caller and the task: Diconnected, Send failures and Dispose all go through
 * onDestroydThead, which sets Disconnected and closes the socket so the read loop ends. OnClose is
 * raised on a failed connect, when the read loop ends and on teardown.
 */
using System;
using Wifi = ZaldaNex.gq.socket;
using Java.Net;
using System.Threading.Tasks;
using System.IO;
using Org.Json;
using Microsoft.AppCenter.Crashes;

namespace ZaldaNex.Droid.gq.socket
{
    public class SocketAndroid : Wifi.ISocketConnection
    {
        public const String TAG = "SocketAndroid";

        /// <summary>
        /// Replaced by a new array on each read and trimmed to the byte count, so its length is
        /// that of the last chunk.
        /// </summary>
        private byte[] buffer = new byte[4096];

        private Socket client;
        private int bytesRead;
        private System.IO.Stream stream;
        private Task thread;

        public event Wifi.ReciveEventHandler OnRecive;
        public event Wifi.EventHandler OnClose;
        public event Wifi.EventHandler OnStart;

        public string Address { get; private set; }
        public int Port { get; private set; }
        public Wifi.StateConnection State { get; private set; } = Wifi.StateConnection.Disconnected;
        
        /// <summary>
        /// Factory method: returns a new, unconnected instance and leaves this one untouched.
        /// </summary>
        public Wifi.ISocketConnection CreateSocket()
        {
            Android.Util.Log.Info(TAG, "CreateSocket");

            return new SocketAndroid();
        }

        public void Diconnected()
        {
            try
            {
                onDestroydThead();
            }
            catch (Java.Lang.Exception e)
            {
                Crashes.TrackError(e);
            }
            State = Wifi.StateConnection.Disconnected;
        }
        public void Connect(string Address, int Port, bool wifi)
        {
            Connect(Address, Port, 0, wifi);
        }
        /// <summary>
        /// Runs on the caller's thread; client.Connect blocks until the connection is made or 10000
        /// ms pass. Only a Java exception from it or from the WiFi binding becomes Disconnected
        /// plus OnClose.
        /// </summary>
        private void Connect(string Address, int Port, int intentos, bool wifi)
        {
            Android.Util.Log.Info(TAG, "Connect");

            // Address and Port are recorded before connecting, so they hold the last target even
            // when the attempt fails.
            State = Wifi.StateConnection.Connecting;
            this.Address = Address;
            this.Port = Port;

            try
            {
                client = new Socket();
                if (wifi)
                {
                    // Routes the socket through the WiFi network even when another network is the
                    // default; this has to happen before Connect.
                    ZaldaNex.com.manager.ManagerController.WiFi.BindSocketToWifi(client);
                }
                InetSocketAddress sockaddr = new InetSocketAddress(Address, Port);
                client.Connect(sockaddr, 10000);// 10segundos

                clientReceive();
            }
            catch (Java.Lang.Exception e)
            {
                Crashes.TrackError(e);

                Android.Util.Log.Error(TAG, e.Message.ToString());
                State = Wifi.StateConnection.Disconnected;
                if (OnClose != null)
                {
                    OnClose();
                }
            }
        }

        private void clientReceive()
        {
            Android.Util.Log.Info(TAG, "clientReceive");

            try
            {
                stream = client.InputStream;

                // The receive work runs on a task so Connect returns right after the handshake;
                // State stays Connecting until the task's one-second delay ends.
                thread = Task.Factory.StartNew(async () =>
                {
                    Android.Util.Log.Info(TAG, "clientReceive - Thread");

                    await Task.Delay(1000);

                    // Diconnected during the delay already closed the socket and set its state.
                    if (State != Wifi.StateConnection.Connecting)
                    {
                        return;
                    }

                    try
                    {
                        State = Wifi.StateConnection.Connected;
                        if (OnStart != null)
                        {
                            OnStart();
                        }
                        client.SendBufferSize = buffer.Length;

                        // Each pass blocks in Read until data arrives, then waits 200 ms, so a
                        // burst of 6000 bytes can arrive as a 4096-byte chunk followed by a
                        // 1904-byte chunk.
                        while (State == Wifi.StateConnection.Connected && client.IsConnected)
                        {
                            try
                            {
                                // A fresh buffer on each pass, so a handler that keeps the array
                                // does not see it overwritten. It is cut to the count read.
                                buffer = new byte[4096];

                                bytesRead = stream.Read(buffer, 0, buffer.Length);

                                // No byte read means the peer closed the connection; the loop
                                // ends and OnClose follows.
                                if (bytesRead <= 0)
                                {
                                    break;
                                }
                                // A read of 10 bytes, for example, leaves buffer as a 10-byte
                                // array, which is what OnRecive receives.
                                Array.Resize(ref buffer, bytesRead);

                                if (OnRecive != null)
                                {
                                    OnRecive(buffer);
                                }
                            }
                            catch (Java.Lang.Exception ex)
                            {
                                Crashes.TrackError(ex);
                                Android.Util.Log.Error(TAG, "clientReceive - Thread" + ex.Message.ToString());
                                // A failed read while the socket still reports connected is
                                // retried on the next pass; once it no longer reports connected,
                                // the state change ends the loop.
                                if (!client.IsConnected)
                                {
                                    State = Wifi.StateConnection.Disconecting;
                                }
                            }

                            await Task.Delay(200);
                        }
                    }
                    catch (Java.Lang.Exception e)
                    {
                        Crashes.TrackError(e);

                        Android.Util.Log.Error(TAG, "clientReceive - Thread" + e.Message.ToString());
                    }

                    // A Diconnected that ended the loop keeps its Disconnected state.
                    if (State != Wifi.StateConnection.Disconnected)
                    {
                        State = Wifi.StateConnection.Disconecting;
                    }

                    // When the loop ends, OnClose fires and the state is left at Disconecting,
                    // or at Disconnected after Diconnected.
                    OnClose?.Invoke();
                });
            }
            catch (Java.Lang.Exception e)
            {
                Crashes.TrackError(e);

                onDestroydThead();
            }
        }
        /// <summary>
        /// Writes the whole array synchronously on the caller's thread. When the socket is missing,
        /// closed or its output is shut down, the bytes are dropped without notice, and a write
        /// failure tears the connection down.
        /// </summary>
        public void Send(byte[] msg)
        {
            try
            {
                if (client != null && client.IsConnected && !client.IsOutputShutdown)
                {
                    client.OutputStream.Write(msg, 0, msg.Length);
                }
            }
            catch (Java.Lang.Exception e)
            {
                Crashes.TrackError(e);

                onDestroydThead();
            }
        }

        /// <summary>
        /// State is set first so the read loop's condition fails, then closing the socket makes a
        /// Read in progress end with an exception. Each step has its own catch, so a failing close
        /// still lets OnClose run.
        /// </summary>
        private void onDestroydThead()
        {
            State = Wifi.StateConnection.Disconnected;
            try
            {
                client?.Close();
            }
            catch (Java.Lang.Exception e)
            {
                Crashes.TrackError(e);
            }
            try
            {
                thread?.Dispose();
            }
            catch (Java.Lang.Exception e)
            {
                Crashes.TrackError(e);
            }
            if (OnClose != null)
            {
                OnClose();
            }
        }

        /// <summary>
        /// Tears down before clearing handlers, so OnClose from the teardown still reaches
        /// subscribers.
        /// </summary>
        public void Dispose()
        {
            onDestroydThead();
            RemoveEvents();
        }
        public void RemoveEvents()
        {
            OnRecive = null;
            OnClose = null;
            OnStart = null;
        }
    }
}
