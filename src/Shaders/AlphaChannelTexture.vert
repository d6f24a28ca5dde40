#version 330 core
layout(location = 0) in vec2 aPosition;
layout(location = 1) in vec2 aTexCoord;
uniform mat4 windowMatrix;
out vec2 texCoord;

void main()
{
    texCoord = aTexCoord;
    gl_Position = windowMatrix * vec4(aPosition, 0.0, 1.0);
}
