#version 330 core
#extension GL_ARB_explicit_uniform_location : require
layout(location = 0) in vec2 aPosition;
layout(location = 1) in vec2 aTexCoord;
layout(location = 0) uniform mat4 model;
layout(location = 1) uniform mat4 projection;
uniform vec2 scale;
uniform vec2 offset;
out vec2 texCoord;

void main()
{
    texCoord = aTexCoord;
    gl_Position = projection * model * vec4(aPosition * scale + offset, 0.0, 1.0);
}
