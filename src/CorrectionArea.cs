using Dravetor.Simulation;
using Zeus.Simulation;

public class CorrectionArea
{
    public CorrectionDirection[] Map { get; set; }

    public GridRect Bounds { get; set; }

    public enum CorrectionDirection
    {
        None = 0,
        Up = 1,
        Down = 2,
        Left = 3,
        Right = 4
    }

    /// <summary>
    /// The correction direction stored for the tile at the specified coordinate, or None outside the bounds.
    /// </summary>
    public CorrectionDirection GetDirectionAt(GridVector gridPosition)
    {
        // Map is row-major from the bottom-left corner: with Left 10, Bottom 5 and Width 4, tile
        // (12,7) is relative (2,2) and reads index 2*4+2 = 10.
        var relativeGridPosition = gridPosition - new GridVector(this.Bounds.Left, this.Bounds.Bottom);
        var cols = this.Bounds.Width;

        // Bounds are checked per axis so that an x past Width can't wrap into the next row.
        if (relativeGridPosition.x >= cols || relativeGridPosition.x < 0 || relativeGridPosition.y >= this.Bounds.Height || relativeGridPosition.y < 0)
            return CorrectionDirection.None;

        return this.Map[(int)(relativeGridPosition.y * cols + relativeGridPosition.x)];
    }
}
