// Stand-in for the avatar animation clips, which no writer in the code builds: writes each clip
// Avatar Dash loads as an .xnb for AvatarRun.AvatarAnimationReader, with every bone held at the
// rest pose (identity, as the reader pads missing frames) for the whole clip.
using System.IO;

namespace ContentStandIn
{
    static class AvatarClips
    {
        const int BoneCount = 71;

        // Clip and frame count. Only Roll's length counts: the controller returns to Run at its end
        // (0.5 s at 40 fps). The others loop or hold a still pose, which needs two frames.
        static readonly (string Name, int Frames)[] Clips =
        {
            ("avatar_run", 2), ("avatar_jump", 2), ("avatar_mugshot", 2),
            ("avatar_freefall", 2), ("avatar_fallDown", 2), ("avatar_roll", 20),
        };

        public static void Write(string contentDir)
        {
            string dir = Path.Combine(contentDir, "AvatarDash");
            Directory.CreateDirectory(dir);
            foreach ((string name, int frames) in Clips)
            {
                MemoryStream stream = new MemoryStream();
                BinaryWriter w = new BinaryWriter(stream);
                w.Write("XNBd"u8); // DesktopGL
                w.Write((byte)5); // version
                w.Write((byte)0); // not compressed
                w.Write(0); // file size, set below
                w.Write7BitEncodedInt(1); // type readers
                w.Write("AvatarRun.AvatarAnimationReader, HarderPlatformer");
                w.Write(0); // reader version
                w.Write7BitEncodedInt(0); // shared resources
                w.Write7BitEncodedInt(1); // the clip, read by reader 1

                w.Write(frames);
                w.Write(BoneCount); // normal bones
                for (int bone = 0; bone < BoneCount; bone++)
                {
                    w.Write(frames);
                    for (int i = 0; i < frames * 16; i++)
                        w.Write(i % 16 % 5 == 0 ? 1f : 0f); // identity matrix
                }
                w.Seek(6, SeekOrigin.Begin);
                w.Write((int)stream.Length);
                File.WriteAllBytes(Path.Combine(dir, name + ".xnb"), stream.ToArray());
            }
        }
    }
}
