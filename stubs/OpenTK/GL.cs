// Replacement for OpenTK.Graphics.OpenGL4 (OpenTK is not served here): the GL calls GraphicsManager makes,
// handed on to Silk.NET.OpenGL, which NativeWindow binds through glfwGetProcAddress. Enums carry OpenGL's values.
using System;
using OpenTK.Mathematics;
using S = Silk.NET.OpenGL;

namespace OpenTK.Graphics.OpenGL4
{
    /// <summary>
    /// Each enum names only the members GraphicsManager uses, with OpenGL's values; OpenTK's enums
    /// list many more.
    /// </summary>
    public enum BufferTarget { ArrayBuffer = 0x8892, ElementArrayBuffer = 0x8893 }
    public enum BufferUsageHint { StreamDraw = 0x88E0, StaticDraw = 0x88E4, DynamicDraw = 0x88E8 }
    public enum EnableCap { Blend = 0x0BE2, ScissorTest = 0x0C11 }
    public enum BlendingFactor { Zero = 0, One = 1, SrcAlpha = 0x0302, OneMinusSrcAlpha = 0x0303 }
    public enum BlendingFactorSrc { SrcAlpha = 0x0302 }
    public enum BlendingFactorDest { OneMinusSrcAlpha = 0x0303 }
    [Flags] public enum ClearBufferMask { ColorBufferBit = 0x4000 }
    public enum ReadBufferMode { Front = 0x0404, Back = 0x0405 }
    public enum DrawBufferMode { Front = 0x0404, Back = 0x0405 }
    public enum BlitFramebufferFilter { Nearest = 0x2600, Linear = 0x2601 }
    public enum PrimitiveType { Triangles = 0x0004 }
    public enum DrawElementsType { UnsignedShort = 0x1403 }
    public enum VertexAttribPointerType { Float = 0x1406 }
    public enum PixelStoreParameter { UnpackAlignment = 0x0CF5, PackAlignment = 0x0D05 }
    /// <summary>
    /// Only units 0 to 9 have names here, while OpenTK names Texture0 to Texture31; adding an
    /// offset to Texture0 still reaches any unit.
    /// </summary>
    public enum TextureUnit
    {
        Texture0 = 0x84C0, Texture1, Texture2, Texture3, Texture4, Texture5, Texture6, Texture7, Texture8, Texture9
    }
    public enum TextureTarget { Texture2D = 0x0DE1 }
    public enum TextureParameterName { TextureMagFilter = 0x2800, TextureMinFilter = 0x2801, TextureWrapS = 0x2802, TextureWrapT = 0x2803 }
    public enum TextureMinFilter { Linear = 0x2601 }
    public enum TextureWrapMode { ClampToEdge = 0x812F }
    public enum PixelInternalFormat { R8 = 0x8229, Rgba = 0x1908 }
    public enum PixelFormat { Red = 0x1903, Rgba = 0x1908 }
    public enum PixelType { UnsignedByte = 0x1401 }
    public enum ShaderType { FragmentShader = 0x8B30, VertexShader = 0x8B31 }
    public enum ShaderParameter { CompileStatus = 0x8B81 }
    public enum GetProgramParameterName { LinkStatus = 0x8B82 }

    /// <summary>
    /// Holds only the calls GraphicsManager makes, whereas OpenTK's GL covers the whole OpenGL 4
    /// API with many overloads.
    /// </summary>
    public static unsafe class GL
    {
        private static S.GL api;

        /// <summary>
        /// Binds the GL functions; NativeWindow calls it once a context is current. Silk.NET looks each function up
        /// on its first call, which needs a current context, so the ones that finalizers call are looked up here.
        /// </summary>
        public static void Load(Func<string, nint> getProcAddress)
        {
            // A second call returns at once, keeping the functions bound through the first
            // getProcAddress, whereas OpenTK's GL.LoadBindings loads them again on each call.
            if (api != null) return;
            api = S.GL.GetApi(getProcAddress);
            api.BindBuffer(S.BufferTargetARB.ArrayBuffer, 0);
            api.DeleteBuffer(0);
            api.DeleteVertexArray(0);
        }

        public static void ActiveTexture(TextureUnit unit) => api.ActiveTexture((S.TextureUnit)unit);
        public static void BindBuffer(BufferTarget target, int buffer) => api.BindBuffer((S.BufferTargetARB)target, (uint)buffer);
        public static void BindVertexArray(int array) => api.BindVertexArray((uint)array);
        public static void BlendFunc(BlendingFactor s, BlendingFactor d) => api.BlendFunc((S.BlendingFactor)s, (S.BlendingFactor)d);
        public static void BlendFunc(int buf, BlendingFactorSrc s, BlendingFactorDest d) => api.BlendFunc((uint)buf, (S.BlendingFactor)s, (S.BlendingFactor)d);

        public static void BlitFramebuffer(int sx0, int sy0, int sx1, int sy1, int dx0, int dy0, int dx1, int dy1, ClearBufferMask mask, BlitFramebufferFilter filter)
            => api.BlitFramebuffer(sx0, sy0, sx1, sy1, dx0, dy0, dx1, dy1, (S.ClearBufferMask)mask, (S.BlitFramebufferFilter)filter);

        public static void BufferData<T>(BufferTarget target, int size, T[] data, BufferUsageHint hint) where T : unmanaged
        {
            fixed (T* p = data)
                api.BufferData((S.BufferTargetARB)target, (nuint)size, p, (S.BufferUsageARB)hint);
        }

        public static void Clear(ClearBufferMask mask) => api.Clear((S.ClearBufferMask)mask);
        public static void ClearColor(float r, float g, float b, float a) => api.ClearColor(r, g, b, a);
        public static void DeleteBuffer(int buffer) => api.DeleteBuffer((uint)buffer);
        public static void DeleteVertexArray(int array) => api.DeleteVertexArray((uint)array);
        public static void DrawArrays(PrimitiveType mode, int first, int count) => api.DrawArrays((S.PrimitiveType)mode, first, (uint)count);
        public static void DrawBuffer(DrawBufferMode mode) => api.DrawBuffer((S.DrawBufferMode)mode);
        public static void DrawElements(PrimitiveType mode, int count, DrawElementsType type, int offset)
            => api.DrawElements((S.PrimitiveType)mode, (uint)count, (S.DrawElementsType)type, (void*)offset);
        public static void Enable(EnableCap cap) => api.Enable((S.EnableCap)cap);
        public static void EnableVertexAttribArray(int index) => api.EnableVertexAttribArray((uint)index);
        public static int GenBuffer() => (int)api.GenBuffer();
        public static int GenVertexArray() => (int)api.GenVertexArray();
        public static int GenTexture() => (int)api.GenTexture();
        public static void BindTexture(TextureTarget target, int texture) => api.BindTexture((S.TextureTarget)target, (uint)texture);
        public static void TexParameter(TextureTarget target, TextureParameterName name, int value) => api.TexParameter((S.TextureTarget)target, (S.TextureParameterName)name, value);

        public static void TexImage2D(TextureTarget target, int level, PixelInternalFormat internalFormat, int width, int height, int border, PixelFormat format, PixelType type, byte[] pixels)
        {
            fixed (byte* p = pixels)
                api.TexImage2D((S.TextureTarget)target, level, (int)internalFormat, (uint)width, (uint)height, border, (S.PixelFormat)format, (S.PixelType)type, p);
        }

        public static void ReadPixels(int x, int y, int width, int height, PixelFormat format, PixelType type, byte[] pixels)
        {
            fixed (byte* p = pixels)
                api.ReadPixels(x, y, (uint)width, (uint)height, (S.PixelFormat)format, (S.PixelType)type, p);
        }

        public static void PixelStore(PixelStoreParameter name, int value) => api.PixelStore((S.PixelStoreParameter)name, value);
        public static void ReadBuffer(ReadBufferMode mode) => api.ReadBuffer((S.ReadBufferMode)mode);
        public static void Scissor(int x, int y, int width, int height) => api.Scissor(x, y, (uint)width, (uint)height);
        public static void Uniform1(int location, int value) => api.Uniform1(location, value);
        public static void Uniform2(int location, float x, float y) => api.Uniform2(location, x, y);
        public static void Uniform4(int location, Color4 c) => api.Uniform4(location, c.R, c.G, c.B, c.A);

        public static void UniformMatrix4(int location, bool transpose, ref Matrix4 matrix)
        {
            fixed (float* p = matrix.Values)
                api.UniformMatrix4(location, 1, transpose, p);
        }

        public static void UseProgram(int program) => api.UseProgram((uint)program);
        public static void VertexAttribPointer(int index, int size, VertexAttribPointerType type, bool normalized, int stride, int offset)
            => api.VertexAttribPointer((uint)index, size, (S.VertexAttribPointerType)type, normalized, (uint)stride, (void*)offset);
        public static void Viewport(int x, int y, int width, int height) => api.Viewport(x, y, (uint)width, (uint)height);

        public static int CreateShader(ShaderType type) => (int)api.CreateShader((S.ShaderType)type);
        public static void ShaderSource(int shader, string source) => api.ShaderSource((uint)shader, source);
        public static void CompileShader(int shader) => api.CompileShader((uint)shader);
        public static void GetShader(int shader, ShaderParameter name, out int value) => api.GetShader((uint)shader, (S.ShaderParameterName)name, out value);
        public static string GetShaderInfoLog(int shader) => api.GetShaderInfoLog((uint)shader);
        public static int CreateProgram() => (int)api.CreateProgram();
        public static void AttachShader(int program, int shader) => api.AttachShader((uint)program, (uint)shader);
        public static void DetachShader(int program, int shader) => api.DetachShader((uint)program, (uint)shader);
        public static void DeleteShader(int shader) => api.DeleteShader((uint)shader);
        public static void LinkProgram(int program) => api.LinkProgram((uint)program);
        public static void GetProgram(int program, GetProgramParameterName name, out int value) => api.GetProgram((uint)program, (S.ProgramPropertyARB)name, out value);
        public static string GetProgramInfoLog(int program) => api.GetProgramInfoLog((uint)program);
        public static int GetUniformLocation(int program, string name) => api.GetUniformLocation((uint)program, name);
    }
}

namespace OpenTK.Graphics.OpenGL
{
    // The compatibility-profile namespace; GraphicsManager calls only Scissor from it.
    public static class GL
    {
        public static void Scissor(int x, int y, int width, int height) => OpenGL4.GL.Scissor(x, y, width, height);
    }
}
