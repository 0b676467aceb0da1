/*
 * Holds the data sent to register a device: the three identifiers the device reports, an optional
 * position, a time zone and a name.
 */
using System;
using ZaldaNex.com.dto;

namespace ZaldaNex.com.httpService
{
    public class RegistrarDevice
    {
		public ushort IdentificacionCliente { get; set; }
		public byte IdentificacionProducto { get; set; }
		public uint NumeroSerie { get; set; }
		public double? Lat { get; set; }
		public double? Lon { get; set; }
		public string TimeZone { get; set; }
		public string Nombre { get; set; }

    }
}
