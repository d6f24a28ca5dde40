#version 330 core
in vec2 texCoord;
uniform sampler2D bob;
uniform sampler2D smith;
out vec4 FragColor;

void main()
{
    FragColor = vec4(texture(bob, texCoord).rgb, texture(smith, texCoord).a);
}
