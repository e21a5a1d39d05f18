/*
 * Runs the plug-in as the host would and checks the results. Helpers imported from TestHost build
 * synthetic frames and joints, run the algorithm and read each joint's measurements by name. Other
 * tests check the order of parameters, measurements and tuning steps, and that the overlays draw.
 * The last test checks three public HALCON helpers on one-row uint2 images, built with Image and
 * read back pixel by pixel with Gray.
 */
using System.Drawing;
using System.Linq;
using Cytatec.Alg.XT2600;
using Cytatec.Algorithms;
using Cytatec.Common.Windows.Forms.Rendering;
using Cytatec.Imaging.Rendering;
using HalconDotNet;
using Xunit;
using static VoidReferenceDetection.Tests.TestHost;

namespace VoidReferenceDetection.Tests
{
    /// <summary>What the host does with the plug-in: run it, read the measurements, draw the overlays.</summary>
    public class AlgorithmTests
    {
        [Fact]
        public void ExecuteMarksTheJointWithOneDarkVoidAsDefect()
        {
            var joint = Run(OneVoid());

            // A rule-1 defect flag of 1 comes with exactly one void counted under the same rule.
            Assert.Equal(1, joint.Value("Ausschuss_Rule_1"));
            Assert.Equal(1, joint.Value("NumberVoids_Rule_1"));
        }

        [Fact]
        public void ParametersComeInTheDocumentedBlockOrder()
        {
            var names = ((ITuningParameters)new VoidReferenceDetectionAlgorithmTuningParameters()).Parameters.Select(p => p.Name).ToArray();

            // The indices fix the block sizes: 27 general parameters (0–26), then 9 exclusion
            // windows of 6 parameters each (27–80). Then come 120 ROI points as X,Y pairs
            // (81–320), 12 rules of 6 parameters each (321–392) and 20 exclusion-polygon points
            // (393–432), 433 in all.
            Assert.Equal(433, names.Length);
            Assert.Equal("Dynamical_Treshold_UFO", names[0]);
            Assert.Equal("ExclusionWinCenterX_1", names[27]);
            Assert.Equal("ExclusionWinSmooth_9", names[80]);
            Assert.Equal("PointX_1", names[81]);
            Assert.Equal("PointY_1", names[82]);
            Assert.Equal("AreaThresh_sqmm_1", names[321]);
            Assert.Equal("NumberCasesThresh_12", names[392]);
            Assert.Equal("PointXExcl_1", names[393]);
            Assert.Equal("PointYExcl_20", names[432]);
        }

        [Fact]
        public void MeasurementDescriptionsAreGroupedByKindThenRuleWithTheUfoItemsLast()
        {
            var names = new VoidReferenceDetectionAlgorithm().MeasurementDescriptions().Select(d => d.Name).ToArray();

            // 6 kinds of 12 rules fill indices 0–71, each kind in a run of 12 (Ausschuss 0–11,
            // NumberVoids 12–23, up to AreaOfGreatestContrast 60–71). The 5 UFO items follow: 72 +
            // 5 = 77.
            Assert.Equal(77, names.Length);
            Assert.Equal("Ausschuss_Rule_1", names[0]);
            Assert.Equal("Ausschuss_Rule_12", names[11]);
            Assert.Equal("NumberVoids_Rule_1", names[12]);
            Assert.Equal("AreaOfGreatestContrast_Rule_12", names[71]);
            Assert.Equal(new[] { "NumberUFOs", "GreatestUFOArea", "TotalUFOArea", "GreatestContrastUFO", "AreaOfGreatestContrastUFO" }, names.Skip(72));
        }

        [Fact]
        public void TuningStepsComeInOrderAndAWindowStepDrawsItsOwnWindow()
        {
            // Window 2 centred 20 % of the width left of the joint: 40 px, with half-lengths of 10 px.
            var algorithm = Algorithm(OneVoid(), SquareRoi.Concat(new[] { "ExclusionWinCenterX_2=-20", "ExclusionWinLength1_2=5", "ExclusionWinLength2_2=5" }), new PointF(100, 100));
            var steps = algorithm.TuningSteps;

            Assert.Equal(new[] { "ROIPoints", "ROITransform", "UFO_Detection", "Void_Detection", "Void_Selection" }
                .Concat(Enumerable.Range(1, 9).Select(i => "ExclusionWindow" + i)).Concat(new[] { "ExclusionPoly" })
                .Concat(Enumerable.Range(1, 12).Select(i => "Rule" + i)), steps.Select(s => s.Name));
            var roiPoints = steps[0].Parameters.Select(p => p.Name).ToArray();
            // ROIPoints lists its points backwards, Y before X in each pair, so it starts at
            // PointY_120 and ends at PointX_1.
            Assert.Equal(new[] { "PointY_120", "PointX_120", "PointY_119" }, roiPoints.Take(3));
            Assert.Equal("PointX_1", roiPoints.Last());

            // Overlays are read after Execute from steps fetched before it. Single makes the test
            // fail unless each window step draws exactly one GreenYellow outline.
            algorithm.Execute();
            System.Func<string, PathOutlineMarker> window = name => steps.Single(s => s.Name == name).GetOverlays()
                .OfType<PathOutlineMarker>().Single(m => m.Color == Color.GreenYellow);
            // Window 2 is centred at column 100 - 40 = 60, so it spans columns 50–70 and rows
            // 90–110. Window 1 keeps its unset values, and its outline has no points.
            Assert.Equal(new RectangleF(50, 90, 20, 20), window("ExclusionWindow2").Path.GetBounds());
            Assert.Equal(0, window("ExclusionWindow1").Path.PointCount);
        }

        [Fact]
        public void Rule1FiresOnlyOnTheJointWithTheVoidAndReportsItsAreaInSqmm()
        {
            // A radius-8 disc at row 100, column 60, 3000 levels darker than the 20000 background,
            // with 0.02 mm pixels. The first joint sits on it, the second 90 px to the right on
            // the same row.
            var frame = Frame((r, c) => Disc(r, c, 100, 60, 8) ? 17000 : 20000, 0.02);
            var algorithm = Algorithm(frame, SquareRoi.Concat(Rule1), new PointF(60, 100), new PointF(150, 100));

            algorithm.Execute();

            var joints = algorithm.ExchangeData.InspectionItems.ToArray();
            Assert.Equal(1, joints[0].Value("Ausschuss_Rule_1"));
            Assert.Equal(0, joints[1].Value("Ausschuss_Rule_1"));
            Assert.Equal(0, joints[1].Value("NumberVoids_Rule_1"));
            // 201 px of 0.02 x 0.02 mm.
            Assert.InRange(joints[0].Value("GreatestVoidArea_Rule_1").Value, 0.072, 0.088);
            Assert.InRange(joints[0].Value("GreatestContrast_Rule_1").Value, 7, 9.5);
        }

        [Fact]
        public void ABrightParticleIsCountedAsUfoWithItsAreaAndAPositiveContrast()
        {
            // The radius-4 bright disc covers about 50 px (π·16), inside 30–60. As the only UFO,
            // its area is both greatest and total, and rule 1 does not fire.
            var joint = Run(Frame((r, c) => Disc(r, c, 100, 100, 4) ? 24000 : 20000));

            Assert.Equal(1, joint.Value("NumberUFOs"));
            Assert.InRange(joint.Value("GreatestUFOArea").Value, 30, 60);
            Assert.Equal(joint.Value("GreatestUFOArea"), joint.Value("TotalUFOArea"));
            Assert.True(joint.Value("GreatestContrastUFO") > 0);
            Assert.Equal(0, joint.Value("Ausschuss_Rule_1"));
        }

        [Fact]
        public void OverlaysAfterARunShowTheFiringRuleInRedAndDraw()
        {
            var algorithm = Algorithm(OneVoid(), SquareRoi.Concat(Rule1), new PointF(100, 100));
            algorithm.Execute();

            var rule1 = algorithm.TuningSteps.Single(s => s.Name == "Rule1").GetOverlays();
            Assert.Contains(rule1.OfType<PathOutlineMarker>(), m => m.Color == Color.Red && m.Path.PointCount > 0);
            // Only checks that the summary, void-edge and rule-1 overlays draw without throwing;
            // no pixel is inspected.
            using (var bitmap = new Bitmap(202, 202))
            using (var graphics = Graphics.FromImage(bitmap))
                foreach (IRenderingItem item in algorithm.GetSummaryTuningOveralys().Concat(algorithm.GetVoidEdgeOverlay()).Concat(rule1))
                    item.Render(graphics);
        }

        /// <summary>
        /// Every row coordinate is 0 and columns run 0 to n-1, so gray[i] lands in column i of a
        /// one-row image.
        /// </summary>
        private static HObject Image(params double[] gray)
        {
            HObject image;
            HOperatorSet.GenImageConst(out image, "uint2", gray.Length, 1);
            HOperatorSet.SetGrayval(image, new HTuple(new double[gray.Length]), new HTuple(Enumerable.Range(0, gray.Length).Select(i => (double)i).ToArray()), gray);
            return image;
        }

        /// <summary>
        /// Each column's value is the mean intensity of a one-pixel rectangle; dummy takes the
        /// outputs that are not needed.
        /// </summary>
        private static double[] Gray(HObject image)
        {
            HTuple width, dummy, mean;
            HOperatorSet.GetImagePointer1(image, out dummy, out dummy, out width, out dummy);
            return Enumerable.Range(0, width.I).Select(c =>
            {
                HObject pixel;
                HOperatorSet.GenRectangle1(out pixel, 0, c, 0, c);
                HOperatorSet.Intensity(pixel, image, out mean, out dummy);
                return mean.D;
            }).ToArray();
        }

        [Fact]
        public void PublicHelpersClipGrowAndAdaptGrayValues()
        {
            HObject clipped;
            VoidReferenceDetectionAlgorithm.ClipGrayvalues(Image(100, 32000, 40000), out clipped, 32000);
            Assert.Equal(new double[] { 100, 32000, 32000 }, Gray(clipped));

            HObject regions, mask, grown;
            HOperatorSet.GenRectangle1(out regions, 0, 0, 0, 4);
            HOperatorSet.GenRectangle1(out mask, 0, 2, 0, 2);
            // A seed inside the 5-pixel line (row 0, columns 0–4) returns all 5 pixels; a seed at
            // (5,5), outside it, returns an empty region.
            VoidReferenceDetectionAlgorithm.Grassfire(regions, mask, out grown);
            HTuple area, row, col;
            HOperatorSet.AreaCenter(grown, out area, out row, out col);
            Assert.Equal(5, area.I);
            HOperatorSet.GenRectangle1(out mask, 5, 5, 5, 5);
            VoidReferenceDetectionAlgorithm.Grassfire(regions, mask, out grown);
            HOperatorSet.AreaCenter(grown, out area, out row, out col);
            Assert.Equal(0, area.I);

            HObject adapted1, adapted2;
            // Both images end up within 30–200: the larger of the minima (10, 30) and the smaller
            // of the maxima (250, 200). So 10 rises to 30 and 250 drops to 200.
            VoidReferenceDetectionAlgorithm.AdaptMinMaxGrayLevel(Image(10, 100, 200), Image(30, 150, 250), out adapted1, out adapted2);
            Assert.Equal(new double[] { 30, 100, 200 }, Gray(adapted1));
            Assert.Equal(new double[] { 30, 150, 200 }, Gray(adapted2));
        }
    }
}
