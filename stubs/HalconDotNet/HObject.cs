// Working replacement for the HALCON .NET library's iconic objects, written from this project's
// calls: an HObject is an ordered list of elements (regions, images or XLD contours). Elements do
// not change once made; copies share them, and Dispose() only empties the one object.
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public class HObject
    {
        internal readonly List<object> Elements = new List<object>();

        public HObject()
        {
        }

        internal HObject(IEnumerable<object> elements)
        {
            Elements.AddRange(elements);
        }

        /// <summary>1-based.</summary>
        public HObject this[int index]
        {
            get { return SelectObj(index); }
        }

        public int CountObj()
        {
            return Elements.Count;
        }

        /// <summary>num elements from the 1-based index on; num -1 takes all to the end.</summary>
        public HObject CopyObj(int index, int num)
        {
            if (Elements.Count == 0)
                return new HObject();
            if (index < 1 || index > Elements.Count)
                throw new HOperatorException("CopyObj: index " + index + " out of range");
            return new HObject(Elements.Skip(index - 1).Take(num < 0 ? Elements.Count : num));
        }

        public HObject ConcatObj(HObject other)
        {
            return new HObject(Elements.Concat(other.Elements));
        }

        public HObject SelectObj(int index)
        {
            if (index < 1 || index > Elements.Count)
                throw new HOperatorException("SelectObj: index " + index + " out of range");
            return new HObject(new[] { Elements[index - 1] });
        }

        public void Dispose()
        {
            Elements.Clear();
        }

        internal IEnumerable<T> Of<T>(string op)
        {
            foreach (object e in Elements)
            {
                if (!(e is T))
                    throw new HOperatorException(op + ": wrong object type " + e.GetType().Name);
                yield return (T)e;
            }
        }
    }

    public class HOperatorException : System.Exception
    {
        public HOperatorException(string message) : base(message)
        {
        }
    }

    internal sealed class ImageData
    {
        public readonly int Width, Height;
        public readonly string Type;
        public readonly double[] Gray;
        public readonly RegionData Domain;

        /// <summary>Integer types ("byte", "uint2") round and clip the values written into them.</summary>
        public ImageData(int width, int height, string type, double[] gray, RegionData domain)
            : this(width, height, type, domain, type == "real" ? gray
                : gray.Select(g => System.Math.Min(type == "byte" ? 255 : 65535, System.Math.Max(0, System.Math.Round(g)))).ToArray())
        {
        }

        private ImageData(int width, int height, string type, RegionData domain, double[] gray)
        {
            Width = width; Height = height; Type = type; Domain = domain; Gray = gray;
        }

        public static RegionData Full(int width, int height)
        {
            return RegionData.Build(0, 0, height - 1, width - 1, (r, c) => true);
        }

        public double this[int r, int c]
        {
            get { return Gray[r * Width + c]; }
        }

        public ImageData WithGray(double[] gray)
        {
            return new ImageData(Width, Height, Type, gray, Domain);
        }

        public ImageData WithDomain(RegionData domain)
        {
            return new ImageData(Width, Height, Type, domain.Intersect(Full(Width, Height)), Gray);
        }
    }

    /// <summary>An XLD contour: points (row, column); closed when its last point equals its first.</summary>
    internal sealed class ContourData
    {
        public readonly double[] Rows, Cols;

        public ContourData(IList<double> rows, IList<double> cols)
        {
            Rows = rows.ToArray();
            Cols = cols.ToArray();
        }

        public int Count { get { return Rows.Length; } }

        public bool Closed
        {
            get { return Count > 1 && Rows[0] == Rows[Count - 1] && Cols[0] == Cols[Count - 1]; }
        }
    }
}
