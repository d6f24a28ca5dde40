#version 330 core
#extension GL_ARB_explicit_uniform_location : require
in vec2 texCoord;
layout(location = 2) uniform vec4 textColor;
layout(location = 3) uniform sampler2D u_texture;
out vec4 FragColor;

void main()
{
    FragColor = vec4(textColor.rgb, textColor.a * texture(u_texture, texCoord).r);
}
