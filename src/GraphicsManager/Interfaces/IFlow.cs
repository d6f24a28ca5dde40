/*
 * Declares a single operation, ForceScrollUpdate, for containers that scroll.
 */
namespace GraphicsManager.Interfaces
{
    public interface IFlow
    {
        public void ForceScrollUpdate();
    }
}
