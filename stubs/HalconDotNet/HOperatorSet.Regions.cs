// Working replacement for the HALCON .NET library's object, region and 2D-matrix operators that
// this project calls. Two-input region operators combine each element of the first input with
// the union of all elements of the second.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        /// <summary>An object of the given elements (regions, images or contours).</summary>
        private static HObject Wrap<T>(IEnumerable<T> elements)
        {
            return new HObject(elements.Cast<object>().ToList());
        }

        private static HObject Map<T>(HObject input, string op, Func<T, T> f)
        {
            return Wrap(input.Of<T>(op).Select(f));
        }

        private static RegionData UnionOf(HObject input, string op)
        {
            return RegionData.Union(input.Of<RegionData>(op));
        }

        public static void GenEmptyObj(out HObject emptyObject) { emptyObject = new HObject(); }

        public static void CopyObj(HObject objects, out HObject objectsSelected, HTuple index, HTuple numObj)
        {
            objectsSelected = objects.CopyObj(index.I, numObj.I);
        }

        public static void ConcatObj(HObject objects1, HObject objects2, out HObject objectsConcat)
        {
            objectsConcat = objects1.ConcatObj(objects2);
        }

        /// <summary>1-based index or tuple of indices.</summary>
        public static void SelectObj(HObject objects, out HObject objectSelected, HTuple index)
        {
            objectSelected = new HObject();
            for (int i = 0; i < index.Length; i++)
                objectSelected = objectSelected.ConcatObj(objects.SelectObj((int)index.Num(i)));
        }

        public static void CountObj(HObject objects, out HTuple number) { number = objects.CountObj(); }

        public static void GenRectangle1(out HObject rectangle, HTuple row1, HTuple column1, HTuple row2, HTuple column2)
        {
            rectangle = Wrap(new[] { RegionData.Build((int)Math.Round(row1.D), (int)Math.Round(column1.D),
                (int)Math.Round(row2.D), (int)Math.Round(column2.D), (r, c) => true) });
        }

        /// <summary>len1 runs along the direction (row, col) = (-sin phi, cos phi).</summary>
        public static void GenRectangle2(out HObject rectangle, HTuple row, HTuple column, HTuple phi, HTuple length1, HTuple length2)
        {
            double r0 = row.D, c0 = column.D, cos = Math.Cos(phi.D), sin = Math.Sin(phi.D), l1 = length1.D, l2 = length2.D;
            int k = (int)Math.Ceiling(l1 + l2) + 1;
            rectangle = Wrap(new[] { RegionData.Build((int)r0 - k, (int)c0 - k, (int)r0 + k, (int)c0 + k, (r, c) =>
            {
                double dr = r - r0, dc = c - c0;
                return Math.Abs(dc * cos - dr * sin) <= l1 && Math.Abs(dr * cos + dc * sin) <= l2;
            }) });
        }

        public static void GenRegionPolygonFilled(out HObject region, HTuple rows, HTuple columns)
        {
            region = Wrap(new[] { RegionData.Polygon(rows.Doubles(), columns.Doubles()) });
        }

        public static void GenRegionLine(out HObject regionLines, HTuple beginRow, HTuple beginCol, HTuple endRow, HTuple endCol)
        {
            regionLines = Wrap(new[] { RegionData.FromPoints(RegionData.Line(beginRow.D, beginCol.D, endRow.D, endCol.D)) });
        }

        public static void GenRegionPoints(out HObject region, HTuple rows, HTuple cols)
        {
            region = Wrap(new[] { RegionData.FromPoints(rows.Doubles().Zip(cols.Doubles(),
                (r, c) => new KeyValuePair<int, int>((int)Math.Round(r), (int)Math.Round(c)))) });
        }

        public static void GetRegionPoints(HObject region, out HTuple rows, out HTuple columns)
        {
            var points = UnionOf(region, "GetRegionPoints").Points().ToList();
            rows = new HTuple(points.Select(p => (object)(long)p.Key).ToArray());
            columns = new HTuple(points.Select(p => (object)(long)p.Value).ToArray());
        }

        /// <summary>An empty region gives one empty region.</summary>
        public static void Connection(HObject region, out HObject connectedRegions)
        {
            connectedRegions = Wrap(region.Of<RegionData>("Connection")
                .SelectMany(r => r.Area == 0 ? new List<RegionData> { r } : r.Components()).ToList());
        }

        public static void AreaCenter(HObject regions, out HTuple area, out HTuple row, out HTuple column)
        {
            var list = regions.Of<RegionData>("AreaCenter").ToList();
            var rows = new double[list.Count];
            var cols = new double[list.Count];
            for (int i = 0; i < list.Count; i++)
                foreach (var p in list[i].Points())
                {
                    rows[i] += (double)p.Key / list[i].Area;
                    cols[i] += (double)p.Value / list[i].Area;
                }
            area = new HTuple(list.Select(r => (object)(long)r.Area).ToArray());
            row = rows;
            column = cols;
        }

        /// <summary>Only the feature "area" with one inclusive range is needed here.</summary>
        public static void SelectShape(HObject regions, out HObject selectedRegions, HTuple features, HTuple operation, HTuple min, HTuple max)
        {
            if (features.S != "area")
                throw new HOperatorException("SelectShape: feature " + features.S + " not supported");
            // operation is ignored here; HALCON accepts several features at once and combines them
            // with "and" or "or".
            selectedRegions = Wrap(regions.Of<RegionData>("SelectShape").Where(r => r.Area >= min.D && r.Area <= max.D).ToList());
        }

        public static void Union1(HObject region, out HObject regionUnion)
        {
            regionUnion = Wrap(new[] { UnionOf(region, "Union1") });
        }

        /// <summary>A first input with no elements counts as one empty region.</summary>
        public static void Union2(HObject region1, HObject region2, out HObject regionUnion)
        {
            var other = UnionOf(region2, "Union2");
            var first = region1.CountObj() == 0 ? new HObject(new object[] { RegionData.Empty }) : region1;
            regionUnion = Map<RegionData>(first, "Union2", r => RegionData.Union(new[] { r, other }));
        }

        public static void Difference(HObject region, HObject sub, out HObject regionDifference)
        {
            var other = UnionOf(sub, "Difference");
            regionDifference = Map<RegionData>(region, "Difference", r => r.Subtract(other));
        }

        public static void Intersection(HObject region1, HObject region2, out HObject regionIntersection)
        {
            var other = UnionOf(region2, "Intersection");
            regionIntersection = Map<RegionData>(region1, "Intersection", r => r.Intersect(other));
        }

        public static void FillUp(HObject region, out HObject regionFillUp)
        {
            regionFillUp = Map<RegionData>(region, "FillUp", r => r.FillHoles(0, double.MaxValue));
        }

        /// <summary>Fills only the holes whose area lies in min..max.</summary>
        public static void FillUpShape(HObject region, out HObject regionFillUp, HTuple feature, HTuple min, HTuple max)
        {
            // Other features throw here; HALCON also fills holes by features such as "compactness"
            // or "anisometry".
            if (feature.S != "area")
                throw new HOperatorException("FillUpShape: feature " + feature.S + " not supported");
            regionFillUp = Map<RegionData>(region, "FillUpShape", r => r.FillHoles(min.D, max.D));
        }

        /// <summary>Only the "inner" boundary: pixels with a 4-neighbour outside the region.</summary>
        public static void Boundary(HObject region, out HObject regionBorder, HTuple boundaryType)
        {
            // boundaryType is ignored here; HALCON also offers "outer" and "inner_filled".
            regionBorder = Map<RegionData>(region, "Boundary", r => r.InnerBoundary());
        }

        public static void DilationCircle(HObject region, out HObject regionDilation, HTuple radius)
        {
            regionDilation = Map<RegionData>(region, "DilationCircle", r => r.Dilate(radius.D));
        }

        public static void OpeningCircle(HObject region, out HObject regionOpening, HTuple radius)
        {
            regionOpening = Map<RegionData>(region, "OpeningCircle", r => r.Erode(radius.D).Dilate(radius.D));
        }

        public static void ClosingCircle(HObject region, out HObject regionClosing, HTuple radius)
        {
            regionClosing = Map<RegionData>(region, "ClosingCircle", r => r.Dilate(radius.D).Erode(radius.D));
        }

        /// <summary>
        /// From the ellipse with the region's second central moments, each pixel a unit square:
        /// anisometry Ra/Rb, bulkiness pi·Ra·Rb/area, structure factor anisometry·bulkiness - 1.
        /// </summary>
        public static void Eccentricity(HObject regions, out HTuple anisometry, out HTuple bulkiness, out HTuple structureFactor)
        {
            var a = new List<double>(); var b = new List<double>(); var s = new List<double>();
            foreach (var region in regions.Of<RegionData>("Eccentricity"))
            {
                if (region.Area == 0)
                {
                    a.Add(0); b.Add(0); s.Add(0);
                    continue;
                }
                var points = region.Points().ToList();
                double mr = points.Average(p => p.Key), mc = points.Average(p => p.Value);
                double m20 = points.Average(p => (p.Key - mr) * (p.Key - mr)) + 1.0 / 12;
                double m02 = points.Average(p => (p.Value - mc) * (p.Value - mc)) + 1.0 / 12;
                double m11 = points.Average(p => (p.Key - mr) * (p.Value - mc));
                double root = Math.Sqrt((m20 - m02) * (m20 - m02) + 4 * m11 * m11);
                double ra = Math.Sqrt(2 * (m20 + m02 + root)), rb = Math.Sqrt(2 * (m20 + m02 - root));
                double bulk = Math.PI * ra * rb / region.Area;
                a.Add(ra / rb); b.Add(bulk); s.Add(ra / rb * bulk - 1);
            }
            anisometry = a.ToArray(); bulkiness = b.ToArray(); structureFactor = s.ToArray();
        }

        /// <summary>A pixel is in the result when the inverse transform of its centre rounds to an input pixel.</summary>
        public static void AffineTransRegion(HObject region, out HObject regionAffineTrans, HTuple homMat2D, HTuple interpolate)
        {
            double[] m = homMat2D.Doubles();
            double det = m[0] * m[4] - m[1] * m[3];
            regionAffineTrans = Map<RegionData>(region, "AffineTransRegion", reg =>
            {
                if (reg.Area == 0)
                    return reg;
                var rows = new List<double>(); var cols = new List<double>();
                foreach (double r in new double[] { reg.Row0 - 1, reg.Row0 + reg.Height })
                    foreach (double c in new double[] { reg.Col0 - 1, reg.Col0 + reg.Width })
                    {
                        rows.Add(m[0] * r + m[1] * c + m[2]);
                        cols.Add(m[3] * r + m[4] * c + m[5]);
                    }
                return RegionData.Build((int)Math.Floor(rows.Min()), (int)Math.Floor(cols.Min()),
                    (int)Math.Ceiling(rows.Max()), (int)Math.Ceiling(cols.Max()), (r, c) =>
                    {
                        double dr = r - m[2], dc = c - m[5];
                        return reg.Contains((int)Math.Round((m[4] * dr - m[1] * dc) / det), (int)Math.Round((m[0] * dc - m[3] * dr) / det));
                    });
            });
        }

        /// <summary>
        /// Output column = angle sample, row = radius sample: a pixel is in the result when the
        /// input point at that angle and radius around (row, column) rounds to a region pixel.
        /// </summary>
        public static void PolarTransRegion(HObject region, out HObject polarTransRegion, HTuple row, HTuple column,
            HTuple angleStart, HTuple angleEnd, HTuple radiusStart, HTuple radiusEnd, HTuple width, HTuple height, HTuple interpolation)
        {
            int w = width.I, h = height.I;
            polarTransRegion = Map<RegionData>(region, "PolarTransRegion", reg => RegionData.Build(0, 0, h - 1, w - 1, (r, c) =>
            {
                double angle = angleStart.D + (w > 1 ? c * (angleEnd.D - angleStart.D) / (w - 1) : 0);
                double radius = radiusStart.D + (h > 1 ? r * (radiusEnd.D - radiusStart.D) / (h - 1) : 0);
                return reg.Contains((int)Math.Round(row.D - radius * Math.Sin(angle)), (int)Math.Round(column.D + radius * Math.Cos(angle)));
            }));
        }

        // Homogeneous 2D matrices [a b c d e f]: row' = a·row + b·col + c, col' = d·row + e·col + f.
        // Each step is applied after the given matrix.
        private static HTuple After(HTuple homMat2D, double[] s)
        {
            double[] m = homMat2D.Doubles();
            return new[]
            {
                s[0] * m[0] + s[1] * m[3], s[0] * m[1] + s[1] * m[4], s[0] * m[2] + s[1] * m[5] + s[2],
                s[3] * m[0] + s[4] * m[3], s[3] * m[1] + s[4] * m[4], s[3] * m[2] + s[4] * m[5] + s[5],
            };
        }

        public static void HomMat2dIdentity(out HTuple homMat2DIdentity)
        {
            homMat2DIdentity = new double[] { 1, 0, 0, 0, 1, 0 };
        }

        public static void HomMat2dTranslate(HTuple homMat2D, HTuple tx, HTuple ty, out HTuple homMat2DTranslate)
        {
            homMat2DTranslate = After(homMat2D, new[] { 1, 0, tx.D, 0, 1, ty.D });
        }

        public static void HomMat2dScale(HTuple homMat2D, HTuple sx, HTuple sy, HTuple px, HTuple py, out HTuple homMat2DScale)
        {
            homMat2DScale = After(homMat2D, new[] { sx.D, 0, px.D * (1 - sx.D), 0, sy.D, py.D * (1 - sy.D) });
        }

        public static void HomMat2dRotate(HTuple homMat2D, HTuple phi, HTuple px, HTuple py, out HTuple homMat2DRotate)
        {
            double cos = Math.Cos(phi.D), sin = Math.Sin(phi.D);
            homMat2DRotate = After(homMat2D, new[] { cos, -sin, px.D - cos * px.D + sin * py.D, sin, cos, py.D - sin * px.D - cos * py.D });
        }
    }
}
