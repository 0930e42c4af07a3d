namespace com_peldelinws {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.1432")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="hearingtestservice.cfcSoapBinding", Namespace="https://ws.health-service.example/service/hearingtestservice.cfc")]
    public class hearingtestservice_wrapService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback saveTestResultOperationCompleted;
        
        private System.Threading.SendOrPostCallback saveProgramResultOperationCompleted;
        
        private System.Threading.SendOrPostCallback getProgramResultOperationCompleted;
        
        private System.Threading.SendOrPostCallback getTestResultOperationCompleted;
        
        private System.Threading.SendOrPostCallback getSessionInfoOperationCompleted;
        
        private System.Threading.SendOrPostCallback associateMemberToSessionOperationCompleted;
        
        private saveTestResultCompletedEventHandler saveTestResultCompletedHandlers;
        
        private saveProgramResultCompletedEventHandler saveProgramResultCompletedHandlers;

        private getProgramResultCompletedEventHandler getProgramResultCompletedHandlers;

        private getTestResultCompletedEventHandler getTestResultCompletedHandlers;

        private getSessionInfoCompletedEventHandler getSessionInfoCompletedHandlers;

        private associateMemberToSessionCompletedEventHandler associateMemberToSessionCompletedHandlers;

        public event saveTestResultCompletedEventHandler saveTestResultCompleted {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.saveTestResultCompletedHandlers = ((saveTestResultCompletedEventHandler)(System.Delegate.Combine(this.saveTestResultCompletedHandlers, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.saveTestResultCompletedHandlers = ((saveTestResultCompletedEventHandler)(System.Delegate.Remove(this.saveTestResultCompletedHandlers, value)));
            }
        }

        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        protected void raise_saveTestResultCompleted(object sender, saveTestResultCompletedEventArgs e) {
            if ((this.saveTestResultCompletedHandlers != null)) {
                this.saveTestResultCompletedHandlers(sender, e);
            }
        }

        public event saveProgramResultCompletedEventHandler saveProgramResultCompleted {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.saveProgramResultCompletedHandlers = ((saveProgramResultCompletedEventHandler)(System.Delegate.Combine(this.saveProgramResultCompletedHandlers, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.saveProgramResultCompletedHandlers = ((saveProgramResultCompletedEventHandler)(System.Delegate.Remove(this.saveProgramResultCompletedHandlers, value)));
            }
        }

        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        protected void raise_saveProgramResultCompleted(object sender, saveProgramResultCompletedEventArgs e) {
            if ((this.saveProgramResultCompletedHandlers != null)) {
                this.saveProgramResultCompletedHandlers(sender, e);
            }
        }

        public event getProgramResultCompletedEventHandler getProgramResultCompleted {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.getProgramResultCompletedHandlers = ((getProgramResultCompletedEventHandler)(System.Delegate.Combine(this.getProgramResultCompletedHandlers, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.getProgramResultCompletedHandlers = ((getProgramResultCompletedEventHandler)(System.Delegate.Remove(this.getProgramResultCompletedHandlers, value)));
            }
        }

        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        protected void raise_getProgramResultCompleted(object sender, getProgramResultCompletedEventArgs e) {
            if ((this.getProgramResultCompletedHandlers != null)) {
                this.getProgramResultCompletedHandlers(sender, e);
            }
        }

        public event getTestResultCompletedEventHandler getTestResultCompleted {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.getTestResultCompletedHandlers = ((getTestResultCompletedEventHandler)(System.Delegate.Combine(this.getTestResultCompletedHandlers, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.getTestResultCompletedHandlers = ((getTestResultCompletedEventHandler)(System.Delegate.Remove(this.getTestResultCompletedHandlers, value)));
            }
        }

        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        protected void raise_getTestResultCompleted(object sender, getTestResultCompletedEventArgs e) {
            if ((this.getTestResultCompletedHandlers != null)) {
                this.getTestResultCompletedHandlers(sender, e);
            }
        }

        public event getSessionInfoCompletedEventHandler getSessionInfoCompleted {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.getSessionInfoCompletedHandlers = ((getSessionInfoCompletedEventHandler)(System.Delegate.Combine(this.getSessionInfoCompletedHandlers, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.getSessionInfoCompletedHandlers = ((getSessionInfoCompletedEventHandler)(System.Delegate.Remove(this.getSessionInfoCompletedHandlers, value)));
            }
        }

        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        protected void raise_getSessionInfoCompleted(object sender, getSessionInfoCompletedEventArgs e) {
            if ((this.getSessionInfoCompletedHandlers != null)) {
                this.getSessionInfoCompletedHandlers(sender, e);
            }
        }

        public event associateMemberToSessionCompletedEventHandler associateMemberToSessionCompleted {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.associateMemberToSessionCompletedHandlers = ((associateMemberToSessionCompletedEventHandler)(System.Delegate.Combine(this.associateMemberToSessionCompletedHandlers, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.associateMemberToSessionCompletedHandlers = ((associateMemberToSessionCompletedEventHandler)(System.Delegate.Remove(this.associateMemberToSessionCompletedHandlers, value)));
            }
        }

        [System.Runtime.CompilerServices.SpecialNameAttribute()]
        protected void raise_associateMemberToSessionCompleted(object sender, associateMemberToSessionCompletedEventArgs e) {
            if ((this.associateMemberToSessionCompletedHandlers != null)) {
                this.associateMemberToSessionCompletedHandlers(sender, e);
            }
        }
        
        public hearingtestservice_wrapService() {
            this.Url = "https://ws.health-service.example/service/hearingtestservice.cfc";
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service", ResponseNamespace="https://ws.health-service.example/service/hearingtestservice.cfc")]
        [return: System.Xml.Serialization.SoapElementAttribute("saveTestResultReturn")]
        public string saveTestResult(string username, string password, string testResultXML) {
            object[] results = this.Invoke("saveTestResult", new object[] {
                        username,
                        password,
                        testResultXML});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginsaveTestResult(string username, string password, string testResultXML, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("saveTestResult", new object[] {
                        username,
                        password,
                        testResultXML}, callback, asyncState);
        }
        
        public string EndsaveTestResult(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void saveTestResultAsync(string username, string password, string testResultXML, object userState) {
            if ((this.saveTestResultOperationCompleted == null)) {
                this.saveTestResultOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveTestResultOperationCompleted);
            }
            this.InvokeAsync("saveTestResult", new object[] {
                        username,
                        password,
                        testResultXML}, this.saveTestResultOperationCompleted, userState);
        }
        
        public void saveTestResultAsync(string username, string password, string testResultXML) {
            this.saveTestResultAsync(username, password, testResultXML, null);
        }
        
        private void OnsaveTestResultOperationCompleted(object arg) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.raise_saveTestResultCompleted(this, new saveTestResultCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service", ResponseNamespace="https://ws.health-service.example/service/hearingtestservice.cfc")]
        [return: System.Xml.Serialization.SoapElementAttribute("saveProgramResultReturn")]
        public string saveProgramResult(string username, string password, string pgmResultXML) {
            object[] results = this.Invoke("saveProgramResult", new object[] {
                        username,
                        password,
                        pgmResultXML});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginsaveProgramResult(string username, string password, string pgmResultXML, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("saveProgramResult", new object[] {
                        username,
                        password,
                        pgmResultXML}, callback, asyncState);
        }
        
        public string EndsaveProgramResult(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void saveProgramResultAsync(string username, string password, string pgmResultXML, object userState) {
            if ((this.saveProgramResultOperationCompleted == null)) {
                this.saveProgramResultOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsaveProgramResultOperationCompleted);
            }
            this.InvokeAsync("saveProgramResult", new object[] {
                        username,
                        password,
                        pgmResultXML}, this.saveProgramResultOperationCompleted, userState);
        }
        
        public void saveProgramResultAsync(string username, string password, string pgmResultXML) {
            this.saveProgramResultAsync(username, password, pgmResultXML, null);
        }
        
        private void OnsaveProgramResultOperationCompleted(object arg) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.raise_saveProgramResultCompleted(this, new saveProgramResultCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service", ResponseNamespace="https://ws.health-service.example/service/hearingtestservice.cfc")]
        [return: System.Xml.Serialization.SoapElementAttribute("getProgramResultReturn")]
        public string getProgramResult(string username, string password, string serialNumber) {
            object[] results = this.Invoke("getProgramResult", new object[] {
                        username,
                        password,
                        serialNumber});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetProgramResult(string username, string password, string serialNumber, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getProgramResult", new object[] {
                        username,
                        password,
                        serialNumber}, callback, asyncState);
        }
        
        public string EndgetProgramResult(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void getProgramResultAsync(string username, string password, string serialNumber, object userState) {
            if ((this.getProgramResultOperationCompleted == null)) {
                this.getProgramResultOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetProgramResultOperationCompleted);
            }
            this.InvokeAsync("getProgramResult", new object[] {
                        username,
                        password,
                        serialNumber}, this.getProgramResultOperationCompleted, userState);
        }
        
        public void getProgramResultAsync(string username, string password, string serialNumber) {
            this.getProgramResultAsync(username, password, serialNumber, null);
        }
        
        private void OngetProgramResultOperationCompleted(object arg) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.raise_getProgramResultCompleted(this, new getProgramResultCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service", ResponseNamespace="https://ws.health-service.example/service/hearingtestservice.cfc")]
        [return: System.Xml.Serialization.SoapElementAttribute("getTestResultReturn")]
        public string getTestResult(string username, string password, string sessionID, string serialNumber) {
            object[] results = this.Invoke("getTestResult", new object[] {
                        username,
                        password,
                        sessionID,
                        serialNumber});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetTestResult(string username, string password, string sessionID, string serialNumber, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getTestResult", new object[] {
                        username,
                        password,
                        sessionID,
                        serialNumber}, callback, asyncState);
        }
        
        public string EndgetTestResult(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void getTestResultAsync(string username, string password, string sessionID, string serialNumber, object userState) {
            if ((this.getTestResultOperationCompleted == null)) {
                this.getTestResultOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetTestResultOperationCompleted);
            }
            this.InvokeAsync("getTestResult", new object[] {
                        username,
                        password,
                        sessionID,
                        serialNumber}, this.getTestResultOperationCompleted, userState);
        }
        
        public void getTestResultAsync(string username, string password, string sessionID, string serialNumber) {
            this.getTestResultAsync(username, password, sessionID, serialNumber, null);
        }
        
        private void OngetTestResultOperationCompleted(object arg) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.raise_getTestResultCompleted(this, new getTestResultCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service", ResponseNamespace="https://ws.health-service.example/service/hearingtestservice.cfc")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSessionInfoReturn")]
        public string getSessionInfo(string username, string password) {
            object[] results = this.Invoke("getSessionInfo", new object[] {
                        username,
                        password});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetSessionInfo(string username, string password, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getSessionInfo", new object[] {
                        username,
                        password}, callback, asyncState);
        }
        
        public string EndgetSessionInfo(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void getSessionInfoAsync(string username, string password, object userState) {
            if ((this.getSessionInfoOperationCompleted == null)) {
                this.getSessionInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSessionInfoOperationCompleted);
            }
            this.InvokeAsync("getSessionInfo", new object[] {
                        username,
                        password}, this.getSessionInfoOperationCompleted, userState);
        }
        
        public void getSessionInfoAsync(string username, string password) {
            this.getSessionInfoAsync(username, password, null);
        }
        
        private void OngetSessionInfoOperationCompleted(object arg) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.raise_getSessionInfoCompleted(this, new getSessionInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://service", ResponseNamespace="https://ws.health-service.example/service/hearingtestservice.cfc")]
        [return: System.Xml.Serialization.SoapElementAttribute("associateMemberToSessionReturn")]
        public string associateMemberToSession(string username, string password, string sessionID, double memberID, string medProUsername) {
            object[] results = this.Invoke("associateMemberToSession", new object[] {
                        username,
                        password,
                        sessionID,
                        memberID,
                        medProUsername});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginassociateMemberToSession(string username, string password, string sessionID, double memberID, string medProUsername, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("associateMemberToSession", new object[] {
                        username,
                        password,
                        sessionID,
                        memberID,
                        medProUsername}, callback, asyncState);
        }
        
        public string EndassociateMemberToSession(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void associateMemberToSessionAsync(string username, string password, string sessionID, double memberID, string medProUsername, object userState) {
            if ((this.associateMemberToSessionOperationCompleted == null)) {
                this.associateMemberToSessionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnassociateMemberToSessionOperationCompleted);
            }
            this.InvokeAsync("associateMemberToSession", new object[] {
                        username,
                        password,
                        sessionID,
                        memberID,
                        medProUsername}, this.associateMemberToSessionOperationCompleted, userState);
        }
        
        public void associateMemberToSessionAsync(string username, string password, string sessionID, double memberID, string medProUsername) {
            this.associateMemberToSessionAsync(username, password, sessionID, memberID, medProUsername, null);
        }
        
        private void OnassociateMemberToSessionOperationCompleted(object arg) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.raise_associateMemberToSessionCompleted(this, new associateMemberToSessionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
}
