/*
 * Rotation choices: automatic, or quarter and half turns either way.
 */
namespace GarbeRex.NET {
    public enum RotationMethod {
        Auto = 0,
        CW90 = 1,
        CCW90 = 2,
        CW180 = 3,
        CCW180 = 4
    }
}
