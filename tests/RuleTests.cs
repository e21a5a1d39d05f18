/*
 * Each test runs the void detection algorithm on a 202 x 202 frame drawn in code, through
 * TestHost, and reads the measurements of the joint at (100, 100) by name. Run always adds the 80
 * x 80 ROI and rule 1, so a test only names the settings it changes. Most tests compare two runs,
 * or the two cases of a theory, that differ in one setting and show how the void count or the
 * defect flag moves. The last test calls Execute several times on one algorithm.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cytatec.Algorithms.Imaging;
using Xunit;
using static VoidReferenceDetection.Tests.TestHost;

namespace VoidReferenceDetection.Tests
{
    /// <summary>The exclusions, ROI, rules and selections that the runs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Both smoothing widths must still give an empty result when the window covers the void.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(5)]
        public void AnExclusionWindowOverTheVoidRemovesIt(int smooth)
        {
            // Half-lengths of 6 % of the width: 12 px around the joint.
            var joint = Run(OneVoid(), "ExclusionWinLength1_1=6", "ExclusionWinLength2_1=6", "ExclusionWinSmooth_1=" + smooth);

            Assert.Equal(0, joint.Value("Ausschuss_Rule_1"));
            Assert.Equal(0, joint.Value("NumberVoids_Rule_1"));
        }

        [Fact]
        public void TheExclusionPolygonOverTheVoidRemovesIt()
        {
            // The corners are offsets from the joint, like the ROI's: a 24 x 24 square that covers
            // the radius-6 void at the joint.
            var joint = Run(OneVoid(), "PointXExcl_1=-12", "PointYExcl_1=-12", "PointXExcl_2=12", "PointYExcl_2=-12",
                "PointXExcl_3=12", "PointYExcl_3=12", "PointXExcl_4=-12", "PointYExcl_4=12");

            Assert.Equal(0, joint.Value("Ausschuss_Rule_1"));
        }

        [Fact]
        public void AJointWithFewerThanThreeRoiPointsIsSkipped()
        {
            // Take(4) keeps only the first two ROI points. Algorithm is called directly because
            // Run would add the full square.
            var algorithm = Algorithm(OneVoid(), Rule1.Concat(SquareRoi.Take(4)), new PointF(100, 100));
            algorithm.Execute();
            var joint = algorithm.ExchangeData.InspectionItems.Single();

            // NumberUFOs reads 0, but the rule measurements stay null: a skipped joint gets no
            // rule values at all, not zeros.
            Assert.Equal(0, joint.Value("NumberUFOs"));
            Assert.Null(joint.Value("Ausschuss_Rule_1"));
            Assert.Null(joint.Value("NumberVoids_Rule_1"));
        }

        [Fact]
        public void PolygonTranslateMovesTheRoiOffTheVoid()
        {
            // The shifted ROI no longer covers the void at the joint, so rule 1 finds no defect.
            Assert.Equal(0, Run(OneVoid(), "PolygonTranslateX=60").Value("Ausschuss_Rule_1"));
        }

        [Fact]
        public void RulesReadTheirBoundsInEitherOrderAndAnInactiveRuleReportsZeros()
        {
            // Rule 2 puts its lower bounds in the names that rule 1 uses for upper bounds. Rule 3
            // is given no settings at all.
            var joint = Run(OneVoid(), "AreaThresh_sqmm_2=1000", "AreaThresh2_sqmm_2=0", "ContrastThresh_perc_2=100", "ContrastThresh2_perc_2=0", "NumberCasesThresh_2=1");

            Assert.Equal(1, joint.Value("Ausschuss_Rule_1"));
            // Each of the six measurement kinds must match between rule 1 and rule 2.
            foreach (string kind in new[] { "Ausschuss", "NumberVoids", "GreatestVoidArea", "TotalVoidArea", "GreatestContrast", "AreaOfGreatestContrast" })
                Assert.Equal(joint.Value(kind + "_Rule_1"), joint.Value(kind + "_Rule_2"));
            Assert.Equal(0, joint.Value("Ausschuss_Rule_3"));
            Assert.Equal(0, joint.Value("NumberVoids_Rule_3"));
            Assert.Equal(0, joint.Value("GreatestContrast_Rule_3"));
        }

        [Fact]
        public void FewerVoidsThanNumberCasesGiveNoDefectButAreCounted()
        {
            // The one void is still counted, but rule 1 now needs two.
            var joint = Run(OneVoid(), "NumberCasesThresh_1=2");

            Assert.Equal(0, joint.Value("Ausschuss_Rule_1"));
            Assert.Equal(1, joint.Value("NumberVoids_Rule_1"));
        }

        [Theory]
        [InlineData(10, 1)]
        [InlineData(35, 0)]
        public void TheEnvironmentRuleFiresOnlyOnVoidsCloseTogether(int spacing, int defect)
        {
            // Three discs of radius 3 in one row: spacing 10 puts them at columns 90, 100 and 110,
            // spacing 35 at 65, 100 and 135. Both sets lie inside the ROI's columns 60 to 140.
            var frame = Frame((r, c) => Enumerable.Range(-1, 3).Any(i => Disc(r, c, 100, 100 + i * spacing, 3)) ? 17000 : 20000);
            var joint = Run(frame, "NumberCasesThresh_1=3", "EnvironmentSizeThresh_sqmm_1=900");

            Assert.Equal(defect, joint.Value("Ausschuss_Rule_1"));
            // Without the environment setting, all three voids are counted at either spacing. Only
            // the defect depends on how close they are.
            Assert.Equal(3, Run(frame, "NumberCasesThresh_1=3").Value("NumberVoids_Rule_1"));
        }

        [Theory]
        [InlineData(10, 1)]
        [InlineData(20, 0)]
        public void AVoidBelowMinVoidPixelIsDropped(int minPixel, int voids)
        {
            // A disc of radius 2 has 13 px.
            var joint = Run(Frame((r, c) => Disc(r, c, 100, 100, 2) ? 17000 : 20000), "Min_Void_Pixel=" + minPixel);

            Assert.Equal(voids, joint.Value("NumberVoids_Rule_1"));
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(20, 0)]
        public void AThinDarkLineIsDroppedByForm(int form, int voids)
        {
            // A bar 3 px tall and 70 px long (columns 65 to 134). It passes with Form=0 and is
            // dropped with Form=20.
            var joint = Run(Frame((r, c) => r >= 99 && r <= 101 && c >= 65 && c <= 134 ? 17000 : 20000), "Form=" + form);

            Assert.Equal(voids, joint.Value("NumberVoids_Rule_1"));
        }

        [Fact]
        public void ConnectNeighboringVoidsMeasuresTwoNearVoidsAsOneCluster()
        {
            // Discs of radius 4 at columns 94 and 106 leave a 3 px gap between their edges, at
            // columns 99 to 101.
            var frame = Frame((r, c) => Disc(r, c, 100, 94, 4) || Disc(r, c, 100, 106, 4) ? 17000 : 20000);
            var apart = Run(frame);
            var joined = Run(frame, "ConnectNeighboringVoids_mm=6");

            Assert.Equal(2, apart.Value("NumberVoids_Rule_1"));
            Assert.Equal(1, joined.Value("NumberVoids_Rule_1"));
            // The joined cluster's area equals the sum of the two separate areas, so the gap adds
            // no area.
            Assert.Equal(apart.Value("TotalVoidArea_Rule_1"), joined.Value("GreatestVoidArea_Rule_1"));
        }

        [Fact]
        public void TheGradientCheckDropsASoftEdgedVoidAndKeepsASharpOne()
        {
            // A cone 3000 deep with a radius of 12 px left of the joint, a sharp disc right of it.
            var frame = Frame((r, c) => Disc(r, c, 100, 120, 6) ? 17000
                : 20000 - 3000 * System.Math.Max(0, 1 - System.Math.Sqrt((r - 100) * (r - 100) + (c - 80) * (c - 80)) / 12));

            // Without the gradient settings, the soft cone and the sharp disc are both counted.
            Assert.Equal(2, Run(frame).Value("NumberVoids_Rule_1"));
            var joint = Run(frame, "VoidGradientThresh=600", "VoidGradientSize=3", "VoidGradientMatch=0.5");
            Assert.Equal(1, joint.Value("NumberVoids_Rule_1"));
            // The range fits the sharp disc, which has 113 px at radius 6. The cone is wider, with
            // a radius of 12.
            Assert.InRange(joint.Value("GreatestVoidArea_Rule_1").Value, 100, 130);
        }

        [Fact]
        public void AVoidInABackgroundAbove32000IsFoundOnlyWithTheRawImage()
        {
            var frame = Frame((r, c) => Disc(r, c, 100, 100, 6) ? 37000 : 40000);

            // The same 3000 dip as in OneVoid, but on a background of 40000. The default run finds
            // no void.
            Assert.Equal(0, Run(frame).Value("NumberVoids_Rule_1"));
            Assert.Equal(1, Run(frame, "UseRawImage=true").Value("NumberVoids_Rule_1"));
        }

        [Fact]
        public void ASecondExecuteGivesTheSameMeasurementsAndFollowsNewExchangeData()
        {
            var algorithm = Algorithm(OneVoid(), SquareRoi.Concat(Rule1), new PointF(100, 100));
            // The joint is taken before Execute. The same item object holds the measurements after
            // each run.
            var joint = algorithm.ExchangeData.InspectionItems.Single();
            algorithm.Execute();
            var first = joint.Measurements.Select(m => m.Value).ToArray();

            algorithm.Execute();

            Assert.Equal(first, joint.Measurements.Select(m => m.Value));
            Assert.Equal(1, joint.Value("Ausschuss_Rule_1"));

            // More joints, and the first one elsewhere: the run takes the new count and positions.
            algorithm.ExchangeData = new FrameInspectionData(OneVoid(), new List<IFrameInspectionItem>
            {
                new FrameInspectionItem("J1", new PointF(40, 40)), new FrameInspectionItem("J2", new PointF(100, 100)),
            });
            // J1 at (40, 40) is 60 px from the void on each axis, beyond the ±40 ROI. J2 at (100,
            // 100) still covers the void.
            algorithm.Execute();

            var joints = algorithm.ExchangeData.InspectionItems.ToArray();
            Assert.Equal(0, joints[0].Value("Ausschuss_Rule_1"));
            Assert.Equal(1, joints[1].Value("Ausschuss_Rule_1"));
        }
    }
}
