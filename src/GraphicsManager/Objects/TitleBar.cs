/*
 * Holds a privately set Loaded flag and a Draw method with an empty body.
 */
namespace GraphicsManager.Objects
{
    public class TitleBar
    {
        public bool Loaded { get; private set; }

        public void Draw() { 
        
        }
    }
}
