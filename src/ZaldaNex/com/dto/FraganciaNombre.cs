/*
 * Holds only a fragrance name, as a single virtual string property.
 */
using System.ComponentModel.DataAnnotations;
namespace ZaldaNex.com.dto
{
    public class FraganciaNombre
    {
        public virtual string Nombre { get; set; }

    }
}
