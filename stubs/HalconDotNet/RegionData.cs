// Working replacement for the HALCON .NET library's region data, written from this project's
// calls: a region is a set of pixels (row, column), kept as a mask over its bounding box.
using System;
using System.Collections.Generic;

namespace HalconDotNet
{
    internal sealed class RegionData
    {
        public static readonly RegionData Empty = new RegionData(0, 0, 0, 0, new bool[0]);

        // Neighbour offsets (row, column), clockwise from east with rows growing downwards.
        internal static readonly int[] Dr = { 0, 1, 1, 1, 0, -1, -1, -1 };
        internal static readonly int[] Dc = { 1, 1, 0, -1, -1, -1, 0, 1 };

        public readonly int Row0, Col0, Height, Width;
        public readonly bool[] Mask;
        public readonly int Area;

        private RegionData(int row0, int col0, int height, int width, bool[] mask)
        {
            Row0 = row0; Col0 = col0; Height = height; Width = width; Mask = mask;
            foreach (bool b in mask)
                if (b) Area++;
        }

        public bool Contains(int r, int c)
        {
            r -= Row0; c -= Col0;
            return r >= 0 && r < Height && c >= 0 && c < Width && Mask[r * Width + c];
        }

        /// <summary>Pixels in row-major order.</summary>
        public IEnumerable<KeyValuePair<int, int>> Points()
        {
            for (int i = 0; i < Mask.Length; i++)
                if (Mask[i])
                    yield return new KeyValuePair<int, int>(Row0 + i / Width, Col0 + i % Width);
        }

        /// <summary>Evaluates inside over the rows r0..r1 and columns c0..c1 and trims the result.</summary>
        public static RegionData Build(int r0, int c0, int r1, int c1, Func<int, int, bool> inside)
        {
            if (r1 < r0 || c1 < c0)
                return Empty;
            int h = r1 - r0 + 1, w = c1 - c0 + 1;
            var mask = new bool[h * w];
            for (int r = 0; r < h; r++)
                for (int c = 0; c < w; c++)
                    mask[r * w + c] = inside(r0 + r, c0 + c);
            return Trim(r0, c0, h, w, mask);
        }

        /// <summary>Evaluates inside over this region's bounding box and trims the result.</summary>
        public RegionData InBox(Func<int, int, bool> inside)
        {
            return Build(Row0, Col0, Row0 + Height - 1, Col0 + Width - 1, inside);
        }

        public static RegionData FromPoints(IEnumerable<KeyValuePair<int, int>> points)
        {
            var list = new List<KeyValuePair<int, int>>(points);
            if (list.Count == 0)
                return Empty;
            int r0 = int.MaxValue, c0 = int.MaxValue, r1 = int.MinValue, c1 = int.MinValue;
            foreach (var p in list)
            {
                r0 = Math.Min(r0, p.Key); r1 = Math.Max(r1, p.Key);
                c0 = Math.Min(c0, p.Value); c1 = Math.Max(c1, p.Value);
            }
            int w = c1 - c0 + 1;
            var mask = new bool[(r1 - r0 + 1) * w];
            foreach (var p in list)
                mask[(p.Key - r0) * w + p.Value - c0] = true;
            return new RegionData(r0, c0, r1 - r0 + 1, w, mask);
        }

        private static RegionData Trim(int r0, int c0, int h, int w, bool[] mask)
        {
            int top = h, bottom = -1, left = w, right = -1;
            for (int r = 0; r < h; r++)
                for (int c = 0; c < w; c++)
                    if (mask[r * w + c])
                    {
                        top = Math.Min(top, r); bottom = Math.Max(bottom, r);
                        left = Math.Min(left, c); right = Math.Max(right, c);
                    }
            if (bottom < 0)
                return Empty;
            if (top == 0 && left == 0 && bottom == h - 1 && right == w - 1)
                return new RegionData(r0, c0, h, w, mask);
            int nh = bottom - top + 1, nw = right - left + 1;
            var trimmed = new bool[nh * nw];
            for (int r = 0; r < nh; r++)
                Array.Copy(mask, (r + top) * w + left, trimmed, r * nw, nw);
            return new RegionData(r0 + top, c0 + left, nh, nw, trimmed);
        }

        public static RegionData Union(IEnumerable<RegionData> regions)
        {
            var list = new List<RegionData>();
            foreach (var reg in regions)
                if (reg.Area > 0) list.Add(reg);
            if (list.Count == 0)
                return Empty;
            if (list.Count == 1)
                return list[0];
            int r0 = int.MaxValue, c0 = int.MaxValue, r1 = int.MinValue, c1 = int.MinValue;
            foreach (var reg in list)
            {
                r0 = Math.Min(r0, reg.Row0); c0 = Math.Min(c0, reg.Col0);
                r1 = Math.Max(r1, reg.Row0 + reg.Height - 1); c1 = Math.Max(c1, reg.Col0 + reg.Width - 1);
            }
            int w = c1 - c0 + 1;
            var mask = new bool[(r1 - r0 + 1) * w];
            foreach (var reg in list)
                foreach (var p in reg.Points())
                    mask[(p.Key - r0) * w + p.Value - c0] = true;
            return new RegionData(r0, c0, r1 - r0 + 1, w, mask);
        }

        public RegionData Intersect(RegionData other)
        {
            return Build(Math.Max(Row0, other.Row0), Math.Max(Col0, other.Col0),
                Math.Min(Row0 + Height, other.Row0 + other.Height) - 1, Math.Min(Col0 + Width, other.Col0 + other.Width) - 1,
                (r, c) => Contains(r, c) && other.Contains(r, c));
        }

        public RegionData Subtract(RegionData other)
        {
            return InBox((r, c) => Contains(r, c) && !other.Contains(r, c));
        }

        /// <summary>The offsets of the disk dr² + dc² &lt;= radius².</summary>
        private static List<KeyValuePair<int, int>> Disk(double radius)
        {
            var offsets = new List<KeyValuePair<int, int>>();
            int k = (int)Math.Floor(radius);
            for (int dr = -k; dr <= k; dr++)
                for (int dc = -k; dc <= k; dc++)
                    if (dr * dr + dc * dc <= radius * radius)
                        offsets.Add(new KeyValuePair<int, int>(dr, dc));
            return offsets;
        }

        public RegionData Dilate(double radius)
        {
            if (Area == 0)
                return this;
            var disk = Disk(radius);
            int k = (int)Math.Floor(radius), w = Width + 2 * k;
            var mask = new bool[(Height + 2 * k) * w];
            foreach (var p in Points())
                foreach (var o in disk)
                    mask[(p.Key - Row0 + k + o.Key) * w + p.Value - Col0 + k + o.Value] = true;
            return new RegionData(Row0 - k, Col0 - k, Height + 2 * k, w, mask);
        }

        public RegionData Erode(double radius)
        {
            var disk = Disk(radius);
            return InBox((r, c) =>
            {
                foreach (var o in disk)
                    if (!Contains(r + o.Key, c + o.Value)) return false;
                return true;
            });
        }

        /// <summary>8-connected parts, ordered by their first pixel row by row.</summary>
        public List<RegionData> Components()
        {
            var result = new List<RegionData>();
            var seen = new bool[Mask.Length];
            for (int start = 0; start < Mask.Length; start++)
            {
                if (!Mask[start] || seen[start])
                    continue;
                var points = new List<KeyValuePair<int, int>>();
                var stack = new Stack<int>();
                stack.Push(start);
                seen[start] = true;
                while (stack.Count > 0)
                {
                    int i = stack.Pop(), r = i / Width, c = i % Width;
                    points.Add(new KeyValuePair<int, int>(Row0 + r, Col0 + c));
                    for (int d = 0; d < 8; d++)
                    {
                        int nr = r + Dr[d], nc = c + Dc[d], n = nr * Width + nc;
                        if (nr >= 0 && nr < Height && nc >= 0 && nc < Width && Mask[n] && !seen[n])
                        {
                            seen[n] = true;
                            stack.Push(n);
                        }
                    }
                }
                result.Add(FromPoints(points));
            }
            return result;
        }

        /// <summary>The region with those holes filled whose area lies in minArea..maxArea.</summary>
        public RegionData FillHoles(double minArea, double maxArea)
        {
            if (Area == 0)
                return this;
            // Background reached from outside the bounding box through 4-neighbours is no hole.
            int h = Height + 2, w = Width + 2;
            var label = new int[h * w];
            Func<int, int, bool> background = (r, c) => !Contains(Row0 - 1 + r, Col0 - 1 + c);
            int next = 1;
            var holeAreas = new List<int> { 0 };
            var stack = new Stack<int>();
            for (int start = 0; start < label.Length; start++)
            {
                if (label[start] != 0 || !background(start / w, start % w))
                    continue;
                int area = 0;
                stack.Push(start);
                label[start] = next;
                while (stack.Count > 0)
                {
                    int i = stack.Pop(), r = i / w, c = i % w;
                    area++;
                    for (int d = 0; d < 8; d += 2)
                    {
                        int nr = r + Dr[d], nc = c + Dc[d], n = nr * w + nc;
                        if (nr >= 0 && nr < h && nc >= 0 && nc < w && label[n] == 0 && background(nr, nc))
                        {
                            label[n] = next;
                            stack.Push(n);
                        }
                    }
                }
                holeAreas.Add(area);
                next++;
            }
            // Label 1 starts at the corner outside the box: the outer background.
            return InBox((r, c) =>
            {
                if (Contains(r, c)) return true;
                int l = label[(r - Row0 + 1) * w + c - Col0 + 1];
                return l != 1 && holeAreas[l] >= minArea && holeAreas[l] <= maxArea;
            });
        }

        /// <summary>Pixels with a 4-neighbour outside the region.</summary>
        public RegionData InnerBoundary()
        {
            return InBox((r, c) => Contains(r, c)
                && !(Contains(r - 1, c) && Contains(r + 1, c) && Contains(r, c - 1) && Contains(r, c + 1)));
        }

        /// <summary>
        /// Outer border of one 8-connected part through its pixel centres, traced clockwise from
        /// its first pixel (Moore neighbour tracing); closed, so the last point is the first.
        /// </summary>
        public List<KeyValuePair<int, int>> TraceBorder()
        {
            // The points are pixel centres, while HALCON's "border" mode puts the contour on the
            // pixel edges, half a pixel outside the centres.
            var points = new List<KeyValuePair<int, int>>();
            int start = Array.IndexOf(Mask, true);
            int sr = Row0 + start / Width, sc = Col0 + start % Width;
            int r = sr, c = sc, back = 4;
            int secondR = 0, secondC = 0;
            points.Add(new KeyValuePair<int, int>(sr, sc));
            while (true)
            {
                int found = -1;
                for (int k = 1; k <= 8; k++)
                {
                    int d = (back + k) % 8;
                    if (Contains(r + Dr[d], c + Dc[d])) { found = d; break; }
                }
                if (found < 0)
                    break;
                int nr = r + Dr[found], nc = c + Dc[found];
                if (r == sr && c == sc && points.Count > 1 && nr == secondR && nc == secondC)
                    break;
                if (points.Count == 1) { secondR = nr; secondC = nc; }
                // The direction checked just before the found one was outside: it is the new
                // backtrack point, seen from the new pixel.
                int pd = (found + 7) % 8;
                int br = r + Dr[pd] - nr, bc = c + Dc[pd] - nc;
                for (int d = 0; d < 8; d++)
                    if (Dr[d] == br && Dc[d] == bc) back = d;
                r = nr; c = nc;
                points.Add(new KeyValuePair<int, int>(r, c));
            }
            if (points.Count == 1)
                points.Add(points[0]);
            return points;
        }

        /// <summary>Pixels inside or on the polygon (rows, cols), which is closed if it is not.</summary>
        public static RegionData Polygon(IList<double> rows, IList<double> cols)
        {
            int n = rows.Count;
            if (n == 0)
                return Empty;
            var onEdge = new List<KeyValuePair<int, int>>();
            for (int i = 0; i < n; i++)
                onEdge.AddRange(Line(rows[i], cols[i], rows[(i + 1) % n], cols[(i + 1) % n]));
            var edges = FromPoints(onEdge);
            return edges.InBox((r, c) =>
            {
                if (edges.Contains(r, c)) return true;
                bool inside = false;
                for (int i = 0, j = n - 1; i < n; j = i++)
                    if ((rows[i] > r) != (rows[j] > r)
                        && c < cols[j] + (r - rows[j]) * (cols[i] - cols[j]) / (rows[i] - rows[j]))
                        inside = !inside;
                return inside;
            });
        }

        /// <summary>The pixels of the line from (r1, c1) to (r2, c2), one per step along the longer axis.</summary>
        public static List<KeyValuePair<int, int>> Line(double r1, double c1, double r2, double c2)
        {
            var points = new List<KeyValuePair<int, int>>();
            int steps = (int)Math.Ceiling(Math.Max(Math.Abs(r2 - r1), Math.Abs(c2 - c1)));
            for (int s = 0; s <= steps; s++)
            {
                double t = steps == 0 ? 0 : (double)s / steps;
                points.Add(new KeyValuePair<int, int>((int)Math.Round(r1 + t * (r2 - r1)), (int)Math.Round(c1 + t * (c2 - c1))));
            }
            return points;
        }
    }
}
