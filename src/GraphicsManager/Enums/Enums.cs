/*
 * Enumerations for layout, texture placement, font weight and text placement; ObjectAnchor alone
 * is a flag set, and its bits are combined with |.
 */
namespace GraphicsManager.Enums
{
    [Flags]
    public enum ObjectAnchor
    {
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        All = Left | Top | Right | Bottom,
        /// <summary>
        /// In ParentResize the two Prevent bits win over the edge bits, so the child is centred on
        /// that axis and keeps its size.
        /// </summary>
        PreventWidthChange = 16,
        PreventHeightChange = 32
    }

    public enum TextureDisplay
    {
        Clamped,
        HorizontalCenter,
        TextureHorizontalCenter,
        ProgressHorizontalCenter,
        Center,
        VerticalCenter
    }

    public enum FontSize : byte
    {
        Thin = 1,
        ExtraLight,
        Light,
        Regular,
        Medium,
        SemiBold,
        Bold,
        ExtraBold,
        Black
    }

    public enum Rendertype
    {
        ControlUpdates
    }

    public enum TextLocation
    {
        Default,
        TrueCenterLeft,
        PostiveTureCenterLeft,
        PxLeft
    }
}
