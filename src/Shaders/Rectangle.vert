#version 330 core
layout(location = 0) in vec2 aPosition;
uniform mat4 windowMatrix;

void main()
{
    gl_Position = windowMatrix * vec4(aPosition, 0.0, 1.0);
}
