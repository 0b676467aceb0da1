using ZaldaNex.gq.localize;


namespace ZaldaNex.com.dto
{
	public class IOT_EmpresaDto
    {
		public string Id { get; set; }
		public virtual string Nombre { get; set; }
		public virtual string SkinName { get; set; }
		public virtual string Identificador { get; set; }	// Identificacion de la empresa, generalista.
		public virtual string Estado { get; set; } = "A";

		/// <summary>
		/// A change record with user and date, not the DateTime used by GQ_UsuarioDto.
		/// </summary>
		public virtual GQ_HistorialCambiosDto Creado { get; set; } // rellenado por el sistema
		public virtual GQ_HistorialCambiosDto Modificado { get; set; } // rellenado por el sistema

    }
}
