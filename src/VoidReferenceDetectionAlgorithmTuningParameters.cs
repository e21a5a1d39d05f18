/*
 * Builds and exposes the tuning parameters of a void detection step: scalar settings for UFO and
 * void finding, edges, gradients and a polygon transform, plus fixed-size arrays for nine
 * exclusion windows, a 120-point outline polygon, a 20-point exclusion polygon and twelve rules.
 * The constructor creates every parameter object and array, and the Parameters getter only reads
 * them, so construction must come first. The getter flattens everything into one array in a fixed
 * order: scalars, then the window block, outline points, rule block and exclusion points, each
 * block interleaved per item. The private constants size both the arrays and the blocks, which
 * keeps the constructor and the getter in step.
 */
using System;
using Cytatec.Algorithms;
using Cytatec.Imaging;
using Cytatec.Common;
using Cytatec.GraphicsProcessing;

namespace Cytatec.Alg.XT2600
{ 
    /// <summary>
    /// Implements ITuningParameters; the public fields can be read and tuned directly, while the
    /// flat list is reachable only through the interface.
    /// </summary>
    public class VoidReferenceDetectionAlgorithmTuningParameters : ITuningParameters
    {
        /// <summary>
        /// Sizes the window arrays in the constructor and the window block of the list.
        /// </summary>
        private const uint num_wins = 9;

        /// <summary>
        /// Sizes PolyXExcl and PolyYExcl and the exclusion point block of the list.
        /// </summary>
        private const uint num_pts_excl = 20;

        /// <summary>
        /// Sizes PolyX and PolyY and the outline point block of the list.
        /// </summary>
        private const uint num_pts = 120;

        /// <summary>
        /// Sizes the six rule arrays and the rule block of the list, read through numRules in both
        /// places.
        /// </summary>
        private const uint num_rules = 12;
        /// <summary>
        /// Exposes the rule count so callers can size per-rule loops without reading the arrays.
        /// </summary>
        public uint numRules { get { return num_rules; } }

        // void finding (void)
        public TuningDoubleParameter DetectDynamicThresholdUFO;

        public TuningDoubleParameter FilterUFO;

        public TuningDoubleParameter DetectMinStructureUFO;

        public TuningDoubleParameter SelectMinAreaPixelUFO;

        /// <summary>
        /// Unlike every other field here, this is a boolean parameter rather than a double.
        /// </summary>
        public TuningBoolParameter UseRawImage;

        public TuningDoubleParameter DetectDynamicThreshold;

        public TuningDoubleParameter FilterVoid;

        public TuningDoubleParameter DetectSegmentContrast;

        public TuningDoubleParameter DetectMinStructure;

        public TuningDoubleParameter SelectPseudosMatch;

        public TuningDoubleParameter SelectMinAreaPixel;

        public TuningDoubleParameter SelectForm;

        public TuningDoubleParameter SelectMeanEntropy;

        public TuningDoubleParameter SelectMeanEntropyWindowSize;

        public TuningDoubleParameter ConnectNeighboringVoids;

        public TuningDoubleParameter EdgeEnable;

        public TuningDoubleParameter EdgeReferenceOffsetTolerance;

        public TuningDoubleParameter EdgeThresholdOffset;

        public TuningDoubleParameter EdgeThreshold;

        // exclusion windows

        public TuningDoubleParameter[] PolyXExcl;

        public TuningDoubleParameter[] PolyYExcl;

        //Window parameters:
        // central point w.r.t.to part centers:
        public TuningDoubleParameter[] mWCentersX;

        public TuningDoubleParameter[] mWCentersY;

        //lengths of rectangles
        public TuningDoubleParameter[] mWLenghts1;

        public TuningDoubleParameter[] mWLenghts2;

        //angle of the rectangle
        public TuningDoubleParameter[] mWAngles;

        public TuningDoubleParameter[] mWRectSmooths;


        // void finding (edges)
        public TuningDoubleParameter[] PolyX;

        public TuningDoubleParameter[] PolyY;

        public TuningDoubleParameter PolyTranslateX;

        public TuningDoubleParameter PolyTranslateY;

        public TuningDoubleParameter PolyRotateAngle;

        public TuningDoubleParameter PolyScaleX;

        public TuningDoubleParameter PolyScaleY;

        //number of rules is always 12

        public TuningDoubleParameter[] AreaThreshLo;

        public TuningDoubleParameter[] AreaThresh;

        public TuningDoubleParameter[] ContrastThreshLo;

        public TuningDoubleParameter[] ContrastThresh;

        public TuningDoubleParameter[] EnvironmentThresh;

        public TuningDoubleParameter[] NumCasesThresh;

        //gradients
        public TuningDoubleParameter VoidGradientMinStrength;

        public TuningDoubleParameter VoidGradientMatch;

        public TuningDoubleParameter VoidGradientMinSize;

        /// <summary>
        /// Explicit interface implementation: it is visible only through an ITuningParameters
        /// reference. Each read builds new arrays, but they hold the same parameter objects the
        /// fields hold. The array order, not the field declaration order, fixes each parameter's
        /// position in the result.
        /// </summary>
        TuningParameter[] ITuningParameters.Parameters
        {
            get
            {

                //--------------------------------------------
                TuningParameter[] tmpParams = new TuningParameter[] {
                DetectDynamicThresholdUFO, 
                DetectMinStructureUFO, 
                SelectMinAreaPixelUFO, 
                FilterUFO, 

                UseRawImage, 
                FilterVoid,
                DetectDynamicThreshold,
                DetectSegmentContrast,
                DetectMinStructure,
                SelectPseudosMatch,
                SelectMinAreaPixel,
                SelectForm,
                SelectMeanEntropy,
                SelectMeanEntropyWindowSize,
                EdgeEnable,
                EdgeReferenceOffsetTolerance,
                EdgeThresholdOffset,
                EdgeThreshold,
                ConnectNeighboringVoids,
                VoidGradientMinStrength,
                VoidGradientMatch,
                VoidGradientMinSize,
                
                PolyTranslateX,
                PolyTranslateY,
                PolyRotateAngle,
                PolyScaleX,
                PolyScaleY,
                };

                // The six per-window arrays form the window block: 6 × 9 = 54 entries after the 27
                // scalars, for 81 in all.
                UInt32 num = 6;
                // The fields are public, so an array replaced by a shorter one makes the loops
                // below throw IndexOutOfRangeException; a null array throws
                // NullReferenceException.
                TuningParameter[] parameters = new TuningParameter[tmpParams.Length + num * num_wins];
                for (int i = 0; i < tmpParams.Length; i++)
                {
                    parameters[i] = tmpParams[i];
                }

                UInt32 count = 0;

                // i steps by six while count steps by one, so window k fills positions 27 + 6k to
                // 32 + 6k: window 0 takes 27 to 32, window 8 takes 75 to 80.
                for (UInt32 i = 0; i < num * num_wins; i += num)
                {
                    parameters[tmpParams.Length + i + 0] = mWCentersX[count];
                    parameters[tmpParams.Length + i + 1] = mWCentersY[count];
                    parameters[tmpParams.Length + i + 2] = mWLenghts1[count];
                    parameters[tmpParams.Length + i + 3] = mWLenghts2[count];
                    parameters[tmpParams.Length + i + 4] = mWAngles[count];
                    parameters[tmpParams.Length + i + 5] = mWRectSmooths[count];
                    ++count;

                }
                // Each block grows the list by allocating a larger array and copying the entries
                // built so far; num is reused as the entry count per item.
                tmpParams = parameters;
                num = 2;
                // Two entries per outline point: 81 + 2 × 120 = 321 entries.
                parameters = new TuningParameter[tmpParams.Length + num * num_pts];

                for (int i = 0; i < tmpParams.Length; i++)
                {
                    parameters[i] = tmpParams[i];
                }

                count = 0;

                // Point k puts its X at 81 + 2k and its Y right after, so the last point, 119,
                // takes 319 and 320.
                for (UInt32 i = 0; i < num * num_pts; i += num)
                {

                    parameters[tmpParams.Length + i + 0] = PolyX[count];
                    parameters[tmpParams.Length + i + 1] = PolyY[count];
                    ++count;
                }
                tmpParams = parameters;
                num = 6;
                // Six entries per rule: 321 + 6 × 12 = 393 entries.
                parameters = new TuningParameter[tmpParams.Length + num * numRules];

                for (int i = 0; i < tmpParams.Length; i++)
                {
                    parameters[i] = tmpParams[i];
                }

                count = 0;

                // Rule k takes positions 321 + 6k to 326 + 6k, in the order area low, area,
                // contrast low, contrast, environment, case count.
                for (UInt32 i = 0; i < num * numRules; i += num)
                {
                    parameters[tmpParams.Length + i + 0] = AreaThreshLo[count];
                    parameters[tmpParams.Length + i + 1] = AreaThresh[count];
                    parameters[tmpParams.Length + i + 2] = ContrastThreshLo[count];
                    parameters[tmpParams.Length + i + 3] = ContrastThresh[count];
                    parameters[tmpParams.Length + i + 4] = EnvironmentThresh[count];
                    parameters[tmpParams.Length + i + 5] = NumCasesThresh[count];
                    ++count;

                }

                tmpParams = parameters;
                num = 2;
                // Two entries per exclusion point: 393 + 2 × 20 = 433 entries.
                parameters = new TuningParameter[tmpParams.Length + num * num_pts_excl];

                for (int i = 0; i < tmpParams.Length; i++)
                {
                    parameters[i] = tmpParams[i];
                }

                count = 0;

                // Exclusion point k puts its X at 393 + 2k and its Y at 394 + 2k, ending at 431
                // and 432.
                for (UInt32 i = 0; i < num * num_pts_excl; i += num)
                {
                    parameters[tmpParams.Length + i + 0] = PolyXExcl[count];
                    parameters[tmpParams.Length + i + 1] = PolyYExcl[count];
                    ++count;
                }
                // With the arrays as the constructor leaves them, the list has 433 entries; a
                // scalar field set to null shows up as a null entry rather than an error.
                return parameters;
            }
        }




        /// <summary>
        /// Creates every scalar parameter and fills each array to its constant size, so that the
        /// Parameters getter finds no null arrays and no short ones.
        /// </summary>
        public VoidReferenceDetectionAlgorithmTuningParameters()
        {
            //UFO parameters
            FilterUFO = new TuningDoubleParameter("Filter_UFO", 1.0, 0.01, 50.0, 0.01);
            DetectDynamicThresholdUFO = new TuningDoubleParameter("Dynamical_Treshold_UFO", 4.0e2, 0.0, 1.0e4, 1.0);
            DetectMinStructureUFO = new TuningDoubleParameter("Min_Structure_UFO", 1.0, 0.0, 5.0, 0.5);
            SelectMinAreaPixelUFO = new TuningDoubleParameter("Min_UFO_Pixel", 10.0, 0.0, 500.0, 1.0);

            UseRawImage = new TuningBoolParameter("UseRawImage", false);
            //the other parameters
            FilterVoid = new TuningDoubleParameter("Filter_Void", 0.04, 0.01, 50.0, 0.01);
            DetectDynamicThreshold = new TuningDoubleParameter("Dynamical_Treshold", 4.0e2, 0.0, 1.0e4, 1.0);
            DetectSegmentContrast = new TuningDoubleParameter("Void_Contrast", 200f, 0.0f, 1000.0f, 1.0f);
            DetectMinStructure = new TuningDoubleParameter("Min_Structure", 1.0, 0.0, 5.0, 0.5);
            SelectPseudosMatch = new TuningDoubleParameter("Traind_Pseudos_Matching", 0.9, 0.0, 1.0, 0.05);
            SelectMinAreaPixel = new TuningDoubleParameter("Min_Void_Pixel", 10.0, 0.0, 500.0, 1.0);
            SelectForm = new TuningDoubleParameter("Form", 20.0, 0.0, 100, 0.1);
            SelectMeanEntropy = new TuningDoubleParameter("MeanEntropy", 0.0, 0.0, 100.0, 1.0);
            SelectMeanEntropyWindowSize = new TuningDoubleParameter("MeanEntropyWindowSize", 1.0, 1.0, 30.0, 1.0);
            ConnectNeighboringVoids = new TuningDoubleParameter("ConnectNeighboringVoids_mm", 0.0, 0.0, 20.0, .1);

            //new gradients
            VoidGradientMinStrength = new TuningDoubleParameter("VoidGradientThresh", 10.0, 0.0, 65535.0, 1.0);
            VoidGradientMatch = new TuningDoubleParameter("VoidGradientMatch", 0.0, 0.0, 1, 0.01);
            VoidGradientMinSize = new TuningDoubleParameter("VoidGradientSize", 1.0, 1, 50, 1.0);

            EdgeEnable = new TuningDoubleParameter("Enable_Edge_Detection", 0.0, 0.0, 1.0, 1.0);
            EdgeReferenceOffsetTolerance = new TuningDoubleParameter("Edge_Width", 2.0, 1.0, 10.0, 1.0);
            EdgeThresholdOffset = new TuningDoubleParameter("Edge_Offset", 10.0, 1.0, 150.0, 1.0);
            EdgeThreshold = new TuningDoubleParameter("Edge_Treshold", 15.0, 1.0, 150.0, 1.0);

            PolyTranslateX = new TuningDoubleParameter("PolygonTranslateX", 0.0, -200.0, 200.0, 1.0);
            PolyTranslateY = new TuningDoubleParameter("PolygonTranslateY", 0.0, -200.0, 200, 1);
            PolyRotateAngle = new TuningDoubleParameter("PolygonRotateAngle", 0.0, -5, 5, 0.1);
            PolyScaleX = new TuningDoubleParameter("PolygonScaleX", 1.0, 0.8, 1.2, 0.005);
            // Lookups by parameter name must use this exact string, which differs in form from the
            // one given to PolyScaleX.
            PolyScaleY = new TuningDoubleParameter("PolySgoncaleY", 1.0, 0.8, 1.2, 0.005);

            //window exclusions
            mWCentersX = new TuningDoubleParameter[num_wins];
            mWCentersY = new TuningDoubleParameter[num_wins];
            mWLenghts1 = new TuningDoubleParameter[num_wins];
            mWLenghts2 = new TuningDoubleParameter[num_wins];
            mWAngles = new TuningDoubleParameter[num_wins];
            mWRectSmooths = new TuningDoubleParameter[num_wins];

            for (uint i = 0; i < num_wins; i++)
            {

                // Names are 1-based while indices are 0-based, so index 0 becomes
                // ExclusionWinCenterX_1 and index 8 becomes ExclusionWinCenterX_9.
                string name = "ExclusionWinCenterX_" + (i + 1).ToString();

                mWCentersX[i] = new TuningDoubleParameter(name, 0.0, -90, 90, .1);
                name = "ExclusionWinCenterY_" + (i + 1).ToString();
                mWCentersY[i] = new TuningDoubleParameter(name, 0.0, -90, 90, .1);


                name = "ExclusionWinLength1_" + (i + 1).ToString();
                mWLenghts1[i] = new TuningDoubleParameter(name, 0.0, 0.0, 100, .1);
                name = "ExclusionWinLength2_" + (i + 1).ToString();
                mWLenghts2[i] = new TuningDoubleParameter(name, 0.0, 0.0, 100, .1);

                name = "ExclusionWinAngle_" + (i + 1).ToString();
                mWAngles[i] = new TuningDoubleParameter(name, 0.0, 0.0, 180, .5);



                // The name is built inline here, but it follows the same 1-based suffix as the
                // other window parameters.
                mWRectSmooths[i] = new TuningDoubleParameter("ExclusionWinSmooth_" + (i + 1).ToString(), 1, 1, 201, 2);
            }

            // void detection

            //num  pts is always 120

            PolyX = new TuningDoubleParameter[num_pts];
            PolyY = new TuningDoubleParameter[num_pts];

            //limits are +/- 4000

            for (uint i = 0; i < num_pts; i++)
            {
                // Every outline point, X and Y alike, is built with the same four numbers, so the
                // points differ only by name, PointX_1 to PointX_120 and PointY_1 to PointY_120.
                PolyX[i] = new TuningDoubleParameter("PointX_" + (i + 1).ToString(), -4000.0, -4000.0, 4000.0, 1.0);
                PolyY[i] = new TuningDoubleParameter("PointY_" + (i + 1).ToString(), -4000.0, -4000.0, 4000.0, 1.0);
            }


            // These arrays are separate from PolyX and PolyY and have their own count,
            // num_pts_excl.
            PolyXExcl = new TuningDoubleParameter[num_pts_excl];
            PolyYExcl = new TuningDoubleParameter[num_pts_excl];

            for (uint i = 0; i < num_pts_excl; i++)
            {
                // The Excl prefix keeps these names apart from the outline point names, which use
                // the same numbers 1 to 20.
                PolyXExcl[i] = new TuningDoubleParameter("PointXExcl_" + (i + 1).ToString(), -4000.0, -4000.0, 4000.0, 1.0);
                PolyYExcl[i] = new TuningDoubleParameter("PointYExcl_" + (i + 1).ToString(), -4000.0, -4000.0, 4000.0, 1.0);
            }

            //rectangle thresholds

            AreaThreshLo = new TuningDoubleParameter[numRules];
            AreaThresh = new TuningDoubleParameter[numRules];
            ContrastThreshLo = new TuningDoubleParameter[numRules];
            ContrastThresh = new TuningDoubleParameter[numRules];
            EnvironmentThresh = new TuningDoubleParameter[numRules];
            NumCasesThresh = new TuningDoubleParameter[numRules];

            for (uint i = 0; i < numRules; i++)
            {

                // The field and name pairs do not match word for word: AreaThreshLo is named
                // AreaThresh_sqmm_n and AreaThresh is named AreaThresh2_sqmm_n, so search by the
                // string when tracing a name back to its field.
                AreaThreshLo[i] = new TuningDoubleParameter("AreaThresh_sqmm_" + (i + 1).ToString(), 0.0, 0.0, 20000, .5);
                AreaThresh[i] = new TuningDoubleParameter("AreaThresh2_sqmm_" + (i + 1).ToString(), 0.0, 0.0, 20000, .5);

                // The same pattern holds for contrast: ContrastThreshLo carries
                // ContrastThresh_perc_n and ContrastThresh carries ContrastThresh2_perc_n.
                ContrastThreshLo[i] = new TuningDoubleParameter("ContrastThresh_perc_" + (i + 1).ToString(), 0.0, 0.0, 100, .5);
                ContrastThresh[i] = new TuningDoubleParameter("ContrastThresh2_perc_" + (i + 1).ToString(), 4.0, 0.0, 100, .5);

                EnvironmentThresh[i] = new TuningDoubleParameter("EnvironmentSizeThresh_sqmm_" + (i + 1).ToString(), 0.0, 0.0, 500, 1.0);
                // The rule suffix runs from 1 to 12, so rule index 0 carries NumberCasesThresh_1.
                NumCasesThresh[i] = new TuningDoubleParameter("NumberCasesThresh_" + (i + 1).ToString(), 3, 1, 15, 1);
            }



        }






    }
}
