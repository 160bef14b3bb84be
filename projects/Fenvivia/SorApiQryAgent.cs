using Fenvivia;

namespace SorApi
{
    /// <summary>The framework's query agent of a SOR broker: sends the inventory queries of an account over the SOR client
    /// and parses the task results back into the connection. A broker add-in derives from it; the framework creates it
    /// by type (Fenvivia.BrokerAddIns, create string "QueryAgent, FrmValriviaDigsgn").</summary>
    public abstract class SorApiQryAgent
    {
        /// <summary>Sends the inventory queries of an account; the number of tasks sent, -1 when the account has no inventory.</summary>
        public abstract int QueryInventory(AccRec accRec, SorClient sorcli);

        /// <summary>Parses a task result of this agent into the connection; false when the result is not this agent's.</summary>
        public abstract bool ParseQueryResult(BrokerConnection conn, SorTaskResult taskResult);
    }
}
