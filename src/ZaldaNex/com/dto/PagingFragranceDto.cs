using ZaldaNex.gq.localize;
using System.Collections.Generic;

// no olvidar que cuando el server envia una fragancia a la aplicacion le forme una propiedad FraganciaId por un case en vez de tomar el campo directamente de la tabla para que TelviLio pueda manejarlo 
// sin problemas

namespace ZaldaNex.com.dto
{
	/// <summary>
	/// One page of fragrances; counts are long while index and size are int, and all may be null.
	/// </summary>
	public class PagingFragranceDto
	{
		public int? PageIndex { get; set; }
		public int? PageSize { get; set; }
		public long? PageCount { get; set; }
		public long? RecordCount { get; set; }
		public List<IOT_FraganciaDto> Data { get; set; }

	}

}
