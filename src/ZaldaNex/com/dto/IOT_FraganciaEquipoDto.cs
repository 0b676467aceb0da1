using System;
using System.ComponentModel.DataAnnotations;

namespace ZaldaNex.com.dto
{
    /// <summary>
    /// Per-device counterpart of IOT_FraganciaUsuarioDto, keyed by an EquipoId string instead of a
    /// long user id.
    /// </summary>
    public class IOT_FraganciaEquipoDto // esta tabla posee la combinacion fragancia_equipo para indica la cantidad de disparos y no disparos por equipo
    {

		public virtual long? Id { get; set; }  
		public virtual string EquipoId { get; set; } // por usuario.
		public virtual long FraganciaId { get; set; } // por equipo
		public virtual DateTime? Fecha { get; set; } // esta fecha es la fecha de compra de la fragancia
		public virtual DateTime? FechaHasta { get; set; } // esta fecha es el ultima vez que se uso, y se recalcula en el server
		/// <summary>
		/// Long totals, wider than the ushort ContadorDisparos a device reports.
		/// </summary>
		public virtual long Disparos { get; set; } // Contador total de disparos de la combinacion
		public virtual long NoDisparos { get; set; } // Contador total de NoDisparos

    }
}
