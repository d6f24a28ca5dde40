#version 330 core
uniform vec4 objColor;
out vec4 FragColor;

void main()
{
    FragColor = objColor;
}
