/*
 * Base model for Wi-Fi command frames: it holds the header fields, message body and CRC, and
 * converts them to and from the wire format. WriteBytes lays out the header, the body from
 * ProsesarWriteMensaje and a CRC16 over both. It then wraps the result in start and end markers
 * and escapes any reserved byte inside. ReadBytes takes a frame already unescaped and stripped of
 * markers, as WifiMessageManager produces, and passes the bytes between the 11-byte header and the
 * CRC to ProsesarReadMensaje. Subclasses override the two Prosesar methods to give the body its
 * meaning.
 */
using ZaldaNex.com.utils;
using ZaldaNex.gq.socket;
using System;
using System.Collections.Generic;

namespace ZaldaNex.com.commands.wifi
{
    public class BaseCommand
    {
        public const byte InicioTrama = 126;

        public const byte FinTrama = 127;

        /// <summary>
        /// Inside a frame, each of the three reserved values b is sent as 125 followed by b ^ 32.
        /// For example, 127 goes out as 125, 95.
        /// </summary>
        public const byte CambioValor = 125;

        public virtual bool AllowPreRecorded { get; set; }

        public virtual ushort VersionProtocol { get; set; } = 1;

        public virtual ushort IdentificacionCliente { get; set; }

        public virtual byte IdentificacionProducto { get; set; }

        public virtual uint NumeroSerie { get; set; }

        public virtual ushort Comando { get; set; }

        public virtual byte[] Mensaje { get; set; }

        public virtual ushort CRC { get; set; } = 1;

        /// <summary>
        /// Set when the object is created and reset on every WriteBytes.
        /// </summary>
        public long TimeToSend { get; set; } = DateTime.Now.Ticks;

        public BaseCommand()
        {
            VersionProtocol = 1;
        }

        /// <summary>
        /// The CRC property is not used when writing; a new checksum is computed from the bytes
        /// being sent.
        /// </summary>
        public virtual byte[] WriteBytes()
        {
            TimeToSend = DateTime.Now.Ticks;
            List<byte> dataTemp1 = new List<byte>();
            dataTemp1.AddRange(Utils.GetBytes(VersionProtocol));
            dataTemp1.AddRange(Utils.GetBytes(IdentificacionCliente));
            dataTemp1.Add(IdentificacionProducto);
            dataTemp1.AddRange(Utils.GetBytes(NumeroSerie));
            dataTemp1.AddRange(Utils.GetBytes(Comando));
            dataTemp1.AddRange(ProsesarWriteMensaje());
            // The checksum covers the header and body before escaping, which matches how the
            // receiver checks it after unescaping.
            dataTemp1.AddRange(Utils.GetBytes(CRC16.ComputeChecksum(dataTemp1.ToArray())));

            List<byte> data2 = new List<byte>();
            int lenDataTemp1 = dataTemp1.Count;
            data2.Add(BaseCommand.InicioTrama);
            // Only the content is escaped; the markers are added outside this loop so they stay
            // literal.
            for (int i = 0; i < lenDataTemp1; i++)
            {
                if (dataTemp1[i] == BaseCommand.InicioTrama || dataTemp1[i] == BaseCommand.FinTrama || dataTemp1[i] == BaseCommand.CambioValor)
                {
                    byte reservado = dataTemp1[i];
                    data2.Add(BaseCommand.CambioValor);
                    data2.Add((byte)(reservado ^ 32));
                }
                else
                {
                    data2.Add(dataTemp1[i]);
                }
            }
            data2.Add(BaseCommand.FinTrama);

            return data2.ToArray();
        }

        /// <summary>
        /// Needs at least 13 bytes. The body length is Length − 13, so a 13-byte frame gives an
        /// empty body.
        /// </summary>
        public virtual void ReadBytes(byte[] bytes)
        {
            VersionProtocol = Utils.ToUInt16(bytes, 0);
            IdentificacionCliente = Utils.ToUInt16(bytes, 2);
            IdentificacionProducto = bytes[4];
            NumeroSerie = Utils.ToUInt32(bytes, 5, false);
            Comando = Utils.ToUInt16(bytes, 9);

            ProsesarReadMensaje(Utils.SubArray(bytes, 11, bytes.Length - 13));

            // Stores the CRC as received; it is checked by the caller, not here.
            CRC = Utils.ToUInt16(bytes, bytes.Length - 2);
        }

        public virtual void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public virtual byte[] ProsesarWriteMensaje()
        {
            return Mensaje;
        }

        public virtual void Response(ISocketConnection socket)
        {
            // Builds a new frame on each call, which also updates TimeToSend.
            socket.Send(WriteBytes());
        }
    }
}
