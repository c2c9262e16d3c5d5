using System.IO;
using System.Xml.Serialization;

namespace GarbeRex.NET {
    /// <summary>
    /// Kind of license; Unknown (0) is the default value.
    /// </summary>
    public enum LicenseKind {
        Unknown = 0,
        Server = 1,
        Domain = 2,
        Combination = 3,
        Cloud = 4,
    }

    public enum LicenseTargetType {
        NotSet = 0,
        AuthKey = 1,
        File = 2
    }

    /// <summary>
    /// Outcome of a license check; NotYet (0) is the default before any check runs.
    /// </summary>
    public enum LicenseResultType {
        // license check at least once.
        NotYet = 0,
        // invalid license.
        Fail = 1,
        // valid and use.
        Ok = 2,
        // with evaluation ok.
        Evaluated = 3,
        // license period is expired only.
        Expired = 4,
        ExpiredCloud = 5,
        // invalid license for using.
        NotAllowed = 6,
    }
}
