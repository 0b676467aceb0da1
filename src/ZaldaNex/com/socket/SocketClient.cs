/*
 * Wraps one ISocketConnection created by the ManagerController.Socket factory. Conectar creates
 * and connects it; socket start and close become OnState(true) and OnState(false); received bytes
 * are parsed by WifiMessageManager into command lists raised through OnRecive. Send needs an open
 * connection, and Desconectar detaches all listeners before closing.
 */
using System;
using ZaldaNex.gq.socket;
using System.Collections.Generic;
using ZaldaNex.com.manager;
using ZaldaNex.com.commands.wifi;
using ZaldaNex.com.commands;
using Microsoft.AppCenter.Crashes;

namespace ZaldaNex.com.socket
{
    public class SocketClient
    {
        public delegate void EventHandler(bool connected);
        public delegate void ReciveEventHandler(List<BaseCommand> msg);

        public event ReciveEventHandler OnRecive;
        public event EventHandler OnState;

        private ISocketConnection socket { get; set; }

        /// <summary>
        /// Reports Disconnected until Conectar has created a socket.
        /// </summary>
        public StateConnection State
        {
            get
            {
                if (socket == null)
                {
                    return StateConnection.Disconnected;
                }
                return socket.State;
            }
        }

        public void Conectar(string Address, int Port, bool wifi)
        {
            socket = ManagerController.Socket.CreateSocket();
            // The handlers are attached before Connect, so a start or close raised while
            // connecting still reaches this client.
            socket.OnStart += OnStartHandler;
            socket.OnClose += OnCloseHandler;
            socket.OnRecive += OnReciveHandler;
            socket.Connect(Address, Port, wifi);
        }

        public void RemoveEvents()
        {
            OnState = null;
            OnRecive = null;
        }

        public void Desconectar()
        {
            try
            {
                // This client's listeners are cleared first, so closing the socket raises no
                // OnState(false) to them. Any exception is reported to App Center instead of being
                // thrown.
                RemoveEvents();
                if (socket != null)
                {
                    socket.RemoveEvents();
                    socket.Diconnected();

                    socket.Dispose();
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        public void Send(BaseCommand data)
        {
            // Commands sent while not connected are dropped without an error.
            if (socket != null && socket.State == StateConnection.Connected)
            {
                socket.Send(data.WriteBytes());
            }
        }

        public virtual void OnStartHandler()
        {
            OnState?.Invoke(true);
        }

        public virtual void OnCloseHandler()
        {
            OnState?.Invoke(false);
        }
        

        public virtual void OnReciveHandler(byte[] msg)
        {
            List<BaseCommand> lstCommand = null;
            try
            {
                lstCommand = WifiMessageManager.ProcessMessage(socket, msg);
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                // When parsing fails, subscribers receive null instead of a list, so they must
                // handle null.
                lstCommand = null;
            }

            OnRecive?.Invoke(lstCommand);
        }
    }
}
