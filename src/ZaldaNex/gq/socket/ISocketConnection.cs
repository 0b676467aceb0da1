/*
 * Socket contract with connect, send and disconnect calls, events for received bytes, start and
 * close, and a State.
 */
using System;

namespace ZaldaNex.gq.socket
{
    public interface ISocketConnection
    {
        ISocketConnection CreateSocket();
        void Connect(string Address, int Port, bool wifi);
        void Diconnected();
        void Send(byte[] msg);
        void Dispose();

        event ReciveEventHandler OnRecive;
        event EventHandler OnClose;
        event EventHandler OnStart;

        void RemoveEvents();

        string Address { get; }
        int Port { get; }
        StateConnection State { get; }

    }

    public enum StateConnection
    {
        /// <summary>
        /// Values start at 1, so a default StateConnection of 0 matches no named member.
        /// </summary>
        Connecting = 1, Connected = 2, Disconecting = 3, Disconnected = 4
    }

    public delegate void ReciveEventHandler(byte[] msg);
    /// <summary>
    /// Inside this namespace this parameterless delegate takes precedence over System.EventHandler,
    /// so OnClose and OnStart handlers take no arguments.
    /// </summary>
    public delegate void EventHandler();

}
