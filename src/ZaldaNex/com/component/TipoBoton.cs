/*
 * Button kinds with explicit values: NONE 0, ADD 1 and CLOSE 2.
 */
namespace ZaldaNex.com.component
{
    public enum TipoBoton
    {
        NONE=0,ADD =1,CLOSE=2
    }
}
