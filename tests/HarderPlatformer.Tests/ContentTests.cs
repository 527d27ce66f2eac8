/*
 * Checks that every content asset the game's source code loads exists as a built .xnb file whose
 * first type reader matches the requested type. It scans the C# sources under src with a regular
 * expression for Load<T>(...) calls. Each argument becomes concrete asset names, either the string
 * literal itself or a list from Expanded, and each .xnb is then opened to read its reader name.
 * All failures go into one list, so a single run reports every missing or mistyped asset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xunit;

namespace HarderPlatformer.Tests
{
    public class ContentTests
    {
        /// <summary>
        /// Yields prefix followed by each number from from to to, both included;
        /// Numbered("Audio/jump", 1, 2) gives Audio/jump1 and Audio/jump2.
        /// </summary>
        static IEnumerable<string> Numbered(string prefix, int from, int to)
        {
            return Enumerable.Range(from, to - from + 1).Select(i => prefix + i);
        }

        /// <summary>
        /// Puts each prefix in front of name; an empty prefix gives the bare name, so Themes("eye",
        /// "", "grid_") is eye and grid_eye.
        /// </summary>
        static string[] Themes(string name, params string[] prefixes)
        {
            return prefixes.Select(p => p + name).ToArray();
        }

        // The names behind each Load call whose argument is not a plain string, read off the code around it.
        static readonly Dictionary<string, IEnumerable<string>> Expanded = new Dictionary<string, IEnumerable<string>>
        {
            { "\"Audio/explode\" + i", Numbered("Audio/explode", 1, 5) },
            { "\"Audio/jump\" + i", Numbered("Audio/jump", 1, 2) },
            { "\"Levels/level\" + i", Numbered("Levels/level", 0, 25) },
            { "\"Levels/level\" + n", Numbered("Levels/level", 0, 25) },
            { "\"theme\" + i", Numbered("theme", 1, 6) },
            { "\"locked_theme\" + i", Numbered("locked_theme", 2, 6) },
            { "\"AvatarDash/deco\" + i", Numbered("AvatarDash/deco", 1, 5) },
            { "\"AvatarDash/winterDeco\" + i", Numbered("AvatarDash/winterDeco", 1, 5) },
            { "\"AvatarDash/cloud\" + (i + 1).ToString()", Numbered("AvatarDash/cloud", 1, 4) },
            { "artPath + \"player\"", Themes("player", "", "grid_", "inverted_", "simple3d_", "color_") },
            { "artPath + \"eye\"", Themes("eye", "", "grid_", "inverted_", "simple3d_", "color_") },
            { "path + \"block\"", Themes("block", "", "grid_", "inverted_", "rainbow_", "simple3d_", "color_") },
            { "path + \"lava\"", Themes("lava", "", "grid_", "inverted_", "rainbow_", "simple3d_", "color_") },
            { "path + \"lava2\"", new[] { "color_lava2" } },
            { "path + \"spike\"", Themes("spike", "", "grid_", "inverted_", "rainbow_", "simple3d_", "color_") },
            { "path + \"goal\"", Themes("goal", "", "grid_", "inverted_", "rainbow_", "simple3d_") },
            { "path + \"startingLine\"", Themes("startingLine", "", "grid_", "inverted_", "rainbow_", "simple3d_") },
            { "path", Numbered("spikeBlood", 1, 7) },
            { "textureName", new[] { "AvatarDash/particle_sand", "AvatarDash/particle_snow" } },
            { "texName", new string[0] },
        };

        /// <summary>
        /// Maps the type argument of a Load call to the reader class the .xnb must name first; a
        /// Load of a type missing here throws KeyNotFoundException during the test instead of being
        /// listed as a problem.
        /// </summary>
        static readonly Dictionary<string, string> Readers = new Dictionary<string, string>
        {
            { "Texture2D", "Texture2DReader" }, { "Model", "ModelReader" }, { "SpriteFont", "SpriteFontReader" },
            { "SoundEffect", "SoundEffectReader" }, { "Song", "SongReader" }, { "Effect", "EffectReader" },
            { "AvatarAnimationEx", "AvatarAnimationReader" },
        };

        /// <summary>
        /// Skips the 10-byte XNB header and the 7-bit encoded count of type readers, then reads the
        /// first reader's name and keeps only the class name, so
        /// Microsoft.Xna.Framework.Content.Texture2DReader, Microsoft.Xna.Framework... becomes
        /// Texture2DReader.
        /// </summary>
        static string ReaderOf(string xnb)
        {
            using (var reader = new BinaryReader(File.OpenRead(xnb)))
            {
                reader.ReadBytes(10);
                reader.Read7BitEncodedInt();
                return reader.ReadString().Split(',')[0].Split('.').Last();
            }
        }

        /// <summary>
        /// CallerFilePath fills file with this source file's path at compile time, so src is found
        /// relative to the test sources rather than to the output directory.
        /// </summary>
        static string SourceDirectory([CallerFilePath] string file = null)
        {
            return Path.GetDirectoryName(file);
        }

        [Fact]
        public void EveryAssetTheCodeLoadsIsBuiltWithItsType()
        {
            string src = Path.Combine(SourceDirectory(), "..", "..", "src");
            var problems = new List<string>();
            int names = 0;
            // Files under obj are skipped so generated sources are not scanned.
            foreach (string file in Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories).Where(f => !f.Contains("/obj/")))
            {
                // The argument group allows one level of nested parentheses, so an argument like
                // "AvatarDash/cloud" + (i + 1).ToString() is captured whole.
                foreach (Match load in Regex.Matches(File.ReadAllText(file), @"Load<(\w+)>\(((?:[^()]|\([^()]*\))*)\)"))
                {
                    string arg = load.Groups[2].Value.Trim();
                    // An argument counts as a plain literal only if it opens with a quote and its
                    // second quote is its last character, so "Audio/jump" + i falls through to the
                    // Expanded lookup; an argument found neither way is reported rather than
                    // skipped.
                    IEnumerable<string> assets = arg.StartsWith("\"") && arg.IndexOf('"', 1) == arg.Length - 1
                        ? new[] { arg.Trim('"') } : Expanded.ContainsKey(arg) ? Expanded[arg] : null;
                    if (assets == null) { problems.Add(file + ": " + arg + " not expanded"); continue; }
                    foreach (string asset in assets)
                    {
                        names++;
                        string xnb = Path.Combine(AppContext.BaseDirectory, "Content", asset + ".xnb");
                        if (!File.Exists(xnb)) problems.Add(asset + " missing");
                        else if (ReaderOf(xnb) != Readers[load.Groups[1].Value]) problems.Add(asset + " is not a " + load.Groups[1].Value);
                    }
                }
            }
            // The count keeps a scan that matched too few calls, for example through a wrong src
            // path, from passing with no problems.
            Assert.True(names > 250);
            Assert.Empty(problems);
        }
    }
}
