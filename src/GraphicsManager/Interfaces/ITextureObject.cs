/*
 * Declares a render object that also exposes its list of Texture objects and a settable
 * TextureDisplay.
 */
using GraphicsManager.Enums;
using GraphicsManager.Objects.Core;
using OpenTK.Graphics.OpenGL4;
using System.Collections.Generic;

namespace GraphicsManager.Interfaces
{
    public interface ITextureObject:IRenderObject
    {     
        public List<Texture> Textures { get; }
        public TextureDisplay TextureDisplay { get; set; }
    }
}
