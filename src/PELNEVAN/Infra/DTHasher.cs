using System;
using System.IO;
using System.Security.Cryptography;

namespace PELNEVAN.Infra
{
    public static class DTHasher
    {
        /// <summary>
        /// The MD5 of a file's bytes as 32 lower-case hex digits, the form the update service
        /// lists its files with.
        /// </summary>
        public static string GetFileMD5Hash(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
