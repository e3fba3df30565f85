// Turns each pixel white or black by its brightness against Threshold.
#if OPENGL
#define PS_SHADERMODEL ps_3_0
#else
#define PS_SHADERMODEL ps_4_0_level_9_1
#endif

float Threshold;

sampler TextureSampler : register(s0);

float4 PixelShaderFunction(float4 position : SV_Position, float4 colour : COLOR0, float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 source = tex2D(TextureSampler, texCoord);
    float brightness = dot(source.rgb, float3(0.299, 0.587, 0.114));
    return brightness > Threshold ? float4(1, 1, 1, source.a) : float4(0, 0, 0, source.a);
}

technique BlackAndWhite
{
    pass Pass1
    {
        PixelShader = compile PS_SHADERMODEL PixelShaderFunction();
    }
}
