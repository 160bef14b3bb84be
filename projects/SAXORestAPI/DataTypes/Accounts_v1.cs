using System;

namespace RestApi20.DataTypes
{
    // root/v1/user
    public class User_v1
    {
        public long ClientId { get; set; }
        public long UserId { get; set; }
        public string UserKey { get; set; }
        public string Name { get; set; }
    }

    // port/v1/clients/me
    public class Client_v1
    {
        public long ClientId { get; set; }
        public string ClientKey { get; set; }
        public string DefaultAccountId { get; set; }
        public string DefaultAccountKey { get; set; }
        public string DefaultCurrency { get; set; }
        public string Name { get; set; }
        public string PositionNettingMode { get; set; }
    }

    // port/v1/accounts?ClientKey=
    public class AccountList_v1
    {
        public AccountListInfo_v1[] Data { get; set; }
    }

    public class AccountListInfo_v1
    {
        public string AccountId { get; set; }
        public string AccountKey { get; set; }
    }

    // port/v1/accounts/{AccountKey}
    public class AccountDetailsInfo_v1
    {
        public string AccountId { get; set; }
        public string AccountKey { get; set; }
        public string AccountType { get; set; }
        public string ClientKey { get; set; }
        public string Currency { get; set; }
        public string DisplayName { get; set; }

        /// <summary>The name the platform shows: the account's display name, else its id.</summary>
        public string GetAccountDisplayName()
        {
            return string.IsNullOrEmpty(DisplayName) ? AccountId : DisplayName;
        }
    }

    // Sub-objects of the balance record.
    public class CollateralCreditValue_v1
    {
        public double Line { get; set; }
        public double UtilzationPct { get; set; }
    }

    public class InitialMargin_v1
    {
        public double MarginAvailable { get; set; }
        public double MarginUsedByCurrentPositions { get; set; }
        public double MarginUtilizationPct { get; set; }
        public double NetEquityForMargin { get; set; }
    }

    /// <summary>What went wrong with a synchronous request (Rest20.MakeRequest sets it from the HTTP status).</summary>
    public class InfoRequestStatus
    {
        public bool unauth;
        public bool tooManyReqs;
        public bool reqTimeouted;
        public bool notFounded;

        public void Reset()
        {
            unauth = false;
            tooManyReqs = false;
            reqTimeouted = false;
            notFounded = false;
        }

        public bool IsOK()
        {
            return !unauth && !tooManyReqs && !reqTimeouted && !notFounded;
        }
    }

    // Paging: the next page's URL.
    public class RequestNextData
    {
        public string __next { get; set; }
    }

    public class OrderErrorInfo_v2
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
