/*
 * Describes one device as the app shows it: the identifiers the device reports, its name,
 * location, users, latest state snapshot and audit data. Computed read-only properties turn that
 * snapshot into display values: a connection icon, a battery text and icon, and a percentage read
 * from a voltage table. They read EstadoActual and its Datos through null checks. A device with no
 * state yet therefore gets the disconnected text, a 0 percentage and the battery icon.
 */
using System;
using System.Collections.Generic;
using ZaldaNex.com.constantes;
using ZaldaNex.gq.localize;
using static ZaldaNex.com.style.MediaApp;

namespace ZaldaNex.com.dto
{
    public class IOT_EquipoDto
    {
		// Estos 4 campos es lo que me da cada equipo, no los cambie
		public string Id { get; set; }
		public virtual ushort IdentificacionCliente { get; set; } // para nostros tiene que ser 1 siempre. Debo ponerle un rango de comparacion de 1 a 10.
		public virtual byte IdentificacionProducto { get; set; } // 1: TelviLio Classic OLD, 2: TelviLio Wifi, 3: TelviLio Bluetooth
		public virtual uint NumeroSerie { get; set; }
		public virtual string EmpresaId { get; set; }

		public virtual string Nombre { get; set; }
		public virtual IOT_GeoPositionDto GeoPosition { get; set; }

		public virtual string LocacionId { get; set; }
		public virtual string Locacion { get; set; }
		public virtual List<IOT_UsuarioEquipoDto> Usuarios { get; set; }
		public virtual IOT_Equipo_EstadoDto EstadoActual { get; set; }

		public virtual string UbicacionId { get; set; }
		public virtual GQ_HistorialCambiosDto Creado { get; set; }
		public virtual GQ_HistorialCambiosDto Modificado { get; set; }
		public virtual string Estado { get; set; } = "A";  // Activa inativa etc
		public virtual byte Frecuency { get; set; } = 5; // frequencia con que se comunica con el servidor. Tiene un campo en la tabla por Equipo. Depediendo los valores de este campo es el conjunto  
							     // de accines de solicitud
		public byte FrecuencyTime()
		{
			// Maps the stored level to another value: 1→60, 2→30, 3→15, 4→10, 5 (the default)→6. A
			// value of 0 or anything above 5 gives 1.
			switch (Frecuency)
			{
				case 1: return 60;
				case 2: return 30;
				case 3: return 15;
				case 4: return 10;
				case 5: return 6;
				default: return 1;
			}
		}
		// caracterisitcas de importancias para el servidor y las comunicaciones
		public virtual Xamarin.Forms.ImageSource ConeccionEstadoImagen
		{
			get
			{
				Xamarin.Forms.ImageSource result = null;
				// Returns no icon for an entry without an Id. It also returns none for a product
				// that matches neither the Wifi nor the Bluetooth constant.
				if (!String.IsNullOrWhiteSpace(this.Id))
				{
					if (IdentificacionProducto == Constantes.PRODUCTO_WIFI) /*Wifi <=> classicV2 */
					{
						// When EstadoActual is null, the comparison is false, so a Wifi device
						// with no state shows the disconnected icon.
						result = EstadoActual?.ConeccionEstado == Constantes.CONEXION_ESTADO_CONECTADO ? Images.Icon_Puff_Connected.Get() : Images.Icon_Puff_Disconnected.Get();
					}
					else if (IdentificacionProducto == Constantes.PRODUCTO_BLUETOOTH) /* Bluetooth es ClassicV3 */
					{
						result = Images.Icon_Puff_Bluetooth.Get();
					}
				}
				return result;
			}
		}
		public virtual string BatteryStatus
		{
			get
			{
				// Only an Alimentacion of exactly 1 gives the connected text. Null, 0 or any other
				// value gives the disconnected text with BatteryPercent filled in.
				if ((EstadoActual?.Datos?.Alimentacion ?? 0) != 1)
					return string.Format(ZaldaNex.gq.localize.L10n.Traslate("iot_equipodto_Battery_disconected"), this.BatteryPercent);
				else
				{
					return ZaldaNex.gq.localize.L10n.Traslate("iot_equipodto_Battery_connected");
				}
			}
		}
		// Bateria
		public virtual int BatteryPercent
		{
			get
			{
				int result = 0;
				// With no state or no Datos, the percentage stays 0.
				if (EstadoActual != null && EstadoActual.Datos != null)
				{
					// Walks down the table with strict greater-than tests, and the first match
					// wins. For example, 2600 passes the 2580 test and gives 75. Exactly 2960
					// fails the first test and gives 95. A null Tension counts as 0 and ends at 0.
					if ((EstadoActual?.Datos?.Tension ?? 0) > 2960)
					{
						result = 100;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2840)
					{
						result = 95;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2760)
					{
						result = 90;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2700)
					{
						result = 85;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2640)
					{
						result = 80;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2580)
					{
						result = 75;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2550)
					{
						result = 70;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2520)
					{
						result = 65;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2500)
					{
						result = 60;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2480)
					{
						result = 55;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2440)
					{
						result = 50;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2420)
					{
						result = 45;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2400)
					{
						result = 40;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2380)
					{
						result = 35;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2350)
					{
						result = 30;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2320)
					{
						result = 25;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2300)
					{
						result = 20;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2220)
					{
						result = 15;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2160)
					{
						result = 10;
					}
					else if ((EstadoActual?.Datos?.Tension ?? 0) > 2040)
					{
						result = 5;
					}
					else
					{
						result = 0;
					}
				}
				return result;


			}
		}
		public Xamarin.Forms.ImageSource BatteryStatusIcon
		{
			get
			{
				// Returns null for an entry with no Id. Otherwise it shows the connected icon only
				// when Alimentacion is 1.
				if (!String.IsNullOrWhiteSpace(this.Id))
				{
					if ((EstadoActual?.Datos?.Alimentacion ?? 0) != 1)
						return Images.Icon_Battery.Get();
					else
						return Images.Icon_Battery_Connected.Get();
				}
				return null;
			}
		}

		/// <summary>
		/// IsEquipo and IsNotEquipo are exact opposites, and both depend only on whether Id is
		/// blank.
		/// </summary>
		public bool IsEquipo { get { return (!String.IsNullOrWhiteSpace(this.Id)); } }

		public bool IsNotEquipo { get { return (String.IsNullOrWhiteSpace(this.Id)); } }

    }
}
