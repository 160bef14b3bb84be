// Stand-in for the sample client's algorithmic-order parameters. The plug-in builds them from its order add-params
// (account, time in force, expiry), which carry no algo settings: the orders go out as plain orders.
namespace WebAppClient
{
    public class OrderAlgoParams
    {
        private readonly string m_Source;

        public OrderAlgoParams(object addParams)
        {
            m_Source = addParams == null ? "" : addParams.GetType().Name;
        }

        public override string ToString()
        {
            return "no algo (" + m_Source + ")";
        }
    }
}
