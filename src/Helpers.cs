using System;
using System.IO;

namespace WelneLix
{
    public delegate void StartAtDelegate();

    public delegate void StartAtDelegateCanOverwrite();

    /// <summary>A folder shown in the source tree and the full path of its parent.</summary>
    public class FolderInfoClass
    {
        public string FolderName;
        public string Parent;
    }

    /// <summary>CRC-32 (polynomial 0xEDB88320) of the zip entries ZipDirectory writes.</summary>
    public static class Crc32
    {
        private static readonly uint[] table = BuildTable();

        private static uint[] BuildTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }

        public static uint Compute(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
                crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return ~crc;
        }
    }

    /// <summary>Kinds of entry in a mail-directory package.</summary>
    public enum OPIMType
    {
        Text,
        Directory,
        Info,
        PkgInfo
    }

    /// <summary>
    /// Records each entry of a mail-directory package in the package's manifest
    /// (Manifest.opim beside the entry): one line with the entry's kind and name.
    /// </summary>
    public static class PackageManifest
    {
        public static void WriteOPIM(string path, OPIMType type)
        {
            string full = path.Replace('\\', Path.DirectorySeparatorChar).TrimEnd(Path.DirectorySeparatorChar);
            string folder = Path.GetDirectoryName(full);
            File.AppendAllText(Path.Combine(folder, "Manifest.opim"), type + "\t" + Path.GetFileName(full) + Environment.NewLine);
        }
    }
}
