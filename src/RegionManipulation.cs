using HalconDotNet;

namespace Cytatec.Alg.AlgHalconLib.Utils
{
    public static class RegionManipulation
    {
        /// <summary>
        /// Regions less than distance pixels apart become one element, the union of their own
        /// pixels; the others stay as they are. Each region grows by half the distance, kept
        /// inside the width x height frame, and every connected part of the grown area gathers the
        /// regions it covers. A distance of 0 leaves the regions as they are.
        /// </summary>
        public static void ConnectRegionsByDistance(HObject regions, double distance, int width, int height, out HObject connected)
        {
            if (distance <= 0)
            {
                connected = regions.CopyObj(1, -1);
                return;
            }

            HObject grown, frame, grownInFrame, grownUnion, clusters;
            HOperatorSet.DilationCircle(regions, out grown, distance / 2);
            HOperatorSet.GenRectangle1(out frame, 0, 0, height - 1, width - 1);
            HOperatorSet.Intersection(grown, frame, out grownInFrame);
            HOperatorSet.Union1(grownInFrame, out grownUnion);
            HOperatorSet.Connection(grownUnion, out clusters);
            // Each cluster keeps only the pixels of the regions themselves, not the grown area.
            HOperatorSet.Intersection(clusters, regions, out connected);

            grown.Dispose();
            frame.Dispose();
            grownInFrame.Dispose();
            grownUnion.Dispose();
            clusters.Dispose();
        }
    }
}
