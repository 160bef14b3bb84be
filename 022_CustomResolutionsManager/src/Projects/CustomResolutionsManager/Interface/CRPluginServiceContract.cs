/*
 * Defines a duplex WCF pair. The service side takes requests to open, create, verify, flash and
 * close a project. The client supplies the callback side, which the service calls to check names,
 * register, replace, save and describe projects.
 */
using System;
using System.ServiceModel;

namespace CustomResolutionsManager.Interface
{
    /// <summary>
    /// Callbacks to a client need a session-capable binding, so SessionMode.Required rejects
    /// bindings without sessions.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ICRPluginCallBack))]
    public interface ICRPluginService
    {
        [OperationContract]
        void InitCallBackService();
        [OperationContract]
        Boolean Ping();

        [OperationContract]
        void OpenProject(String projectPath, String filePath, String name, String vendor, String description);

        [OperationContract]
        void NewProject();

        [OperationContract]
        Boolean VerifierByDocument(String projectPath);

        [OperationContract]
        void Flash();

        [OperationContract]
        void Close(Boolean isSave);
    }

    public interface ICRPluginCallBack
    {
        /// <summary>
        /// IsOneWay false makes the service wait for the client's reply. Operations with ref or out
        /// parameters can't be one-way anyway.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Boolean CheckValid(String name);

        [OperationContract(IsOneWay = false)]
        Boolean RegisterProject(ref String filePath, String name, String vendor, String description, String guid, out String projectPath);

        [OperationContract(IsOneWay = false)]
        Boolean ReplaceProject(String projectPath, String filePath, out String error);
        
        [OperationContract(IsOneWay = false)]
        void SaveProject(String projectPath);

        [OperationContract(IsOneWay = false)]
        void GetInfoProject(String projectPath, out String name, out String vendor, out String description);

        [OperationContract(IsOneWay = false)]
        Boolean Ping();
    }
}
