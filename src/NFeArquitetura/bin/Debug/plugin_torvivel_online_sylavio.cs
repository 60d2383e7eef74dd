namespace proxy_torvivel_online_sylavio {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("SharpDevelop", "5.1.0.5216-0e58df71")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="NFSe - Torvivel TecnologiaBinding", Namespace="http://www.nfevinhedo.com.br/ws.vinhedo/")]
    public class NFSeTorvivelInformatica : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public NFSeTorvivelInformatica() {
            this.Url = "https://www.nfevinhedo.com.br/ws.vinhedo/Servidor.php";
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://www.nfevinhedo.com.br/ws.vinhedo/Servidor.php#getToken", RequestNamespace="http://www.nfevinhedo.com.br/ws.vinhedo/", ResponseNamespace="http://www.nfevinhedo.com.br/ws.vinhedo/")]
        [return: System.Xml.Serialization.SoapElementAttribute("retorno")]
        public string getToken(string strInscricaoMunicipal, string strSenha) {
            return ((string)(this.Invoke("getToken", new object[] {
                        strInscricaoMunicipal,
                        strSenha})[0]));
        }
        
        public System.IAsyncResult BegingetToken(string strInscricaoMunicipal, string strSenha, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getToken", new object[] {
                        strInscricaoMunicipal,
                        strSenha}, callback, asyncState);
        }

        public string EndgetToken(System.IAsyncResult asyncResult) {
            return ((string)(this.EndInvoke(asyncResult)[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://www.nfevinhedo.com.br/ws.vinhedo/Servidor.php#getNextInvoice", RequestNamespace="http://www.nfevinhedo.com.br/ws.vinhedo/", ResponseNamespace="http://www.nfevinhedo.com.br/ws.vinhedo/")]
        [return: System.Xml.Serialization.SoapElementAttribute("retorno")]
        public string getNextInvoice(string strToken) {
            return ((string)(this.Invoke("getNextInvoice", new object[] {
                        strToken})[0]));
        }
        
        public System.IAsyncResult BegingetNextInvoice(string strToken, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getNextInvoice", new object[] {
                        strToken}, callback, asyncState);
        }

        public string EndgetNextInvoice(System.IAsyncResult asyncResult) {
            return ((string)(this.EndInvoke(asyncResult)[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://www.nfevinhedo.com.br/ws.vinhedo/Servidor.php#getActivity", RequestNamespace="http://www.nfevinhedo.com.br/ws.vinhedo/", ResponseNamespace="http://www.nfevinhedo.com.br/ws.vinhedo/")]
        [return: System.Xml.Serialization.SoapElementAttribute("retorno")]
        public string getActivity(string strToken) {
            return ((string)(this.Invoke("getActivity", new object[] {
                        strToken})[0]));
        }
        
        public System.IAsyncResult BegingetActivity(string strToken, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getActivity", new object[] {
                        strToken}, callback, asyncState);
        }

        public string EndgetActivity(System.IAsyncResult asyncResult) {
            return ((string)(this.EndInvoke(asyncResult)[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://www.nfevinhedo.com.br/ws.vinhedo/Servidor.php#strJsonInvoice", RequestNamespace="http://www.nfevinhedo.com.br/ws.vinhedo/", ResponseNamespace="http://www.nfevinhedo.com.br/ws.vinhedo/")]
        [return: System.Xml.Serialization.SoapElementAttribute("retorno")]
        public string setInvoice(string strJsonInvoice, string strToken) {
            return ((string)(this.Invoke("setInvoice", new object[] {
                        strJsonInvoice,
                        strToken})[0]));
        }
        
        public System.IAsyncResult BeginsetInvoice(string strJsonInvoice, string strToken, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setInvoice", new object[] {
                        strJsonInvoice,
                        strToken}, callback, asyncState);
        }

        public string EndsetInvoice(System.IAsyncResult asyncResult) {
            return ((string)(this.EndInvoke(asyncResult)[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("http://www.nfevinhedo.com.br/ws.vinhedo/Servidor.php#strJsonCancelInvoice", RequestNamespace="http://www.nfevinhedo.com.br/ws.vinhedo/", ResponseNamespace="http://www.nfevinhedo.com.br/ws.vinhedo/")]
        [return: System.Xml.Serialization.SoapElementAttribute("retorno")]
        public string setCancelNfeOnly(string strJsonCancelInvoice, string strToken) {
            return ((string)(this.Invoke("setCancelNfeOnly", new object[] {
                        strJsonCancelInvoice,
                        strToken})[0]));
        }
        
        public System.IAsyncResult BeginsetCancelNfeOnly(string strJsonCancelInvoice, string strToken, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setCancelNfeOnly", new object[] {
                        strJsonCancelInvoice,
                        strToken}, callback, asyncState);
        }

        public string EndsetCancelNfeOnly(System.IAsyncResult asyncResult) {
            return ((string)(this.EndInvoke(asyncResult)[0]));
        }
    }
}
