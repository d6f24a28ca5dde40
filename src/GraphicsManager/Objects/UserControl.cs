/*
 * A ParentBase container with an optional texture; the parameterless constructor passes null.
 */
using GraphicsManager.Objects.Core;

namespace GraphicsManager.Objects
{
    public class UserControl : ParentBase
    {
        public UserControl(Texture t) : base(t) { }

        public UserControl() : base(null)
        { }
    }
}
