/*
 * Internal extension action stages Preparing, Attaching and Done, valued 0 to 2.
 */
namespace GarbeRex.NET {
    internal enum ExtensionActionType {
        Preparing = 0,
        Attaching = 1,
        Done = 2
    }
}
