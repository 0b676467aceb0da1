using System;

namespace ZaldaNex.com.dto
{
	// Esta clase contiene los firmware a ejecutar en las placas del dispositivo. Esta es una lista de archivos codificados para el dispositivo. que nivel de codificacion tiene el dispositivo
	public class IOT_FirmwareDto 
	{		

		public virtual long? Id { get; set; }
		public virtual string Version { get; set; }
		public virtual string Codigo { get; set; }
		public virtual string Descripcion { get; set; }
		/// <summary>
		/// Stored as int here, while device DTOs use byte, so matching a device needs values from 0
		/// to 255.
		/// </summary>
		public virtual int IdentificacionProducto { get; set; }
		public virtual string Compilacion { get; set; }
		public virtual string Estado { get; set; }
		public virtual DateTime? Creado { get; set; }
		public virtual long? CreadoPor { get; set; }
		public virtual DateTime? Modificado { get; set; }
		public virtual long? ModificadoPor { get; set; }
		public virtual string Borrado { get; set; }

	}
}
