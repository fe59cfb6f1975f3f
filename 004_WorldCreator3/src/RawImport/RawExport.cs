/*
 * Reads a raw heightmap from a stream into a byte array sized by the import settings. It skips the
 * header first, and when the data is big-endian it reverses the byte order of each sample in
 * place.
 */
using System.Runtime.CompilerServices;
using WorldCreator3.Generating.Export;
using WorldCreator3.Settings;
using WorldCreator3.Util;

namespace RawImport
{
    internal static class RawImporter
    {
        public static byte[] Raw(Stream reader, RawImportSettings rawImportSettings)
        {
            RawImportSettings s = rawImportSettings;
            reader.Position += s.HeaderSize;
            byte[] data = new byte[s.GetFileSize()];
            int offset = 0;
            int read;
            while ((read = reader.Read(data, offset, data.Length - offset)) != 0) offset += read;
            if (s.BitDepth == RawBitDepth.Int16 && s.BigEndian)
            {
                int c = data.Length / 2;
                for (int d = 0; d < c; d++)
                {
                    int s2 = d * 2;
                    Helper.Swap(ref data[s2], ref data[s2 + 1]);
                }
            }
            else if (s.BitDepth == RawBitDepth.Float32 && s.BigEndian)
            {
                int c = data.Length / 4;
                for (int d = 0; d < c; d++)
                {
                    int s2 = d * 4;
                    // Reverses each four-byte float, e.g. bytes A B C D become D C B A.
                    Helper.Swap(ref data[s2], ref data[s2 + 3]);
                    Helper.Swap(ref data[s2 + 1], ref data[s2 + 2]);
                }
            }
            return data;
        }
    }
}
