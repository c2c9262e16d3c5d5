using System.Xml.Serialization;

namespace GarbeRex.NET {
    // License translation.
    // from : byte[] + sign
    // to   : original.
    internal interface ILicenseTranslator {
        /// <summary>
        /// Builds a License from the string it is given.
        /// </summary>
        License Translate(string soruce);
    }
}
