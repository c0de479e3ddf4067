/*
 * Client proxy for a SOAP web service with one Activate operation, which can be called
 * synchronously or through a Begin/End pair. The endpoint is read from an app setting when one is
 * present, otherwise a fixed default is used. A culture header goes with each Activate call in
 * both directions.
 */
namespace Xheo.Licensing.ExternalActivationServer {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="XHEO|Licensing Activation ServerSoap", Namespace="http://www.xheo.com/licensing/activation")]
    public class XheoLicensingActivationServer : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Sent as a SOAP header with Activate and replaced by the header in the response, because
        /// the direction is InOut.
        /// </summary>
        public LicenseCultureSoapHeader LicenseCultureSoapHeaderValue;
        
        public XheoLicensingActivationServer() {
            string urlSetting = System.Configuration.ConfigurationSettings.AppSettings["Xheo.Licensing.ExternalActivationServer.Xheo.Licensing Activation Server"];
            // When the app setting is absent, the built-in default endpoint is used.
            if ((urlSetting != null)) {
                this.Url = (urlSetting + "");
            }
            else {
                this.Url = "http://www.xheo.local/activationserver.asmx";
            }
        }
        
        [System.Web.Services.Protocols.SoapHeaderAttribute("LicenseCultureSoapHeaderValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.xheo.com/licensing/activation/Activate", RequestNamespace="http://www.xheo.com/licensing/activation", ResponseNamespace="http://www.xheo.com/licensing/activation", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string Activate(string licenseXml, string keys, string profileHash) {
            // The three arguments are sent in this order as the wrapped document-literal request;
            // the single string return value comes back as results[0].
            object[] results = this.Invoke("Activate", new object[] {
                        licenseXml,
                        keys,
                        profileHash});
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// The caller must pass the returned IAsyncResult to EndActivate to get the string result.
        /// </summary>
        public System.IAsyncResult BeginActivate(string licenseXml, string keys, string profileHash, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Activate", new object[] {
                        licenseXml,
                        keys,
                        profileHash}, callback, asyncState);
        }
        
        public string EndActivate(System.IAsyncResult asyncResult) {
            // EndInvoke waits for the call to complete and throws if the call failed.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xheo.com/licensing/activation")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.xheo.com/licensing/activation", IsNullable=false)]
    public class LicenseCultureSoapHeader : System.Web.Services.Protocols.SoapHeader {
        
        public string CultureName;
    }
}
