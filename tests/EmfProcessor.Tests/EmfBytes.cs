using System;
using System.IO;
using System.Linq;
using System.Text;

namespace EmfProcessor.Tests
{
    /// <summary>Builds EMF and EMF+ bytes by the MS-EMF and MS-EMFPLUS layouts.</summary>
    static class EmfBytes
    {
        public const int EmfPlusVersion = unchecked((int)0xDBC01002);

        /// <summary>int and float take 4 bytes, short 2, byte 1, a string its UTF-16 units.</summary>
        public static byte[] Bytes(params object[] parts)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            foreach (object part in parts)
            {
                if (part is int) writer.Write((int)part);
                else if (part is uint) writer.Write((uint)part);
                else if (part is short) writer.Write((short)part);
                else if (part is float) writer.Write((float)part);
                else if (part is byte) writer.Write((byte)part);
                else if (part is string) writer.Write(Encoding.Unicode.GetBytes((string)part));
                else writer.Write((byte[])part);
            }
            return stream.ToArray();
        }

        public static byte[] Record(int type, params object[] parts)
        {
            byte[] body = Bytes(parts);
            body = body.Concat(new byte[(4 - body.Length % 4) % 4]).ToArray();
            return Bytes(type, 8 + body.Length, body);
        }

        public static byte[] Plus(int type, int flags, params object[] parts)
        {
            byte[] data = Bytes(parts);
            return Bytes((short)type, (short)flags, 12 + data.Length, data.Length, data);
        }

        /// <summary>A GDI comment holding the EMF+ identifier and the given EMF+ records.</summary>
        public static byte[] Comment(params byte[][] plusRecords)
        {
            byte[] data = Bytes(0x2B464D45, plusRecords.SelectMany(r => r).ToArray());
            return Record(70, data.Length, data);
        }

        /// <summary>An 88-byte header, the records, then an EOF without palette.</summary>
        public static byte[] File(params byte[][] records)
        {
            byte[] eof = Record(14, 0, 16, 20);
            byte[] body = records.SelectMany(r => r).ToArray();
            byte[] header = Record(1, 0, 0, 210, 160, 0, 0, 5556, 4233, 0x464D4520, 0x10000,
                88 + body.Length + eof.Length, records.Length + 2, (short)4, (short)0, 0, 0, 0, 1920, 1080, 508, 285);
            return header.Concat(body).Concat(eof).ToArray();
        }

        /// <summary>Writes the bytes to a.emf in a new folder whose name holds a dot.</summary>
        public static string Save(byte[] bytes)
        {
            string folder = Path.Combine(Path.GetTempPath(), "emfprocessor." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "a.emf");
            System.IO.File.WriteAllBytes(path, bytes);
            return path;
        }
    }
}
