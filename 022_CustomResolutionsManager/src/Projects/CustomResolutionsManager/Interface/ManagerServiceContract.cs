/*
 * Defines a session-bound WCF contract through which a client pings the manager, updates or checks
 * a plugin by project path, and saves everything.
 */
using System;
using System.ServiceModel;


namespace CustomResolutionsManager.Interface
{
    [ServiceContract(SessionMode=SessionMode.Required)]
    public interface IManagerService
    {
        [OperationContract]
        Boolean Ping();
        
        [OperationContract]
        Boolean RegUpdatePlugin(String projectPath, String filePath, out String error);

        [OperationContract]
        Boolean IsPluginContains(String projectPath);
        
        [OperationContract]
        void SaveAll();

    }
}
