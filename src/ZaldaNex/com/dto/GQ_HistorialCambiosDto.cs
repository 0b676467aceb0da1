/*
 * Records a change as the id of the user who made it and the time it happened.
 */
using System;
namespace ZaldaNex.com.dto
{
    public class GQ_HistorialCambiosDto 
    {
        public virtual string UsuarioId { get; set; } // id = idUsuario$Sequencia
        public virtual DateTime Fecha { get; set; }
    }
}
