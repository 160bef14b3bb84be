using GF.Api.Accounts;

namespace PRILEDEX
{
    public sealed partial class PRILEDEXClass
    {
        /// <summary>The GF account whose name (GetAccountName) is name.</summary>
        int GetAccountByName(string name, ref AccountID id)
        {
            id = null;
            if (null != torlafenClient1)
            {
                foreach (IAccount Account in torlafenClient1.Accounts.Get())
                {
                    if (GetAccountName(Account) == name)
                    {
                        id = Account.ID;
                        break;
                    }
                }
            }
            return null != id ? RES_OK : RES_FAIL;
        }
    }
}
