using System;
using System.ComponentModel.DataAnnotations;

namespace ZaldaNex.com.dto
{
    public class IOT_LocacionDto
    {	//Locacion es una clase publica donde se almacena la informacion que 
		//identifica la locacion de la gema
		public virtual string Id { get; set; }
		public virtual string Nombre { get; set; }
		public virtual string Descripcion { get; set; }
		public virtual string CodigoPostal { get; set; }
		public virtual string Ubicacion { get; set; }
		/// <summary>
		/// String, like the TimeZone sent in RegistrarDevice.
		/// </summary>
		public virtual string TimeZone { get; set; }
		/// <summary>
		/// Nullable, so a location without coordinates keeps null rather than 0, unlike
		/// IOT_GeoPositionDto.
		/// </summary>
		public virtual Double? Latitud { get; set; }  // esta pertinente a la informacion de geolocalizacion que me provee el GoogleApi
		public virtual Double? Longitud { get; set; }  // esta pertinente a la informacion de geolocalizacion que me provee el GoogleApi
		/// <summary>
		/// Same "A" default as company, device and user.
		/// </summary>
		public virtual string Estado { get; set; } = "A";

		public virtual DateTime? Creado { get; set; }
		public virtual long? CreadoPor { get; set; }
		public virtual DateTime? Modificado { get; set; }
		public virtual long? ModificadoPor { get; set; }

    }
}
