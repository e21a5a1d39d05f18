// Working replacement for the HALCON .NET library's XLD contour operators that this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        /// <summary>Only "border": one closed contour along the outer border of each connected part.</summary>
        public static void GenContourRegionXld(HObject regions, out HObject contours, HTuple mode)
        {
            contours = Wrap(regions.Of<RegionData>("GenContourRegionXld").SelectMany(r => r.Components()).Select(part =>
            {
                var points = part.TraceBorder();
                return new ContourData(points.Select(p => (double)p.Key).ToList(), points.Select(p => (double)p.Value).ToList());
            }).ToList());
        }

        /// <summary>Only "filled": the pixels inside or on each contour, taken as closed.</summary>
        public static void GenRegionContourXld(HObject contour, out HObject region, HTuple mode)
        {
            region = Wrap(contour.Of<ContourData>("GenRegionContourXld").Select(c => RegionData.Polygon(c.Rows, c.Cols)).ToList());
        }

        public static void GetContourXld(HObject contour, out HTuple row, out HTuple col)
        {
            var c = contour.Of<ContourData>("GetContourXld").First();
            row = c.Rows;
            col = c.Cols;
        }

        public static void AffineTransContourXld(HObject contours, out HObject contoursAffineTrans, HTuple homMat2D)
        {
            double[] m = homMat2D.Doubles();
            contoursAffineTrans = Wrap(contours.Of<ContourData>("AffineTransContourXld").Select(c => new ContourData(
                c.Rows.Select((r, i) => m[0] * r + m[1] * c.Cols[i] + m[2]).ToList(),
                c.Rows.Select((r, i) => m[3] * r + m[4] * c.Cols[i] + m[5]).ToList())).ToList());
        }

        /// <summary>
        /// Each run of points inside the rectangle becomes its own contour; on a closed contour
        /// the runs at its end and its start are one run.
        /// </summary>
        public static void ClipContoursXld(HObject contours, out HObject clippedContours, HTuple row1, HTuple column1, HTuple row2, HTuple column2)
        {
            var result = new List<ContourData>();
            foreach (var c in contours.Of<ContourData>("ClipContoursXld"))
            {
                Func<int, bool> inside = i => c.Rows[i] >= row1.D && c.Rows[i] <= row2.D && c.Cols[i] >= column1.D && c.Cols[i] <= column2.D;
                var runs = new List<List<int>>();
                List<int> run = null;
                for (int i = 0; i < c.Count; i++)
                {
                    if (!inside(i)) { run = null; continue; }
                    if (run == null) runs.Add(run = new List<int>());
                    run.Add(i);
                }
                if (c.Closed && runs.Count > 1 && runs[0][0] == 0 && run != null)
                {
                    run.AddRange(runs[0].Skip(1));
                    runs.RemoveAt(0);
                }
                result.AddRange(runs.Where(r => r.Count > 1).Select(r => new ContourData(r.Select(i => c.Rows[i]).ToList(), r.Select(i => c.Cols[i]).ToList())));
            }
            clippedContours = Wrap(result);
        }

        /// <summary>
        /// Each point becomes the mean of the numRegrPoints points around it along the contour;
        /// the window shrinks towards the ends of an open contour, whose end points stay.
        /// </summary>
        public static void SmoothContoursXld(HObject contours, out HObject smoothedContours, HTuple numRegrPoints)
        {
            int half = numRegrPoints.I / 2;
            smoothedContours = Wrap(contours.Of<ContourData>("SmoothContoursXld").Select(c =>
            {
                bool closed = c.Closed;
                int n = closed ? c.Count - 1 : c.Count;
                var rows = new List<double>(); var cols = new List<double>();
                for (int i = 0; i < n; i++)
                {
                    int k = closed ? Math.Min(half, (n - 1) / 2) : Math.Min(half, Math.Min(i, n - 1 - i));
                    double sr = 0, sc = 0;
                    for (int j = i - k; j <= i + k; j++)
                    {
                        int idx = ((j % n) + n) % n;
                        sr += c.Rows[idx]; sc += c.Cols[idx];
                    }
                    rows.Add(sr / (2 * k + 1)); cols.Add(sc / (2 * k + 1));
                }
                if (closed && n > 0) { rows.Add(rows[0]); cols.Add(cols[0]); }
                return new ContourData(rows, cols);
            }).ToList());
        }

        /// <summary>
        /// Joins, nearest first, open contours whose ends lie at most maxDistAbs apart, then closes
        /// each open contour whose own ends lie that close.
        /// </summary>
        public static void UnionAdjacentContoursXld(HObject contours, out HObject unionContours, HTuple maxDistAbs, HTuple maxDistRel, HTuple mode)
        {
            var list = contours.Of<ContourData>("UnionAdjacentContoursXld")
                .Select(c => c.Rows.Zip(c.Cols, (r, col) => new[] { r, col }).ToList()).ToList();
            Func<double[], double[], double> dist = (p, q) => Math.Sqrt((p[0] - q[0]) * (p[0] - q[0]) + (p[1] - q[1]) * (p[1] - q[1]));
            Func<List<double[]>, bool> closed = c => c.Count > 1 && dist(c[0], c[c.Count - 1]) == 0;
            while (true)
            {
                int bi = -1, bj = -1, bEnds = 0;
                double best = maxDistAbs.D;
                for (int i = 0; i < list.Count; i++)
                    for (int j = i + 1; j < list.Count; j++)
                    {
                        if (closed(list[i]) || closed(list[j]))
                            continue;
                        // Bit 0: the start of i takes part, else its end; bit 1: the end of j, else its start.
                        for (int e = 0; e < 4; e++)
                        {
                            var p = (e & 1) == 1 ? list[i][0] : list[i][list[i].Count - 1];
                            var q = (e & 2) == 2 ? list[j][list[j].Count - 1] : list[j][0];
                            double d = dist(p, q);
                            if (d <= best && (bi < 0 || d < best)) { best = d; bi = i; bj = j; bEnds = e; }
                        }
                    }
                if (bi < 0)
                    break;
                if ((bEnds & 1) == 1) list[bi].Reverse();
                if ((bEnds & 2) == 2) list[bj].Reverse();
                list[bi].AddRange(list[bj]);
                list.RemoveAt(bj);
            }
            foreach (var c in list)
                if (!closed(c) && c.Count > 2 && dist(c[0], c[c.Count - 1]) <= maxDistAbs.D)
                    c.Add(c[0]);
            unionContours = Wrap(list.Select(c => new ContourData(c.Select(p => p[0]).ToList(), c.Select(p => p[1]).ToList())).ToList());
        }
    }
}
