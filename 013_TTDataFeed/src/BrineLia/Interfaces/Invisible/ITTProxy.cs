using System;
using System.Linq;
using System.Runtime.InteropServices;

// COM interface. Used to control TTProxy (TTDataFeedProxy) plugin from TradeStation
[ComImport]
[Guid("9cb9fcea-ff00-4bb1-84aa-0002a6a2a597")]
public interface ITTProxy
{
    [DispId(1)]
    long Advise();
    [DispId(2)]
    long Unadvise();
}
