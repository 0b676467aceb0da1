/*
 * Carries a user account: identity, company, login credentials, profile ids, state and audit
 * stamps. Besides the empty constructor, a copy constructor builds one user from another field by
 * field.
 */
using System;
using System.Collections.Generic;
using ZaldaNex.gq.localize;
namespace ZaldaNex.com.dto
{
    public class GQ_UsuarioDto
    {
        public GQ_UsuarioDto() { }
		/// <summary>
		/// Starts as an empty list rather than null, so callers can add profile ids right away.
		/// </summary>
		public virtual List<long?> Perfiles { get; set; } = new List<long?>();

		/// <summary>
		/// This is a shallow copy. Both objects share the same Perfiles list, so an id added
		/// through either one shows in both. A null argument throws NullReferenceException.
		/// </summary>
		public GQ_UsuarioDto(GQ_UsuarioDto value)
		{
			Id = value.Id;
			EmpresaId = value.EmpresaId;
			Nombre = value.Nombre;
			Apellido = value.Apellido;
			NombreUsuario = value.NombreUsuario;
			EMail = value.EMail;
			Password = value.Password;
			PasswordChequed = value.PasswordChequed;
			RequiereContraseña = value.RequiereContraseña;
			Perfiles = value.Perfiles;
			Estado = value.Estado;
			Creado = value.Creado;
			CreadoPor = value.CreadoPor;
			Modificado = value.Modificado;
			ModificadoPor = value.ModificadoPor;
			IsAdmin = value.IsAdmin;
		}
		public string Id { get; set; }
		public virtual string EmpresaId { get; set; }
		public virtual string Nombre { get; set; }
		public virtual string Apellido { get; set; }
		public virtual string NombreUsuario { get; set; }
		public virtual string EMail { get; set; }
		public virtual string Password { get; set; }
		public virtual string PasswordChequed { get; set; }
		public virtual bool RequiereContraseña { get; set; }
		/// <summary>
		/// A new user starts with Estado "A" unless it is set.
		/// </summary>
		public virtual string Estado { get; set; } = "A";
		public virtual DateTime? Creado { get; set; }
		public virtual long? CreadoPor { get; set; }
		public virtual DateTime? Modificado { get; set; }
		public virtual long? ModificadoPor { get; set; }
		public virtual bool IsAdmin { get; set; } = false;
    }
}
