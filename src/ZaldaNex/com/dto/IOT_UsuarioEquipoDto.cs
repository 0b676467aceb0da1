/*
 * Links a user to a device through the user's id, state and user name.
 */
namespace ZaldaNex.com.dto
{
    public class IOT_UsuarioEquipoDto
    {
		public virtual string UsuarioId { get; set; }
		public virtual string Estado { get; set; }
		public virtual string UserName { get; set; }
    }
}
