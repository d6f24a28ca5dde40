/*
 * Builds a GL program from a vertex and a fragment source that share one base name, read from the
 * assembly's Shaders resources or from files. Both stages are compiled and linked, then detached
 * and deleted, leaving only the linked program in Handle. A compile or link failure throws with
 * GL's info log. The Set* methods write uniforms of the current program, so Use must come first.
 */
using System.Reflection;
using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;

namespace GraphicsManager.Objects.Core;

/// <summary>
/// A GLSL program built from ShaderName.vert and ShaderName.frag, embedded as Shaders/ resources or as files
/// </summary>
public class Shader
{
    public int Handle { get; }
    public bool CanBlend { get; set; }
    public bool ForTexture { get; }

    public Shader(string ShaderName, bool Embeded, Assembly Assembly = null, bool ForTexture = false)
    {
        this.ForTexture = ForTexture;
        // A null Assembly falls back to this library's own assembly, so its built-in shaders are
        // found by default.
        Assembly ??= typeof(Shader).Assembly;
        // ShaderName X in assembly GraphicsManager gives the resource
        // GraphicsManager.Shaders.X.vert; in file mode X.vert is read relative to the current
        // directory.
        string Source(string ext) => Embeded
            ? Tools.GetResourceString(Assembly, $"{Assembly.GetName().Name}.Shaders.{ShaderName}.{ext}")
            : File.ReadAllText($"{ShaderName}.{ext}");
        int vert = Compile(ShaderType.VertexShader, Source("vert"));
        int frag = Compile(ShaderType.FragmentShader, Source("frag"));
        Handle = GL.CreateProgram();
        GL.AttachShader(Handle, vert);
        GL.AttachShader(Handle, frag);
        GL.LinkProgram(Handle);
        GL.GetProgram(Handle, GetProgramParameterName.LinkStatus, out int linked);
        if (linked == 0)
            throw new Exception($"Shader {ShaderName} did not link: {GL.GetProgramInfoLog(Handle)}");
        GL.DetachShader(Handle, vert);
        GL.DetachShader(Handle, frag);
        GL.DeleteShader(vert);
        GL.DeleteShader(frag);

        int Compile(ShaderType type, string source)
        {
            int s = GL.CreateShader(type);
            GL.ShaderSource(s, source);
            GL.CompileShader(s);
            GL.GetShader(s, ShaderParameter.CompileStatus, out int ok);
            if (ok == 0)
                throw new Exception($"Shader {ShaderName}.{type} did not compile: {GL.GetShaderInfoLog(s)}");
            return s;
        }
    }

    public void Use() => GL.UseProgram(Handle);

    public int GetUniformLocation(string name) => GL.GetUniformLocation(Handle, name);

    /// <summary>
    /// The location is looked up on every call, and a name the program lacks gives -1, which GL
    /// ignores.
    /// </summary>
    public void SetInt(string name, int value) => GL.Uniform1(GetUniformLocation(name), value);

    public void SetMatrix4(int location, Matrix4 matrix) => GL.UniformMatrix4(location, false, ref matrix);

    public void SetMatrixF4(string name, Matrix4 matrix) => SetMatrix4(GetUniformLocation(name), matrix);
}
