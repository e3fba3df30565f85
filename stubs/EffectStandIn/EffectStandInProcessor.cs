// Stand-in for MonoGame's effect compiler (mgfxc), which on Linux needs Wine with Windows-only
// parts that these machines cannot get. Where the real compiler fails for that reason, it reads the
// .fx file's technique and pass names and its global float parameters (with their array sizes) and
// writes an MGFX effect carrying them, whose passes have no shader of their own: drawn through a
// SpriteBatch, such a pass draws the source unchanged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;

namespace EffectStandIn
{
    [ContentProcessor(DisplayName = "Effect - MonoGame, with a stand-in where the compiler is missing")]
    public class EffectStandInProcessor : EffectProcessor
    {
        const int Signature = 0x5846474D; // "MGFX"
        const byte Version = 10;          // the MGFX version that MonoGame 3.8.3 reads
        const byte OpenGLProfile = 0;

        public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
        {
            try
            {
                return base.Process(input, context);
            }
            catch (InvalidContentException e) when (e.Message.Contains("Wine"))
            {
                context.Logger.LogWarning(null, input.Identity, "effect compiler unavailable, passes draw the source unchanged");
            }

            string code = StripComments(input.EffectCode);
            var defines = new Dictionary<string, string>();
            foreach (Match define in Regex.Matches(code, @"#define\s+(\w+)\s+(\S+)"))
                defines[define.Groups[1].Value] = define.Groups[2].Value;
            var body = new MemoryStream();
            using (var writer = new BinaryWriter(body, Encoding.UTF8, true))
            {
                writer.Write(0); // constant buffers
                writer.Write(0); // shaders
                var parameters = Regex.Matches(TopLevel(code), @"\bfloat([1-4]?)\s+(\w+)\s*(?:\[\s*(\w+)\s*\])?\s*(?::\s*\w+\s*)?;").ToList();
                writer.Write(parameters.Count);
                foreach (Match p in parameters)
                {
                    int columns = p.Groups[1].Value == "" ? 1 : int.Parse(p.Groups[1].Value);
                    string size = p.Groups[3].Value;
                    int elements = size == "" ? 0 : int.Parse(defines.TryGetValue(size, out string value) ? value : size);
                    WriteParameter(writer, p.Groups[2].Value, columns, elements);
                }
                var techniques = Regex.Matches(code, @"technique\w*\s+(\w+)\s*\{((?:[^{}]|\{[^{}]*\})*)\}").ToList();
                writer.Write(techniques.Count);
                foreach (Match t in techniques)
                {
                    writer.Write(t.Groups[1].Value);
                    writer.Write(0); // annotations
                    var passes = Regex.Matches(t.Groups[2].Value, @"pass\s+(\w+)").ToList();
                    writer.Write(passes.Count);
                    foreach (Match pass in passes)
                    {
                        writer.Write(pass.Groups[1].Value);
                        writer.Write(0);  // annotations
                        writer.Write(-1); // no vertex shader
                        writer.Write(-1); // no pixel shader
                        writer.Write(false); writer.Write(false); writer.Write(false); // no blend, depth or rasterizer state
                    }
                }
                writer.Write(Signature);
            }

            byte[] bytes = body.ToArray();
            var effect = new MemoryStream();
            using (var writer = new BinaryWriter(effect))
            {
                writer.Write(Signature);
                writer.Write(Version);
                writer.Write(OpenGLProfile);
                // The key tells effects apart in the device's effect cache.
                writer.Write(bytes.Aggregate(unchecked((int)2166136261), (hash, b) => unchecked((hash ^ b) * 16777619)));
                writer.Write(bytes);
            }
            return new CompiledEffectContent(effect.ToArray());
        }

        static void WriteParameter(BinaryWriter writer, string name, int columns, int elements)
        {
            writer.Write((byte)(columns == 1 ? EffectParameterClass.Scalar : EffectParameterClass.Vector));
            writer.Write((byte)EffectParameterType.Single);
            writer.Write(name);
            writer.Write("");     // semantic
            writer.Write(0);      // annotations
            writer.Write((byte)1);
            writer.Write((byte)columns);
            writer.Write(elements);
            for (int i = 0; i < elements; i++)
                WriteParameter(writer, "", columns, 0);
            writer.Write(0);      // struct members
            if (elements == 0)
                for (int i = 0; i < columns; i++)
                    writer.Write(0f);
        }

        static string StripComments(string code) =>
            Regex.Replace(code, @"//[^\n]*|/\*.*?\*/", "", RegexOptions.Singleline);

        /// <summary>The text outside every brace and bracket pair, where the global declarations stand.</summary>
        static string TopLevel(string code)
        {
            var text = new StringBuilder();
            int depth = 0;
            foreach (char c in code)
            {
                if (c == '{' || c == '(') depth++;
                if (depth == 0) text.Append(c);
                if (c == '}' || c == ')') depth--;
            }
            return text.ToString();
        }
    }
}
