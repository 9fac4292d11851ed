// Stand-in for the media-center program's Config: where its files live. The host sets the folder.
using System;
using System.IO;

namespace MediaPortal.Configuration
{
    public static class Config
    {
        public enum Dir
        {
            Config
        }

        /// <summary>The config folder; the host points it at a folder of its own.</summary>
        public static string ConfigFolder { get; set; } = Environment.CurrentDirectory;

        public static string GetFile(Dir dir, string fileName)
        {
            return Path.Combine(ConfigFolder, fileName);
        }
    }
}
