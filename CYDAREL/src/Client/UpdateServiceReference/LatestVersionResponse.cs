#pragma warning disable 1591

namespace CYDAREL.Client.UpdateServiceReference {
    
    
    /// <summary>
    /// Data contract of the update service's answer: Creation is a Windows file time (UTC), Location the download URL.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LatestVersionResponse", Namespace="http://schemas.datacontract.org/2004/07/UpdateService")]
    [System.SerializableAttribute()]
    public partial class LatestVersionResponse : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private long CreationField;
        
        private string LocationField;
        
        private string VersionField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get { return this.extensionDataField; }
            set { this.extensionDataField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Creation {
            get { return this.CreationField; }
            set { this.CreationField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Location {
            get { return this.LocationField; }
            set { this.LocationField = value; }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Version {
            get { return this.VersionField; }
            set { this.VersionField = value; }
        }
    }
}
#pragma warning restore 1591
