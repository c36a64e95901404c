namespace Zeus.Simulation
{
    /// <summary>
    /// A rectangle of grid cells, from Left/Bottom to Right/Top, both included.
    /// </summary>
    public struct GridRect
    {
        public int Left;
        public int Bottom;
        public int Right;
        public int Top;

        public int Width => Right - Left + 1;

        public int Height => Top - Bottom + 1;

        public bool Contains(GridVector position)
        {
            return position.x >= Left && position.x <= Right && position.y >= Bottom && position.y <= Top;
        }
    }
}
