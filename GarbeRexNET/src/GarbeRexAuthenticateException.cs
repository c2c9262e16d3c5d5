/*
 * Defines an exception that carries a license result as State. Reading Message builds a report of
 * product name, assembly version, host name, first IPv4 address, license kind and State, each on
 * its own line, followed by the base body message. State is written under the key "State" by
 * GetObjectData and read back by the serialization constructor.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace GarbeRex.NET
{
    [Serializable]
    public class GarbeRexAuthenticateException : GarbeRexException
    {
        public GarbeRexAuthenticateException(LicenseResultType state)
        {
            this.State = state;
        }

        public GarbeRexAuthenticateException(LicenseResultType state, string msg)
            : base(msg)
        {
            this.State = state;
        }

        public GarbeRexAuthenticateException(LicenseResultType state, string msg, Exception innerException)
            : base(msg, innerException)
        {
            this.State = state;
        }


        public GarbeRexAuthenticateException(SerializationInfo info, StreamingContext context)
            :base(info, context)
        {
            // A null info sets State to NotYet instead of reading a stored value.
            if(info == null)
                this.State = LicenseResultType.NotYet;
            else
                this.State = (LicenseResultType)info.GetValue("State", typeof(LicenseResultType));
        }

        public LicenseResultType State { get; private set; }

        public override string Message
        {
            get
            {
                string NewLine = Environment.NewLine;
                string THandler = string.Empty;

                // Index {0} is the newline placed between fields. LocalIPAddress throws
                // GarbeRexException when the host has no IPv4 address, so reading Message can
                // throw.
                string msg = string.Format("PRODUCT = {1}{0}VERSION = {2}{0}TARGET HOST = {3}[{4}]{0}LICENSE KIND = {5}{0}LICENSE STATE = {6}{0}{7}", 
                    NewLine, 
                    GARTEFENUtil.ProductName + THandler, 
                    GARTEFENUtil.ProductVersion, 
                    GARTEFENUtil.HostName, 
                    GARTEFENUtil.LocalIPAddress, 
                    LicenseState.Kind,
                    State,
                    this.BaseBodyMessage);
                return msg;
            }
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if(info == null)
                throw new ArgumentNullException("info");
            // The key must match the "State" key that the serialization constructor reads.
            info.AddValue("State", this.State, typeof(LicenseResultType));
            base.GetObjectData(info, context);
        }

    }

}
