using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cytatec.Alg.XT2600;
using Cytatec.Algorithms;
using Cytatec.Algorithms.Imaging;
using Cytatec.Imaging;

namespace VoidReferenceDetection.Tests
{
    /// <summary>Does the host's part for the tests: frames drawn in code, parameters set by name.</summary>
    internal static class TestHost
    {
        /// <summary>An 80 x 80 px ROI around the joint.</summary>
        public static readonly string[] SquareRoi =
        {
            "PointX_1=-40", "PointY_1=-40", "PointX_2=40", "PointY_2=-40",
            "PointX_3=40", "PointY_3=40", "PointX_4=-40", "PointY_4=40",
        };

        /// <summary>Rule 1 fires on one void of up to 1000 area units with a contrast up to 100 %.</summary>
        public static readonly string[] Rule1 = { "AreaThresh2_sqmm_1=1000", "ContrastThresh2_perc_1=100", "NumberCasesThresh_1=1" };

        public static bool Disc(int r, int c, int row, int col, double radius)
        {
            return (r - row) * (r - row) + (c - col) * (c - col) <= radius * radius;
        }

        /// <summary>A 16-bit 202 x 202 frame, so that 1 % of its width or height is 2 px.</summary>
        public static Frame Frame(Func<int, int, double> gray, double resolution = 0)
        {
            const int size = 202;
            var pixels = new ushort[size * size];
            for (int r = 0; r < size; r++)
                for (int c = 0; c < size; c++)
                    pixels[r * size + c] = (ushort)Math.Round(gray(r, c));
            return new Frame(size, size, pixels, new FrameInfos { BitsPerPixel = 16, ResolutionX = resolution, ResolutionY = resolution });
        }

        /// <summary>Background 20000 with a disc 3000 darker of radius 6 at (100, 100).</summary>
        public static Frame OneVoid()
        {
            return Frame((r, c) => Disc(r, c, 100, 100, 6) ? 17000 : 20000);
        }

        /// <summary>The algorithm with the settings ("Name=Value") and one joint (J1, J2, ...) at each (x, y).</summary>
        public static VoidReferenceDetectionAlgorithm Algorithm(Frame frame, IEnumerable<string> settings, params PointF[] joints)
        {
            var algorithm = new VoidReferenceDetectionAlgorithm();
            Set(algorithm, settings);
            algorithm.ExchangeData = new FrameInspectionData(frame,
                joints.Select((p, i) => (IFrameInspectionItem)new FrameInspectionItem("J" + (i + 1), p)).ToList());
            return algorithm;
        }

        public static void Set(VoidReferenceDetectionAlgorithm algorithm, IEnumerable<string> settings)
        {
            var parameters = ((ITuningParameters)algorithm.TuningParameters).Parameters;
            foreach (string setting in settings)
            {
                string[] nameValue = setting.Split('=');
                var parameter = parameters.Single(p => p.Name == nameValue[0]);
                if (parameter is TuningBoolParameter)
                    ((TuningBoolParameter)parameter).Value = bool.Parse(nameValue[1]);
                else
                    ((TuningDoubleParameter)parameter).Value = double.Parse(nameValue[1], System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Runs the algorithm on the frame with one joint at (100, 100) and returns that joint.</summary>
        public static IFrameInspectionItem Run(Frame frame, params string[] settings)
        {
            var algorithm = Algorithm(frame, SquareRoi.Concat(Rule1).Concat(settings), new PointF(100, 100));
            algorithm.Execute();
            return algorithm.ExchangeData.InspectionItems.Single();
        }

        public static double? Value(this IFrameInspectionItem item, string name)
        {
            return item.Measurements[name].Value;
        }
    }
}
