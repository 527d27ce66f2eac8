// Stand-in for the effect (.fx) build that cannot run here: writes each effect the games load as the
// .xnb that MonoGame 3.8.1 DesktopGL reads (MGFX version 10, OpenGL profile, GLSL shaders), with the
// parameters the code sets. The shaders are plain: they draw the geometry with its texture.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentStandIn
{
    static class Effects
    {
        // A shader: its vertex inputs (name, VertexElementUsage), the parameters its uniform array
        // holds (in this order), the samplers MonoGame must point at a texture unit other than 0
        // (GLSL name, unit, parameter) and its GLSL declarations and main body.
        // Sampler 0 is left out of the sampler list on purpose: MonoGame would then set
        // Textures[0] from a texture parameter on every Apply and drop the texture the games put
        // in GraphicsDevice.Textures[0]; an unlisted GLSL sampler reads unit 0.
        class Shader
        {
            public bool Vertex;
            public string[] Attributes = new string[0];
            public string[] Uniforms = new string[0];
            public string[] Samplers = new string[0];
            public string Code;
        }

        const string MeshOut = "varying vec4 vTexCoord0;\nvarying vec4 vTexCoord1;\nvarying vec4 vTexCoord2;\n";

        // Model meshes and VertexPositionTexture quads: matrices are stored transposed (one column
        // per register), so a row vector times mat4(columns) is XNA's position * World.
        static readonly Shader MeshVS = new Shader
        {
            Vertex = true,
            Attributes = new[] { "vs_v0:0", "vs_v1:3", "vs_v2:2" },
            Uniforms = new[] { "World", "View", "Projection" },
            Code = "attribute vec4 vs_v0;\nattribute vec4 vs_v1;\nattribute vec4 vs_v2;\n" + MeshOut +
                "void main()\n{\n\tvec4 world = vs_v0 * World;\n\tgl_Position = world * View * Projection;\n" +
                "\tvTexCoord0 = vec4(vs_v2.xy, 0.0, 0.0);\n\tvTexCoord1 = vec4(vs_v1.xyz, 0.0) * World;\n\tvTexCoord2 = world;\n",
        };

        // Points drawn as quads: VertexPositionColorTexture already in world space.
        static readonly Shader PointVS = new Shader
        {
            Vertex = true,
            Attributes = new[] { "vs_v0:0", "vs_v1:1", "vs_v2:2" },
            Uniforms = new[] { "View", "Projection" },
            Code = "attribute vec4 vs_v0;\nattribute vec4 vs_v1;\nattribute vec4 vs_v2;\nvarying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n" +
                "void main()\n{\n\tgl_Position = vs_v0 * View * Projection;\n\tvFrontColor = vs_v1;\n\tvTexCoord0 = vec4(vs_v2.xy, 0.0, 0.0);\n",
        };

        // Light from a normal; meshes without normals (quads) are fully lit.
        const string Light = "float light(vec3 l)\n{\n\tvec3 n = vTexCoord1.xyz;\n\treturn dot(n, n) > 0.0 ? max(dot(normalize(n), normalize(l)), 0.0) : 1.0;\n}\n";

        static readonly Shader TexturePS = PS(MeshOut, "gl_FragColor = texture2D(ps_s0, vTexCoord0.xy);");
        static readonly Shader FadePS = PS(MeshOut, "gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * Fade.x;", "Fade");
        static readonly Shader CamLitPS = PS(MeshOut + Light, "vec4 c = texture2D(ps_s0, vTexCoord0.xy);\n" +
            "\tgl_FragColor = vec4(c.rgb * (ambient.x + (1.0 - ambient.x) * light(camPos.xyz - vTexCoord2.xyz)), c.a);", "camPos", "ambient");
        static readonly Shader RimPS = PS(MeshOut + Light, "vec4 c = texture2D(ps_s0, vTexCoord0.xy);\n" +
            "\tfloat rim = 1.0 - light(EyePos.xyz - vTexCoord2.xyz);\n" +
            "\tvec3 rgb = c.rgb * (0.6 + 0.4 * light(LightDir.xyz)) + c.a * rim * rim * rim * 0.3;\n" +
            "\trgb = mix(rgb, vec3(0.2, 0.45, 0.6) * c.a, 0.25 * WaterTint.x);\n" +
            "\tgl_FragColor = vec4(mix(rgb, vec3(0.8, 0.85, 0.9) * c.a, 0.15 * FogTint.x), c.a);", "LightDir", "EyePos", "WaterTint", "FogTint");
        static readonly Shader ColorPS = PS("varying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n",
            "gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;");
        // The bloom steps, drawn through SpriteBatch (SpriteEffect's vertex shader).
        static readonly Shader ExtractPS = PS("varying vec4 vTexCoord0;\n",
            "gl_FragColor = clamp((texture2D(ps_s0, vTexCoord0.xy) - BloomThreshold.x) / (1.0 - BloomThreshold.x), 0.0, 1.0);", "BloomThreshold");
        static readonly Shader BlurPS = PS("varying vec4 vTexCoord0;\n", "vec4 c = vec4(0.0);\n" +
            "\tfor (int i = 0; i < 15; i++)\n\t\tc += texture2D(ps_s0, vTexCoord0.xy + SampleOffsets(i).xy) * SampleWeights(i).x;\n" +
            "\tgl_FragColor = c;", "SampleWeights", "SampleOffsets");
        static readonly Shader CombinePS = new Shader
        {
            Uniforms = new[] { "BloomIntensity", "BaseIntensity", "BloomSaturation", "BaseSaturation" },
            Samplers = new[] { "ps_s1:1:BaseTexture" },
            Code = "uniform sampler2D ps_s0;\nuniform sampler2D ps_s1;\nvarying vec4 vTexCoord0;\n" +
                "vec4 saturation(vec4 c, float s)\n{\n\treturn mix(vec4(dot(c.rgb, vec3(0.3, 0.59, 0.11))), c, s);\n}\n" +
                "void main()\n{\n\tvec4 bloom = saturation(texture2D(ps_s0, vTexCoord0.xy), BloomSaturation.x) * BloomIntensity.x;\n" +
                "\tvec4 base = saturation(texture2D(ps_s1, vTexCoord0.xy), BaseSaturation.x) * BaseIntensity.x;\n" +
                "\tgl_FragColor = base * (1.0 - clamp(bloom, 0.0, 1.0)) + bloom;\n",
        };

        static Shader PS(string declarations, string body, params string[] uniforms)
        {
            return new Shader { Uniforms = uniforms, Code = "uniform sampler2D ps_s0;\n" + declarations + "void main()\n{\n\t" + body + "\n" };
        }

        // Path, vertex shader (null: SpriteBatch's own), pixel shader, parameters as name:type
        // (m matrix, 1-4 floats, [n] array, t texture), each set or read by the games' code.
        static readonly (string path, Shader vs, Shader ps, string parameters)[] All =
        {
            ("SimpleEffect", MeshVS, CamLitPS, "World:m View:m Projection:m camPos:3 ambient:1"),
            ("UnlitEffect", MeshVS, TexturePS, "World:m View:m Projection:m camPos:3 ambient:1"),
            ("RibbonEffect", MeshVS, TexturePS, "World:m View:m Projection:m"),
            ("PointSpriteEffect", PointVS, ColorPS, "View:m Projection:m"),
            ("PolarEffect", null, ColorPS, ""),
            ("BloomExtract", null, ExtractPS, "BloomThreshold:1"),
            ("GaussianBlur", null, BlurPS, "SampleWeights:1[15] SampleOffsets:2[15]"),
            ("BloomCombine", null, CombinePS, "BloomIntensity:1 BaseIntensity:1 BloomSaturation:1 BaseSaturation:1 BaseTexture:t"),
            ("AvatarDash/SimpleEffect", MeshVS, FadePS, "World:m View:m Projection:m Fade:1"),
            ("AvatarDash/RimEffect", MeshVS, RimPS, "World:m View:m Projection:m EyePos:3 LightDir:3 WaterTint:1 FogTint:1"),
            ("RimEffect", MeshVS, RimPS, "World:m View:m Projection:m EyePos:3 LightDir:3 WaterTint:1 FogTint:1"),
            ("AvatarDash/Water", MeshVS, TexturePS, "World:m View:m Projection:m EyePos:3 LightPos:3 Time:1"),
            ("AvatarDash/fogEffect", MeshVS, TexturePS, "World:m View:m Projection:m Time:1 layer:1"),
            ("AvatarDash/FullscreenBlur", null, ColorPS, ""),
            ("AvatarDash/DrawSingle", null, ColorPS, ""),
            ("AvatarDash/Depth", MeshVS, TexturePS, "World:m View:m Projection:m"),
        };

        public static void Write(string contentDir)
        {
            foreach (var effect in All)
            {
                byte[] mgfx = Mgfx(effect.vs, effect.ps, effect.parameters.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                string file = Path.Combine(contentDir, effect.path + ".xnb");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (var w = new BinaryWriter(File.Create(file)))
                {
                    w.Write(Encoding.ASCII.GetBytes("XNBd"));
                    w.Write((byte)5);
                    w.Write((byte)0);
                    w.Write(0);
                    w.Write7BitEncodedInt(1);
                    w.Write("Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework");
                    w.Write(0);
                    w.Write7BitEncodedInt(0);
                    w.Write7BitEncodedInt(1);
                    w.Write(mgfx.Length);
                    w.Write(mgfx);
                    w.Seek(6, SeekOrigin.Begin);
                    w.Write((int)w.BaseStream.Length);
                }
            }
        }

        static byte[] Mgfx(Shader vs, Shader ps, string[] parameters)
        {
            string[] names = parameters.Select(p => p.Split(':')[0]).ToArray();
            var shaders = new[] { vs, ps }.Where(s => s != null).ToArray();
            var body = new MemoryStream();
            var w = new BinaryWriter(body);
            // One constant buffer (the GLSL uniform array) per shader that has uniforms.
            var buffers = shaders.Where(s => s.Uniforms.Length > 0).ToArray();
            w.Write(buffers.Length);
            foreach (var s in buffers)
            {
                w.Write(s.Vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4");
                w.Write((short)(Registers(s, parameters) * 16));
                w.Write(s.Uniforms.Length);
                int offset = 0;
                foreach (string u in s.Uniforms)
                {
                    w.Write(Array.IndexOf(names, u));
                    w.Write((ushort)(offset * 16));
                    offset += Registers(parameters[Array.IndexOf(names, u)]);
                }
            }
            w.Write(shaders.Length);
            foreach (var s in shaders)
            {
                w.Write(s.Vertex);
                byte[] glsl = Encoding.ASCII.GetBytes(Glsl(s, parameters));
                w.Write(glsl.Length);
                w.Write(glsl);
                w.Write((byte)s.Samplers.Length);
                foreach (string[] sampler in s.Samplers.Select(x => x.Split(':')))
                {
                    w.Write((byte)0);
                    w.Write(byte.Parse(sampler[1]));
                    w.Write(byte.Parse(sampler[1]));
                    w.Write(false);
                    w.Write(sampler[0]);
                    w.Write((byte)Array.IndexOf(names, sampler[2]));
                }
                if (s.Uniforms.Length > 0)
                {
                    w.Write((byte)1);
                    w.Write((byte)Array.IndexOf(buffers, s));
                }
                else
                    w.Write((byte)0);
                w.Write((byte)s.Attributes.Length);
                foreach (string[] attribute in s.Attributes.Select(x => x.Split(':')))
                {
                    w.Write(attribute[0]);
                    w.Write(byte.Parse(attribute[1]));
                    w.Write((byte)0);
                    w.Write((short)0);
                }
            }
            w.Write(parameters.Length);
            foreach (string p in parameters)
                WriteParameter(w, p);
            // One technique with one pass and no render states: the games set their own.
            w.Write(1);
            w.Write("Technique1");
            w.Write(0);
            w.Write(1);
            w.Write("Pass1");
            w.Write(0);
            w.Write(vs == null ? -1 : 0);
            w.Write(shaders.Length - 1);
            w.Write(false);
            w.Write(false);
            w.Write(false);
            w.Flush();

            var mgfx = new MemoryStream();
            var m = new BinaryWriter(mgfx);
            m.Write(Encoding.ASCII.GetBytes("MGFX"));
            m.Write((byte)10);
            m.Write((byte)0);
            // The effect key: MonoGame caches effects by it, so it must differ between effects.
            int key = unchecked((int)2166136261);
            foreach (byte b in body.ToArray())
                key = unchecked((key ^ b) * 16777619);
            m.Write(key);
            m.Write(body.ToArray());
            m.Write(Encoding.ASCII.GetBytes("MGFX"));
            return mgfx.ToArray();
        }

        static void WriteParameter(BinaryWriter w, string parameter)
        {
            string[] parts = parameter.Split(':', '[', ']');
            string type = parts[1];
            int elements = parts.Length > 2 ? int.Parse(parts[2]) : 0;
            int columns = type == "m" ? 4 : type == "t" ? 0 : int.Parse(type);
            w.Write((byte)(type == "m" ? 2 : type == "t" ? 3 : columns > 1 ? 1 : 0));
            w.Write((byte)(type == "t" ? 7 : 3));
            w.Write(parts[0]);
            w.Write("");
            w.Write(0);
            w.Write((byte)(type == "m" ? 4 : type == "t" ? 0 : 1));
            w.Write((byte)columns);
            w.Write(elements);
            for (int i = 0; i < elements; i++)
                WriteParameter(w, ":" + type);
            w.Write(0);
            if (elements == 0 && type != "t")
                w.Write(new byte[(type == "m" ? 16 : columns) * 4]);
        }

        // Registers (vec4) a parameter takes in a uniform array: 4 for a matrix, one per element.
        static int Registers(string parameter)
        {
            string[] parts = parameter.Split(':', '[', ']');
            return parts[1] == "m" ? 4 : parts.Length > 2 ? int.Parse(parts[2]) : 1;
        }

        static int Registers(Shader s, string[] parameters)
        {
            return s.Uniforms.Sum(u => Registers(parameters.First(p => p.Split(':')[0] == u)));
        }

        // The GLSL text as MonoGame's effect compiler lays it out, with each parameter the shader
        // uses named by a macro over its registers, and posFixup applied last in a vertex shader.
        static string Glsl(Shader s, string[] parameters)
        {
            string array = s.Vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4";
            var text = new StringBuilder("#ifdef GL_ES\nprecision " + (s.Vertex ? "highp" : "mediump") + " float;\nprecision mediump int;\n#endif\n\n");
            if (s.Uniforms.Length > 0)
                text.Append("uniform vec4 " + array + "[" + Registers(s, parameters) + "];\n");
            if (s.Vertex)
                text.Append("uniform vec4 posFixup;\n");
            int offset = 0;
            foreach (string u in s.Uniforms)
            {
                string p = parameters.First(x => x.Split(':')[0] == u);
                if (p.EndsWith(":m"))
                    text.Append("#define " + u + " mat4(" + string.Join(", ", Enumerable.Range(offset, 4).Select(r => array + "[" + r + "]")) + ")\n");
                else if (p.Contains('['))
                    text.Append("#define " + u + "(i) " + array + "[" + offset + " + (i)]\n");
                else
                    text.Append("#define " + u + " " + array + "[" + offset + "]\n");
                offset += Registers(p);
            }
            text.Append(s.Code);
            if (s.Vertex)
                text.Append("\tgl_Position.y = gl_Position.y * posFixup.y;\n\tgl_Position.xy += posFixup.zw * gl_Position.ww;\n\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n");
            return text.Append("}\n\n").ToString();
        }
    }
}
