using System.Text;
using Xunit;
using ZaldaNex.com.commands;
using ZaldaNex.com.commands.bluetooth;
using ZaldaNex.com.commands.wifi;
using ZaldaNex.com.utils;
using ZaldaNex.gq.socket;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZaldaNex.Tests
{
    /// <summary>
    /// Byte orders, CRC and the Wi-Fi and Bluetooth frames written and read by the app's commands.
    /// </summary>
    public class CodecTests
    {
        /// <summary>
        /// Records what the app sends back.
        /// </summary>
        class SocketFalso : ISocketConnection
        {
            public List<byte[]> Enviados = new List<byte[]>();
            public void Send(byte[] msg) { Enviados.Add(msg); }
            public ISocketConnection CreateSocket() { return this; }
            public void Connect(string Address, int Port, bool wifi) { }
            public void Diconnected() { }
            public void Dispose() { }
            public void RemoveEvents() { }
            public event ReciveEventHandler OnRecive { add { } remove { } }
            public event ZaldaNex.gq.socket.EventHandler OnClose { add { } remove { } }
            public event ZaldaNex.gq.socket.EventHandler OnStart { add { } remove { } }
            public string Address { get { return "127.0.0.1"; } }
            public int Port { get { return 0; } }
            public StateConnection State { get { return StateConnection.Connected; } }
        }

        [Fact]
        public void Utils_byte_orders_round_trip()
        {
            Assert.Equal(new byte[] { 0x12, 0x34 }, Utils.GetBytes((ushort)0x1234));
            Assert.Equal(0x1234, Utils.ToUInt16(Utils.GetBytes((ushort)0x1234), 0));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Utils.GetBytes(0x01020304u));
            Assert.Equal(0x01020304u, Utils.ToUInt32(Utils.GetBytes(0x01020304u), 0, false));
            Assert.Equal(0x01020304u, Utils.ToUInt32(new byte[] { 9, 4, 3, 2, 1 }, 1, true));
        }

        [Fact]
        public void Utils_ToUInt16_past_the_end_throws()
        {
            Assert.Throws<IndexOutOfRangeException>(() => Utils.ToUInt16(new byte[] { 1, 2, 3 }, 2));
        }

        [Fact]
        public void CRC16_gives_the_CCITT_FALSE_check_value()
        {
            Assert.Equal(0x29B1, CRC16.ComputeChecksum(Encoding.ASCII.GetBytes("123456789")));
        }

        [Fact]
        public void Wifi_frame_with_escaped_bytes_is_read_back()
        {
            var enviado = new EscrituraNumeroSerie
            {
                IdentificacionCliente = 0x7E7D,
                IdentificacionProducto = 0x7F,
                NumeroSerie = 0x11223344,
                IdentificacionClienteChange = 0xDA23,
                IdentificacionProductoChange = 3,
                NumeroSerieChange = 0x7D7E7F00
            };
            byte[] trama = enviado.WriteBytes();
            Assert.Equal(BaseCommand.InicioTrama, trama[0]);
            Assert.Equal(BaseCommand.FinTrama, trama[trama.Length - 1]);
            Assert.DoesNotContain(trama.Skip(1).Take(trama.Length - 2), b => b == 0x7E || b == 0x7F);

            var socket = new SocketFalso();
            var leido = Assert.IsType<EscrituraNumeroSerie>(Assert.Single(WifiMessageManager.ProcessMessage(socket, trama)));
            Assert.Equal(0x7E7D, leido.IdentificacionCliente);
            Assert.Equal(0x7F, leido.IdentificacionProducto);
            Assert.Equal(0x11223344u, leido.NumeroSerie);
            Assert.Equal(0xDA23, leido.IdentificacionClienteChange);
            Assert.Equal(3, leido.IdentificacionProductoChange);
            Assert.Equal(0x7D7E7F00u, leido.NumeroSerieChange);
            Assert.Empty(socket.Enviados);
        }

        [Fact]
        public void Wifi_frame_with_bad_CRC_is_answered_with_ErrorCRC()
        {
            byte[] trama = new PlacaOnline { NumeroSerie = 0x11223344 }.WriteBytes();
            trama[6] ^= 1;
            var socket = new SocketFalso();
            Assert.Empty(WifiMessageManager.ProcessMessage(socket, trama));
            var respuesta = Assert.Single(socket.Enviados);
            Assert.IsType<ErrorCRC>(Assert.Single(WifiMessageManager.ProcessMessage(new SocketFalso(), respuesta)));
        }

        [Fact]
        public void Wifi_frame_with_unknown_code_is_answered_with_ErrorComando()
        {
            byte[] trama = new EscrituraPuffInmediato { NumeroSerie = 5 }.WriteBytes();
            var socket = new SocketFalso();
            Assert.Empty(WifiMessageManager.ProcessMessage(socket, trama));
            var respuesta = Assert.Single(socket.Enviados);
            Assert.IsType<ErrorComando>(Assert.Single(WifiMessageManager.ProcessMessage(new SocketFalso(), respuesta)));
        }

        [Fact]
        public void Bluetooth_command_is_read_back()
        {
            byte[] bytes = new EscribirTablaIntervalosCommand { Dia = 2, Inicio1 = 4500, Intervalo1 = 15, Fin1 = 36000 }.WriteBytes();
            Assert.Equal(18, bytes.Length);
            var leido = Assert.IsType<EscribirTablaIntervalosCommand>(Assert.Single(BluetoothMessageManager.ProcessMessage(bytes)));
            Assert.Equal(2, leido.Dia);
            Assert.Equal(4500, leido.Inicio1);
            Assert.Equal(15, leido.Intervalo1);
            Assert.Equal(36000, leido.Fin1);
            Assert.Equal(0xFF, leido.Intervalo2);
            Assert.Equal(0xFFFF, leido.Fin3);
        }
    }
}
