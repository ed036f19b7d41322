namespace IXDELIA.Controls.Primitives
{
    /// <summary>
    /// Turning direction of a motion profile. PLShape and PLCtrl multiply by the underlying value,
    /// so CW (+1) draws the travel above the base line and CCW (-1) below it.
    /// </summary>
    public enum Direction
    {
        CW = 1,
        CCW = -1
    }
}
