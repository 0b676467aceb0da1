namespace ZaldaNex.com.dto
{
	// Esta clase puede no usarse xq acomoda informacion de listados o filtradas para otros fines
    public class GQ_PerfilesDto
    {
		/// <summary>
		/// Nullable long, unlike the string Id used by users and companies.
		/// </summary>
		public virtual long? Id { get; set; }  // soy yo gracias a la tabla de transformacion
		public virtual string Nombre { get; set; }
		public virtual string KeyName { get; set; }
		public virtual string Estado { get; set; }

    }
}
