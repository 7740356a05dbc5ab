#pragma warning disable 1591

namespace CYDAREL.Client.UpdateServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="UpdateServiceReference.IUpdateService")]
    public interface IUpdateService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUpdateService/GetLatestVersion", ReplyAction="http://tempuri.org/IUpdateService/GetLatestVersionResponse")]
        LatestVersionResponse GetLatestVersion(string request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUpdateService/GetLatestVersion", ReplyAction="http://tempuri.org/IUpdateService/GetLatestVersionResponse")]
        System.Threading.Tasks.Task<LatestVersionResponse> GetLatestVersionAsync(string request);
    }
}
#pragma warning restore 1591
