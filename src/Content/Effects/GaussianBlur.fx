// Sums SAMPLE_COUNT weighted taps of the source along the offsets that Core computes, one
// direction per pass.
#if OPENGL
#define PS_SHADERMODEL ps_3_0
#else
#define PS_SHADERMODEL ps_4_0_level_9_1
#endif

#define SAMPLE_COUNT 15

float SampleWeights[SAMPLE_COUNT];
float2 SampleOffsets[SAMPLE_COUNT];

sampler TextureSampler : register(s0);

float4 PixelShaderFunction(float4 position : SV_Position, float4 colour : COLOR0, float2 texCoord : TEXCOORD0) : COLOR0
{
    float4 sum = 0;
    for (int i = 0; i < SAMPLE_COUNT; i++)
    {
        sum += tex2D(TextureSampler, texCoord + SampleOffsets[i]) * SampleWeights[i];
    }
    return sum;
}

technique GaussianBlur
{
    pass Pass1
    {
        PixelShader = compile PS_SHADERMODEL PixelShaderFunction();
    }
}
