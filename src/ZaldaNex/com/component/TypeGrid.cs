/*
 * Two grid modes, with DAY as 0 and WEEK as 1.
 */
namespace ZaldaNex.com.component
{
    public enum TypeGrid
    {
        DAY,WEEK
    }
}
