/*
 * Declares what a control can reach on its container: the child ControlList, the container's own
 * parent, position and size, a BlockDraw flag, and six Last values named like the six int
 * arguments of ResizeDraw. It also declares calls for drawing, for reporting a child's size and
 * for resizing.
 */
using GraphicsManager.Objects.Core;
using OpenTK.Mathematics;

namespace GraphicsManager.Interfaces
{
    public interface IParent
    {
        public ControlList Controls { get; }
        public IParent Parent { get; }
        public Vector2i Position { get; }
        public Vector2i Size { get; }
        public bool IgnoreVisForChildren { get; }
        public bool BlockDraw { get; set; }
        public int LastX { get; }
        public int LastY { get; }
        public int LastSX { get; }
        public int LastSY { get; }
        public int LastSW { get; }
        public int LastSH { get; }

        public float IntToWindow(float p, bool Y = false);
        public void TryDraw(int depth = 0);
        public void ReportSizeUpdate(IRenderObject Control);
        public void ParentResize();
        public void ResizeDraw(int x, int y, int sx, int sy, int sw, int sh);
    }
}
