// Stand-in for the XACT tool: writes the global settings, wave bank and sound bank that Avatar Dash
// opens by path, in the layouts MonoGame's Audio/Xact readers take. One category "Default", one
// 0.1 s silent wave, and one simple cue per name the game plays, every cue sharing one sound.
using System;
using System.IO;
using System.Text;

namespace ContentStandIn
{
    static class Xact
    {
        // Every cue name the game plays or gets.
        static readonly string[] CueNames =
        {
            "click4", "begin", "rockFall", "rockLand", "roar", "crumble", "sip", "octopus",
            "timesUp", "step", "gameOver", "spring", "splash", "falling", "edge1",
        };

        // The sound bank finds its wave bank by the name stored in the .xwb.
        const string WaveBankName = "Wave Bank";
        const string SoundBankName = "Sound Bank";
        const int SampleRate = 22050;
        const int WaveBytes = SampleRate / 10 * 2; // 16-bit mono
        const byte ZeroDecibels = 0xB4; // XACT's volume byte for 0 dB
        const uint None = uint.MaxValue; // offset of an absent table

        public static void Write(string contentDir)
        {
            string dir = Path.Combine(contentDir, "AvatarDash", "Sound");
            Directory.CreateDirectory(dir);
            WriteFile(Path.Combine(dir, "AvatarDashSound.xgs"), WriteSettings);
            WriteFile(Path.Combine(dir, WaveBankName + ".xwb"), WriteWaveBank);
            WriteFile(Path.Combine(dir, SoundBankName + ".xsb"), WriteSoundBank);
        }

        static void WriteFile(string path, Action<BinaryWriter> write)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
                write(w);
        }

        static void WriteAscii(BinaryWriter w, string text, int size)
        {
            byte[] bytes = new byte[size];
            Encoding.ASCII.GetBytes(text, 0, text.Length, bytes, 0);
            w.Write(bytes);
        }

        static void WriteSettings(BinaryWriter w)
        {
            const uint categories = 77, categoryNames = categories + 10, end = categoryNames + 8;
            WriteAscii(w, "XGSF", 4);
            w.Write((ushort)46); // tool version
            w.Write((ushort)42); // format version
            w.Write((ushort)0); // checksum, not checked
            w.Write(0L); // last modified
            w.Write((byte)1); // platform
            w.Write((ushort)1); // categories
            w.Write((ushort)0); // variables
            w.Write(0); // unknown
            w.Write((ushort)0); // RPC curves
            w.Write((ushort)0); // DSP presets
            w.Write((ushort)0); // DSP parameters
            // Categories, variables, two unknown, category name index, unknown, variable name index,
            // category names, variable names, RPC curves, DSP presets, DSP parameters.
            foreach (uint offset in new[] { categories, end, None, None, None, None, categoryNames, end, None, None, None })
                w.Write(offset);

            w.Write((byte)0xFF); // no instance limit
            w.Write((ushort)0); // fade in, ms
            w.Write((ushort)0); // fade out, ms
            w.Write((byte)0); // crossfade and instance behaviour
            w.Write((ushort)0); // unknown
            w.Write(ZeroDecibels);
            w.Write((byte)2); // public
            WriteAscii(w, "Default", 8);
        }

        static void WriteWaveBank(BinaryWriter w)
        {
            const int bankData = 52, metaData = bankData + 96, waveData = metaData + 24;
            WriteAscii(w, "WBND", 4);
            w.Write(46); // version
            w.Write(44); // header version
            // Segments: bank data, entry metadata, seek tables, entry names, wave data.
            foreach (int value in new[] { bankData, 96, metaData, 24, 0, 0, 0, 0, waveData, WaveBytes })
                w.Write(value);

            w.Write(0); // flags: in-memory bank, no entry names
            w.Write(1); // entries
            WriteAscii(w, WaveBankName, 64);
            w.Write(24); // entry metadata size
            w.Write(64); // entry name size
            w.Write(4); // alignment
            w.Write(0); // compact format
            w.Write(0L); // build time

            w.Write((WaveBytes / 2) << 4); // duration in samples, flags
            w.Write(0u | 1 << 2 | SampleRate << 5 | 2 << 23 | 1u << 31); // PCM, mono, rate, block align 2, 16-bit
            w.Write(0); // play offset
            w.Write(WaveBytes);
            w.Write(0); // loop start
            w.Write(0); // loop length
            w.Write(new byte[WaveBytes]);
        }

        static void WriteSoundBank(BinaryWriter w)
        {
            const uint waveBanks = 138, cues = waveBanks + 64;
            uint sound = cues + 5 * (uint)CueNames.Length, cueNames = sound + 12;
            string names = string.Join("\0", CueNames) + "\0";
            WriteAscii(w, "SDBK", 4);
            w.Write((ushort)46); // tool version
            w.Write((ushort)43); // format version
            w.Write((ushort)0); // checksum, not checked
            w.Write(0L); // last modified
            w.Write((byte)1); // platform
            w.Write((ushort)CueNames.Length); // simple cues
            w.Write((ushort)0); // complex cues
            w.Write((ushort)0); // unknown
            w.Write((ushort)CueNames.Length); // all cues
            w.Write((byte)1); // wave banks
            w.Write((ushort)1); // sounds
            w.Write((ushort)names.Length);
            w.Write((ushort)0); // unknown
            // Simple cues, complex cues, cue names, unknown, variation tables, unknown, wave bank
            // names, cue name hash table, cue name hash values, sounds.
            foreach (uint offset in new[] { cues, None, cueNames, None, None, None, waveBanks, None, None, sound })
                w.Write(offset);
            WriteAscii(w, SoundBankName, 64);

            WriteAscii(w, WaveBankName, 64);
            foreach (string name in CueNames)
            {
                w.Write((byte)0); // flags
                w.Write(sound);
            }
            w.Write((byte)0); // simple sound, no RPC, no DSP
            w.Write((ushort)0); // category "Default"
            w.Write(ZeroDecibels);
            w.Write((short)0); // pitch
            w.Write((byte)0); // priority
            w.Write((ushort)0); // unknown
            w.Write((ushort)0); // wave index
            w.Write((byte)0); // wave bank index
            WriteAscii(w, names, names.Length);
        }
    }
}
