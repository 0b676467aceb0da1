/*
 * Four footer button kinds, numbered 0 to 3 in declared order.
 */
namespace ZaldaNex.com.component
{
    public enum TipoBotonFooter
    {
        ADVANCE_SETUP,SHOP_NOW,CHANGE_REFILL,CONTROL_PANEL
    }
}
