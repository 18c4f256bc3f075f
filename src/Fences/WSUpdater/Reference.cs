// The client of the update web service (UpdaterWS.asmx), in the form a web reference gives it:
// one SOAP document/literal method per service call and the data classes they carry.

namespace Fences.WSUpdater {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;


    [WebServiceBinding(Name="UpdaterWSSoap", Namespace="http://tempuri.org/")]
    public partial class UpdaterWS : SoapHttpClientProtocol {

        /// <summary>
        /// Built on the first ErrorLogAsync call and reused after that. InvokeAsync hands it an
        /// InvokeCompletedEventArgs when the request ends, and OnErrorLogOperationCompleted turns
        /// that into ErrorLogCompleted.
        /// </summary>
        private System.Threading.SendOrPostCallback ErrorLogOperationCompleted;

        /// <summary>
        /// Raised once per ErrorLogAsync call. Its arguments carry only the error, the cancel flag
        /// and the user state, not the WSResultOfBoolean the service returned.
        /// </summary>
        public event AsyncCompletedEventHandler ErrorLogCompleted;

        [SoapDocumentMethod("http://tempuri.org/GetVersionInfo", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public WSResultOfVersionInfo GetVersionInfo(EnvironmentInfo info) {
            object[] results = this.Invoke("GetVersionInfo", new object[] {
                        info});
            return ((WSResultOfVersionInfo)(results[0]));
        }

        /// <summary>
        /// Gets the same reply as GetVersionInfo, but the request carries a single string instead
        /// of an EnvironmentInfo.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/GetVersionInfo2", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public WSResultOfVersionInfo GetVersionInfo2(string info) {
            object[] results = this.Invoke("GetVersionInfo2", new object[] {
                        info});
            return ((WSResultOfVersionInfo)(results[0]));
        }

        /// <summary>
        /// The reply's Data is a bool. The feedback itself travels in FeedBackInfo, together with
        /// an EnvironmentInfo.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/SetFeedback", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public WSResultOfBoolean SetFeedback(FeedBackInfo info) {
            object[] results = this.Invoke("SetFeedback", new object[] {
                        info});
            return ((WSResultOfBoolean)(results[0]));
        }

        [SoapDocumentMethod("http://tempuri.org/ErrorLog", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        public WSResultOfBoolean ErrorLog(EnvironmentInfo info, string message) {
            // The array order must match the parameter order, info first and then message, because
            // the request elements are written in that order.
            object[] results = this.Invoke("ErrorLog", new object[] {
                        info,
                        message});
            return ((WSResultOfBoolean)(results[0]));
        }

        /// <summary>
        /// Passes a null user state, so ErrorLogCompleted sees null in UserState.
        /// </summary>
        public void ErrorLogAsync(EnvironmentInfo info, string message) {
            this.ErrorLogAsync(info, message, null);
        }

        public void ErrorLogAsync(EnvironmentInfo info, string message, object userState) {
            if ((this.ErrorLogOperationCompleted == null)) {
                this.ErrorLogOperationCompleted = new System.Threading.SendOrPostCallback(this.OnErrorLogOperationCompleted);
            }
            // Returns without waiting for the service, so the outcome arrives only through
            // ErrorLogCompleted.
            this.InvokeAsync("ErrorLog", new object[] {
                        info,
                        message}, this.ErrorLogOperationCompleted, userState);
        }

        private void OnErrorLogOperationCompleted(object arg) {
            // With no handler attached, the completion is dropped without notice, and so is any
            // error it carries.
            if ((this.ErrorLogCompleted != null)) {
                InvokeCompletedEventArgs invokeArgs = ((InvokeCompletedEventArgs)(arg));
                this.ErrorLogCompleted(this, new AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }

    [XmlType(Namespace="http://tempuri.org/")]
    public partial class EnvironmentInfo {
        /// <summary>
        /// XmlSerializer writes each public property as an element named after the property, in the
        /// type's namespace. Renaming a property here therefore changes the message, and the
        /// service no longer matches it. A property left null is not written into the request.
        /// </summary>
        public string SessionId { get; set; }
        public string ApplicationId { get; set; }
        public string ProductVersion { get; set; }
        public string ProductPath { get; set; }
        public string HostType { get; set; }
        public string HostVersion { get; set; }
        public string HostEdition { get; set; }
        public OSInfo OSInfo { get; set; }
        public NetworkAdpater[] Adapters { get; set; }
        public string[] BoardsSerialNumbers { get; set; }
        public string[] ProcessorsSerialNumbers { get; set; }
        public FencesStats FencesStats { get; set; }
    }

    [XmlType(Namespace="http://tempuri.org/")]
    public partial class OSInfo {
        public string Name { get; set; }
        public string Edition { get; set; }
        public string Version { get; set; }
        public string Platform { get; set; }
        public string MachineName { get; set; }
        public string UserName { get; set; }
        public string ProcessorArchitecture { get; set; }
    }

    [XmlType(Namespace="http://tempuri.org/")]
    public partial class NetworkAdpater {
        public string Mac { get; set; }
        public int Type { get; set; }
    }

    [XmlType(Namespace="http://tempuri.org/")]
    public partial class FencesStats {
        public int NumberOfFences { get; set; }
        public int NumberOfItems { get; set; }
    }

    [XmlType(Namespace="http://tempuri.org/")]
    public partial class FeedBackInfo {
        public float Rank { get; set; }
        public string Comment { get; set; }
        public string EmailAddress { get; set; }
        public EnvironmentInfo EnvironmentInfo { get; set; }
    }

    [XmlType(Namespace="http://tempuri.org/")]
    public partial class VersionInfo {
        public string SessionId { get; set; }
        public string SourceURL { get; set; }
        /// <summary>
        /// An array goes on the wire as a Files element with one child per entry, named after the
        /// item type, VersionFileInfo. Renaming that class therefore changes the reply's element
        /// names too.
        /// </summary>
        public VersionFileInfo[] Files { get; set; }
    }

    [XmlType(Namespace="http://tempuri.org/")]
    public partial class VersionFileInfo {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Hash { get; set; }
    }

    /// <summary>
    /// ErrorCode 0 is success and 5 an ended session; the messages say what went wrong.
    /// </summary>
    [XmlType(Namespace="http://tempuri.org/")]
    public partial class WSResultOfVersionInfo {
        public VersionInfo Data { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string ExceptionMessage { get; set; }
    }

    [XmlType(Namespace="http://tempuri.org/")]
    public partial class WSResultOfBoolean {
        /// <summary>
        /// A reply without a Data element leaves this false, the same as a service answer of false.
        /// </summary>
        public bool Data { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string ExceptionMessage { get; set; }
    }
}
