// Working replacement for the HALCON .NET library's image operators that this project calls.
// Filters read the whole gray-value matrix and give values on the input's domain; window
// filters mirror the matrix at its border.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        private static ImageData FirstImage(HObject image, string op)
        {
            var first = image.Of<ImageData>(op).FirstOrDefault();
            if (first == null)
                throw new HOperatorException(op + ": no image");
            return first;
        }

        private static int Mirror(int i, int n)
        {
            while (i < 0 || i >= n)
                i = i < 0 ? -i - 1 : 2 * n - i - 1;
            return i;
        }


        /// <summary>The pointer is not modelled: no caller reads it.</summary>
        public static void GetImagePointer1(HObject image, out HTuple pointer, out HTuple type, out HTuple width, out HTuple height)
        {
            var img = FirstImage(image, "GetImagePointer1");
            // The pointer is always 0 here, unlike HALCON, which returns the address of the pixel
            // data.
            pointer = 0;
            type = img.Type;
            width = img.Width;
            height = img.Height;
        }

        /// <summary>An image of type "byte" or "uint2" from width x height pixels at pixelPointer.</summary>
        public static void GenImage1(out HObject image, HTuple type, HTuple width, HTuple height, HTuple pixelPointer)
        {
            int n = width.I * height.I;
            var ptr = new IntPtr(Convert.ToInt64(pixelPointer.Values[0]));
            double[] gray;
            // Every type other than "byte" is read as 16-bit unsigned here, whereas HALCON also
            // accepts other pixel types such as "int2" or "real".
            if (type.S == "byte")
            {
                var bytes = new byte[n];
                System.Runtime.InteropServices.Marshal.Copy(ptr, bytes, 0, n);
                gray = bytes.Select(b => (double)b).ToArray();
            }
            else
            {
                var words = new short[n];
                System.Runtime.InteropServices.Marshal.Copy(ptr, words, 0, n);
                gray = words.Select(w => (double)(ushort)w).ToArray();
            }
            image = Wrap(new[] { new ImageData(width.I, height.I, type.S, gray, ImageData.Full(width.I, height.I)) });
        }

        public static void GenImageConst(out HObject image, HTuple type, HTuple width, HTuple height)
        {
            image = Wrap(new[] { new ImageData(width.I, height.I, type.S, new double[width.I * height.I], ImageData.Full(width.I, height.I)) });
        }

        public static void GenImageProto(HObject image, out HObject imageCleared, HTuple grayval)
        {
            imageCleared = Map<ImageData>(image, "GenImageProto", img => new ImageData(img.Width, img.Height, img.Type,
                Enumerable.Repeat(grayval.D, img.Gray.Length).ToArray(), ImageData.Full(img.Width, img.Height)));
        }

        public static void ReduceDomain(HObject image, HObject region, out HObject imageReduced)
        {
            var domain = UnionOf(region, "ReduceDomain");
            imageReduced = Map<ImageData>(image, "ReduceDomain", img => img.WithDomain(domain));
        }

        /// <summary>
        /// Only the "shen" filter: recursive exponential smoothing with coefficient e^-alpha per
        /// pixel, causal plus anti-causal, along rows then columns.
        /// </summary>
        public static void SmoothImage(HObject image, out HObject imageSmooth, HTuple filter, HTuple alpha)
        {
            // Other filters throw here; HALCON also offers "deriche1", "deriche2" and "gauss".
            if (filter.S != "shen")
                throw new HOperatorException("SmoothImage: filter " + filter.S + " not supported");
            double a = Math.Exp(-alpha.D);
            imageSmooth = Map<ImageData>(image, "SmoothImage", img =>
            {
                double[] g = (double[])img.Gray.Clone();
                Smooth1D(g, img.Height, img.Width, img.Width, 1, a);
                Smooth1D(g, img.Width, img.Height, 1, img.Width, a);
                return img.WithGray(g);
            });
        }

        private static void Smooth1D(double[] g, int lines, int length, int lineStride, int step, double a)
        {
            var causal = new double[length];
            for (int l = 0; l < lines; l++)
            {
                int o = l * lineStride;
                double y = g[o];
                for (int i = 0; i < length; i++)
                    causal[i] = y = (1 - a) * g[o + i * step] + a * y;
                y = g[o + (length - 1) * step];
                for (int i = length - 1; i >= 0; i--)
                {
                    double x = g[o + i * step];
                    y = (1 - a) * x + a * y;
                    g[o + i * step] = (causal[i] + y - (1 - a) * x) / (1 + a);
                }
            }
        }

        /// <summary>The mean over the w x h window around each pixel, one axis after the other.</summary>
        private static double[] BoxMean(double[] g, int width, int height, int w, int h)
        {
            var rowMean = new double[g.Length];
            var mean = new double[g.Length];
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                {
                    double sum = 0;
                    for (int dc = -(w / 2); dc < w - w / 2; dc++)
                        sum += g[r * width + Mirror(c + dc, width)];
                    rowMean[r * width + c] = sum / w;
                }
            for (int r = 0; r < height; r++)
                for (int c = 0; c < width; c++)
                {
                    double sum = 0;
                    for (int dr = -(h / 2); dr < h - h / 2; dr++)
                        sum += rowMean[Mirror(r + dr, height) * width + c];
                    mean[r * width + c] = sum / h;
                }
            return mean;
        }

        public static void MeanImage(HObject image, out HObject imageMean, HTuple maskWidth, HTuple maskHeight)
        {
            imageMean = Map<ImageData>(image, "MeanImage", img => img.WithGray(BoxMean(img.Gray, img.Width, img.Height, maskWidth.I, maskHeight.I)));
        }

        /// <summary>The local standard deviation in the width x height window.</summary>
        public static void DeviationImage(HObject image, out HObject imageDeviation, HTuple width, HTuple height)
        {
            imageDeviation = Map<ImageData>(image, "DeviationImage", img =>
            {
                double[] mean = BoxMean(img.Gray, img.Width, img.Height, width.I, height.I);
                double[] meanSquare = BoxMean(img.Gray.Select(g => g * g).ToArray(), img.Width, img.Height, width.I, height.I);
                return img.WithGray(mean.Select((m, i) => Math.Sqrt(Math.Max(0, meanSquare[i] - m * m))).ToArray());
            });
        }

        /// <summary>Only "sum_sqrt" with a 3 x 3 mask: sqrt(gx² + gy²) / 4 of the Sobel sums.</summary>
        public static void SobelAmp(HObject image, out HObject edgeAmplitude, HTuple filterType, HTuple size)
        {
            // filterType and size are ignored here; HALCON also offers other types such as
            // "sum_abs", "x" and "y", and masks larger than 3 x 3.
            edgeAmplitude = Map<ImageData>(image, "SobelAmp", img =>
            {
                var gray = new double[img.Gray.Length];
                Func<int, int, double> at = (r, c) => img[Mirror(r, img.Height), Mirror(c, img.Width)];
                for (int r = 0; r < img.Height; r++)
                    for (int c = 0; c < img.Width; c++)
                    {
                        double gx = at(r - 1, c + 1) + 2 * at(r, c + 1) + at(r + 1, c + 1) - at(r - 1, c - 1) - 2 * at(r, c - 1) - at(r + 1, c - 1);
                        double gy = at(r + 1, c - 1) + 2 * at(r + 1, c) + at(r + 1, c + 1) - at(r - 1, c - 1) - 2 * at(r - 1, c) - at(r - 1, c + 1);
                        gray[r * img.Width + c] = Math.Sqrt(gx * gx + gy * gy) / 4;
                    }
                return img.WithGray(gray);
            });
        }

        public static void ScaleImage(HObject image, out HObject imageScaled, HTuple mult, HTuple add)
        {
            // Results are neither rounded nor clipped to the image type here, unlike HALCON, which
            // clips byte results to 0..255.
            imageScaled = Map<ImageData>(image, "ScaleImage", img => img.WithGray(img.Gray.Select(g => g * mult.D + add.D).ToArray()));
        }

        /// <summary>Stretches the gray values on the domain to 0..255.</summary>
        public static void ScaleImageMax(HObject image, out HObject imageScaleMax)
        {
            imageScaleMax = Map<ImageData>(image, "ScaleImageMax", img =>
            {
                var onDomain = img.Domain.Points().Select(p => img[p.Key, p.Value]).DefaultIfEmpty(0).ToList();
                double min = onDomain.Min(), range = Math.Max(onDomain.Max() - min, 1e-12);
                // The result keeps the input's type with unrounded values here, while HALCON
                // returns a byte image.
                return img.WithGray(img.Gray.Select(g => (g - min) * 255 / range).ToArray());
            });
        }

        /// <summary>light: orig >= thresh + offset; dark: orig &lt;= thresh - offset; on both domains.</summary>
        public static void DynThreshold(HObject origImage, HObject thresholdImage, out HObject regionDynThresh, HTuple offset, HTuple lightDark)
        {
            var thresh = FirstImage(thresholdImage, "DynThreshold");
            bool light = lightDark.S == "light";
            regionDynThresh = Wrap(origImage.Of<ImageData>("DynThreshold").Select(img =>
            {
                var domain = img.Domain.Intersect(thresh.Domain);
                return domain.InBox((r, c) => domain.Contains(r, c) && (light ? img[r, c] >= thresh[r, c] + offset.D : img[r, c] <= thresh[r, c] - offset.D));
            }).ToList());
        }

        /// <summary>Inclusive, on the domain.</summary>
        public static void Threshold(HObject image, out HObject region, HTuple minGray, HTuple maxGray)
        {
            region = Wrap(image.Of<ImageData>("Threshold").Select(img =>
            {
                var d = img.Domain;
                return d.InBox((r, c) => d.Contains(r, c) && img[r, c] >= minGray.D && img[r, c] <= maxGray.D);
            }).ToList());
        }

        private static List<double> GrayUnder(RegionData region, ImageData img)
        {
            return region.Intersect(img.Domain).Points().Select(p => img[p.Key, p.Value]).ToList();
        }

        /// <summary>Mean and deviation of the image under each region.</summary>
        public static void Intensity(HObject regions, HObject image, out HTuple mean, out HTuple deviation)
        {
            var img = FirstImage(image, "Intensity");
            var values = regions.Of<RegionData>("Intensity").Select(r => GrayUnder(r, img)).ToList();
            var means = values.Select(v => v.Count == 0 ? 0 : v.Average()).ToArray();
            mean = means;
            deviation = values.Select((v, i) => v.Count == 0 ? 0 : Math.Sqrt(v.Sum(x => (x - means[i]) * (x - means[i])) / v.Count)).ToArray();
        }

        /// <summary>Only percent 0: plain minimum and maximum under each region.</summary>
        public static void MinMaxGray(HObject regions, HObject image, HTuple percent, out HTuple min, out HTuple max, out HTuple range)
        {
            // percent is ignored here; in HALCON a percent above 0 leaves out that share of the
            // darkest and brightest pixels.
            var img = FirstImage(image, "MinMaxGray");
            var values = regions.Of<RegionData>("MinMaxGray").Select(r => GrayUnder(r, img).DefaultIfEmpty(0).ToList()).ToList();
            min = values.Select(v => v.Min()).ToArray();
            max = values.Select(v => v.Max()).ToArray();
            range = values.Select(v => v.Max() - v.Min()).ToArray();
        }

        private static ImageData Painted(ImageData source, ImageData destination)
        {
            double[] g = (double[])destination.Gray.Clone();
            foreach (var p in source.Domain.Points())
                if (p.Key < destination.Height && p.Value < destination.Width)
                    g[p.Key * destination.Width + p.Value] = source[p.Key, p.Value];
            return destination.WithGray(g);
        }

        /// <summary>The source's domain pixels written into a copy of the destination.</summary>
        public static void PaintGray(HObject imageSource, HObject imageDestination, out HObject mixedImage)
        {
            var source = FirstImage(imageSource, "PaintGray");
            mixedImage = Map<ImageData>(imageDestination, "PaintGray", dest => Painted(source, dest));
        }

        /// <summary>Paints in place: the destination object gets the painted element.</summary>
        public static void OverpaintGray(HObject imageDestination, HObject imageSource)
        {
            var source = FirstImage(imageSource, "OverpaintGray");
            var painted = Map<ImageData>(imageDestination, "OverpaintGray", dest => Painted(source, dest));
            imageDestination.Elements.Clear();
            imageDestination.Elements.AddRange(painted.Elements);
        }

        /// <summary>Writes at the rounded positions that lie inside the domain, in place.</summary>
        public static void SetGrayval(HObject image, HTuple row, HTuple column, HTuple grayval)
        {
            var img = FirstImage(image, "SetGrayval");
            double[] g = (double[])img.Gray.Clone();
            for (int i = 0; i < row.Length; i++)
            {
                int r = (int)Math.Round(row.Num(i)), c = (int)Math.Round(column.Num(i));
                if (img.Domain.Contains(r, c))
                    g[r * img.Width + c] = grayval.Num(grayval.Length == 1 ? 0 : i);
            }
            image.Elements[0] = img.WithGray(g);
        }

        /// <summary>
        /// Plain edge extraction at pixel precision: Sobel amplitude with hysteresis (parts above
        /// low that reach high), returned as the border contours of those parts.
        /// </summary>
        public static void EdgesSubPix(HObject image, out HObject edges, HTuple filter, HTuple alpha, HTuple low, HTuple high)
        {
            HObject amplitude, strong, parts;
            // filter and alpha are ignored here, and the contours run along the pixel borders of
            // the thresholded parts; HALCON returns subpixel-precise edges.
            SobelAmp(image, out amplitude, "sum_sqrt", 3);
            Threshold(amplitude, out strong, low, double.MaxValue);
            Connection(strong, out parts);
            var img = FirstImage(amplitude, "EdgesSubPix");
            var kept = parts.Of<RegionData>("EdgesSubPix").Where(p => p.Points().Any(q => img[q.Key, q.Value] >= high.D));
            GenContourRegionXld(Wrap(kept.ToList()), out edges, "border");
        }
    }
}
