/*
 * Account collection that can also look up one account's performance by name.
 */
using System.Collections.Generic;
using ATPluginInterfaceInterop;

namespace PaperTrading
{
    public interface IAccounts : ICollection<Account>, IQueryProcessor
    {
		Account AccountPerformance(string acc_name);
		bool Contain(string acc_name);
	}
}
