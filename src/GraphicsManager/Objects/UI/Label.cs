/*
 * Draws text with OpenGL one glyph at a time. For each character it looks up a cached glyph for
 * the current context and font, creates the glyph on first use, and draws one textured quad placed
 * by the glyph's bearing and the running pen position. A newline moves the pen back to the left
 * and down one line. Setting Color asks the parent to redraw once the label is loaded.
 */
using System;
using System.Collections.Generic;

using GraphicsManager.Enums;
using GraphicsManager.Objects.Core;
using GraphicsManager.Structs;

using OpenTK.Graphics.OpenGL4;
using OpenTK.Mathematics;
using OpenTK.Windowing.Desktop;

namespace GraphicsManager.Objects;

public class Label : LabelBase {
    private Color4 color = new Color4(255, 255, 255, 255);
    public Color4 Color
    {
        get => color;
        set
        {
            color = value;
            if (Parent != null && Loaded)
                Parent.TryDraw();
        }
    }
    public static readonly Dictionary<IGLFWGraphicsContext, Shader> DefaultTextShader = new();

    public Label(FontFamily fontFamily) : base(fontFamily) {
        this.Font = FontInteraction.Load(fontFamily);
    }

    public Label(FontInteraction interaction) : base(interaction) {
        this.Font = interaction;
    }

    public override void Draw(int x, int y, int sx, int sy, int sw, int sh) {
        if (!Visible || !Loaded || Font == null) {
            return;
        }

        // GL calls act on the current context, so the window's context is made current before any
        // state is set.
        if (!Window.Context.IsCurrent) {
            Window.Context.MakeCurrent();
        }

        Shader.Use();
        GL.Uniform4(Shader.GetUniformLocation("textColor"), Color);
        GL.BlendFunc(BlendingFactor.SrcAlpha, BlendingFactor.OneMinusSrcAlpha);
        GL.BlendFunc(0, BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
        Shader.SetMatrixF4("projection", Window.WindowSizeMatrix);
        GL.BindVertexArray(VAO);
        Matrix4 rot = Matrix4.CreateRotationZ((float)Math.Atan2(DIR.Y, DIR.X));
        // The translation is the label location plus the parent's window offset, moved down by the
        // font's pixel height times Scale.
        Matrix4 transform = Matrix4.CreateTranslation(new Vector3(loc_.X + Parent.IntToWindow(0, false),
                                                          loc_.Y + this.Font.PixelHeight * Scale + Parent.IntToWindow(0, true), 0));
        float cx = 0;
        Matrix4 finalMatrix = rot * transform;
        GL.UniformMatrix4(0, false, ref finalMatrix);
        GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
        // The texture unit is chosen to match the integer returned for u_texture; for example, 0
        // selects Texture0.
        TextureUnit TU = Shader.GetUniformLocation( "u_texture" ) switch {
            0 => TextureUnit.Texture0,
            1 => TextureUnit.Texture1,
            2 => TextureUnit.Texture2,
            3 => TextureUnit.Texture3,
            4 => TextureUnit.Texture4,
            5 => TextureUnit.Texture5,
            6 => TextureUnit.Texture6,
            7 => TextureUnit.Texture7,
            8 => TextureUnit.Texture8,
            9 => TextureUnit.Texture9
        };
        GL.ActiveTexture(TU);
        float lineoffset = 0;
        for (int i = 0; i < text_Calculated.Length; i++) {
            // When PasswordChar is set it replaces every character, newlines included.
            char c = PasswordChar ?? text_Calculated[i];
            bool LineBreak = c == '\n';
            // Missing glyphs are created on demand. If creation still leaves no entry, the
            // character is skipped without moving the pen.
            if (!_characters[Window.Context][Font].ContainsKey(c) && !LineBreak) {
                Texture.TextureForChar(Window.Context, Font, c, Shader);
            }

            if (LineBreak) {
                lineoffset += LineHeight;
                lineoffset += Font.ExtraLinePixels;
                cx = 0;
                continue;
            }

            if (!_characters[Window.Context][Font].ContainsKey(c)) {
                continue;
            }

            Character ch = _characters[Window.Context][Font][c];
            // yp is how far the glyph hangs below the baseline, plus the offset of earlier lines.
            // For example, a glyph 14 high with bearing 10 hangs 4 pixels, times Scale, lower.
            float w = ch.Size.X * Scale,
                  h = ch.Size.Y * Scale,
                  xp = cx + (ch.Bearing.X * Scale),
                  yp = (ch.Size.Y - ch.Bearing.Y) * Scale;
            yp += lineoffset;
            // Shifting Advance right by 6 divides it by 64, so an Advance of 640 moves the pen 10
            // pixels before Scale.
            cx += (ch.Advance >> 6) * Scale;
            GL.Uniform2(Shader.GetUniformLocation("scale"), w, h);
            GL.Uniform2(Shader.GetUniformLocation("offset"), xp, yp);
            ch.Texture.Use();
            GL.DrawArrays(PrimitiveType.Triangles, 0, 6);
        }
    }
}
