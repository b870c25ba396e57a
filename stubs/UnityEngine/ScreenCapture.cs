// Stand-in for UnityEngine.ScreenCapture (Unity engine): nothing is drawn, so a screenshot is a blank PNG of the screen's size.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            int width = Screen.width, height = Screen.height;
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + width * 3]; // filter byte 0, then black RGB pixels
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            // The file is written during this call, whereas Unity writes the screenshot after the
            // frame has rendered.
            using (var file = File.Create(filename))
            {
                file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                var header = new MemoryStream();
                WriteInt(header, width);
                WriteInt(header, height);
                header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5); // 8 bits, RGB, deflate, no filter, no interlace
                Chunk(file, "IHDR", header.ToArray());
                Chunk(file, "IDAT", pixels.ToArray());
                Chunk(file, "IEND", new byte[0]);
            }
            Debug.Log("CaptureScreenshot: " + filename + " (" + width + "x" + height + ")");
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var body = Encoding.ASCII.GetBytes(type);
            WriteInt(s, data.Length);
            s.Write(body, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var part in new[] { body, data })
                foreach (byte b in part)
                {
                    crc ^= b;
                    for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            WriteInt(s, (int)~crc);
        }

        static void WriteInt(Stream s, int v)
        {
            s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }, 0, 4);
        }
    }
}
