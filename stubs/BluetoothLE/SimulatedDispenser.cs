// Stand-in for the dispenser's firmware and bootloader (no dispenser exists here): answers each
// frame the app writes from its own state. Frames: code u16 then payload, big-endian; bootloader
// frames end in CRC-16/CCITT-FALSE of code + payload. Starting values come from ZALDANEX_BLE_*
// settings; the state then persists in LocalApplicationData/com.gq.zaldanex.ble/<index>.json as a
// real device's memory would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Plugin.BluetoothLE
{
    internal class SimulatedDispenserState
    {
        public uint Serial { get; set; }
        public string Name { get; set; }
        public string Firmware { get; set; }
        public uint Clave { get; set; }
        public ushort Tension { get; set; }
        public byte Alimentacion { get; set; }
        public byte Dispenser { get; set; } = 1;
        public byte SensorAire { get; set; }
        /// <summary>
        /// The aerosol switch input: 0 off (the app then offers no air-flow actions), 1 on.
        /// </summary>
        public byte SensorSwitch { get; set; }
        public ushort Disparos { get; set; }
        public ushort NoDisparos { get; set; }
        /// <summary>
        /// Seconds the dispenser's clock runs ahead of the host's local time of week.
        /// </summary>
        public int RelojOffset { get; set; }
        /// <summary>
        /// Days 1..7, 15 bytes each: 3 slots {Inicio u16, Intervalo u8 (255 empty), Fin u16}.
        /// </summary>
        public byte[] Tablas { get; set; } = Enumerable.Repeat((byte)0xFF, 7 * 15).ToArray();
        public bool Bootloader { get; set; }
    }

    internal class SimulatedDispenser
    {
        const int SEMANA = 7 * 86400;

        /// <summary>
        /// Payload length of each command the firmware knows; any other code gets 0xF000.
        /// </summary>
        static readonly Dictionary<ushort, int> Longitudes = new Dictionary<ushort, int>
        {
            { 0x1100, 0 }, { 0x1109, 1 }, { 0x110A, 0 }, { 0x110F, 0 }, { 0x2100, 3 }, { 0x2101, 1 }, { 0x2103, 1 },
            { 0x2104, 2 }, { 0x2105, 2 }, { 0x2109, 16 }, { 0x210B, 4 }, { 0x210C, 15 }, { 0x3100, 4 }, { 0x3101, 0 }
        };

        readonly string archivo;
        internal readonly SimulatedDispenserState Estado;
        /// <summary>
        /// Flash written by the bootloader, byte by byte; unwritten bytes read 0xFF.
        /// </summary>
        readonly Dictionary<uint, byte> imagen = new Dictionary<uint, byte>();

        public SimulatedDispenser(int index)
        {
            archivo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "com.gq.zaldanex.ble", index + ".json");
            if (File.Exists(archivo))
            {
                Estado = JsonSerializer.Deserialize<SimulatedDispenserState>(File.ReadAllText(archivo));
                return;
            }
            uint serial = Ajuste("ZALDANEX_BLE_SERIAL", 100001);
            string nombre = Environment.GetEnvironmentVariable("ZALDANEX_BLE_NAME") ?? "Aromas ZaldaNex";
            Estado = new SimulatedDispenserState
            {
                Serial = serial == 0 ? 0 : serial + (uint)index,
                Name = index == 0 ? nombre : nombre + " " + (index + 1),
                Firmware = Environment.GetEnvironmentVariable("ZALDANEX_BLE_FIRMWARE") ?? "1.0.0",
                Tension = (ushort)Ajuste("ZALDANEX_BLE_TENSION", 2900),
                Alimentacion = (byte)Ajuste("ZALDANEX_BLE_POWER", 0),
                Disparos = (ushort)Ajuste("ZALDANEX_BLE_SHOTS", 0),
                SensorSwitch = (byte)Ajuste("ZALDANEX_BLE_SWITCH", 0)
            };
            Guardar();
        }

        static uint Ajuste(string nombre, uint defecto)
        {
            uint valor;
            return uint.TryParse(Environment.GetEnvironmentVariable(nombre), out valor) ? valor : defecto;
        }

        void Guardar()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(archivo));
            // Written aside and moved in, so that a reader never finds it half written.
            File.WriteAllText(archivo + ".new", JsonSerializer.Serialize(Estado));
            File.Move(archivo + ".new", archivo, true);
        }

        /// <summary>
        /// Advertised manufacturer data: type 0xDA23, then the serial little-endian.
        /// </summary>
        internal byte[] DatosFabricante()
        {
            return new byte[] { 0xDA, 0x23 }.Concat(BitConverter.GetBytes(Estado.Serial)).ToArray();
        }

        internal byte[] Procesar(byte[] trama)
        {
            lock (this)
            {
                byte[] respuesta = Responder(trama);
                Guardar();
                return respuesta;
            }
        }

        byte[] Responder(byte[] t)
        {
            if (t.Length < 2)
            {
                return Trama(0xF001);
            }
            ushort codigo = U16(t, 0);
            if (Estado.Bootloader || codigo == 0x104)
            {
                return Bootloader(codigo, t);
            }
            if (!Longitudes.ContainsKey(codigo))
            {
                return Trama(0xF000);
            }
            byte[] p = t.Skip(2).ToArray();
            if (p.Length != Longitudes[codigo])
            {
                return Trama(0xF001);
            }
            int dia = p.Length > 0 ? p[0] : 1;
            if ((codigo == 0x1109 || codigo == 0x2109 || codigo == 0x2100) && (dia < 1 || dia > 7))
            {
                return Trama(0xF006);
            }
            switch (codigo)
            {
                case 0x3100:
                    return Trama(U32(p, 0) == Estado.Clave ? (ushort)0x200 : (ushort)0x201);
                case 0x3101:
                    if (Estado.Dispenser == 0)
                    {
                        return Trama(0xF003);
                    }
                    Estado.Disparos++;
                    return Trama(codigo);
                case 0x110A:
                    return Trama(codigo, B16((ushort)(Estado.Clave >> 16)).Concat(B16((ushort)Estado.Clave)).ToArray());
                case 0x110F:
                    return Trama(codigo, Encoding.UTF8.GetBytes(Estado.Firmware));
                case 0x1100:
                    int s = Reloj();
                    return Trama(codigo, B16((ushort)(s % 86400 / 2)).Concat(new[] { (byte)(s / 86400 + 1) }).Concat(B16(Estado.Tension))
                        .Concat(new byte[] { Estado.Dispenser, Estado.SensorAire, Estado.SensorSwitch }).Concat(B16(Estado.Disparos)).Concat(B16(Estado.NoDisparos))
                        .Concat(new byte[] { 0, Estado.Alimentacion, 0, 1 }).ToArray());
                case 0x2100:
                    if (U16(p, 1) >= 43200)
                    {
                        return Trama(0xF005);
                    }
                    Estado.RelojOffset = (dia - 1) * 86400 + U16(p, 1) * 2 - Semana();
                    int r = Reloj();
                    return Trama(codigo, new[] { (byte)(r / 86400 + 1) }.Concat(B16((ushort)(r % 86400 / 2))).ToArray());
                case 0x2101:
                    Estado.Dispenser = p[0];
                    return Trama(codigo, Estado.Dispenser);
                case 0x2103:
                    Estado.SensorAire = p[0];
                    return Trama(codigo, Estado.SensorAire);
                case 0x2104:
                    Estado.Disparos = U16(p, 0);
                    return Trama(codigo, B16(Estado.Disparos));
                case 0x2105:
                    Estado.NoDisparos = U16(p, 0);
                    return Trama(codigo, B16(Estado.NoDisparos));
                case 0x2109:
                    Array.Copy(p, 1, Estado.Tablas, (dia - 1) * 15, 15);
                    return Trama(codigo, new[] { (byte)dia }.Concat(Estado.Tablas.Skip((dia - 1) * 15).Take(15)).ToArray());
                case 0x1109:
                    return Trama(codigo, new[] { (byte)dia }.Concat(Estado.Tablas.Skip((dia - 1) * 15).Take(15)).ToArray());
                case 0x210B:
                    Estado.Serial = BitConverter.ToUInt32(p, 0);
                    return Trama(0x200);
                default:
                    // 0x210C EscribirNombreBluetooth: 15 bytes, zero padded.
                    Estado.Name = Encoding.UTF8.GetString(p).Split('\0')[0];
                    return Trama(codigo, Encoding.UTF8.GetBytes(Estado.Name));
            }
        }

        /// <summary>
        /// 0x0104 enters the bootloader, which knows only its own codes (others get 0xF000):
        /// 0x0100 erases, 0x0101 writes {address u32, length u32, data}, 0x0103 checks the CRC16 of
        /// {address u32, count u32} bytes of flash and starts the new image. The new firmware
        /// version is the text of the image's last 16-byte line (the highest 16-byte-aligned
        /// address written), up to its first 0x00 or 0xFF byte.
        /// </summary>
        byte[] Bootloader(ushort codigo, byte[] t)
        {
            if (codigo < 0x100 || codigo > 0x104 || codigo == 0x102)
            {
                return Trama(0xF000);
            }
            if (t.Length < 4 || Crc16(t.Take(t.Length - 2)) != U16(t, t.Length - 2))
            {
                return Trama(0x202);
            }
            if (codigo == 0x100)
            {
                imagen.Clear();
            }
            else if (codigo == 0x101)
            {
                if (t.Length < 12 || U32(t, 6) != t.Length - 12)
                {
                    return Trama(0x201);
                }
                for (int i = 0; i < t.Length - 12; i++)
                {
                    imagen[U32(t, 2) + (uint)i] = t[10 + i];
                }
            }
            else if (codigo == 0x103)
            {
                if (t.Length != 14 || imagen.Count == 0 || Crc16(Flash(U32(t, 2), (int)U32(t, 6))) != U16(t, 10))
                {
                    return Trama(0x201);
                }
                byte[] linea = Flash(imagen.Keys.Max() & ~0xFu, 16);
                Estado.Firmware = Encoding.UTF8.GetString(linea.TakeWhile(b => b != 0 && b != 0xFF).ToArray());
                Estado.Bootloader = false;
            }
            else
            {
                Estado.Bootloader = true;
            }
            return Trama(0x200);
        }

        byte[] Flash(uint direccion, int cantidad)
        {
            byte[] bytes = new byte[cantidad];
            for (int i = 0; i < cantidad; i++)
            {
                byte b;
                bytes[i] = imagen.TryGetValue(direccion + (uint)i, out b) ? b : (byte)0xFF;
            }
            return bytes;
        }

        /// <summary>
        /// Seconds since Monday 00:00, local time of the host.
        /// </summary>
        static int Semana()
        {
            DateTime ahora = DateTime.Now;
            return ((int)ahora.DayOfWeek + 6) % 7 * 86400 + (int)ahora.TimeOfDay.TotalSeconds;
        }

        /// <summary>
        /// Seconds since Monday 00:00 on the dispenser's clock.
        /// </summary>
        int Reloj()
        {
            return ((Semana() + Estado.RelojOffset) % SEMANA + SEMANA) % SEMANA;
        }

        static byte[] Trama(ushort codigo, params byte[] datos)
        {
            return B16(codigo).Concat(datos).ToArray();
        }

        static byte[] B16(ushort valor)
        {
            return new[] { (byte)(valor >> 8), (byte)valor };
        }

        static ushort U16(byte[] b, int i)
        {
            return (ushort)(b[i] << 8 | b[i + 1]);
        }

        static uint U32(byte[] b, int i)
        {
            return (uint)U16(b, i) << 16 | U16(b, i + 2);
        }

        /// <summary>
        /// CRC-16/CCITT-FALSE: polynomial 0x1021, initial 0xFFFF, no reflection.
        /// </summary>
        static ushort Crc16(IEnumerable<byte> datos)
        {
            ushort crc = 0xFFFF;
            foreach (byte d in datos)
            {
                crc ^= (ushort)(d << 8);
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)(crc << 1 ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }
}
