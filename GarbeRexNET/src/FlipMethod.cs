/*
 * Flip choices X, Y and XY, valued 0, 1 and 2.
 */
namespace GarbeRex.NET {
    public enum FlipMethod {
        X = 0,
        Y = 1,
        XY = 2
    }
}
