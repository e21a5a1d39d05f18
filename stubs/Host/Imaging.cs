// Stand-in for the inspection host's frame types: the frame with its infos, the inspection data
// the host hands to an algorithm, and reading a binary PGM file in place of the X-ray device.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using Cytatec.Common.Measurements;
using Cytatec.Imaging;

namespace Cytatec.Imaging
{
    public class FrameInfos
    {
        public int BitsPerPixel { get; set; }

        /// <summary>mm per pixel; 0 means unknown.</summary>
        public double ResolutionX { get; set; }

        /// <summary>mm per pixel; 0 means unknown.</summary>
        public double ResolutionY { get; set; }
    }

    public class Frame
    {
        /// <summary>pixels: row-major, byte[] for 8-bit or ushort[] for 16-bit frames.</summary>
        public Frame(int width, int height, Array pixels, FrameInfos infos)
        {
            if (pixels.Length != width * height || !(pixels is byte[] || pixels is ushort[]))
                throw new ArgumentException("pixels must be width x height bytes or ushorts");
            Width = width;
            Height = height;
            Pixels = pixels;
            Infos = infos;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public Array Pixels { get; private set; }
        public FrameInfos Infos { get; private set; }
    }
}

namespace Cytatec.Algorithms.Imaging
{
    public interface IFrameInspectionItem
    {
        string Name { get; }

        /// <summary>The joint's position: X is the column, Y the row.</summary>
        PointF Location { get; }

        MeasurementCollection Measurements { get; }
    }

    public interface IFrameInspectionData
    {
        Frame Frame { get; }
        IEnumerable<IFrameInspectionItem> InspectionItems { get; }
    }

    public class FrameInspectionItem : IFrameInspectionItem
    {
        public FrameInspectionItem(string name, PointF location)
        {
            Name = name;
            Location = location;
            Measurements = new MeasurementCollection();
        }

        public string Name { get; private set; }
        public PointF Location { get; private set; }
        public MeasurementCollection Measurements { get; private set; }
    }

    public class FrameInspectionData : IFrameInspectionData
    {
        public FrameInspectionData(Frame frame, IEnumerable<IFrameInspectionItem> inspectionItems)
        {
            Frame = frame;
            InspectionItems = inspectionItems;
        }

        public Frame Frame { get; private set; }
        public IEnumerable<IFrameInspectionItem> InspectionItems { get; private set; }
    }
}

namespace Cytatec.GraphicsProcessing
{
    public static class PgmReader
    {
        /// <summary>
        /// Reads a binary PGM (P5): 8-bit pixels for a maxval below 256, else 16-bit big-endian.
        /// BitsPerPixel is the bit count of the maxval.
        /// </summary>
        public static Frame Read(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            int pos = 0;
            var fields = new List<string>();
            while (fields.Count < 4)
            {
                while (pos < data.Length && char.IsWhiteSpace((char)data[pos])) pos++;
                if (pos < data.Length && data[pos] == '#')
                {
                    while (pos < data.Length && data[pos] != '\n') pos++;
                    continue;
                }
                int start = pos;
                while (pos < data.Length && !char.IsWhiteSpace((char)data[pos])) pos++;
                if (start == pos)
                    throw new InvalidDataException(path + ": truncated PGM header");
                fields.Add(Encoding.ASCII.GetString(data, start, pos - start));
            }
            pos++;
            int width, height, maxval;
            if (fields[0] != "P5" || !int.TryParse(fields[1], out width) || !int.TryParse(fields[2], out height)
                || !int.TryParse(fields[3], out maxval) || width < 1 || height < 1 || maxval < 1 || maxval > 65535)
                throw new InvalidDataException(path + ": not a binary PGM (P5) file");
            int bytesPerPixel = maxval < 256 ? 1 : 2;
            if (data.Length - pos < width * height * bytesPerPixel)
                throw new InvalidDataException(path + ": pixel data too short");
            Array pixels;
            if (bytesPerPixel == 1)
            {
                var bytes = new byte[width * height];
                Array.Copy(data, pos, bytes, 0, bytes.Length);
                pixels = bytes;
            }
            else
            {
                var words = new ushort[width * height];
                for (int i = 0; i < words.Length; i++)
                    words[i] = (ushort)((data[pos + 2 * i] << 8) | data[pos + 2 * i + 1]);
                pixels = words;
            }
            int bits = 0;
            while ((1 << bits) - 1 < maxval) bits++;
            return new Frame(width, height, pixels, new FrameInfos { BitsPerPixel = bits });
        }
    }
}
