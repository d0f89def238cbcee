/*
 * Four int edges in left, top, right, bottom order. Width is Right minus Left, which is how Hook
 * sizes the monitor work area.
 */
namespace EngineeringSoftwareCommon.WpfStyles.Window.WindowHandle
{
    using System;

    [Serializable]
    public struct Rect
    {
        public int Left;

        public int Top;

        public int Right;

        public int Bottom;

        public Rect(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }
    }
}
