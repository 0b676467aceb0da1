/*
 * Builds and parses the frames of a Bluetooth command protocol, one class per command code.
 * BaseBluetoothCommand fixes the frame shape: WriteBytes emits the command code followed by
 * whatever ProsesarWriteMensaje returns, and ReadBytes takes the code from the first two bytes and
 * passes the rest to ProsesarReadMensaje. Each subclass sets its code in the constructor and
 * overrides those two hooks to encode its request fields or decode the reply into typed
 * properties, keeping the raw payload in Mensaje. The flash-erase, firmware-write and bootloader
 * enter and exit commands also append a CRC16 computed over the finished frame.
 */
using ZaldaNex.com.utils;
using System;
using System.Collections.Generic;

namespace ZaldaNex.com.commands.bluetooth
{
    public class BaseBluetoothCommand
    {
        /// <summary>
        /// Command code written at the start of every frame; subclasses set it in their
        /// constructors, but ReadBytes replaces it with whatever code the received frame carries.
        /// </summary>
        public virtual UInt16 Comando { get; set; }
        /// <summary>
        /// Raw payload: the base class sends it as-is on write, and every ProsesarReadMensaje
        /// override in this file stores the received payload here before decoding it.
        /// </summary>
        public virtual byte[] Mensaje { get; set; }

        /// <summary>
        /// Construction time held as a TimeSpan of DateTime.Now ticks, so Sended minus Create gives
        /// how long the command waited before being written.
        /// </summary>
        public TimeSpan Create { get; private set; }
        /// <summary>
        /// Stays at zero until WriteBytes runs, which makes zero mean "never written"; every later
        /// WriteBytes call stamps it again.
        /// </summary>
        public TimeSpan Sended { get; private set; }

        public BaseBluetoothCommand()
        {
            Create = new TimeSpan(DateTime.Now.Ticks);
            Sended = new TimeSpan(0);
        }

        public virtual byte[] WriteBytes()
        {
            // The timestamp is taken before the frame is built, so it is refreshed even when
            // building the payload then throws.
            Sended = new TimeSpan(DateTime.Now.Ticks);
            List<byte> bytes = new List<byte>();
            // The code goes first because ReadBytes and the receiving side read it from the first
            // two bytes of the frame.
            bytes.AddRange(Utils.GetBytes(Comando));
            // The base hook returns Mensaje, so a base instance must have Mensaje set first:
            // List.AddRange throws on a null collection.
            bytes.AddRange(ProsesarWriteMensaje());
            return bytes.ToArray();
        }
        public virtual void ReadBytes(byte[] bytes)
        {
            // Overwrites the code fixed by the constructor, so a reply carrying another code is
            // accepted and then decoded by this subclass's payload logic.
            Comando = Utils.ToUInt16(bytes, 0);
            // Everything after the two code bytes is the payload; for a 5-byte frame the subclass
            // hook receives the last 3 bytes.
            ProsesarReadMensaje(Utils.SubArray(bytes, 2, bytes.Length - 2));
        }

        public virtual void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public virtual byte[] ProsesarWriteMensaje()
        {
            return Mensaje;
        }
    }

    // Comandos
    public class BorrarMemoriaFlashCommand : BaseBluetoothCommand
    {
        /// <summary>
        /// Code this class writes; ReadBytes can still replace it on an instance with the code
        /// found in a received frame.
        /// </summary>
        public const ushort COMANDO = 0x100;
        public BorrarMemoriaFlashCommand()
        {
            Comando = COMANDO;
        }
        public override byte[] WriteBytes()
        {
            // The base frame is built first so the checksum covers both the code and the payload,
            // with the CRC bytes appended after them.
            byte[] mensaje = base.WriteBytes();
            byte[] crc = Utils.GetBytes(CRC16.ComputeChecksum(mensaje));
            return Utils.Combine(mensaje, crc);
        }
        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            // The request carries no payload, so the sent frame is just the code followed by its
            // CRC.
            return new byte[0];
        }
    }

    public class ComandoEjecutadoCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x200;
        public ComandoEjecutadoCommand()
        {
            Comando = COMANDO;
        }

        /// <summary>
        /// Reply payloads are kept raw; this command defines no fields to decode.
        /// </summary>
        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        /// <summary>
        /// An empty payload means writing this command sends only its code, with no checksum.
        /// </summary>
        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }

    }

    // Error
    public class ErrorBDAIncorrectoCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0xF009;
        public ErrorBDAIncorrectoCommand()
        {
            Comando = COMANDO;
        }

        /// <summary>
        /// Each error command below keeps any payload it receives as raw bytes and sends an empty
        /// payload when written.
        /// </summary>
        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }

    }

    public class ErrorComandoNoDefinidoCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0xF000;
        public ErrorComandoNoDefinidoCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }

    }

    public class ErrorCRCCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x202;
        public ErrorCRCCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }

    }

    public class ErrorDiaFueraRangoCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0xF006;
        public ErrorDiaFueraRangoCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }

    }

    public class ErrorDispenserDesactivadoCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0xF003;
        public ErrorDispenserDesactivadoCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }

    }

    public class ErrorExcesoDisparosCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0xF008;
        public ErrorExcesoDisparosCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }

    }

    public class ErrorGeneralCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x201;
        public ErrorGeneralCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }

    }

    public class ErrorHoraFueraRangoCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0xF005;
        public ErrorHoraFueraRangoCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }

    }

    public class ErrorLongitudTramaCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0xF001;
        public ErrorLongitudTramaCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }

    }

    public class ErrorNoHayAerosolCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0xF004;
        public ErrorNoHayAerosolCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }

    }

    public class ErrorTramoFueraRangoCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0xF007;
        public ErrorTramoFueraRangoCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }

    }

    public class ErrorValorNoCompletadoCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0xF002;
        public ErrorValorNoCompletadoCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }

    }

    // Escritura
    public class EscribirCalibracionSensorFlujoAireCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x2106;
        public UInt16 Valor { get; set; }

        public EscribirCalibracionSensorFlujoAireCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // Decodes the first two payload bytes, so a reply shorter than two bytes cannot be
            // decoded.
            Valor = Utils.ToUInt16(bytes, 0);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            // The payload is only the value, which ProsesarReadMensaje reads back from offset 0.
            return Utils.GetBytes(Valor);
        }
    }

    public class EscribirContadorDisparosCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x2104;
        public UInt16 Valor { get; set; }

        public EscribirContadorDisparosCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // Same two-byte value layout as the write path, read from the start of the payload.
            Valor = Utils.ToUInt16(bytes, 0);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return Utils.GetBytes(Valor);
        }
    }

    public class EscribirContadorNoDisparosCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x2105;
        public UInt16 Valor { get; set; }

        public EscribirContadorNoDisparosCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // Same two-byte value layout as the write path, read from the start of the payload.
            Valor = Utils.ToUInt16(bytes, 0);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return Utils.GetBytes(Valor);
        }
    }

    public class EscribirContraseniaBluettothCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x210A;
        public UInt32 Valor { get; set; }

        public EscribirContraseniaBluettothCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // Reads a four-byte value from offset 0; the write path encodes it with the UInt32
            // overload of Utils.GetBytes.
            Valor = Utils.ToUInt32(bytes, 0, false);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return Utils.GetBytes(Valor);
        }
    }

    // Cambiar Firmware
    public class EscribirFirmwareBluetoothCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x101;

        /// <summary>
        /// Text that StringToByteArray converts; part 2 keeps its first seven characters and puts
        /// '8' in place of the rest.
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// Text block padded in place to 32 characters on each write, with each part sending one
        /// 16-character half.
        /// </summary>
        public string Datos { get; set; }
        /// <summary>
        /// Selects which half of Datos is sent: 1 for the first 16 characters, 2 for the next 16,
        /// and any other value sends an empty payload.
        /// </summary>
        public int Parte { get; set; }
        /// <summary>
        /// Fixed length field, set to the same constant text before each payload is built.
        /// </summary>
        private string Longitud { get; set; }

        public override byte[] WriteBytes()
        {
            byte[] mensaje = base.WriteBytes();
            // The checksum is computed over the code and payload together and appended after them.
            byte[] crc = Utils.GetBytes(CRC16.ComputeChecksum(mensaje));
            return Utils.Combine(mensaje, crc);
        }

        public EscribirFirmwareBluetoothCommand()
        {
            Comando = COMANDO;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] mensaje = new byte[0];
            Longitud = "00000008";
            // Datos must not be null here. Padding writes back to the property, so a later call
            // for the other part sees the already padded text.
            if (Datos.Length < 32)
            {
                while (Datos.Length < 32)
                {
                    // Example: "ABCD" becomes "ABCD" followed by 28 'F', so part 1 sends
                    // "ABCDFFFFFFFFFFFF" and part 2 sends sixteen 'F'. Characters past position 32
                    // are never sent.
                    Datos += 'F';
                }                        
            }
                        
            if (Parte.Equals(1))
            {
                // Part 1 payload order is address, length, then the first 16 characters of Datos.
                mensaje = Utils.Combine(mensaje, Utils.StringToByteArray(Address));
                mensaje = Utils.Combine(mensaje, Utils.StringToByteArray(Longitud));
                mensaje = Utils.Combine(mensaje, Utils.StringToByteArray(Datos.Substring(0, 16)));
            }
            else if (Parte.Equals(2))
            {
                // Address must have at least seven characters; for example "00001230" becomes
                // "00001238", and the length and second half of Datos follow it.
                mensaje = Utils.Combine(mensaje, Utils.StringToByteArray(Address.Substring(0, 7) + '8'));
                mensaje = Utils.Combine(mensaje, Utils.StringToByteArray(Longitud));
                mensaje = Utils.Combine(mensaje, Utils.StringToByteArray(Datos.Substring(16, 16)));
            }
            
            return mensaje;
        }
    }

    public class EscribirNombreBluetoothCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x210C;
        public String Valor { get; set; }

        public EscribirNombreBluetoothCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // Decodes the whole payload as text, the reverse of the fixed 15-byte field the write
            // path builds.
            Valor = Utils.GetString(bytes);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            // The name field is always 15 bytes. Names longer than 15 characters are cut to 15,
            // and any byte SetString leaves unwritten stays zero. Valor must not be null.
            byte[] b = new byte[15];
            Utils.SetString(b, Valor.Substring(0, Math.Min(15, Valor.Length)), 0);
            return b;
        }
    }

    public class EscribirNumeroSerieCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x210B;
        /// <summary>
        /// Public field encoded by ProsesarWriteMensaje; ProsesarReadMensaje does not decode it
        /// back.
        /// </summary>
        public UInt32 SerialNumber;

        public EscribirNumeroSerieCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            
            byte[] b = new byte[4];            
            // SetValueToBytes fills the 4-byte buffer from offset 0 and returns that same array.
            b = SetValueToBytes(b, SerialNumber, 0);
            return b;
        }

        /// <summary>
        /// Writes value into array at position in little-endian order whatever the host byte order,
        /// overwriting four slots; position+3 must lie inside the array.
        /// </summary>
        public byte[] SetValueToBytes(byte[] array, uint value, int position)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            // BitConverter follows host order, so reversing on a big-endian host keeps the output
            // little-endian: 0x01020304 is always written as 04 03 02 01.
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            array.SetValue(bytes[0], position);
            array.SetValue(bytes[1], position + 1);
            array.SetValue(bytes[2], position + 2);
            array.SetValue(bytes[3], position + 3);
            return array;
        }
    }

    public class EscribirTablaDisparosCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x2108;
        public Byte Dia { get; set; }
        public Byte Tramo { get; set; }
        /// <summary>
        /// Values sent after Dia and Tramo. At most MaxSegmento are written, and the table must not
        /// be null when the command is written.
        /// </summary>
        public UInt16[] Tabla { get; set; }

        const int MaxSegmento = 8;

        public EscribirTablaDisparosCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;

            Dia = bytes[0];
            Tramo = bytes[1];

            List<UInt16> tablas = new List<UInt16>();

            // Every two bytes after Dia and Tramo become one entry, so the payload length is
            // expected to be even. A 0xFFFF end marker written by the sender comes back as an
            // ordinary last entry.
            for (int i = 2; i < bytes.Length; i += 2)
            {
                tablas.Add(Utils.ToUInt16(bytes, i));
            }

            Tabla = tablas.ToArray();
        }
        public override byte[] ProsesarWriteMensaje()
        {
            // The array starts empty, so Dia and Tramo are the first two bytes of the payload, as
            // ProsesarReadMensaje reads them.
            byte[] b = new byte[0];
            
            b = Utils.Combine(b, new byte[] { Dia });
            b = Utils.Combine(b, new byte[] { Tramo });

            // Stops after eight entries; anything beyond is dropped, and a full table of eight is
            // sent without an end marker.
            for (int i = 0; i < MaxSegmento; i++)
            {
                if (i < Tabla.Length)
                {
                    b = Utils.Combine(b, Utils.GetBytes(Tabla[i]));
                }
                else 
                {
                    // One 0xFFFF marks the end of a short table and ends the loop. With three
                    // entries the payload is Dia, Tramo, the three values and one 0xFFFF.
                    b = Utils.Combine(b, Utils.GetBytes(Convert.ToUInt16(65535)));
                    break;
                }
            }

            return b;
        }
    }

    public class EscribirTablaIntervalosCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x2109;
        public Byte Dia { get; set; }

        /// <summary>
        /// The 0xFF and 0xFFFF defaults are what gets sent for any interval slot the caller leaves
        /// unset.
        /// </summary>
        public Byte Intervalo1 { get; set; } = 0xFF;
        public UInt16 Inicio1 { get; set; } = 0xFFFF;
        public UInt16 Fin1 { get; set; } = 0xFFFF;

        public Byte Intervalo2 { get; set; } = 0xFF;
        public UInt16 Inicio2 { get; set; } = 0xFFFF;
        public UInt16 Fin2 { get; set; } = 0xFFFF;

        public Byte Intervalo3 { get; set; } = 0xFF;
        public UInt16 Inicio3 { get; set; } = 0xFFFF;
        public UInt16 Fin3 { get; set; } = 0xFFFF;

        public EscribirTablaIntervalosCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;

            // A reply needs 16 bytes: Dia, then three groups of start (2 bytes), interval (1
            // byte), end (2 bytes) beginning at offsets 1, 6 and 11.
            Dia = bytes[0];

            Inicio1 = Utils.ToUInt16(bytes, 1);
            Intervalo1 = bytes[3];
            Fin1 = Utils.ToUInt16(bytes, 4);

            Inicio2 = Utils.ToUInt16(bytes, 6);
            Intervalo2 = bytes[8];
            Fin2 = Utils.ToUInt16(bytes, 9);

            Inicio3 = Utils.ToUInt16(bytes, 11);
            Intervalo3 = bytes[13];
            Fin3 = Utils.ToUInt16(bytes, 14);
        }
        public override byte[] ProsesarWriteMensaje()
        {
            byte[] b = new byte[0];

            b = Utils.Combine(b, new byte[] { Dia });

            // On the wire each group is start, interval, end, which differs from the order the
            // properties are declared in; it mirrors the offsets ProsesarReadMensaje reads.
            b = Utils.Combine(b, Utils.GetBytes(Inicio1));
            b = Utils.Combine(b, new byte[] { Intervalo1 });
            b = Utils.Combine(b, Utils.GetBytes(Fin1));

            b = Utils.Combine(b, Utils.GetBytes(Inicio2));
            b = Utils.Combine(b, new byte[] { Intervalo2 });
            b = Utils.Combine(b, Utils.GetBytes(Fin2));

            b = Utils.Combine(b, Utils.GetBytes(Inicio3));
            b = Utils.Combine(b, new byte[] { Intervalo3 });
            b = Utils.Combine(b, Utils.GetBytes(Fin3));

            return b;
        }
    }

    public class EscribirTiempoSalidaCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x2107;
        public UInt16 Valor { get; set; }

        public EscribirTiempoSalidaCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // Reads the same two-byte value from offset 0 that the write path sends.
            Valor = Utils.ToUInt16(bytes, 0);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return Utils.GetBytes(Valor);
        }
    }

    // Ingresar Contraseña
    public class IngrasarContrasenaComando : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x3100;
        /// <summary>
        /// Public field sent as the request payload; ProsesarReadMensaje keeps the reply raw and
        /// leaves this field unchanged.
        /// </summary>
        public UInt32 Clave;

        public IngrasarContrasenaComando()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return Utils.GetBytes(Clave);
        }
    }

    // Lectura
    public class LeerCalibracionSensorComando : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x1106;
        public Byte Calibrar { get; set; }

        public LeerCalibracionSensorComando()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // Only the first reply byte is decoded; a reply must carry at least one byte.
            Calibrar = bytes[0];
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }
    }

    public class LeerContrasenaComando : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x110A;
        public UInt32 Clave;

        public LeerContrasenaComando()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // Decodes the first four reply bytes, so the reply must hold at least four.
            Clave = Utils.ToUInt32(bytes, 0, false);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }
    }

    // Leer CRC
    public class LeerCRCCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x102;
        public string Crc { get; set; }

        public LeerCRCCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // The whole reply payload is turned into text through Utils.GetString.
            Crc = Utils.GetString(Mensaje);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }
    }

    public class LeerModeloMicroControladorCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x11;
        public string Modelo { get; set; }

        public LeerModeloMicroControladorCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // The whole reply payload is turned into text through Utils.GetString.
            Modelo = Utils.GetString(Mensaje);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }
    }

    // Leer el Status del Dispenser
    public class LeerStatusGeneralComando : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x1100;
        public UInt16 Hora { get; set; }
        public Byte Dia { get; set; }
        public UInt16 Tension { get; set; }
        public Byte EstadoDispenser { get; set; }
        public Byte EstadoSensorAire { get; set; }
        public Byte EstadoSensorSwitch { get; set; }
        public UInt16 ContadorDisparos { get; set; }
        public UInt16 ContadorDisparosNoRealizados { get; set; }

        public Byte LecturaSwitch1 { get; set; }
        public Byte Alimentacion { get; set; }
        public Byte CalibrasionSensorNTC { get; set; }
        public Byte PresenciadeAerosol { get; set; }

        public LeerStatusGeneralComando()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            // The reply needs at least 14 bytes: time at 0-1, day at 2, value at 3-4, three status
            // bytes at 5-7, two counters at 8-9 and 10-11, then bytes 12 and 13.
            Mensaje = bytes;
            Hora = Utils.ToUInt16(bytes, 0);
            Dia = bytes[2];
            Tension = Utils.ToUInt16(bytes, 3);
            EstadoDispenser = bytes[5];
            EstadoSensorAire = bytes[6];
            EstadoSensorSwitch = bytes[7];
            ContadorDisparos = Utils.ToUInt16(bytes, 8);
            ContadorDisparosNoRealizados = Utils.ToUInt16(bytes, 10);
            LecturaSwitch1 = bytes[12];
            Alimentacion = bytes[13];
            // Bytes 14 and 15 are optional, so a 14-byte reply is accepted and these two
            // properties keep their previous values, which is zero on a new instance.
            if (bytes.Length > 14) 
            {
                CalibrasionSensorNTC = bytes[14];
            }
            if (bytes.Length > 15) 
            {
                PresenciadeAerosol = bytes[15];
            }
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }
    }

    public class LeerTablaDisparosCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x1108;
        public Byte Dia { get; set; }
        public Byte Tramo { get; set; }
        public UInt16[] Tabla { get; set; }

        const int MaxSegmento = 8;

        public LeerTablaDisparosCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            // The reply uses the same layout as the shot-table write command: Dia, Tramo, then
            // two-byte entries up to the end of the payload.
            Mensaje = bytes;
            List<UInt16> tablas = new List<UInt16>();
            
            Dia = bytes[0];
            Tramo = bytes[1];
            for (int i = 2; i < bytes.Length; i += 2)
            {
                tablas.Add(Utils.ToUInt16(bytes, i));
            }

            Tabla = tablas.ToArray();
        }

        public override byte[] ProsesarWriteMensaje()
        {
            // The request names only the day and segment to read; the table arrives in the reply.
            byte[] b = new byte[0];
            b = Utils.Combine(b, new byte[] { Dia });
            b = Utils.Combine(b, new byte[] { Tramo });
            return b;
        }
    }

    public class LeerTablaIntervalosCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x1109;
        public Byte Dia { get; set; }

        const int MaxSegmento = 8;

        public Byte Intervalo1 { get; set; }
        public UInt16 Inicio1 { get; set; }
        public UInt16 Fin1 { get; set; }

        public Byte Intervalo2 { get; set; } = 0xFF;
        public UInt16 Inicio2 { get; set; } = 0xFFFF;
        public UInt16 Fin2 { get; set; } = 0xFFFF;

        public Byte Intervalo3 { get; set; } = 0xFF;
        public UInt16 Inicio3 { get; set; } = 0xFFFF;
        public UInt16 Fin3 { get; set; } = 0xFFFF;

        public LeerTablaIntervalosCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            // The reply uses the same 16-byte layout as the interval write command, and every
            // property below is overwritten from it.
            Mensaje = bytes;

            Dia = bytes[0];

            Inicio1 = Utils.ToUInt16(bytes, 1);
            Intervalo1 = bytes[3];
            Fin1 = Utils.ToUInt16(bytes, 4);

            Inicio2 = Utils.ToUInt16(bytes, 6);
            Intervalo2 = bytes[8];
            Fin2 = Utils.ToUInt16(bytes, 9);

            Inicio3 = Utils.ToUInt16(bytes, 11);
            Intervalo3 = bytes[13];
            Fin3 = Utils.ToUInt16(bytes, 14);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] b = new byte[0];
            // The request carries only the day; all three interval groups arrive in the reply.
            b = Utils.Combine(b, new byte[] { Dia });
            return b;
        }
    }

    public class LeerTiempoSalidaOnComando : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x1107;
        public UInt16 Tiempo { get; set; }

        public LeerTiempoSalidaOnComando()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // Decodes the first two reply bytes.
            Tiempo = Utils.ToUInt16(bytes, 0);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }
    }

    public class LeerVersionBootloaderCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x10;
        public string Version { get; set; }

        public LeerVersionBootloaderCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // The whole reply payload is turned into text through Utils.GetString.
            Version = Utils.GetString(Mensaje);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }
    }

    public class LeerVersionFirmwareCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x110F;
        public string Version { get; set; }

        public LeerVersionFirmwareCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
            // The whole reply payload is turned into text through Utils.GetString.
            Version = Utils.GetString(Mensaje);
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }
    }

    // Cambiar al Modo Bootloader
    public class ModoBootloaderCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x104;

        public ModoBootloaderCommand()
        {
            Comando = COMANDO;
        }

        public override byte[] WriteBytes()
        {
            byte[] mensaje = base.WriteBytes();
            // The checksum covers the code and the empty payload, so the frame is the code
            // followed by its CRC.
            byte[] crc = Utils.GetBytes(CRC16.ComputeChecksum(mensaje));
            return Utils.Combine(mensaje, crc);
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            return new byte[0];
        }
    }

    // Mandar a Ejecutar un Puff inmediato
    public class PuffInmediaroCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x3101;
        public PuffInmediaroCommand()
        {
            Comando = COMANDO;
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            // Writing this command sends only its code, with no payload and no checksum.
            return new byte[0];
        }
    }

    // Cambiar salir de Modo Bootloader
    public class SalirModoBootloaderCommand : BaseBluetoothCommand
    {
        public const ushort COMANDO = 0x103;
        public string Address { get; set; }
        /// <summary>
        /// Sent as given through StringToByteArray; it is not derived from Datos.
        /// </summary>
        public string CantidadDatos { get; set; }
        /// <summary>
        /// Not sent itself; the payload carries only a CRC16 computed over its converted bytes.
        /// </summary>
        public string Datos { get; set; }

        public SalirModoBootloaderCommand()
        {
            Comando = COMANDO;
        }

        public override byte[] WriteBytes()
        {
            byte[] mensaje = base.WriteBytes();
            // This outer checksum covers the whole frame, including the inner checksum over Datos
            // that ProsesarWriteMensaje has already added.
            byte[] crc = Utils.GetBytes(CRC16.ComputeChecksum(mensaje));
            return Utils.Combine(mensaje, crc);
        }

        public override void ProsesarReadMensaje(byte[] bytes)
        {
            Mensaje = bytes;
        }

        public override byte[] ProsesarWriteMensaje()
        {
            byte[] mensaje = new byte[0];
            // Payload order is address, data count, then the CRC16 of Datos, and WriteBytes
            // appends a second CRC over the whole frame.
            mensaje = Utils.Combine(mensaje, Utils.StringToByteArray(Address));
            mensaje = Utils.Combine(mensaje, Utils.StringToByteArray(CantidadDatos));
            mensaje = Utils.Combine(mensaje, Utils.GetBytes(CRC16.ComputeChecksum(Utils.StringToByteArray(Datos))));
            return mensaje;
        }
    }
}
