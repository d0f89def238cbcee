/*
 * Mutable pair of int coordinates; the constructor stores X and Y as given.
 */
namespace EngineeringSoftwareCommon.WpfStyles.Window.WindowHandle
{
    using System;

    [Serializable]
    public struct Point
    {
        public int X;

        public int Y;

        public Point(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
    }
}
