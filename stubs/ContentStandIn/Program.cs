// Stand-in for the content tools that cannot run on this machine: it writes the placeholder
// effects (MonoGame's OpenGL effect format), the XACT sound files and the avatar animation clips
// that the games load, into the content folder given as the first argument.
using System;
using System.IO;

namespace ContentStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            string contentDir = Path.GetFullPath(args[0]);
            Effects.Write(contentDir);
            Xact.Write(contentDir);
            AvatarClips.Write(contentDir);
        }
    }
}
