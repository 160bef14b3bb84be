/*
 * Accounts, positions, orders, execution settings and margin settings held as one gettable,
 * settable set of data.
 */
namespace PaperTrading
{
    public interface IPersistentData
    {
        Account[] Accounts { get; set; }
        Position[] Positions { get; set; }
        Order[] Orders { get; set; }
        ExecutionSettings Settings { get; set; }
        MarginSettings Margin { get; set; }
    }
}
