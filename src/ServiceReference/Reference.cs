/*
 * Declares the WCF service contract that KBiEnDot calls through its channel, with one operation
 * per method, each matched by fixed action and reply-action strings under the contract namespace.
 * Sessions are required, so the configured binding must support them, each channel carries its own
 * session, and KBiEnDot replays the login on every replacement channel. Array-valued parameters
 * are typed object[] here, while the COM-facing interface types them as object, which is why the
 * wrapper casts or wraps its inputs before each call.
 */
namespace KBiEnDotBD.ServiceReference {
    
    
    /// <summary>
    /// ConfigurationName has to match the contract name of the client endpoint in configuration;
    /// SessionMode.Required makes channel creation fail for a binding that cannot carry a session.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKBiEnDotWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKBiEnDotWCF {
        
        /// <summary>
        /// ServiceKnownType lets the serializer accept an object[] wherever the declared type is
        /// object, such as Delta, OwnerData or the returned value; the Action strings must match
        /// the service's, since incoming messages are dispatched by them.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKBiEnDotWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        /// <summary>
        /// Params is object[] here but object in AS_Execute, so the wrapper normalises it only for
        /// this operation.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/AS_GetRecords", ReplyAction="http://kactus/IKBiEnDotWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/AS_DataRequest", ReplyAction="http://kactus/IKBiEnDotWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        /// <summary>
        /// This operation, BuscarFechaServidor and ActualizarSalidas carry no ServiceKnownType
        /// attribute.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKBiEnDotWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/AS_GetParams", ReplyAction="http://kactus/IKBiEnDotWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/AS_RowRequest", ReplyAction="http://kactus/IKBiEnDotWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/AS_Execute", ReplyAction="http://kactus/IKBiEnDotWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        /// <summary>
        /// Error text for a failed login comes back through pStError alongside the integer result,
        /// not as a fault.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/ProgramLogin", ReplyAction="http://kactus/IKBiEnDotWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/Generic", ReplyAction="http://kactus/IKBiEnDotWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        /// <summary>
        /// Returns a DateTime, which needs no known-type declaration.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKBiEnDotWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/ActualizarSalidas", ReplyAction="http://kactus/IKBiEnDotWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKBiEnDotWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/GenerarRMT", ReplyAction="http://kactus/IKBiEnDotWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/AsignaEmpresa", ReplyAction="http://kactus/IKBiEnDotWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        /// <summary>
        /// Like ProgramLogin, this operation and ExecRemoteFunction return error text through
        /// pStError alongside the integer result.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/EjecutarSQL", ReplyAction="http://kactus/IKBiEnDotWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        /// <summary>
        /// FunctionName selects the remote function by name, and its arguments and results travel
        /// as object arrays.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKBiEnDotWCF/ExecRemoteFunction", ReplyAction="http://kactus/IKBiEnDotWCF/ExecRemoteFunctionResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ExecRemoteFunction(string FunctionName, object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
