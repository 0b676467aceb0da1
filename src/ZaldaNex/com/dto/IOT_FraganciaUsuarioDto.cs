using System;

using ZaldaNex.gq.localize;


namespace ZaldaNex.com.dto
{
    /// <summary>
    /// Per-user totals; IOT_FraganciaEquipoDto keeps the same counters per device.
    /// </summary>
    public class IOT_FraganciaUsuarioDto
    {
		public virtual long? Id { get; set; }
		public virtual long UsuarioId { get; set; }
		/// <summary>
		/// Long here but ushort? in TelviLioPuffData, so ids above 65535 cannot be carried by a
		/// device.
		/// </summary>
		public virtual long FraganciaId { get; set; }

		public virtual DateTime? Fecha { get; set; } // esta fecha es la fecha de compra de la fragancia
		public virtual DateTime? FechaHasta { get; set; } // esta fecha es el ultima vez que se uso, y se recalcula en el server
		public virtual long Disparos { get; set; } // Contador total de disparos de la combinacion
		public virtual long NoDisparos { get; set; } // Contador total de NoDisparos
		/// <summary>
		/// Variable que me indica si el usuario ha posterado el 
		/// 1* recordatoro de la cantidad de refill que le restan.
		/// </summary>
		public virtual bool RemindMeLaterTimeReorder { get; set; }

		public virtual string Estado { get; set; }
    }
}
