using System;
using System.Web;

namespace GarbeRex.NET
{
    /// <summary>
    /// An <c>HttpWorkerRequest</c> that passes every call to the original worker request but serves
    /// the rebuilt entity as the whole, preloaded request body.
    /// </summary>
    internal class GarbeRexWorkerRequest : HttpWorkerRequest
    {
        private readonly HttpWorkerRequest wr;
        private readonly byte[] entity;

        public GarbeRexWorkerRequest(HttpWorkerRequest wr, byte[] entity)
        {
            this.wr = wr;
            this.entity = entity;
        }

        #region ENTITY BODY
        public override byte[] GetPreloadedEntityBody() { return this.entity; }
        public override int GetPreloadedEntityBody(byte[] buffer, int offset) { Buffer.BlockCopy(this.entity, 0, buffer, offset, this.entity.Length); return this.entity.Length; }
        public override int GetPreloadedEntityBodyLength() { return this.entity.Length; }
        public override int GetTotalEntityBodyLength() { return this.entity.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }
        public override int ReadEntityBody(byte[] buffer, int offset, int size) { return 0; }
        #endregion

        #region DELEGATED
        public override void EndOfRequest() { this.wr.EndOfRequest(); }
        public override void FlushResponse(bool finalFlush) { this.wr.FlushResponse(finalFlush); }
        public override string GetHttpVerbName() { return this.wr.GetHttpVerbName(); }
        public override string GetHttpVersion() { return this.wr.GetHttpVersion(); }
        public override string GetLocalAddress() { return this.wr.GetLocalAddress(); }
        public override int GetLocalPort() { return this.wr.GetLocalPort(); }
        public override string GetQueryString() { return this.wr.GetQueryString(); }
        public override byte[] GetQueryStringRawBytes() { return this.wr.GetQueryStringRawBytes(); }
        public override string GetRawUrl() { return this.wr.GetRawUrl(); }
        public override string GetRemoteAddress() { return this.wr.GetRemoteAddress(); }
        public override string GetRemoteName() { return this.wr.GetRemoteName(); }
        public override int GetRemotePort() { return this.wr.GetRemotePort(); }
        public override string GetServerName() { return this.wr.GetServerName(); }
        public override string GetUriPath() { return this.wr.GetUriPath(); }
        public override string GetAppPath() { return this.wr.GetAppPath(); }
        public override string GetAppPathTranslated() { return this.wr.GetAppPathTranslated(); }
        public override string GetFilePath() { return this.wr.GetFilePath(); }
        public override string GetFilePathTranslated() { return this.wr.GetFilePathTranslated(); }
        public override string GetPathInfo() { return this.wr.GetPathInfo(); }
        public override string GetProtocol() { return this.wr.GetProtocol(); }
        public override string GetKnownRequestHeader(int index) { return this.wr.GetKnownRequestHeader(index); }
        public override string GetUnknownRequestHeader(string name) { return this.wr.GetUnknownRequestHeader(name); }
        public override string[][] GetUnknownRequestHeaders() { return this.wr.GetUnknownRequestHeaders(); }
        public override string GetServerVariable(string name) { return this.wr.GetServerVariable(name); }
        public override string MapPath(string virtualPath) { return this.wr.MapPath(virtualPath); }
        public override string MachineConfigPath { get { return this.wr.MachineConfigPath; } }
        public override string MachineInstallDirectory { get { return this.wr.MachineInstallDirectory; } }
        public override bool IsSecure() { return this.wr.IsSecure(); }
        public override bool IsClientConnected() { return this.wr.IsClientConnected(); }
        public override void CloseConnection() { this.wr.CloseConnection(); }
        public override bool HeadersSent() { return this.wr.HeadersSent(); }
        public override IntPtr GetUserToken() { return this.wr.GetUserToken(); }
        public override long GetBytesRead() { return this.wr.GetBytesRead(); }
        public override void SendStatus(int statusCode, string statusDescription) { this.wr.SendStatus(statusCode, statusDescription); }
        public override void SendKnownResponseHeader(int index, string value) { this.wr.SendKnownResponseHeader(index, value); }
        public override void SendUnknownResponseHeader(string name, string value) { this.wr.SendUnknownResponseHeader(name, value); }
        public override void SendCalculatedContentLength(int contentLength) { this.wr.SendCalculatedContentLength(contentLength); }
        public override void SendCalculatedContentLength(long contentLength) { this.wr.SendCalculatedContentLength(contentLength); }
        public override void SendResponseFromMemory(byte[] data, int length) { this.wr.SendResponseFromMemory(data, length); }
        public override void SendResponseFromMemory(IntPtr data, int length) { this.wr.SendResponseFromMemory(data, length); }
        public override void SendResponseFromFile(string filename, long offset, long length) { this.wr.SendResponseFromFile(filename, offset, length); }
        public override void SendResponseFromFile(IntPtr handle, long offset, long length) { this.wr.SendResponseFromFile(handle, offset, length); }
        public override void SetEndOfSendNotification(EndOfSendNotification callback, object extraData) { this.wr.SetEndOfSendNotification(callback, extraData); }
        #endregion
    }
}
