using System;
using ZaldaNex.gq.localize;

// no olvidar que cuando el server envia una fragancia a la aplicacion le forme una propiedad FraganciaId por un case en vez de tomar el campo directamente de la tabla para que TelviLio pueda manejarlo 
// sin problemas

namespace ZaldaNex.com.dto
{
    public class IOT_FraganciaDto
    {
		public virtual long? Id { get; set; }
		public virtual string Nombre { get; set; }
		public virtual string Codigo { get; set; }
		public virtual string Descripcion { get; set; }
		public virtual string Color { get; set; }
		/// <summary>
		/// Text here, unlike the uint NumeroSerie of devices.
		/// </summary>
		public virtual string NumeroSerie { get; set; }
		public virtual string CodigoBarra { get; set; }
		public virtual string ImagenUrl { get; set; }
		public virtual string Tamano { get; set; }
		public virtual string OpcionDisparo { get; set; }
		public virtual string TipoRefill { get; set; }
		
		/// <summary>
		/// Plain int here; the device data carries ushort? MaximoDisparos defaulting to 2800, so
		/// values above 65535 do not fit there.
		/// </summary>
		public virtual int MaximoDisparos { get; set; }
		public virtual string Estado { get; set; }
		public virtual DateTime? Creado { get; set; }
		public virtual long? CreadoPor { get; set; }
		public virtual DateTime? Modificado { get; set; }
		public virtual long? ModificadoPor { get; set; }
		public virtual string Borrado { get; set; }

		
		public virtual IOT_FraganciaUsuarioDto UsuarioFragancia { get; set; }
    }
}
