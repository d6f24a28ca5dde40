#version 330 core
in vec2 texCoord;
uniform sampler2D texture0;
uniform vec4 objColor;
out vec4 FragColor;

void main()
{
    FragColor = vec4(objColor.rgb, objColor.a * texture(texture0, texCoord).a);
}
