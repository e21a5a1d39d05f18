/*
 * Inspects each joint of a gray frame with HALCON for dark voids and for bright foreign regions
 * (UFOs), and reports measurements and tuning overlays for each joint. ExecuteCore first adds
 * blank measurement items. ExecuteCoreForJoints then allocates state for each joint and builds
 * that joint's polygon ROI, minus its exclusion windows and exclusion polygon. It thresholds the
 * ROI against a smoothed copy, refines and filters the void candidates, clusters them and
 * evaluates every rule with checkRule. Region results stay in instance fields until the next run's
 * CleanUp, so the overlay generators registered in GetTuningSteps draw what the last run left.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cytatec.Algorithms;
using Cytatec.Algorithms.Halcon;
using Cytatec.Algorithms.Imaging;
using Cytatec.Common;
using Cytatec.Common.Windows.Forms.Rendering;
using Cytatec.Imaging.Rendering;
using Cytatec.Alg.AlgHalconLib.Utils;
using Cytatec.Common.Measurements;
using HalconDotNet;

namespace Cytatec.Alg.XT2600
{
    /// <summary>
    /// Declares the algorithm under the short name VoidRef for IFrameInspectionData exchange data;
    /// the remaining attribute arguments are passed through as given.
    /// </summary>
    [AlgorithmDescription("VoidRef", "Void Reference Detection Algorithm", typeof(IFrameInspectionData), true, 1, 1, 1, 8)]
    public class VoidReferenceDetectionAlgorithm : HObjectAlgorithmBase<VoidReferenceDetectionAlgorithmTuningParameters>
    {
        /// <summary>
        /// False until the first InitializeObjects call; after that, every later run first disposes
        /// the previous run's HALCON objects through CleanUp.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Only single-channel gray images are processed; max_val and the clipping step in
        /// ExecuteCoreForJoints read the pixel type of this.Image.
        /// </summary>
        public override bool IsGrayOnly { get { return true; } }

        #region Definitions

        /// <summary>
        /// Chooses the measure that computeContourDistance applies to two radius profiles.
        /// Bhattacharya has no case in that switch, so choosing it returns the initial -1.1.
        /// </summary>
        enum FunctionDistanceType
        {
            NCC,
            PercentageMeanDeviation,
            MeanPixelDeviation,
            ChiSquare,
            PercIntersection,
            Bhattacharya
        }

        /// <summary>
        /// The rule count comes from a freshly built tuning-parameter object, so these static
        /// arrays always have the default numRules length. They stay null until the instance
        /// constructor fills them, and every construction overwrites them with items of the same
        /// names.
        /// </summary>
        private static readonly MeasurementDescrItem[] Defect = new MeasurementDescrItem[(int)new VoidReferenceDetectionAlgorithmTuningParameters().numRules];
        /// <summary>
        /// NumVoids and the four arrays below run parallel to Defect, so index i in each of them
        /// describes rule i + 1.
        /// </summary>
        private static readonly MeasurementDescrItem[] NumVoids = new MeasurementDescrItem[Defect.Length];
        private static readonly MeasurementDescrItem[] GreatestVoid = new MeasurementDescrItem[Defect.Length];
        private static readonly MeasurementDescrItem[] TotalVoid = new MeasurementDescrItem[Defect.Length];
        private static readonly MeasurementDescrItem[] GreatestContrast = new MeasurementDescrItem[Defect.Length];
        private static readonly MeasurementDescrItem[] AreaGreatestContrast = new MeasurementDescrItem[Defect.Length];
        /// <summary>
        /// The five UFO descriptors exist once per joint and do not depend on the rules, because
        /// UFO detection is not split by rule.
        /// </summary>
        private static readonly MeasurementDescrItem NumUFO = new MeasurementDescrItem("NumberUFOs", "-");
        private static readonly MeasurementDescrItem GreatestUFO = new MeasurementDescrItem("GreatestUFOArea", "sqmm");
        private static readonly MeasurementDescrItem TotalUFO = new MeasurementDescrItem("TotalUFOArea", "sqmm");
        private static readonly MeasurementDescrItem GreatestContrastUFO = new MeasurementDescrItem("GreatestContrastUFO", "%");
        private static readonly MeasurementDescrItem AreaGreatestContrastUFO = new MeasurementDescrItem("AreaOfGreatestContrastUFO", "sqmm");
        #endregion

        #region Tuning Parameters

        /// <summary>
        /// Builds the tuning steps in a fixed order: ROI points, ROI transform, UFO detection, void
        /// detection, void selection, one step per exclusion window, the exclusion polygon, and
        /// then one step per rule. Each step receives the overlay generator that draws the matching
        /// fields from the last run.
        /// </summary>
        protected override IList<TuningStep> GetTuningSteps()
        {
            List<TuningStep> steps = new List<TuningStep>();

            // Holds two parameters per polygon vertex, so the array length is twice the length of
            // PolyX; PolyY must be at least as long as PolyX.
            var roiPoints = new TuningParameter[TuningParameters.PolyX.Length * 2];

            int numPoints = roiPoints.Length / 2;
            // Interleaves Y before X and walks the vertices backwards. With three vertices the
            // result is PolyY[2], PolyX[2], PolyY[1], PolyX[1], PolyY[0], PolyX[0].
            for (int i = 0; i < numPoints; i++)
            {
                roiPoints[i * 2] = TuningParameters.PolyY[numPoints - 1 - i];
                roiPoints[(i * 2) + 1] = TuningParameters.PolyX[numPoints - 1 - i];
            }

            steps.Add(new TuningStep(this, "ROIPoints", roiPoints, GetDefineROIOverlays));
            // The transform parameters are applied in genROI in this order: translation first,
            // then scaling, then rotation about the translated centroid.
            steps.Add(new TuningStep(this, "ROITransform", new TuningParameter[]
            {
                this.TuningParameters.PolyScaleY,
                this.TuningParameters.PolyScaleX,
                this.TuningParameters.PolyRotateAngle,
                this.TuningParameters.PolyTranslateY,
                this.TuningParameters.PolyTranslateX,
            }, GetTransformROIOverlays));

            // UFO detection uses its own smoothing filter, its own threshold and its own minimum
            // area, apart from the void parameters below.
            steps.Add(new TuningStep(this, "UFO_Detection", new TuningParameter[]{
                this.TuningParameters.SelectMinAreaPixelUFO,
                this.TuningParameters.DetectMinStructureUFO,
                this.TuningParameters.DetectDynamicThresholdUFO,
                this.TuningParameters.FilterUFO,
            }, GetUFODetectionOverlay));
            steps.Add(new TuningStep(this, "Void_Detection", new TuningParameter[]{
                this.TuningParameters.DetectMinStructure,
                this.TuningParameters.DetectSegmentContrast,
                this.TuningParameters.DetectDynamicThreshold,
                this.TuningParameters.FilterVoid,
                this.TuningParameters.UseRawImage
            }, GetVoidDetectionOverlay));
            steps.Add(new TuningStep(this, "Void_Selection", new TuningParameter[]{
                this.TuningParameters.ConnectNeighboringVoids,
                this.TuningParameters.SelectForm,
                this.TuningParameters.SelectMinAreaPixel,
                this.TuningParameters.VoidGradientMatch,
                this.TuningParameters.VoidGradientMinStrength,
                this.TuningParameters.VoidGradientMinSize
            }, GetVoidSelectionOverlay));

            // Creates one step per exclusion window. The count comes from mWCentersX, so every
            // other mW array must be at least that long.
            for (int w = 0; w < this.TuningParameters.mWCentersX.Length; w++)
            {
                // A for-loop variable in C# is shared by all iterations, so each lambda captures
                // its own copy of the index. Without the copy, every window step would draw the
                // window one past the last.
                int _w = w + 1;
                TuningOverlaysGenerator drawWindow = () =>
                {
                    return DrawWin(_w - 1);
                };

                steps.Add(new TuningStep(this, "ExclusionWindow" + _w.ToString(),
                                        new TuningParameter[] { this.TuningParameters.mWRectSmooths[w],
                    this.TuningParameters.mWAngles[w], this.TuningParameters.mWLenghts2[w], this.TuningParameters.mWLenghts1[w],
                                           this.TuningParameters.mWCentersY[w],this.TuningParameters.mWCentersX[w]}, drawWindow));
            }

            // The exclusion polygon is presented in the same reversed Y/X interleaving as the ROI
            // polygon above.
            roiPoints = new TuningParameter[TuningParameters.PolyXExcl.Length * 2];
            numPoints = roiPoints.Length / 2;
            for (int i = 0; i < numPoints; i++)
            {
                roiPoints[i * 2] = TuningParameters.PolyYExcl[numPoints - 1 - i];
                roiPoints[(i * 2) + 1] = TuningParameters.PolyXExcl[numPoints - 1 - i];
            }

            steps.Add(new TuningStep(this, "ExclusionPoly", roiPoints, GetDefineExclOverlays));

            // Creates one step per rule. The rule count is the length of AreaThresh, and the other
            // five threshold arrays are indexed with the same r.
            for (int r = 0; r < this.TuningParameters.AreaThresh.Length; r++)
            {
                // As with the windows, the per-iteration copy gives each rule's lambda its own
                // index.
                int _r = r + 1;

                TuningOverlaysGenerator drawRule = () =>
                {
                    return DrawRule(_r - 1);
                };


                steps.Add(new TuningStep(this, "Rule" + _r.ToString(), new TuningParameter[] { this.TuningParameters.NumCasesThresh[r], this.TuningParameters.EnvironmentThresh[r],
                                        this.TuningParameters.ContrastThresh[r],this.TuningParameters.ContrastThreshLo[r],
                                        this.TuningParameters.AreaThresh[r],this.TuningParameters.AreaThreshLo[r] }, drawRule));

            }


            return steps;
        }

        /// <summary>
        /// Draws every accepted void of every joint in green. Then, for rule w across all joints,
        /// it draws the clusters that met the thresholds in yellow and the clusters of fired rules
        /// in red. Entries a rule never set remain the empty objects made at the start of the run.
        /// </summary>
        protected IRenderingItem[] DrawRule(int w)
        {
            List<IRenderingItem> items = new List<IRenderingItem>();

            for (int i = 0; i < mFoundVoidList.Count; i++)
            {
                DrawRegionInnerOuter(ref items, mFoundVoidList[i], Color.Green);

            }
            // The jagged arrays are null before the first run, so the checks let the step render
            // an empty view instead of throwing.
            if (MeasurementDrawVoids != null)
                for (int j = 0; j < MeasurementDrawVoids.GetLength(0); j++)
                {
                    DrawRegionInnerOuter(ref items, MeasurementDrawVoids[j][w], Color.Yellow);
                }
            if (RejectVoids != null)
                for (int j = 0; j < RejectVoids.GetLength(0); j++)
                {
                    DrawRegionInnerOuter(ref items, RejectVoids[j][w], Color.Red);

                }

            return items.ToArray();
        }


        /// <summary>
        /// Shows accepted voids in green and the outline of window w of every joint in
        /// yellow-green. Windows with a zero length stay empty objects and draw nothing.
        /// </summary>
        protected IRenderingItem[] DrawWin(int w)
        {
            List<IRenderingItem> items = new List<IRenderingItem>();

            for (int i = 0; i < mFoundVoidList.Count; i++)
            {
                DrawRegionInnerOuter(ref items, mFoundVoidList[i], Color.Green);

            }
            if (measWins != null)
                for (int j = 0; j < measWins.GetLength(0); j++)
                {
                    items.Add(new PathOutlineMarker(measWins[j][w].ToGraphicsPath(), Color.GreenYellow));
                }

            return items.ToArray();
        }
        #endregion

        #region AlgorithmImplementation
        /// <summary>
        /// Measurement items must be registered before the joints are processed, because
        /// ExecuteCoreForJoints only appends valued items to each item's Measurements.
        /// </summary>
        protected override void ExecuteCore()
        {
            InitMeasurements();
            ExecuteCoreForJoints();
        }


        /// <summary>
        /// Adds a value-less MeasurementItem for every rule descriptor and every UFO descriptor to
        /// each inspection item, in the same grouping that MeasurementDescriptions reports.
        /// </summary>
        private void InitMeasurements()
        {
            foreach (var inspectionItem in ExchangeData.InspectionItems)
            {
                for (int i = 0; i < Defect.Length; i++)
                {
                    inspectionItem.Measurements.Add(new MeasurementItem(Defect[i]));

                    inspectionItem.Measurements.Add(new MeasurementItem(NumVoids[i]));

                    inspectionItem.Measurements.Add(new MeasurementItem(GreatestVoid[i]));

                    inspectionItem.Measurements.Add(new MeasurementItem(TotalVoid[i]));

                    inspectionItem.Measurements.Add(new MeasurementItem(GreatestContrast[i]));

                    inspectionItem.Measurements.Add(new MeasurementItem(AreaGreatestContrast[i]));

                }


                inspectionItem.Measurements.Add(new MeasurementItem(NumUFO));

                inspectionItem.Measurements.Add(new MeasurementItem(GreatestUFO));

                inspectionItem.Measurements.Add(new MeasurementItem(TotalUFO));

                inspectionItem.Measurements.Add(new MeasurementItem(GreatestContrastUFO));

                inspectionItem.Measurements.Add(new MeasurementItem(AreaGreatestContrastUFO));

            }
        }

        /// <summary>
        /// Lays the descriptors out in blocks of Defect.Length: Defect, NumVoids, GreatestVoid,
        /// TotalVoid, GreatestContrast and AreaGreatestContrast, followed by the five UFO entries.
        /// With 4 rules the array has 29 entries, NumVoids fills 4..7 and the UFO entries fill
        /// 24..28.
        /// </summary>
        public override MeasurementDescrItem[] MeasurementDescriptions()
        {
            MeasurementDescrItem[] mdItems = new MeasurementDescrItem[6 * Defect.Length + 5];

            for (int i = 0; i < Defect.Length; i++)
            {
                mdItems[i] = Defect[i];
            }
            for (int i = 0; i < Defect.Length; i++)
            {
                mdItems[i + Defect.Length] = NumVoids[i];
            }
            for (int i = 0; i < Defect.Length; i++)
            {
                mdItems[i + 2 * Defect.Length] = GreatestVoid[i];
            }
            for (int i = 0; i < Defect.Length; i++)
            {
                mdItems[i + 3 * Defect.Length] = TotalVoid[i];
            }
            for (int i = 0; i < Defect.Length; i++)
            {
                mdItems[i + 4 * Defect.Length] = GreatestContrast[i];
            }
            for (int i = 0; i < Defect.Length; i++)
            {
                mdItems[i + 5 * Defect.Length] = AreaGreatestContrast[i];
            }

            // The UFO descriptors come after all six rule blocks, so their indices move whenever
            // numRules changes.
            mdItems[6 * Defect.Length] = NumUFO;
            mdItems[6 * Defect.Length + 1] = GreatestUFO;
            mdItems[6 * Defect.Length + 2] = TotalUFO;
            mdItems[6 * Defect.Length + 3] = GreatestContrastUFO;
            mdItems[6 * Defect.Length + 4] = AreaGreatestContrastUFO;

            return mdItems;
        }

        /// <summary>
        /// Fills the shared static descriptor arrays with names numbered from 1. For example, index
        /// 0 becomes Ausschuss_Rule_1 with unit 0/1, NumberVoids_Rule_1 and so on.
        /// </summary>
        public VoidReferenceDetectionAlgorithm()
            : base()
        {

            for (int i = 0; i < Defect.Length; i++)
            {
                Defect[i] = new MeasurementDescrItem("Ausschuss_Rule_" + (i + 1).ToString(), "0/1");

                NumVoids[i] = new MeasurementDescrItem("NumberVoids_Rule_" + (i + 1).ToString(), "-");

                GreatestVoid[i] = new MeasurementDescrItem("GreatestVoidArea_Rule_" + (i + 1).ToString(), "sqmm");

                TotalVoid[i] = new MeasurementDescrItem("TotalVoidArea_Rule_" + (i + 1).ToString(), "sqmm");

                GreatestContrast[i] = new MeasurementDescrItem("GreatestContrast_Rule_" + (i + 1).ToString(), "%");

                AreaGreatestContrast[i] = new MeasurementDescrItem("AreaOfGreatestContrast_Rule_" + (i + 1).ToString(), "sqmm");
            }

            // Marks that no HALCON objects are allocated yet, so the first InitializeObjects call
            // skips CleanUp.
            initialized = false;

        }



        /// <summary>
        /// The number of inspection items at the last exchange-data change; it sizes every array
        /// indexed by joint in InitializeObjects.
        /// </summary>
        private int JointCount;
        /// <summary>
        /// Collects the refined void hypotheses of all joints in one object during a run;
        /// GetVoidDetectionOverlay and GetVoidEdgeOverlay draw it.
        /// </summary>
        private HObject mHypotheses;
        /// <summary>
        /// Entry k holds the accepted void regions of joint k. The list is padded with empty
        /// objects on demand, so entries for earlier joints with no accepted voids still exist.
        /// </summary>
        private List<HObject> mFoundVoidList;
        /// <summary>
        /// Only created empty by this class and outlined by GetVoidEdgeOverlay.
        /// </summary>
        private HObject mGlobalKantenFilter;
        /// <summary>
        /// The rejection collections are drawn in different colours by GetVoidSelectionOverlay. Of
        /// these, ExecuteCoreForJoints appends only to mRejectedByArea and mRejectedByForm.
        /// </summary>
        private HObject mRejectedVoids;
        private HObject mRejectedByTeachedPseudo;
        private HObject mRejectedByEdge;
        private HObject mRejectedByEntropy;
        private HObject mRejectedByArea;
        private HObject mRejectedByForm;

        /// <summary>
        /// Each inner list is disposed and the outer list is cleared in CleanUp.
        /// </summary>
        private List<List<HObject>> mVoidsRegionLists;

        #region Tuning Object
        /// <summary>
        /// The UFO regions of each joint that passed the minimum area, indexed like
        /// ExchangeData.InspectionItems.
        /// </summary>
        protected HObject[] UFOs;
        /// <summary>
        /// The transformed polygon ROI of each joint, before the exclusion regions are subtracted.
        /// </summary>
        protected HObject[] ROIs;
        /// <summary>
        /// Indexed [joint][rule]; holds the clusters that made a rule fire, otherwise the empty
        /// object made at the start of the run.
        /// </summary>
        private HObject[][] RejectVoids;
        /// <summary>
        /// Indexed [joint][rule]; holds the clusters that met the rule's area and contrast ranges,
        /// whether or not the rule fired.
        /// </summary>
        private HObject[][] MeasurementDrawVoids;
        /// <summary>
        /// Indexed [joint][window]; holds each exclusion window as a region in image coordinates,
        /// possibly with smoothed corners.
        /// </summary>
        protected HObject[][] measWins;
        /// <summary>
        /// The exclusion polygon of each joint, offset by that joint's CAD location.
        /// </summary>
        protected HObject[] ExclPoly;
        /// <summary>
        /// The pixels of strong local gray deviation for each joint, found in getSharpVoids and
        /// drawn hatched in cyan by the void selection overlay.
        /// </summary>
        protected HObject[] MinGradientBoundary;
        /// <summary>
        /// CAD location of each joint. X is used as the column origin and Y as the row origin of
        /// every polygon and window.
        /// </summary>
        private double[] CadX;
        private double[] CadY;
        #endregion


        /// <summary>
        /// The count is refreshed only when exchange data with items is present; otherwise
        /// JointCount keeps its previous value.
        /// </summary>
        protected override void OnExchangeDataChanged()
        {
            base.OnExchangeDataChanged();
            if (ExchangeData != null && ExchangeData.InspectionItems != null)
            {
                JointCount = ExchangeData.InspectionItems.Count();
            }

        }

        /// <summary>
        /// Disposes every non-null element but leaves the references in the array; the next run
        /// overwrites them.
        /// </summary>
        protected void clearHobjArr(HObject[] HobjArr)
        {
            if (HobjArr != null)
            {
                for (int i = 0; i < HobjArr.GetLength(0); i++)
                {
                    clearHobj(HobjArr[i]);
                }
            }
        }
        protected void clearHobjList(List<HObject> HobjArr)
        {
            if (HobjArr != null)
            {
                for (int i = 0; i < HobjArr.Count; i++)
                {
                    clearHobj(HobjArr[i]);
                }
            }
        }
        /// <summary>
        /// Null-tolerant, so it can run on fields that no run has set yet.
        /// </summary>
        protected void clearHobj(HObject Hobj)
        {
            if (Hobj != null)
            {
                Hobj.Dispose();
            }
        }

        /// <summary>
        /// Releases every HALCON object of the last run. The lists are cleared after disposal, and
        /// the jagged-array entries are set to null so that no disposed handle is drawn by mistake.
        /// </summary>
        protected override void CleanUp()
        {


            clearHobj(mHypotheses);
            clearHobj(mGlobalKantenFilter);
            clearHobj(mRejectedVoids);
            clearHobj(mRejectedByTeachedPseudo);
            clearHobj(mRejectedByEdge);
            clearHobj(mRejectedByEntropy);
            clearHobj(mRejectedByArea);
            clearHobj(mRejectedByForm);
            clearHobjList(mFoundVoidList);
            // mFoundVoidList must be emptied here, because ExecuteCoreForJoints pads it only up to
            // the current joint index and does not shrink it.
            if (mFoundVoidList != null)
                mFoundVoidList.Clear();
            if (mVoidsRegionLists != null)
                for (int i = 0; i < mVoidsRegionLists.Count; i++)
                {
                    clearHobjList(mVoidsRegionLists[i]);

                }
            if (mVoidsRegionLists != null)
                mVoidsRegionLists.Clear();
            clearHobjArr(UFOs);
            clearHobjArr(ROIs);
            clearHobjArr(ExclPoly);
            clearHobjArr(MinGradientBoundary);

            // Each row of the jagged arrays was sized in InitializeObjects, so this loop relies on
            // those rows being non-null.
            if (RejectVoids != null)
                for (int i = 0; i < RejectVoids.GetLength(0); i++)
                {
                    for (int j = 0; j < RejectVoids[i].GetLength(0); j++)
                    {
                        if (RejectVoids[i][j] != null)
                        {
                            RejectVoids[i][j].Dispose();
                            RejectVoids[i][j] = null;
                        }
                    }
                }
            if (MeasurementDrawVoids != null)
                for (int i = 0; i < MeasurementDrawVoids.GetLength(0); i++)
                {
                    for (int j = 0; j < MeasurementDrawVoids[i].GetLength(0); j++)
                    {
                        if (MeasurementDrawVoids[i][j] != null)
                        {
                            MeasurementDrawVoids[i][j].Dispose();
                            MeasurementDrawVoids[i][j] = null;

                        }
                    }
                }
            if (measWins != null)
                for (int i = 0; i < measWins.GetLength(0); i++)
                {
                    for (int j = 0; j < measWins[i].GetLength(0); j++)
                    {
                        if (measWins[i][j] != null)
                        {
                            measWins[i][j].Dispose();
                            measWins[i][j] = null;
                        }
                    }
                }
        }

        /// <summary>
        /// Allocates the lists and per-joint arrays and reads the CAD positions of the current
        /// exchange data. Later calls first dispose the previous run's objects.
        /// </summary>
        private void InitializeObjects()
        {
            #region Init Input Objects

            // A second or later run releases the previous objects before the fields are replaced,
            // so the old handles are not lost.
            if (initialized)
            {
                this.CleanUp();
            }

            initialized = true;

            // These placeholders are replaced at once by GenEmptyObj in ExecuteCoreForJoints.
            mHypotheses = new HObject();
            mFoundVoidList = new List<HObject>();
            mGlobalKantenFilter = new HObject();
            mRejectedVoids = new HObject();
            mRejectedByTeachedPseudo = new HObject();
            mRejectedByEdge = new HObject();
            mRejectedByEntropy = new HObject();
            mRejectedByArea = new HObject();
            mRejectedByForm = new HObject();
            mVoidsRegionLists = new List<List<HObject>>();

            #endregion

            #region Init Tuning Objects
            // The elements stay null until ExecuteCoreForJoints fills them with empty objects, so
            // overlays drawn between these two calls would see null entries.
            UFOs = new HObject[JointCount];
            ROIs = new HObject[JointCount];
            ExclPoly = new HObject[JointCount];
            MinGradientBoundary = new HObject[JointCount];
            RejectVoids = new HObject[JointCount][];
            MeasurementDrawVoids = new HObject[JointCount][];
            // Each joint gets one slot per rule; the rule count is the length of AreaThresh, the
            // same count GetTuningSteps uses.
            for (int i = 0; i < RejectVoids.GetLength(0); i++)
            {
                RejectVoids[i] = new HObject[TuningParameters.AreaThresh.Length];
            }
            for (int i = 0; i < MeasurementDrawVoids.GetLength(0); i++)
            {
                MeasurementDrawVoids[i] = new HObject[TuningParameters.AreaThresh.Length];
            }

            // Each joint gets one slot per exclusion window, sized by mWCentersX, which matches
            // the window steps.
            measWins = new HObject[JointCount][];
            for (int i = 0; i < measWins.GetLength(0); i++)
            {
                measWins[i] = new HObject[TuningParameters.mWCentersX.Length];
            }
            #endregion
            #region CAD Position des Jonts
            CadX = new double[JointCount];
            CadY = new double[JointCount];
            // ElementAt(k) is also used in the joint loop, so CadX[k] and CadY[k] belong to the
            // same inspection item as measurements for joint k.
            for (int i = 0; i < JointCount; i++)
            {

                IFrameInspectionItem item = ExchangeData.InspectionItems.ElementAt(i);
                CadX[i] = item.Location.X;
                CadY[i] = item.Location.Y;

            }
            #endregion


        }

        /// <summary>
        /// Builds the exclusion windows of joint i around its CAD position, storing each in
        /// measWins[i][w]. Centre offsets are percentages of (height - 1) and (width - 1), where
        /// width and height are already the frame size minus one. For example, a 1001-pixel-wide
        /// frame gives width 1000, and a CentersX of 10 gives a column offset of 99.9.
        /// </summary>
        private void genExclWins(HTuple RCent, HTuple CCent, int i)
        {
            HTuple dummy = new HTuple();
            HObject cont = null, conttransf = null;
            HObject cont_reun = null;
            HOperatorSet.GenEmptyObj(out cont);
            HOperatorSet.GenEmptyObj(out conttransf);
            HOperatorSet.GenEmptyObj(out cont_reun);
            double width = ExchangeData.Frame.Width - 1;
            double height = ExchangeData.Frame.Height - 1;

            // Windows with a zero or negative length are skipped and keep the empty object made
            // before the call.
            for (int w = 0; w < this.TuningParameters.mWAngles.GetLength(0); w++)
            {
                if (this.TuningParameters.mWLenghts1[w].Value > 0
                    && this.TuningParameters.mWLenghts2[w].Value > 0)
                {
                    // Both half-lengths scale with the frame width. With width 1000, Lenghts1 of 5
                    // gives a half-length of 49.95 pixels. The angle is given in degrees and
                    // converted to radians.
                    HOperatorSet.GenRectangle2(out measWins[i][w],
                        RCent + (height - 1) * this.TuningParameters.mWCentersY[w].Value / 100,
                        CCent + (width - 1) * this.TuningParameters.mWCentersX[w].Value / 100,
                        (Math.PI * this.TuningParameters.mWAngles[w].Value) / 180,
                  (width - 1) * this.TuningParameters.mWLenghts1[w].Value / 100, (width - 1) * this.TuningParameters.mWLenghts2[w].Value / 100);

                    #region Rad Smoothing von Rechtecken

                    // Smoothing runs only above the parameter's minimum. The value is forced to be
                    // odd and at least 3, and the change is written back into the tuning
                    // parameter; 1 becomes 3 and 4 becomes 5.
                    if (this.TuningParameters.mWRectSmooths[w].Value > this.TuningParameters.mWRectSmooths[w].MinValue)
                    {
                        if (this.TuningParameters.mWRectSmooths[w].Value < 3)
                        {
                            this.TuningParameters.mWRectSmooths[w].Value = 3;
                        }
                        if (this.TuningParameters.mWRectSmooths[w].Value % 2 == 0)
                        {
                            this.TuningParameters.mWRectSmooths[w].Value++;
                        }
                        HTuple homMat2DRestore = new HTuple();
                        HTuple homMat2DAlign = new HTuple();
                        HTuple homMat2DHalfTurn = new HTuple();
                        // homMat2DAlign undoes the window angle about its centre, and
                        // homMat2DRestore applies it again, so the contour can be cut and smoothed
                        // while its axes match the image axes.
                        HOperatorSet.HomMat2dIdentity(out homMat2DAlign);
                        HOperatorSet.HomMat2dRotate(homMat2DAlign, -(Math.PI * this.TuningParameters.mWAngles[w].Value) / 180,
                            RCent + (height - 1) * this.TuningParameters.mWCentersY[w].Value / 100,
                   CCent + (width - 1) * this.TuningParameters.mWCentersX[w].Value / 100, out homMat2DAlign);
                        HOperatorSet.HomMat2dIdentity(out homMat2DRestore);
                        HOperatorSet.HomMat2dRotate(homMat2DRestore, (Math.PI * this.TuningParameters.mWAngles[w].Value) / 180,
                            RCent + (height - 1) * this.TuningParameters.mWCentersY[w].Value / 100,
                   CCent + (width - 1) * this.TuningParameters.mWCentersX[w].Value / 100, out homMat2DRestore);
                        // Each out parameter receives a new object, so the previous one is
                        // disposed first to avoid leaking it.
                        cont.Dispose();
                        HOperatorSet.GenContourRegionXld(measWins[i][w], out cont, "border");
                        conttransf.Dispose();
                        HOperatorSet.AffineTransContourXld(cont, out conttransf, homMat2DAlign);
                        cont.Dispose();
                        HTuple imageHeight;
                        HOperatorSet.GetImagePointer1(this.Image, out dummy, out dummy, out dummy, out imageHeight);
                        // Keeps only the part of the aligned contour left of the window's centre
                        // column, so only one half is smoothed.
                        HOperatorSet.ClipContoursXld(conttransf, out cont, 0, 0, imageHeight - 1, CCent + (width - 1) * this.TuningParameters.mWCentersX[w].Value / 100);
                        conttransf.Dispose();
                        // Smooths the left half with the odd smoothing value as the number of
                        // contour points, as SmoothContoursXld requires.
                        HOperatorSet.SmoothContoursXld(cont, out conttransf, this.TuningParameters.mWRectSmooths[w].Value);
                        HOperatorSet.HomMat2dIdentity(out homMat2DHalfTurn);
                        // A half turn about the centre mirrors the smoothed left half onto the
                        // right side, so both halves share the same smoothed shape.
                        HOperatorSet.HomMat2dRotate(homMat2DHalfTurn, -Math.PI, RCent + (height - 1) * this.TuningParameters.mWCentersY[w].Value / 100,
            CCent + (width - 1) * this.TuningParameters.mWCentersX[w].Value / 100, out homMat2DHalfTurn);
                        cont.Dispose();
                        HOperatorSet.AffineTransContourXld(conttransf, out cont, homMat2DHalfTurn);
                        cont_reun.Dispose();
                        HOperatorSet.ConcatObj(cont, conttransf, out cont_reun);
                        conttransf.Dispose();
                        // Joins the two halves where their end points lie within 10 pixels, giving
                        // one closed contour.
                        HOperatorSet.UnionAdjacentContoursXld(cont_reun, out conttransf, 10, 1, "attr_keep");
                        cont.Dispose();
                        HOperatorSet.AffineTransContourXld(conttransf, out cont, homMat2DRestore);
                        measWins[i][w].Dispose();
                        // Turns the rotated-back contour into a filled region that replaces the
                        // plain rectangle.
                        HOperatorSet.GenRegionContourXld(cont, out measWins[i][w], "filled");
                    }
                    #endregion

                }

            }
            cont.Dispose();
            conttransf.Dispose();
            cont_reun.Dispose();
        }

        /// <summary>
        /// Builds the ROI of one joint. It takes the active polygon vertices offset by the CAD
        /// position, then applies the tuning translation, and then scales and rotates about the
        /// centroid. The result is left as an empty object when fewer than three vertices are
        /// active.
        /// </summary>
        private void genROI(HTuple r, HTuple c, out HObject mrectangle, int i_)
        {
            HTuple homMat2DTranslate = new HTuple();
            HTuple homMat2DScale = new HTuple();
            HTuple homMat2DRotate = new HTuple();
            HTuple Row = new HTuple();
            HTuple Column = new HTuple();
            HTuple Area = new HTuple();

            HOperatorSet.GenEmptyObj(out mrectangle);
            HTuple x = new HTuple(), y = new HTuple();

            HOperatorSet.TupleGenConst(0, 0, out x);
            HOperatorSet.TupleGenConst(0, 0, out y);
            int cnt = 0;


            for (int i = 0; i < this.TuningParameters.PolyX.Length; i++)
            {
                // A vertex counts only when both of its coordinates are above their parameter
                // minimum, so setting either coordinate to its minimum removes that vertex.
                if (this.TuningParameters.PolyX[i].Value > this.TuningParameters.PolyX[i].MinValue
                    && this.TuningParameters.PolyY[i].Value > this.TuningParameters.PolyY[i].MinValue)
                {
                    cnt++;
                    HOperatorSet.TupleConcat(x, c + this.TuningParameters.PolyX[i].Value, out x);
                    HOperatorSet.TupleConcat(y, r + this.TuningParameters.PolyY[i].Value, out y);
                }
            }
            if (cnt >= 3)//3 Polygonpunkte müssen für ein richtiges Maskenrechteck gesetzt sein
            {
                HOperatorSet.GenRegionPolygonFilled(out mrectangle, y, x);

                // The translation is applied first, so the centroid used for scaling and rotation
                // is that of the moved polygon.
                if (this.TuningParameters.PolyTranslateX.Value != 0 || this.TuningParameters.PolyTranslateY.Value != 0)
                {
                    HOperatorSet.HomMat2dIdentity(out homMat2DTranslate);
                    HOperatorSet.HomMat2dTranslate(homMat2DTranslate, this.TuningParameters.PolyTranslateY.Value, this.TuningParameters.PolyTranslateX.Value, out homMat2DTranslate);
                    HOperatorSet.AffineTransRegion(mrectangle, out mrectangle, homMat2DTranslate, "constant");
                }
                if (
                    this.TuningParameters.PolyScaleX.Value != 1 || this.TuningParameters.PolyScaleY.Value != 1
                    || this.TuningParameters.PolyRotateAngle.Value != 0
                    )
                {
                    // One centroid is reused for both scaling and rotation. Scaling about a point
                    // keeps that point fixed, so rotating afterwards still happens about the same
                    // centre.
                    HOperatorSet.AreaCenter(mrectangle, out Area, out Row, out Column);
                    if (this.TuningParameters.PolyScaleX.Value != 1 || this.TuningParameters.PolyScaleY.Value != 1)
                    {
                        HOperatorSet.HomMat2dIdentity(out homMat2DScale);
                        // The scale factors are given as row, column. PolyScaleX 1.2 widens the
                        // region by 20 % in columns about its centroid.
                        HOperatorSet.HomMat2dScale(homMat2DScale,
                            this.TuningParameters.PolyScaleY.Value, this.TuningParameters.PolyScaleX.Value,
                            Row.D, Column.D, out homMat2DScale);
                        HOperatorSet.AffineTransRegion(mrectangle, out mrectangle,
                            homMat2DScale,
                            "constant");
                    }
                    if (this.TuningParameters.PolyRotateAngle.Value != 0)
                    {
                        HOperatorSet.HomMat2dIdentity(out homMat2DRotate);
                        HOperatorSet.HomMat2dRotate(homMat2DRotate,
                            Math.PI * this.TuningParameters.PolyRotateAngle.Value / 180,
                            Row.D, Column.D, out homMat2DRotate);
                        HOperatorSet.AffineTransRegion(mrectangle, out mrectangle, homMat2DRotate, "constant");
                    }

                }
            }
        }//genROI


        /// <summary>
        /// Builds the exclusion polygon the same way as genROI but without any transform, so it
        /// moves only with the CAD position.
        /// </summary>
        private void genExclPoly(HTuple r, HTuple c, out HObject mrectangle, int i_)
        {
            HOperatorSet.GenEmptyObj(out mrectangle);
            HTuple x = new HTuple(), y = new HTuple();

            HOperatorSet.TupleGenConst(0, 0, out x);
            HOperatorSet.TupleGenConst(0, 0, out y);
            int cnt = 0;


            for (int i = 0; i < this.TuningParameters.PolyXExcl.Length; i++)
            {
                if (this.TuningParameters.PolyXExcl[i].Value > this.TuningParameters.PolyXExcl[i].MinValue
                    && this.TuningParameters.PolyYExcl[i].Value > this.TuningParameters.PolyYExcl[i].MinValue)
                {
                    cnt++;
                    HOperatorSet.TupleConcat(x, c + this.TuningParameters.PolyXExcl[i].Value, out x);
                    HOperatorSet.TupleConcat(y, r + this.TuningParameters.PolyYExcl[i].Value, out y);
                }
            }
            if (cnt >= 3)//3 Polygonpunkte müssen für ein richtiges Maskenrechteck gesetzt sein
            {
                HOperatorSet.GenRegionPolygonFilled(out mrectangle, y, x);

            }
        }//genExclPoly

        /// <summary>
        /// Processes one run. It allocates state, builds each joint's exclusion regions, and picks
        /// the void source image (raw or clipped) and the full-scale gray value. Then, for each
        /// joint, it detects UFOs, detects and filters voids, clusters them and evaluates every
        /// rule. An exception in one joint is collected, and the other joints still run.
        /// </summary>
        private void ExecuteCoreForJoints()
        {

            // Must come first, because the loops below write into the arrays that
            // InitializeObjects sizes to JointCount.
            InitializeObjects();

            // Replaces the placeholders with empty object tuples, so that ConcatObj appends onto a
            // collection that starts with no regions.
            HOperatorSet.GenEmptyObj(out mHypotheses);
            HOperatorSet.GenEmptyObj(out mGlobalKantenFilter);
            HOperatorSet.GenEmptyObj(out mRejectedVoids);
            HOperatorSet.GenEmptyObj(out mRejectedByTeachedPseudo);
            HOperatorSet.GenEmptyObj(out mRejectedByEdge);
            HOperatorSet.GenEmptyObj(out mRejectedByEntropy);
            HOperatorSet.GenEmptyObj(out mRejectedByArea);
            HOperatorSet.GenEmptyObj(out mRejectedByForm);

            #region Init Tuning
            for (int i = 0; i < JointCount; i++)
            {//this is done since the tuning objects are NOT initialized with a global empty object
                HOperatorSet.GenEmptyObj(out UFOs[i]);
                HOperatorSet.GenEmptyObj(out ROIs[i]);
                HOperatorSet.GenEmptyObj(out ExclPoly[i]);
                HOperatorSet.GenEmptyObj(out MinGradientBoundary[i]);
                for (int j = 0; j < RejectVoids[i].GetLength(0); j++)
                {
                    HOperatorSet.GenEmptyObj(out RejectVoids[i][j]);
                }

                for (int j = 0; j < MeasurementDrawVoids[i].GetLength(0); j++)
                {

                    HOperatorSet.GenEmptyObj(out MeasurementDrawVoids[i][j]);
                }
                for (int w = 0; w < measWins[i].GetLength(0); w++)
                {
                    HOperatorSet.GenEmptyObj(out measWins[i][w]);

                }
            }
            #endregion
            HTuple hv_dummy = new HTuple(), hv_Type = new HTuple(), hv_greatestContrastIndex = new HTuple();
            HObject ho_voidClusters = null, ho_temp2 = null;
            HOperatorSet.GenEmptyObj(out ho_voidClusters);
            HOperatorSet.GenEmptyObj(out ho_temp2);

            // A copy is taken so that the clipped version can replace it without touching
            // this.Image, which the UFO detection and the contrast measurements keep using
            // unchanged.
            HObject ho_voidSourceImage = this.Image.CopyObj(1, -1);
            HObject[] ho_measExclRegions = new HObject[JointCount];

            // The exclusion area of each joint is the union of its active windows and its
            // exclusion polygon; it is subtracted from the ROI later.
            for (int cnt = 0; cnt < JointCount; cnt++)
            {
                HOperatorSet.GenEmptyObj(out ho_measExclRegions[cnt]);

                //exclude measurement windows
                genExclWins(CadY[cnt], CadX[cnt], cnt);
                // Repeats the active-window test of genExclWins, so only windows that were
                // actually generated enter the union.
                for (int i = 0; i < this.TuningParameters.mWAngles.GetLength(0); i++)
                {
                    if (this.TuningParameters.mWLenghts1[i].Value > 0
                      && this.TuningParameters.mWLenghts2[i].Value > 0)
                    {
                        ho_temp2.Dispose();
                        // The union is written to a temporary and copied back, because the target
                        // would otherwise be both input and output.
                        HOperatorSet.Union2(ho_measExclRegions[cnt], measWins[cnt][i], out ho_temp2);

                        ho_measExclRegions[cnt].Dispose();
                        ho_measExclRegions[cnt] = ho_temp2.CopyObj(1, -1);
                    }

                }
                // The empty placeholder is disposed before genExclPoly assigns a new region to the
                // same slot.
                ExclPoly[cnt].Dispose();
                genExclPoly(CadY[cnt], CadX[cnt], out ExclPoly[cnt], cnt);
                HOperatorSet.Union2(ho_measExclRegions[cnt], ExclPoly[cnt], out ho_measExclRegions[cnt]);

            }
            // Unless raw images are requested, gray values above 32000 in the void source are set
            // to 32000. UFO detection still uses the unclipped image.
            if (!this.TuningParameters.UseRawImage.Value)
            {
                ho_voidSourceImage.Dispose();
                ho_voidSourceImage = ClipGrayvalues(this.Image, 32000);
            }

            HObject ho_voidImage, ho_voidImageSmooth, ho_GrassRegions;
            HOperatorSet.GenEmptyObj(out ho_voidImage);
            HOperatorSet.GenEmptyObj(out ho_voidImageSmooth);
            HOperatorSet.GenEmptyObj(out ho_GrassRegions);

            // Reads only the pixel type. It decides the full-scale value when the frame gives no
            // bit depth.
            HOperatorSet.GetImagePointer1(this.Image, out hv_dummy, out hv_Type, out hv_dummy, out hv_dummy);
            double max_val;
            // The full-scale value caps the gradient threshold in getSharpVoids. A depth of 12
            // bits gives 4095; without a depth, byte images give 255 and all other types give
            // 65535.
            if (this.ExchangeData.Frame.Infos.BitsPerPixel == 0)
            {
                if (hv_Type.S.Equals("byte"))
                    max_val = 255;
                else
                    max_val = 65535;
            }
            else
                max_val = Math.Pow(2, this.ExchangeData.Frame.Infos.BitsPerPixel) - 1;

            // Collects failures of all joints and is thrown once after the loop, so one bad joint
            // does not stop the others from being measured.
            AlgException exceptions = null;

            for (int k = 0; k < JointCount; k++)
            {
                IFrameInspectionItem item = ExchangeData.InspectionItems.ElementAt(k);

                var measurements = item.Measurements;
                // Zero UFO values are always added first. When UFOs are found, a second set with
                // the real values is added after them.
                measurements.Add(new MeasurementItem(NumUFO, 0));
                measurements.Add(new MeasurementItem(GreatestUFO, 0));
                measurements.Add(new MeasurementItem(TotalUFO, 0));
                measurements.Add(new MeasurementItem(GreatestContrastUFO, 0));
                measurements.Add(new MeasurementItem(AreaGreatestContrastUFO, 0));
                try
                {

                    // The placeholder is disposed before genROI assigns a fresh region.
                    ROIs[k].Dispose();
                    genROI(CadY[k], CadX[k], out ROIs[k], k);

                    //subtract exclusion window
                    HObject tmpROI;
                    if (ho_measExclRegions[k] != null)
                        HOperatorSet.Difference(ROIs[k], ho_measExclRegions[k], out tmpROI);
                    else
                        tmpROI = ROIs[k].CopyObj(1, -1);
                    // The exclusion region of this joint is no longer needed once it has been
                    // subtracted.
                    ho_measExclRegions[k].Dispose();

                    HTuple roiArea, dummy;
                    HOperatorSet.AreaCenter(tmpROI, out roiArea, out dummy, out dummy);
                    // No area value means the ROI holds no region, as happens when fewer than
                    // three polygon vertices are active. The joint then keeps only the zero UFO
                    // items and gets no rule items.
                    if (roiArea.Length < 1)
                    {
                        tmpROI.Dispose();
                        continue;
                    }

                    ho_voidImage.Dispose();
                    // The unsmoothed void image is cut to the ROI, while the smoothing below runs
                    // on the whole source, so that filtering near the ROI border still sees the
                    // pixels outside it.
                    HOperatorSet.ReduceDomain(ho_voidSourceImage, tmpROI, out ho_voidImage);
                    ho_voidImageSmooth.Dispose();
                    HObject ho_smoothImage;
                    HOperatorSet.SmoothImage(ho_voidSourceImage, out ho_smoothImage, "shen", this.TuningParameters.FilterVoid.Value);
                    HOperatorSet.ReduceDomain(ho_smoothImage, tmpROI, out ho_voidImageSmooth);
                    ho_smoothImage.Dispose();

                    // A resolution of 0 is read as 1. pxl_per_mm is the reciprocal of the mean of
                    // the two resolutions, so 0.02 and 0.03 give 40, and a pixel area is divided
                    // by 1600 to give the value reported in sqmm.
                    double r_res = this.ExchangeData.Frame.Infos.ResolutionX == 0 ? 1 : this.ExchangeData.Frame.Infos.ResolutionX;
                    double c_res = this.ExchangeData.Frame.Infos.ResolutionY == 0 ? 1 : this.ExchangeData.Frame.Infos.ResolutionY;
                    double pxl_per_mm = 2 / (r_res + c_res);
                    if (pxl_per_mm <= 0)
                        pxl_per_mm = 1;

                    HObject ho_resultGrass, ho_resultAll;

                    HObject newRef, newRefSmooth;
                    // UFO detection works on the unclipped image with its own Shen filter
                    // strength, given by FilterUFO.
                    HOperatorSet.ReduceDomain(this.Image, tmpROI, out newRef);
                    HOperatorSet.SmoothImage(newRef, out ho_smoothImage, "shen", this.TuningParameters.FilterUFO.Value);
                    HOperatorSet.ReduceDomain(ho_smoothImage, tmpROI, out newRefSmooth);
                    ho_smoothImage.Dispose();

                    // Marks pixels that are brighter than the smoothed image by at least the UFO
                    // threshold.
                    HOperatorSet.DynThreshold(newRef, newRefSmooth, out ho_resultGrass, this.TuningParameters.DetectDynamicThresholdUFO.Value, "light");
                    newRef.Dispose();
                    newRefSmooth.Dispose();
                    // An opening with a radius of 0 or less is skipped, so a zero minimum
                    // structure keeps thin bright features.
                    if (this.TuningParameters.DetectMinStructureUFO.Value > 0)
                        HOperatorSet.OpeningCircle(ho_resultGrass, out ho_resultGrass, this.TuningParameters.DetectMinStructureUFO.Value);
                    HOperatorSet.Connection(ho_resultGrass, out ho_resultAll);

                    UFOs[k].Dispose();
                    // Keeps connected UFO components whose pixel area is at least
                    // SelectMinAreaPixelUFO; the upper bound is large enough to accept any size.
                    HOperatorSet.SelectShape(ho_resultAll, out UFOs[k], "area", "and",
                        this.TuningParameters.SelectMinAreaPixelUFO.Value, 999999999999999999);

                    HTuple areas = new HTuple(), contrastsPercent = new HTuple();
                    getMeasurements(UFOs[k], out areas, out contrastsPercent);
                    // Bright regions give negative values under the contrast formula of
                    // getMeasurements, so the absolute value is taken.
                    contrastsPercent = contrastsPercent.TupleAbs();

                    if (areas.Length > 0)
                    {
                        measurements.Add(new MeasurementItem(NumUFO, areas.Length));
                        measurements.Add(new MeasurementItem(GreatestUFO, areas.TupleMax().D / (pxl_per_mm * pxl_per_mm)));
                        measurements.Add(new MeasurementItem(TotalUFO, areas.TupleSum().D / (pxl_per_mm * pxl_per_mm)));
                        // The ascending sort index ends with the position of the largest contrast.
                        // Contrasts [5, 12, 8] sort to [0, 2, 1], so index 1 is chosen, and its
                        // contrast 12 and that region's area are reported.
                        hv_greatestContrastIndex = contrastsPercent.TupleSortIndex();
                        hv_greatestContrastIndex = hv_greatestContrastIndex[hv_greatestContrastIndex.Length - 1];

                        measurements.Add(new MeasurementItem(GreatestContrastUFO, contrastsPercent[(int)hv_greatestContrastIndex].D));
                        measurements.Add(new MeasurementItem(AreaGreatestContrastUFO, areas[(int)hv_greatestContrastIndex].D / (pxl_per_mm * pxl_per_mm)));

                    }
                    ho_resultGrass.Dispose();
                    ho_resultAll.Dispose();

                    // Void hypotheses are pixels darker than the smoothed void image by at least
                    // DetectDynamicThreshold.
                    HOperatorSet.DynThreshold(ho_voidImage, ho_voidImageSmooth, out ho_resultGrass,
                        this.TuningParameters.DetectDynamicThreshold.Value, "dark");

                    #region first void algo
                    HObject RegOpen, RegClosed;
                    // An opening followed by a closing, each with radius 1.5, removes single-pixel
                    // specks and then closes one-pixel gaps before the components are split.
                    HOperatorSet.OpeningCircle(ho_resultGrass, out RegOpen, 1.5);
                    HOperatorSet.ClosingCircle(RegOpen, out RegClosed, 1.5);

                    ho_GrassRegions.Dispose();
                    HOperatorSet.Connection(RegClosed, out ho_GrassRegions);
                    HTuple hv_NumResRegs;
                    HOperatorSet.CountObj(ho_GrassRegions, out hv_NumResRegs);
                    ho_resultGrass.Dispose();
                    RegOpen.Dispose();
                    RegClosed.Dispose();

                    HObject selGrassReg2, closedRegion, contReg, selClosedReg, selClosedReg2;
                    // When the components amount to one region with no area, every rule is
                    // reported as 0 and the joint ends here, skipping the refinement steps.
                    if (hv_NumResRegs.D == 1)
                    {
                        HTuple area;
                        HOperatorSet.AreaCenter(ho_GrassRegions.SelectObj(1), out area, out dummy, out dummy);
                        if (area.Length == 0 || area.D < 1)
                        {
                            for (int i1 = 0; i1 < this.TuningParameters.AreaThresh.GetLength(0); i1++)
                            {
                                measurements.Add(new MeasurementItem(Defect[i1], 0));
                                measurements.Add(new MeasurementItem(NumVoids[i1], 0));
                                measurements.Add(new MeasurementItem(GreatestVoid[i1], 0));
                                measurements.Add(new MeasurementItem(TotalVoid[i1], 0));
                                measurements.Add(new MeasurementItem(GreatestContrast[i1], 0));
                                measurements.Add(new MeasurementItem(AreaGreatestContrast[i1], 0));
                            }
                            tmpROI.Dispose();
                            continue;
                        }
                    }

                    // Grows the coarse hypotheses inside a finer dark threshold, using the
                    // contrast given by DetectSegmentContrast.
                    FineSegmentHypotheses(ho_voidImage, ho_voidImageSmooth, ho_GrassRegions, out contReg, (int)this.TuningParameters.DetectSegmentContrast.Value);

                    // HALCON opening needs a radius of at least 0.5, so smaller values just copy
                    // the hypotheses.
                    if (this.TuningParameters.DetectMinStructure.Value >= 0.5)
                    {
                        HOperatorSet.OpeningCircle(contReg, out selGrassReg2, this.TuningParameters.DetectMinStructure.Value);
                    }
                    else
                    {
                        selGrassReg2 = contReg.CopyObj(1, -1);
                    }

                    contReg.Dispose();

                    // Union and connection merge pieces that touch after the opening. The unmerged
                    // pieces are appended to mHypotheses for the detection overlay.
                    HOperatorSet.Union1(selGrassReg2, out contReg);
                    HOperatorSet.Connection(contReg, out closedRegion);
                    mHypotheses = mHypotheses.ConcatObj(selGrassReg2);
                    selGrassReg2.Dispose();
                    contReg.Dispose();
                    contReg = closedRegion.CopyObj(1, -1);
                    closedRegion.Dispose();
                    // Drops candidates whose outline does not lie mostly on strong gray gradients,
                    // when that filter is enabled.
                    getSharpVoids(contReg, ho_voidImage, max_val, k, out closedRegion);
                    contReg.Dispose();
                    HTuple numClosedRegs;
                    HOperatorSet.GenEmptyObj(out selClosedReg);
                    HOperatorSet.GenEmptyObj(out selClosedReg2);
                    HOperatorSet.CountObj(closedRegion, out numClosedRegs);
                    // HALCON object indices start at 1, so the loop runs from 1 to the object
                    // count.
                    for (int i1 = 1; i1 <= numClosedRegs.I; i1++)
                    {
                        selClosedReg.Dispose();
                        HOperatorSet.SelectObj(closedRegion, out selClosedReg, i1);

                        // Holes inside a candidate are filled before its area and shape are
                        // judged.
                        HOperatorSet.FillUp(selClosedReg, out selClosedReg2);

                        HTuple currRegArea;
                        HOperatorSet.AreaCenter(selClosedReg2, out currRegArea, out dummy, out dummy);

                        // *  Cut region by area threshold
                        if (this.TuningParameters.SelectMinAreaPixel.Value > 0 && (currRegArea.D < this.TuningParameters.SelectMinAreaPixel.Value))
                        {
                            mRejectedByArea = mRejectedByArea.ConcatObj(selClosedReg2);
                            continue;
                        }
                        else
                        {
                            // The shape test applies only to candidates smaller than 60 % of the
                            // ROI area. In a 10000-pixel ROI, a 7000-pixel region skips it.
                            if (currRegArea.D < roiArea.D * 0.6)
                            {
                                HTuple eccentricity;
                                // The third output of Eccentricity is the structure factor, and
                                // that value is compared with SelectForm; a SelectForm of 0
                                // disables the test.
                                HOperatorSet.Eccentricity(selClosedReg2, out dummy, out dummy, out eccentricity);
                                if (this.TuningParameters.SelectForm.Value > 0 && (eccentricity.D > this.TuningParameters.SelectForm.Value))
                                {
                                    mRejectedByForm = mRejectedByForm.ConcatObj(selClosedReg2);
                                    continue;
                                }
                            }

                        }

                        // Pads the list with empty objects so that entry k belongs to joint k even
                        // when earlier joints added nothing.
                        while (mFoundVoidList.Count < k + 1)
                        {
                            HObject temp_hobject;
                            HOperatorSet.GenEmptyObj(out temp_hobject);
                            mFoundVoidList.Add(temp_hobject);
                        }
                        mFoundVoidList[k] = mFoundVoidList[k].ConcatObj(selClosedReg2);

                    }

                    ho_temp2.Dispose();
                    // The list only reaches index k if this joint accepted at least one void,
                    // because padding happens just before an append.
                    if (mFoundVoidList.Count > k)
                    {
                        HOperatorSet.Union1(mFoundVoidList[k], out ho_temp2);
                    }
                    else
                    {
                        HOperatorSet.GenEmptyObj(out ho_temp2);
                    }
                    // Merges accepted voids that overlap or touch into single components before
                    // clustering.
                    HOperatorSet.Connection(ho_temp2, out ho_temp2);
                    ho_voidClusters.Dispose();

                    // The neighbour distance is set in the units the tuning parameter is given in
                    // and is multiplied by pxl_per_mm, so it is passed on in pixels.
                    RegionManipulation.ConnectRegionsByDistance(ho_temp2, this.TuningParameters.ConnectNeighboringVoids.Value * pxl_per_mm, this.ExchangeData.Frame.Width, this.ExchangeData.Frame.Height, out ho_voidClusters);
                    HTuple clusterAreas = new HTuple(), clusterContrastsPercent = new HTuple();

                    getMeasurements(ho_voidClusters, out clusterAreas, out clusterContrastsPercent);
                    // Runs once per rule. A rule contributes its six measurement items even when
                    // it is disabled.
                    for (int i1 = 0; i1 < this.TuningParameters.AreaThresh.GetLength(0); i1++)
                    {
                        bool ruleFired = false;
                        int number = 0;
                        double greatestVoid = 0, totalVoid = 0;
                        double greatestContrast = 0, areaGreatestContrast = 0;
                        // A rule with both area bounds at 0 is treated as disabled and reports 0
                        // for every value.
                        if (this.TuningParameters.AreaThreshLo[i1].Value != 0 || this.TuningParameters.AreaThresh[i1].Value != 0)
                        {
                            ho_temp2.Dispose();
                            MeasurementDrawVoids[k][i1].Dispose();
                            // The area bounds and the environment area are multiplied by
                            // pxl_per_mm squared to give pixel areas. The contrast bounds are
                            // already in percent and are passed on unchanged.
                            ruleFired = checkRule(this.TuningParameters.AreaThreshLo[i1].Value * pxl_per_mm * pxl_per_mm,
                                this.TuningParameters.AreaThresh[i1].Value * pxl_per_mm * pxl_per_mm,
                                this.TuningParameters.ContrastThreshLo[i1].Value,
                                this.TuningParameters.ContrastThresh[i1].Value,
                                this.TuningParameters.EnvironmentThresh[i1].Value * pxl_per_mm * pxl_per_mm,
                                 (int)this.TuningParameters.NumCasesThresh[i1].Value,
                                ho_voidClusters, clusterAreas, clusterContrastsPercent, tmpROI,
                                out ho_temp2, out number, out greatestVoid, out totalVoid, out greatestContrast, out areaGreatestContrast,
                                out MeasurementDrawVoids[k][i1]);
                            // Only a fired rule replaces the empty reject entry, so red overlays
                            // show nothing for rules that did not fire.
                            if (ruleFired)
                            {
                                RejectVoids[k][i1].Dispose();
                                RejectVoids[k][i1] = ho_temp2.CopyObj(1, -1);
                            }
                        }
                        measurements.Add(new MeasurementItem(Defect[i1], ruleFired ? 1 : 0));
                        measurements.Add(new MeasurementItem(NumVoids[i1], number));
                        // Pixel areas from checkRule are turned back into reported units by
                        // dividing by pxl_per_mm squared.
                        measurements.Add(new MeasurementItem(GreatestVoid[i1], greatestVoid / (pxl_per_mm * pxl_per_mm)));
                        measurements.Add(new MeasurementItem(TotalVoid[i1], totalVoid / (pxl_per_mm * pxl_per_mm)));
                        measurements.Add(new MeasurementItem(GreatestContrast[i1], greatestContrast));
                        measurements.Add(new MeasurementItem(AreaGreatestContrast[i1], areaGreatestContrast / (pxl_per_mm * pxl_per_mm)));

                    }
                    ho_voidClusters.Dispose();
                    ho_temp2.Dispose();
                    closedRegion.Dispose();
                    ho_voidImage.Dispose();
                    ho_voidImageSmooth.Dispose();
                    selClosedReg.Dispose();
                    selClosedReg2.Dispose();
                    ho_GrassRegions.Dispose();
                    tmpROI.Dispose();
                    #endregion

                }
                catch (Exception ex)
                {

                    // One AlgException is created lazily and collects an inner exception for each
                    // failing joint, named after the inspection item.
                    if (exceptions == null)
                        exceptions = new AlgException(string.Format("{0} Exception", AlgorithmDescription.FullName));

                    exceptions.AddException(new Exception("Alg Exception at Pin: " + ExchangeData.InspectionItems.ElementAt(k).Name, ex));


                }

            }//k, Joints
            ho_voidSourceImage.Dispose();
            // Joints are all processed before the collected failures are raised.
            if (exceptions != null)
                throw exceptions;

            ho_temp2.Dispose();
        }

        /// <summary>
        /// Keeps only voids whose inner boundary mostly lies on pixels of strong local gray
        /// deviation, and fills the outlines that pass. When the filter is disabled, an unchanged
        /// copy of the input is returned. Holes of the original voids are cut out again at the end,
        /// so filling an outline does not close them.
        /// </summary>
        private void getSharpVoids(HObject voids_in, HObject localimg, double m, int idx, out HObject voids)
        {
            voids = voids_in.CopyObj(1, -1);
            HObject grad, voidsTMP = null, temp3 = null, holes = null;
            HOperatorSet.GenEmptyObj(out grad);
            HOperatorSet.GenEmptyObj(out voidsTMP);
            HOperatorSet.GenEmptyObj(out temp3);
            HOperatorSet.GenEmptyObj(out holes);

            HTuple area = new HTuple(), strongArea = new HTuple(), row = new HTuple(), outlineMatch = new HTuple();

            // The filter runs only with a positive strength and a window size above its minimum.
            if (this.TuningParameters.VoidGradientMinStrength.Value > 0 && this.TuningParameters.VoidGradientMinSize.Value > this.TuningParameters.VoidGradientMinSize.MinValue)
            {
                // The deviation window is made odd, so 4 becomes 5 while 5 stays 5.
                double minsize = this.TuningParameters.VoidGradientMinSize.Value % 2 == 0 ? this.TuningParameters.VoidGradientMinSize.Value + 1 : this.TuningParameters.VoidGradientMinSize.Value;
                grad.Dispose();
                HOperatorSet.DeviationImage(localimg, out grad, minsize, minsize);
                temp3.Dispose();
                // The lower bound is capped at the full-scale value m, so that the threshold range
                // never has its minimum above its maximum.
                HOperatorSet.Threshold(grad, out temp3, this.TuningParameters.VoidGradientMinStrength.Value < m ? this.TuningParameters.VoidGradientMinStrength.Value : m, m);
                MinGradientBoundary[idx].Dispose();
                HOperatorSet.CopyObj(temp3, out MinGradientBoundary[idx], 1, -1);
                grad.Dispose();
                // The inner boundary pixels of all voids are split into connected outlines below;
                // each outer outline and each hole outline becomes its own piece.
                HOperatorSet.Boundary(voids, out grad, "inner");
                voidsTMP.Dispose();
                HOperatorSet.Union1(voids, out voidsTMP);
                temp3.Dispose();
                HOperatorSet.FillUp(voidsTMP, out temp3);
                holes.Dispose();
                HOperatorSet.Difference(temp3, voidsTMP, out holes);//Löcher, die das FillUp auffüllte
                temp3.Dispose();
                HOperatorSet.Connection(grad, out temp3);
                voids.Dispose();
                HOperatorSet.GenEmptyObj(out voids);
                // For each outline, outlineMatch is the share of its pixels that lie on strong
                // deviation. An outline of 200 pixels with 150 strong pixels gives 0.75, which
                // passes a VoidGradientMatch of 0.6.
                for (int i = 1; i <= temp3.CountObj(); i++)
                {

                    voidsTMP.Dispose();
                    HOperatorSet.SelectObj(temp3, out voidsTMP, i);
                    grad.Dispose();
                    HOperatorSet.Intersection(voidsTMP, MinGradientBoundary[idx], out grad);
                    HOperatorSet.AreaCenter(voidsTMP, out area, out row, out row);
                    HOperatorSet.AreaCenter(grad, out strongArea, out row, out row);
                    // Outlines without area are skipped so the ratio never divides by zero.
                    if (area.Length < 1 || area.D < 1)
                        continue;
                    HOperatorSet.TupleReal(area, out area);
                    HOperatorSet.TupleReal(strongArea, out strongArea);
                    HOperatorSet.TupleDiv(strongArea, area, out outlineMatch);

                    if (outlineMatch.D > this.TuningParameters.VoidGradientMatch.Value)
                    {
                        grad.Dispose();
                        // Filling the outline turns a passing ring back into a solid region.
                        HOperatorSet.FillUp(voidsTMP, out grad);

                        voidsTMP.Dispose();
                        HOperatorSet.ConcatObj(grad, voids, out voidsTMP);
                        voids.Dispose();
                        HOperatorSet.CopyObj(voidsTMP, out voids, 1, -1);
                    }


                }
                grad.Dispose();
                HOperatorSet.Union1(voids, out grad);

                temp3.Dispose();
                // Subtracting the saved holes restores interior gaps that filling the outer
                // outlines would have closed.
                HOperatorSet.Difference(grad, holes, out temp3);
                voids.Dispose();
                HOperatorSet.Connection(temp3, out voids);
            }



            grad.Dispose();
            temp3.Dispose();
            voidsTMP.Dispose();
            holes.Dispose();
        }
        /// <summary>
        /// Returns the pixel area and a percent contrast for each region. Contrast is 100 × (ring −
        /// inside) / (ring + inside), where ring is the mean gray of a band 3.5 pixels wide around
        /// the region. Ring 120 and inside 80 give 20, so dark voids are positive and bright
        /// regions negative.
        /// </summary>
        private void getMeasurements(HObject voids, out HTuple areas, out HTuple contrasts)
        {
            // These presets are replaced by the operator outputs below; the final lengths follow
            // the region count.
            HOperatorSet.TupleGenConst(voids.CountObj(), 0, out areas);
            HOperatorSet.TupleGenConst(voids.CountObj(), 0, out contrasts);
            HTuple dummy = new HTuple();
            HTuple mean_V1_img = new HTuple();
            HTuple mean_V2_img = new HTuple();
            HTuple diff_temp = new HTuple();
            HTuple sum_temp = new HTuple();
            HObject dil_voids = null, diffImg = null;
            HOperatorSet.GenEmptyObj(out dil_voids);
            HOperatorSet.GenEmptyObj(out diffImg);
            HOperatorSet.AreaCenter(voids, out areas, out dummy, out dummy);

            dil_voids.Dispose();
            HOperatorSet.DilationCircle(voids, out dil_voids, 3.5);
            diffImg.Dispose();
            HOperatorSet.Difference(dil_voids, voids, out diffImg);
            // Both means are taken from the unclipped this.Image, even when voids were found in
            // the clipped copy.
            HOperatorSet.Intensity(diffImg, this.Image, out mean_V1_img, out dummy);
            HOperatorSet.Intensity(voids, this.Image, out mean_V2_img, out dummy);
            HOperatorSet.TupleSub(mean_V1_img, mean_V2_img, out diff_temp);
            HOperatorSet.TupleAdd(mean_V1_img, mean_V2_img, out sum_temp);
            HOperatorSet.TupleDiv(diff_temp, sum_temp, out contrasts);
            HOperatorSet.TupleMult(100.0, contrasts, out contrasts);

            dil_voids.Dispose();
            diffImg.Dispose();
        }

        /// <summary>
        /// Sums up the regions selected by 1-based indices, returning their count, largest area,
        /// total area, largest contrast and that region's area. It also returns the selected
        /// regions for drawing. With no indices, every output is 0 and the region is empty.
        /// </summary>
        private void getMeasurements(HObject voids, HTuple areas, HTuple contrasts, HTuple indicesRuleApplied,
            out int numVoids, out double greatestVoid, out double totalVoid, out double greatestContrast, out double areaGreatestContrast, out HObject measDrawRegions)
        {
            HOperatorSet.GenEmptyObj(out measDrawRegions);
            numVoids = 0;
            greatestVoid = totalVoid = greatestContrast = areaGreatestContrast = 0;
            HTuple temp_areas = new HTuple(), temp_contrasts = new HTuple();
            HTuple sortIndices = new HTuple();
            if (indicesRuleApplied.Length > 0)
            {

                //void size in areas
                numVoids = indicesRuleApplied.Length;
                // The indices are 1-based for SelectObj, so 1 is subtracted for tuple selection.
                // Indices [2, 5] pick areas[1] and areas[4].
                temp_areas = areas.TupleSelect(indicesRuleApplied - 1);
                greatestVoid = temp_areas.TupleMax().D;
                totalVoid = temp_areas.TupleSum().D;

                temp_contrasts = contrasts.TupleSelect(indicesRuleApplied - 1);
                HOperatorSet.TupleSortIndex(temp_contrasts, out sortIndices);
                // The last entry of the ascending sort index points to the largest contrast among
                // the selected regions.
                sortIndices = sortIndices[sortIndices.Length - 1];

                greatestContrast = temp_contrasts[(int)sortIndices.D].D;

                areaGreatestContrast = temp_areas[(int)sortIndices.D].D;
                HOperatorSet.SelectObj(voids, out measDrawRegions, indicesRuleApplied);
            }
        }

        /// <summary>
        /// Decides whether one rule fires. Clusters inside both ranges become candidates, and the
        /// rule needs at least numCasesThresh of them. With an environment area, they must also
        /// crowd around one spot: candidate centres are counted in a square window, and only
        /// candidates touching the first dense spot count.
        /// </summary>
        private bool checkRule(double areaThreshLo, double areaThresh, double contrastThreshLo, double contrastThresh,
             double envArThresh, int numCasesThresh, HObject region, HTuple areas, HTuple contrasts, HObject roi,
             out HObject foundRegions, out int numVoids, out double greatestVoid,
             out double totalVoid, out double greatestContrast, out double areaGreatestContrast, out HObject measDrawRegions)
        {
            HOperatorSet.GenEmptyObj(out foundRegions);
            HOperatorSet.GenEmptyObj(out measDrawRegions);
            HTuple indicesRuleApplied = new HTuple();
            HOperatorSet.TupleGenConst(0, 0, out indicesRuleApplied);
            numVoids = indicesRuleApplied.Length;
            greatestVoid = totalVoid = greatestContrast = areaGreatestContrast = 0;
            // Areas and contrasts must pair up index by index; if not, the rule does not fire and
            // reports zeros.
            if (areas.Length != contrasts.Length)
                return false;

            HTuple temp_area = new HTuple(), temp_contrast = new HTuple();
            for (int i = 0; i < areas.Length; i++)
            {
                if (evalThreshs(areas[i].D, areaThreshLo, areaThresh, contrasts[i].D, contrastThreshLo, contrastThresh))
                {
                    // Stores 1-based positions, as SelectObj and getMeasurements expect.
                    indicesRuleApplied = indicesRuleApplied.TupleConcat(i + 1);
                }
            }

            // The reported values first describe all candidates; the environment branch overwrites
            // them with its subset.
            getMeasurements(region, areas, contrasts, indicesRuleApplied, out numVoids, out greatestVoid, out totalVoid, out greatestContrast, out areaGreatestContrast, out measDrawRegions);
            if (indicesRuleApplied.Length >= numCasesThresh)
            {
                if (envArThresh > 0)
                {

                    HObject tmpImEnvAr = null, tmpRegionEnvAr = null, tmpRegionEnvArSel = null;
                    HOperatorSet.GenEmptyObj(out tmpImEnvAr);
                    HOperatorSet.GenEmptyObj(out tmpRegionEnvAr);
                    HOperatorSet.GenEmptyObj(out tmpRegionEnvArSel);
                    HTuple indices = new HTuple(), rows = new HTuple(), columns = new HTuple(), ones = new HTuple();

                    HOperatorSet.SelectObj(region, out tmpRegionEnvArSel, indicesRuleApplied);
                    temp_area = areas.TupleSelect(indicesRuleApplied - 1);
                    temp_contrast = contrasts.TupleSelect(indicesRuleApplied - 1);

                    HOperatorSet.AreaCenter(tmpRegionEnvArSel, out indices, out rows, out columns);


                    // A real-valued zero image of frame size, restricted to the ROI, gets the
                    // value 1.0 at the centre of each candidate.
                    HOperatorSet.GenImageConst(out tmpImEnvAr, "real", ExchangeData.Frame.Width, ExchangeData.Frame.Height);
                    HOperatorSet.ReduceDomain(tmpImEnvAr, roi, out tmpImEnvAr);
                    HOperatorSet.TupleGenConst(rows.Length, 1.0, out ones);
                    HOperatorSet.SetGrayval(tmpImEnvAr, rows, columns, ones);
                    // The window side is the rounded square root of the environment area. 400
                    // square pixels give a 20 × 20 window.
                    int lengthFilter = (int)Math.Round(Math.Sqrt(envArThresh));
                    HOperatorSet.MeanImage(tmpImEnvAr, out tmpImEnvAr, lengthFilter, lengthFilter);
                    // Multiplying the mean by the window area turns it back into the number of
                    // centres inside the window around each pixel.
                    HOperatorSet.ScaleImage(tmpImEnvAr, out tmpImEnvAr, lengthFilter * lengthFilter, 0);
                    // Subtracting 0.5 allows for rounding in the mean, so a count of exactly
                    // numCasesThresh passes.
                    HOperatorSet.Threshold(tmpImEnvAr, out tmpImEnvAr, numCasesThresh - 0.5, 1e17);
                    HOperatorSet.Connection(tmpImEnvAr, out tmpImEnvAr);

                    if (tmpImEnvAr.CountObj() > 0)
                    {
                        // Only the first dense component is used; a square of the window side is
                        // centred on its centroid.
                        HOperatorSet.AreaCenter(tmpImEnvAr[1], out indices, out rows, out columns);
                        HOperatorSet.GenRectangle1(out tmpImEnvAr, rows.D - (lengthFilter / 2.0), columns.D - (lengthFilter / 2.0),
                                                                          rows.D + (lengthFilter / 2.0), columns.D + (lengthFilter / 2.0));

                        HOperatorSet.TupleGenConst(0, 0, out indicesRuleApplied);
                        // Keeps the candidates whose region overlaps that square. The indices now
                        // refer to positions in tmpRegionEnvArSel, which is why the subset tuples
                        // temp_area and temp_contrast are used next.
                        for (int cntRg = 1; cntRg <= tmpRegionEnvArSel.CountObj(); cntRg++)
                        {
                            tmpRegionEnvAr.Dispose();
                            HOperatorSet.Intersection(tmpImEnvAr, tmpRegionEnvArSel[cntRg], out tmpRegionEnvAr);
                            // The first output of AreaCenter is the intersection area, so a
                            // positive value means the candidate touches the square.
                            HOperatorSet.AreaCenter(tmpRegionEnvAr, out rows, out indices, out indices);
                            if (rows.Length > 0 && rows.D > 0)
                            {
                                indicesRuleApplied = indicesRuleApplied.TupleConcat(cntRg);
                            }

                        }

                        getMeasurements(tmpRegionEnvArSel, temp_area, temp_contrast, indicesRuleApplied, out numVoids, out greatestVoid, out totalVoid, out greatestContrast,
                            out areaGreatestContrast, out measDrawRegions);

                        tmpImEnvAr.Dispose();
                        tmpRegionEnvAr.Dispose();
                        if (indicesRuleApplied.Length >= numCasesThresh)
                        {
                            HOperatorSet.SelectObj(tmpRegionEnvArSel, out foundRegions, indicesRuleApplied);
                            return true;
                        }

                        return false;
                    }
                    else
                    {

                        return false;
                    }

                }
                else
                {
                    // Without an environment area, reaching the count alone fires the rule, and
                    // all candidates become the found regions.
                    HOperatorSet.SelectObj(region, out foundRegions, indicesRuleApplied);
                    return true;
                }

            }
            else
                return false;

        }
        /// <summary>
        /// Tests both ranges inclusively, whichever order the bounds are given in. Lo 50 and Hi 10
        /// form the range [10, 50], so an area of 10 passes.
        /// </summary>
        private bool evalThreshs(double area, double areaThreshLo, double areaThresh, double contrast, double contrastThreshLo, double contrastThresh)
        {
            bool isValidArea = false, isValidContrast = false;
            double areaLo, areaHi, contrastLo, contrastHi;
            if (areaThreshLo < areaThresh)
            {
                areaLo = areaThreshLo;
                areaHi = areaThresh;
            }
            else
            {
                areaLo = areaThresh;
                areaHi = areaThreshLo;
            }

            if (contrastThreshLo < contrastThresh)
            {
                contrastLo = contrastThreshLo;
                contrastHi = contrastThresh;
            }
            else
            {
                contrastLo = contrastThresh;
                contrastHi = contrastThreshLo;
            }
            if (areaLo <= area && area <= areaHi)
                isValidArea = true;
            if (contrastLo <= contrast && contrast <= contrastHi)
                isValidContrast = true;

            return isValidArea && isValidContrast;
        }

        /// <summary>
        /// Expects two images. These input images are transformed to egde-images and returned edge-images have same gray values that are adapted regarding both input images.
        /// </summary>
        /// <param name="input1">First image</param>
        /// <param name="input2">Second image</param>
        /// <param name="output1">First edge image</param>
        /// <param name="output2">Second edge image</param>
        private void GenEdgeImagePair(HObject input1, HObject input2, out HObject output1, out HObject output2)
        {
            HObject ho_EdgeImageOne, ho_EdgeImageTwo;

            HOperatorSet.GenEmptyObj(out ho_EdgeImageOne);
            HOperatorSet.GenEmptyObj(out ho_EdgeImageTwo);
            ho_EdgeImageOne.Dispose();
            // Both inputs get a 3 × 3 Sobel magnitude of type sum_sqrt before their gray ranges
            // are matched.
            HOperatorSet.SobelAmp(input1, out ho_EdgeImageOne, "sum_sqrt", 3);
            ho_EdgeImageTwo.Dispose();
            HOperatorSet.SobelAmp(input2, out ho_EdgeImageTwo, "sum_sqrt", 3);
            AdaptMinMaxGrayLevel(ho_EdgeImageOne, ho_EdgeImageTwo, out output1, out output2);
            ho_EdgeImageOne.Dispose();
            ho_EdgeImageTwo.Dispose();

            return;
        }

        /// <summary>
        /// Clips the gray values of both input images to the gray value range that both images have in common
        /// (measured within the domain of the first image).
        /// </summary>
        /// <param name="input1">first image input (reference image)</param>
        /// <param name="input2">second image input (search image)</param>
        /// <param name="output1">first clipped image</param>
        /// <param name="output2">second clipped image</param>
        public static void AdaptMinMaxGrayLevel(HObject input1, HObject input2, out HObject output1, out HObject output2)
        {
            HObject ho_MinImageReduced, ho_MaxImageReduced, ho_ValuesRegion, ho_MinImage;
            HObject ho_MaxImage, ho_BelowMinRegion, ho_AboveMaxRegion;

            HTuple hv_MaximumGrayValue, hv_MinimumGrayValue;
            HTuple hv_Min1, hv_Min2, hv_Max1, hv_Max2;
            HTuple hv_dummy;

            HOperatorSet.GenEmptyObj(out ho_MinImageReduced);
            HOperatorSet.GenEmptyObj(out ho_MaxImageReduced);
            HOperatorSet.GenEmptyObj(out ho_ValuesRegion);
            HOperatorSet.GenEmptyObj(out ho_MinImage);
            HOperatorSet.GenEmptyObj(out ho_MaxImage);
            HOperatorSet.GenEmptyObj(out ho_BelowMinRegion);
            HOperatorSet.GenEmptyObj(out ho_AboveMaxRegion);
            HOperatorSet.GenEmptyObj(out output1);
            HOperatorSet.GenEmptyObj(out output2);

            ho_ValuesRegion.Dispose();
            // Threshold over 0 to 65535 gives the region of input1 on which the minimum and
            // maximum of both images are measured.
            HOperatorSet.Threshold(input1, out ho_ValuesRegion, 0, 65535);
            HOperatorSet.MinMaxGray(ho_ValuesRegion, input1, 0, out hv_Min1, out hv_Max1, out hv_dummy);
            HOperatorSet.MinMaxGray(ho_ValuesRegion, input2, 0, out hv_Min2, out hv_Max2, out hv_dummy);

            hv_MinimumGrayValue = hv_Min1.Clone();
            // The common range is the larger of the two minimums and the smaller of the two
            // maximums. Ranges [10, 200] and [30, 180] give [30, 180].
            if ((int)hv_MinimumGrayValue.TupleLess(hv_Min2) != 0)
            {
                hv_MinimumGrayValue = hv_Min2.Clone();
            }
            hv_MaximumGrayValue = hv_Max1.Clone();
            if ((int)hv_MaximumGrayValue.TupleGreater(hv_Max2) != 0)
            {
                hv_MaximumGrayValue = hv_Max2.Clone();
            }


            ho_MinImage.Dispose();
            // Constant images filled with the bounds are painted over pixels outside the range.
            // The minimum image copies the format of input1 and the maximum image that of input2.
            HOperatorSet.GenImageProto(input1, out ho_MinImage, hv_MinimumGrayValue);
            ho_MaxImage.Dispose();
            HOperatorSet.GenImageProto(input2, out ho_MaxImage, hv_MaximumGrayValue);
            ho_BelowMinRegion.Dispose();
            // Both thresholds include the bound, so pixels equal to a bound are overpainted with
            // the same value and do not change.
            HOperatorSet.Threshold(input1, out ho_BelowMinRegion, 0, hv_MinimumGrayValue);
            ho_AboveMaxRegion.Dispose();
            HOperatorSet.Threshold(input1, out ho_AboveMaxRegion, hv_MaximumGrayValue, 65535);
            ho_MinImageReduced.Dispose();
            HOperatorSet.ReduceDomain(ho_MinImage, ho_BelowMinRegion, out ho_MinImageReduced);
            ho_MaxImageReduced.Dispose();
            HOperatorSet.ReduceDomain(ho_MaxImage, ho_AboveMaxRegion, out ho_MaxImageReduced);
            output1.Dispose();
            // OverpaintGray changes the image it is given, so a copy is painted to leave input1
            // unchanged.
            HOperatorSet.CopyObj(input1, out output1, 1, -1);
            HOperatorSet.OverpaintGray(output1, ho_MinImageReduced);
            HOperatorSet.OverpaintGray(output1, ho_MaxImageReduced);

            ho_BelowMinRegion.Dispose();
            HOperatorSet.Threshold(input2, out ho_BelowMinRegion, 0, hv_MinimumGrayValue);
            ho_AboveMaxRegion.Dispose();
            HOperatorSet.Threshold(input2, out ho_AboveMaxRegion, hv_MaximumGrayValue, 65535);
            ho_MinImageReduced.Dispose();
            HOperatorSet.ReduceDomain(ho_MinImage, ho_BelowMinRegion, out ho_MinImageReduced);
            ho_MaxImageReduced.Dispose();
            HOperatorSet.ReduceDomain(ho_MaxImage, ho_AboveMaxRegion, out ho_MaxImageReduced);
            output2.Dispose();
            HOperatorSet.CopyObj(input2, out output2, 1, -1);
            HOperatorSet.OverpaintGray(output2, ho_MinImageReduced);
            HOperatorSet.OverpaintGray(output2, ho_MaxImageReduced);

            ho_MinImageReduced.Dispose();
            ho_MaxImageReduced.Dispose();
            ho_ValuesRegion.Dispose();
            ho_MinImage.Dispose();
            ho_MaxImage.Dispose();
            ho_BelowMinRegion.Dispose();
            ho_AboveMaxRegion.Dispose();

            return;
        }

        /// <summary>
        /// Keeps only the fine dark-threshold pixels that Grassfire can reach from the coarse
        /// hypotheses, then splits them into components. Fine pixels not connected to any
        /// hypothesis are dropped.
        /// </summary>
        private void FineSegmentHypotheses(HObject image, HObject imageThresh, HObject hypothesesRegion, out HObject hypothesesFineSegmentRegion, int dynThresFine)
        {
            HObject ho_FineRegion, ho_HypothesesUnion, ho_GrownRegion;
            HOperatorSet.GenEmptyObj(out ho_FineRegion);
            HOperatorSet.GenEmptyObj(out ho_HypothesesUnion);
            HOperatorSet.GenEmptyObj(out ho_GrownRegion);

            HOperatorSet.DynThreshold(image, imageThresh, out ho_FineRegion, dynThresFine, "dark");
            ho_HypothesesUnion.Dispose();
            // The hypotheses are united into one mask, so Grassfire grows a single region.
            HOperatorSet.Union1(hypothesesRegion, out ho_HypothesesUnion);
            ho_GrownRegion.Dispose();
            Grassfire(ho_FineRegion, ho_HypothesesUnion, out ho_GrownRegion);
            HOperatorSet.Connection(ho_GrownRegion, out hypothesesFineSegmentRegion);

            ho_FineRegion.Dispose();
            ho_HypothesesUnion.Dispose();
            ho_GrownRegion.Dispose();
        }

        /// <summary>
        /// Replaces object1 with object1 followed by object2, disposing the old handle. object2 is
        /// disposed as well when disposeObject2 is true.
        /// </summary>
        private void Concat(ref HObject object1, HObject object2, bool disposeObject2)
        {
            HObject temp = object1.CopyObj(1, -1);
            object1.Dispose();
            object1 = temp.ConcatObj(object2);
            temp.Dispose();
            if (disposeObject2)
                object2.Dispose();
        }

        /// <summary>
        /// Grows the mask step by step within the given regions until the grown area does not increase anymore.
        /// </summary>
        public static void Grassfire(HObject ho_Regions, HObject ho_Mask, out HObject ho_Result)
        {
            // Grows a copy, so the caller's mask is not changed.
            HObject ho_Grown = ho_Mask.CopyObj(1, -1);
            HObject ho_Temp;
            HTuple hv_AreaSum, hv_LastAreaSum;
            HTuple hv_Area = new HTuple(), hv_Row = new HTuple(), hv_Column = new HTuple();

            HOperatorSet.GenEmptyObj(out ho_Result);
            // The starting values 0 and -1 make the loop run at least once. It stops when one step
            // adds no area; with an empty mask it stops after the first step.
            hv_AreaSum = 0;
            hv_LastAreaSum = -1;
            while ((int)hv_AreaSum.TupleGreater(hv_LastAreaSum) != 0)
            {
                hv_LastAreaSum = hv_AreaSum.Clone();

                ho_Temp = ho_Grown.CopyObj(1, -1);
                ho_Grown.Dispose();
                // Each step dilates by radius 1.5, reaching all eight neighbours, and then clips
                // to the regions. Mask pixels outside the regions are therefore dropped after the
                // first step.
                HOperatorSet.DilationCircle(ho_Temp, out ho_Grown, 1.5);
                ho_Temp.Dispose();

                ho_Temp = ho_Grown.CopyObj(1, -1);
                ho_Grown.Dispose();
                HOperatorSet.Intersection(ho_Regions, ho_Temp, out ho_Grown);
                ho_Temp.Dispose();

                HOperatorSet.AreaCenter(ho_Grown, out hv_Area, out hv_Row, out hv_Column);
                HOperatorSet.TupleSum(hv_Area, out hv_AreaSum);
            }
            ho_Result.Dispose();
            // Returns the first object only; with a single united mask, as FineSegmentHypotheses
            // passes, that is the whole grown region.
            HOperatorSet.SelectObj(ho_Grown, out ho_Result, 1);
            ho_Grown.Dispose();
        }

        private HObject ClipGrayvalues(HObject input, int Clipgrayval)
        {
            HObject output;
            ClipGrayvalues(input, out output, Clipgrayval);
            return output;
        }

        /// <summary>
        /// Sets every pixel above Clipgrayval to Clipgrayval and leaves the rest alone. When
        /// nothing exceeds the limit, the output is a plain copy.
        /// </summary>
        public static void ClipGrayvalues(HObject input, out HObject output, int Clipgrayval)
        {
            HObject ho_ClipImage, ho_ClipRegion, ho_ClipImageReduced;
            HOperatorSet.GenEmptyObj(out ho_ClipImage);
            HOperatorSet.GenEmptyObj(out ho_ClipRegion);
            HOperatorSet.GenEmptyObj(out ho_ClipImageReduced);

            output = input.CopyObj(1, -1);
            ho_ClipImage.Dispose();
            HOperatorSet.GenImageProto(input, out ho_ClipImage, Clipgrayval);
            ho_ClipRegion.Dispose();
            // The upper bound 65535 covers the full range of the pixel types handled here.
            HOperatorSet.Threshold(input, out ho_ClipRegion, Clipgrayval + 1, 65535);
            HTuple area, dummy;
            HOperatorSet.AreaCenter(ho_ClipRegion, out area, out dummy, out dummy);
            if (area.Length > 0 && area.D > 0)
            {
                ho_ClipImageReduced.Dispose();
                HOperatorSet.ReduceDomain(ho_ClipImage, ho_ClipRegion, out ho_ClipImageReduced);
                ho_ClipImage.Dispose();
                // PaintGray paints the constant values only inside the reduced domain, that is,
                // over the pixels above the limit.
                HOperatorSet.PaintGray(ho_ClipImageReduced, input, out ho_ClipImage);
                output.Dispose();
                output = ho_ClipImage.CopyObj(1, -1);
            }

            ho_ClipImage.Dispose();
            ho_ClipRegion.Dispose();
            ho_ClipImageReduced.Dispose();
        }

        /// <summary>
        /// For each taught region that overlaps voidToCompare dilated by 5.5, it measures a
        /// PercIntersection score with computeContourDistance. It returns the highest score,
        /// together with the region that gave it. The result is [score, -1, -1]; the score stays 0
        /// and the region empty when nothing overlaps.
        /// </summary>
        private float[] FilterTeachedPseudoFehler(HObject voidToCompare, HObject voidsTeached,
             out HObject MaxTeachedRegion)
        {
            HObject tempDil;
            HOperatorSet.DilationCircle(voidToCompare, out tempDil, 5.5);
            HOperatorSet.GenEmptyObj(out MaxTeachedRegion);

            HObject tempRegion, tempRegionRv;
            HTuple dummy, area, areaSect;
            float function = 0;

            if (voidsTeached != null)
            {
                for (int i = 1; i <= voidsTeached.CountObj(); i++)
                {
                    tempRegion = voidsTeached.SelectObj(i);
                    HOperatorSet.Intersection(tempRegion, tempDil, out tempRegionRv);
                    HOperatorSet.AreaCenter(tempRegionRv, out areaSect, out dummy, out dummy);

                    HOperatorSet.AreaCenter(tempRegion, out area, out dummy, out dummy);
                    if (areaSect.Length > 0 && areaSect.D > 0)
                    {
                        float tmpFunction = 0;
                        tmpFunction = computeContourDistance(voidToCompare, tempRegion, FunctionDistanceType.PercIntersection);
                        if (tmpFunction > function)
                        {
                            MaxTeachedRegion = tempRegion.CopyObj(1, -1);
                            function = tmpFunction;
                        }

                    }

                }
            }

            return new float[] { function, -1, -1 };
        }

        #region Tuningparameters
        /// <summary>
        /// Draws each joint's ROI in red and a cross at every active vertex, offset by the CAD
        /// position, so that the points can be matched to their parameters.
        /// </summary>
        public IRenderingItem[] GetDefineROIOverlays()
        {
            List<IRenderingItem> items = new List<IRenderingItem>();

            for (int i = 0; i < JointCount; i++)
            {
                items.Add(new PathOutlineMarker(ROIs[i].ToGraphicsPath(), Color.Red));
                for (int j = 0; j < TuningParameters.PolyX.Length; j++)
                {
                    // Uses the same active-vertex test as genROI, so a cross appears only for
                    // vertices that shape the ROI.
                    if (TuningParameters.PolyX != null && TuningParameters.PolyX.GetLength(0) > 0
                        && TuningParameters.PolyX[j].Value > TuningParameters.PolyX[j].MinValue
                        && TuningParameters.PolyY[j].Value > TuningParameters.PolyY[j].MinValue
                        )
                    {
                        items.Add(new CrossMarker(20,
                            new PointF((float)(CadX[i] + TuningParameters.PolyX[j].Value), (float)(CadY[i] + TuningParameters.PolyY[j].Value)), 1, Color.YellowGreen));
                    }
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// Draws the exclusion polygons and their active vertices; the vertices are shown in red
        /// here instead of yellow-green.
        /// </summary>
        public IRenderingItem[] GetDefineExclOverlays()
        {
            List<IRenderingItem> items = new List<IRenderingItem>();

            for (int i = 0; i < JointCount; i++)
            {
                items.Add(new PathOutlineMarker(ExclPoly[i].ToGraphicsPath(), Color.GreenYellow));
                for (int j = 0; j < TuningParameters.PolyXExcl.Length; j++)
                {
                    if (TuningParameters.PolyXExcl != null && TuningParameters.PolyXExcl.GetLength(0) > 0
                        && TuningParameters.PolyXExcl[j].Value > TuningParameters.PolyXExcl[j].MinValue
                        && TuningParameters.PolyYExcl[j].Value > TuningParameters.PolyYExcl[j].MinValue
                        )
                    {
                        items.Add(new CrossMarker(20,
                            new PointF((float)(CadX[i] + TuningParameters.PolyXExcl[j].Value), (float)(CadY[i] + TuningParameters.PolyYExcl[j].Value)), 1, Color.Red));
                    }
                }
            }
            return items.ToArray();
        }

        /// <summary>
        /// Shows only the transformed ROI outlines, since this step changes the shape and not the
        /// points.
        /// </summary>
        public IRenderingItem[] GetTransformROIOverlays()
        {
            List<IRenderingItem> items = new List<IRenderingItem>();

            for (int i = 0; i < JointCount; i++)
            {
                items.Add(new PathOutlineMarker(ROIs[i].ToGraphicsPath(), Color.Red));

            }
            return items.ToArray();
        }

        /// <summary>
        /// Shows the ROIs, active windows and exclusion polygons as context, with the UFO regions
        /// in cyan on top.
        /// </summary>
        public IRenderingItem[] GetUFODetectionOverlay()
        {
            List<IRenderingItem> items = new List<IRenderingItem>();
            DrawRegions(ref items, ROIs, Color.YellowGreen);
            if (measWins != null)
                for (int j = 0; j < measWins.GetLength(0); j++)
                {
                    for (int i = 0; i < this.TuningParameters.mWAngles.GetLength(0); i++)
                    {
                        if (this.TuningParameters.mWLenghts1[i].Value > 0
                            && this.TuningParameters.mWLenghts2[i].Value > 0)
                        {
                            items.Add(new PathOutlineMarker(measWins[j][i].ToGraphicsPath(), Color.GreenYellow));
                        }

                    }
                }

            if (ExclPoly != null)
                for (int j = 0; j < ExclPoly.GetLength(0); j++)
                {
                    items.Add(new PathOutlineMarker(ExclPoly[j].ToGraphicsPath(), Color.GreenYellow));
                }
            DrawRegions(ref items, UFOs, Color.Cyan);
            return items.ToArray();
        }
        /// <summary>
        /// Uses the same context as the UFO view, with the refined void hypotheses of all joints in
        /// red.
        /// </summary>
        public IRenderingItem[] GetVoidDetectionOverlay()
        {
            List<IRenderingItem> items = new List<IRenderingItem>();
            DrawRegions(ref items, ROIs, Color.YellowGreen);
            if (measWins != null)
                for (int j = 0; j < measWins.GetLength(0); j++)
                {
                    for (int i = 0; i < this.TuningParameters.mWAngles.GetLength(0); i++)
                    {
                        if (this.TuningParameters.mWLenghts1[i].Value > 0
                            && this.TuningParameters.mWLenghts2[i].Value > 0)
                        {
                            items.Add(new PathOutlineMarker(measWins[j][i].ToGraphicsPath(), Color.GreenYellow));
                        }

                    }
                }

            if (ExclPoly != null)
                for (int j = 0; j < ExclPoly.GetLength(0); j++)
                {
                    items.Add(new PathOutlineMarker(ExclPoly[j].ToGraphicsPath(), Color.GreenYellow));
                }
            items.Add(new PathOutlineMarker(mHypotheses.ToGraphicsPath(), Color.Red));
            return items.ToArray();
        }

        /// <summary>
        /// Colour key: red for the area filter, coral for the shape filter, pink, magenta and
        /// yellow for the other rejection fields, green for accepted voids, and hatched cyan for
        /// the strong-gradient pixels.
        /// </summary>
        public IRenderingItem[] GetVoidSelectionOverlay()
        {
            List<IRenderingItem> items = new List<IRenderingItem>();
            DrawRegions(ref items, ROIs, Color.YellowGreen);
            if (measWins != null)
                for (int j = 0; j < measWins.GetLength(0); j++)
                {
                    for (int i = 0; i < this.TuningParameters.mWAngles.GetLength(0); i++)
                    {
                        if (this.TuningParameters.mWLenghts1[i].Value > 0
                            && this.TuningParameters.mWLenghts2[i].Value > 0)
                        {
                            items.Add(new PathOutlineMarker(measWins[j][i].ToGraphicsPath(), Color.GreenYellow));
                        }

                    }
                }

            if (ExclPoly != null)
                for (int j = 0; j < ExclPoly.GetLength(0); j++)
                {
                    items.Add(new PathOutlineMarker(ExclPoly[j].ToGraphicsPath(), Color.GreenYellow));
                }
            items.Add(new PathOutlineMarker(mRejectedByArea.ToGraphicsPath(), Color.Red));
            items.Add(new PathOutlineMarker(mRejectedByForm.ToGraphicsPath(), Color.Coral));
            items.Add(new PathOutlineMarker(mRejectedByEntropy.ToGraphicsPath(), Color.Pink));
            items.Add(new PathOutlineMarker(mRejectedByTeachedPseudo.ToGraphicsPath(), Color.Magenta));
            items.Add(new PathOutlineMarker(mRejectedByEdge.ToGraphicsPath(), Color.Yellow));
            for (int i = 0; i < mFoundVoidList.Count; i++)
            {
                items.Add(new PathOutlineMarker(mFoundVoidList[i].ToGraphicsPath(), Color.Green));
            }
            if (this.TuningParameters.VoidGradientMinStrength.Value > 0)
                DrawRegionsInnerOuter(ref items, MinGradientBoundary, Color.Cyan);

            return items.ToArray();
        }

        /// <summary>
        /// Draws the inner boundary of mGlobalKantenFilter in light blue, the hypotheses in red,
        /// the edge rejections in yellow and the accepted voids in green, each hatched.
        /// </summary>
        public IRenderingItem[] GetVoidEdgeOverlay()
        {
            List<IRenderingItem> items = new List<IRenderingItem>();
            HObject tmp;
            HOperatorSet.Boundary(mGlobalKantenFilter, out tmp, "inner");
            DrawRegionInnerOuter(ref items, tmp, Color.LightBlue);
            DrawRegionInnerOuter(ref items, mHypotheses, Color.Red);
            DrawRegionInnerOuter(ref items, mRejectedByEdge, Color.Yellow);

            for (int i = 0; i < mFoundVoidList.Count; i++)
            {
                DrawRegionInnerOuter(ref items, mFoundVoidList[i], Color.Green);
            }
            return items.ToArray();
        }

        /// <summary>
        /// Combines the results of all rules: accepted voids in green, clusters meeting a rule's
        /// ranges in yellow, clusters of fired rules in red, and UFOs in cyan.
        /// </summary>
        public override IRenderingItem[] GetSummaryTuningOveralys()
        {
            List<IRenderingItem> items = new List<IRenderingItem>();
            for (int i = 0; i < mFoundVoidList.Count; i++)
            {
                DrawRegionInnerOuter(ref items, mFoundVoidList[i], Color.Green);

            }
            if (MeasurementDrawVoids != null)
                for (int j = 0; j < MeasurementDrawVoids.GetLength(0); j++)
                {
                    for (int i = 0; i < MeasurementDrawVoids[j].GetLength(0); i++)
                    {
                        DrawRegionInnerOuter(ref items, MeasurementDrawVoids[j][i], Color.Yellow);
                    }
                }
            if (RejectVoids != null)
                for (int j = 0; j < RejectVoids.GetLength(0); j++)
                    for (int i = 0; i < RejectVoids[j].GetLength(0); i++)
                    {
                        DrawRegionInnerOuter(ref items, RejectVoids[j][i], Color.Red);

                    }

            DrawRegions(ref items, UFOs, Color.Cyan);

            return items.ToArray();
        }


        /// <summary>
        /// Outlines each region of an array; null arrays are ignored, but the elements are expected
        /// to be non-null.
        /// </summary>
        protected void DrawRegions(ref List<IRenderingItem> items, HObject[] regions, Color color)
        {
            if (regions != null)
                for (int i = 0; i < regions.GetLength(0); i++)
                {
                    items.Add(new PathOutlineMarker(regions[i].ToGraphicsPath(), color));

                }
        }
        /// <summary>
        /// Adds an outline and a dotted hatch fill for every region, so that small regions stay
        /// visible.
        /// </summary>
        protected void DrawRegionsInnerOuter(ref List<IRenderingItem> items, HObject[] regions, Color color)
        {
            if (regions != null)
                for (int i = 0; i < regions.GetLength(0); i++)
                {
                    items.Add(new PathOutlineMarker(regions[i].ToGraphicsPath(), color));
                    items.Add(new HatchFilledRenderingItem(regions[i].ToGraphicsPath(), System.Drawing.Drawing2D.HatchStyle.DottedGrid, color));

                }
        }
        protected void DrawRegionInnerOuter(ref List<IRenderingItem> items, HObject region, Color color)
        {
            if (region != null)
            {
                items.Add(new PathOutlineMarker(region.ToGraphicsPath(), color));
                items.Add(new HatchFilledRenderingItem(region.ToGraphicsPath(), System.Drawing.Drawing2D.HatchStyle.DottedGrid, color));
            }
        }

        #endregion


        #region Algorithm Implementation
        /// <summary>
        /// Splits the hypotheses into components and returns a copy of the component whose centroid
        /// is nearest to (posY, posX). The result is null when there are no components.
        /// </summary>
        private void selectClosestHypothesis(HObject hyps, int posX, int posY, out HObject closestHyp)
        {
            closestHyp = null;
            HObject ho_Connections;
            HOperatorSet.Connection(hyps, out ho_Connections);

            HObject act;
            HTuple area, row, col;
            int numHyp = ho_Connections.CountObj();
            // The large starting distance lets the first component always become the current best.
            double distanceMin = 9.999999999e+09;

            for (int i = 1; i <= numHyp; i++)
            {
                act = ho_Connections.SelectObj(i);
                HOperatorSet.AreaCenter(act, out area, out row, out col);
                double distance = Math.Sqrt(Math.Pow(posX - col.D, 2) + Math.Pow(posY - row.D, 2));
                if (distance < distanceMin)
                {
                    distanceMin = distance;
                    closestHyp = act.CopyObj(1, -1);
                }
            }
        }

        /// <summary>
        /// Finds the nearest component in each non-null array and then the nearest of those. roiIdx
        /// is -1 and closestHyp is null when no array gives a component.
        /// </summary>
        private void selectClosestHypothesis4Rois(HObject[] hyps4Rois, int posX, int posY,
             out HObject closestHyp, out int roiIdx)
        {
            HObject[] ho_ClosestHyp1 = new HObject[hyps4Rois.Length];
            HTuple area, row, col;
            double distanceMin;
            int closestIdx;

            for (int i = 0; i < hyps4Rois.Length; i++)
            {
                if (hyps4Rois[i] != null)
                {
                    selectClosestHypothesis(hyps4Rois[i], posX, posY, out ho_ClosestHyp1[i]);
                }
            }

            distanceMin = 9.999999999e+09;
            closestIdx = -1;
            for (int i = 0; i < ho_ClosestHyp1.Length; i++)
            {
                if (ho_ClosestHyp1[i] != null)
                {
                    HOperatorSet.AreaCenter(ho_ClosestHyp1[i], out area, out row, out col);
                    double distance = Math.Sqrt(Math.Pow(posX - col.D, 2) + Math.Pow(posY - row.D, 2));
                    if (distance < distanceMin)
                    {
                        distanceMin = distance;
                        closestIdx = i;
                    }
                }
            }

            roiIdx = closestIdx;
            closestHyp = closestIdx >= 0 ? ho_ClosestHyp1[closestIdx] : null;
        }


        /// <summary>
        /// For each index with a nonzero value in function1, takes the deviation of the ratio
        /// function2/function1 from 1, then returns the median. Values 10 and 12 give 0.2, and so
        /// do 10 and 8. Arrays of different length return -1.1.
        /// </summary>
        private float computePercMeanDeviationPerRad(double[] function1, double[] function2)
        {
            int lengthArray = function1.Length;
            if (lengthArray != function2.Length) return -1.1f;
            HTuple datVal1 = new HTuple(), datVal2 = new HTuple(), processedVal;
            HTuple temp_Val1 = new HTuple(function1), temp_Val2 = new HTuple(function2), temp_one = new HTuple(1.0);
            HTuple val1 = new HTuple(), val2 = new HTuple(), dif = new HTuple(), resultFunc = new HTuple();
            for (int i = 0; i < lengthArray; i++)
            {
                HOperatorSet.TupleSelect(temp_Val1, i, out datVal1);//Wert des zu untersuchenden X pos. Wert einer Zeile (Radiusverschiebungsmaß zum Mittelpunkt)
                HOperatorSet.TupleSelect(temp_Val2, i, out datVal2);
                HOperatorSet.TupleReal(datVal1, out val1);
                HOperatorSet.TupleReal(datVal2, out val2);
                if (val1.D == 0)
                    continue;
                HOperatorSet.TupleDiv(val2, val1, out dif);

                // Either branch gives the distance of the ratio from 1, so deviations above and
                // below 1 count the same.
                if (dif > 1)
                    HOperatorSet.TupleSub(dif, temp_one, out processedVal);
                else
                    HOperatorSet.TupleSub(temp_one, dif, out processedVal);

                HOperatorSet.TupleConcat(resultFunc, processedVal, out resultFunc);
            }

            HTuple medianFunction;
            HOperatorSet.TupleMedian(resultFunc, out medianFunction);

            return (float)medianFunction.D;
        }
        /// <summary>
        /// Sums (a − b)² / (a + b) over all indices and divides by the length. For a = 3 and b = 1
        /// one term gives 4 / 4 = 1.
        /// </summary>
        private float computeChiSquareNormalized(double[] function1, double[] function2)
        {
            int lengthArray = function1.Length;
            if (lengthArray != function2.Length) return -1.1f;
            double retFunction = 0;
            double dif = 0;
            for (int i = 0; i < lengthArray; i++)
            {
                double val_1 = function1[i],
                     val_2 = function2[i];
                dif = (Math.Pow(val_1 - val_2, 2) / (val_1 + val_2));
                retFunction += dif;
            }
            return (float)retFunction / lengthArray;
        }
        /// <summary>
        /// Returns the sum of the element-wise minimums over the sum of the maximums. [2, 4] and
        /// [3, 1] give (2 + 1) / (3 + 4) = 3/7, and equal profiles give 1.
        /// </summary>
        private float computePercIntersection(double[] function1, double[] function2)
        {
            int lengthArray = function1.Length;
            if (lengthArray != function2.Length) return -1.1f;
            double valLo = 0, valHi = 0;
            for (int i = 0; i < lengthArray; i++)
            {
                valLo += Math.Min(function1[i], function2[i]);
                valHi += Math.Max(function1[i], function2[i]);
            }

            return (float)(valLo / valHi);
        }

        /// <summary>
        /// Takes the median absolute difference, skipping indices where function1 is 0, as the
        /// ratio measure does.
        /// </summary>
        private float computeMedianPixelDeviationPerRad(double[] function1, double[] function2)
        {
            int lengthArray = function1.Length;
            if (lengthArray != function2.Length) return -1.1f;
            HTuple datVal1 = new HTuple(), datVal2 = new HTuple(), processedVal;
            HTuple temp_Val1 = new HTuple(function1), temp_Val2 = new HTuple(function2);
            HTuple val1 = new HTuple(), val2 = new HTuple(), dif = new HTuple(), resultFunc = new HTuple();
            for (int i = 0; i < lengthArray; i++)
            {
                HOperatorSet.TupleSelect(temp_Val1, i, out datVal1);//Wert des zu untersuchenden X pos. Wert einer Zeile (Radiusverschiebungsmaß zum Mittelpunkt)
                HOperatorSet.TupleSelect(temp_Val2, i, out datVal2);
                HOperatorSet.TupleReal(datVal1, out val1);
                HOperatorSet.TupleReal(datVal2, out val2);
                if (val1.D == 0)
                    continue;
                HOperatorSet.TupleSub(datVal1, datVal2, out dif);
                HOperatorSet.TupleAbs(dif, out processedVal);



                HOperatorSet.TupleConcat(resultFunc, processedVal, out resultFunc);
            }

            HTuple medianFunction;
            HOperatorSet.TupleMedian(resultFunc, out medianFunction);

            return (float)medianFunction.D;


        }
        /// <summary>
        /// Returns the sum of (a − mean a) × (b − mean b) divided by the product of the two tuple
        /// deviations, and then divided by length − 1.
        /// </summary>
        private float computeNCC(double[] function1, double[] function2)
        {
            int lengthArray = function1.Length;
            if (lengthArray != function2.Length) return -1.1f;

            HTuple a1, a2, mean1, mean2,
                b1, temp1, temp2, result, result1, valSum = new HTuple(0);
            HOperatorSet.TupleDeviation(new HTuple(function1), out a1);
            HOperatorSet.TupleDeviation(new HTuple(function2), out a2);
            HOperatorSet.TupleMean(new HTuple(function1), out mean1);
            HOperatorSet.TupleMean(new HTuple(function2), out mean2);
            HOperatorSet.TupleMult(a1, a2, out b1);

            for (int i = 0; i < lengthArray; i++)
            {
                HOperatorSet.TupleSelect(new HTuple(function1), i, out temp1);
                HOperatorSet.TupleSelect(new HTuple(function2), i, out temp2);
                HOperatorSet.TupleSub(temp1, mean1, out a1);
                HOperatorSet.TupleSub(temp2, mean2, out a2);
                HOperatorSet.TupleMult(a1, a2, out result);
                HOperatorSet.TupleDiv(result, b1, out result1);
                HOperatorSet.TupleAdd(result1, valSum, out valSum);
            }

            HTuple length;
            // Builds a one-element tuple holding length − 1, turned into a real value before the
            // division.
            HOperatorSet.TupleGenConst(1, lengthArray - 1, out length);
            HOperatorSet.TupleReal(length, out length);
            HOperatorSet.TupleDiv(valSum, length, out result);

            return (float)result.D;
        }

        /// <summary>
        /// Computes the distance of two regions based on a polar transformation around their centers of gravity.
        /// Both regions should be located at similar coordinates, otherwise the polar transformations differ significantly.
        /// </summary>
        /// <param name="contour1">input region 1</param>
        /// <param name="contour2">input region 2</param>
        /// <param name="DistanceMeasureFunction">Type of function that evaluates the deviation of the computed polar-transformation between region 1 and region 2</param>
        /// <returns>Deviation of transformation 1 with respect to transformation 2</returns>
        private float computeContourDistance(HObject contour1, HObject contour2, FunctionDistanceType DistanceMeasureFunction)
        {
            HObject contour1Bound, contour2Bound, ho_Cross, ho_ContourTmp1, ho_ContourTmp2;
            HObject ho_RegionPolar1, ho_RegionPolar2, ho_BoundaryPolar1, ho_BoundaryPolar2;
            HOperatorSet.GenEmptyObj(out contour1Bound);
            HOperatorSet.GenEmptyObj(out contour2Bound);
            HOperatorSet.GenEmptyObj(out ho_ContourTmp2);
            HOperatorSet.GenEmptyObj(out ho_RegionPolar1);
            HOperatorSet.GenEmptyObj(out ho_RegionPolar2);
            HOperatorSet.GenEmptyObj(out ho_BoundaryPolar1);
            HOperatorSet.GenEmptyObj(out ho_BoundaryPolar2);

            //fill up soley generated region
            contour1Bound.Dispose();
            // The regions are united and their holes filled, so each shape is judged by its outer
            // outline. Reassigning the parameters changes only the local references, not the
            // caller's objects.
            HOperatorSet.Union1(contour1, out contour1Bound);
            contour2Bound.Dispose();
            HOperatorSet.Union1(contour2, out contour2Bound);
            HOperatorSet.FillUpShape(contour1Bound, out contour1, "area", 1, 999999);
            HOperatorSet.FillUpShape(contour2Bound, out contour2, "area", 1, 999999);
            contour1Bound.Dispose();
            contour1Bound = contour1;
            contour2Bound.Dispose();
            contour2Bound = contour2;


            // ************************ Polar Transfomation **********************

            // Determine center of gravity (x any y coordinates) of both contours.
            HTuple area, hv_Row, hv_Column;
            // Each region is unrolled about its own centroid, so two regions of the same shape at
            // different places give the same profile.
            HOperatorSet.AreaCenter(contour1Bound, out area, out hv_Row, out hv_Column);
            HTuple hv_Row2, hv_Column2;
            HOperatorSet.AreaCenter(contour2Bound, out area, out hv_Row2, out hv_Column2);

            // Samples a full turn into 320 angle columns and radii 0 to 100 into 256 rows, using
            // nearest-neighbour sampling.
            HOperatorSet.PolarTransRegion(contour1Bound, out ho_RegionPolar1, hv_Row, hv_Column, 0,
                                                      6.28319, 0, 100, 320, 256, "nearest_neighbor");

            HOperatorSet.PolarTransRegion(contour2Bound, out ho_RegionPolar2, hv_Row2, hv_Column2, 0, 6.28319, 0,
                               100, 320, 256, "nearest_neighbor");

            contour1Bound.Dispose();
            HOperatorSet.GenRegionLine(out ho_Cross, 0, 0, 1, 1000);
            contour2Bound.Dispose();
            HOperatorSet.Union2(ho_Cross, ho_RegionPolar1, out ho_ContourTmp1);
            ho_ContourTmp2.Dispose();
            HOperatorSet.Union2(ho_Cross, ho_RegionPolar2, out ho_ContourTmp2);

            HTuple mapAngleImage, mapAngleImageRotated;
            HOperatorSet.HomMat2dIdentity(out mapAngleImage);
            HOperatorSet.HomMat2dRotate(mapAngleImage, 1.57, 0, 320, out mapAngleImageRotated);//bild wird um 90 grad gedreht, sodass die laenge auf der x achse liegt

            HOperatorSet.AffineTransRegion(ho_ContourTmp1, out ho_RegionPolar1, mapAngleImageRotated, "false");
            HOperatorSet.AffineTransRegion(ho_ContourTmp2, out ho_RegionPolar2, mapAngleImageRotated, "false");

            // The inner boundary gives the outline pixels from which the profile is read, row by
            // row.
            HOperatorSet.Boundary(ho_RegionPolar1, out ho_BoundaryPolar1, "inner");
            HOperatorSet.Boundary(ho_RegionPolar2, out ho_BoundaryPolar2, "inner");

            HTuple hv_RowsPolar1, hv_ColumnsPolar1, hv_RowsPolar2, hv_ColumnsPolar2;
            HOperatorSet.GetRegionPoints(ho_BoundaryPolar1, out hv_RowsPolar1, out hv_ColumnsPolar1);
            HOperatorSet.GetRegionPoints(ho_BoundaryPolar2, out hv_RowsPolar2, out hv_ColumnsPolar2);

            HTuple hv_Indices, hv_Selected, hv_Sort;
            double[] y1 = new double[320];
            double[] y2 = new double[320];
            // For each of the 320 rows, takes the largest column of the outline minus 320 as that
            // row's profile value. A largest column of 400 gives 80.
            for (int i = 0; i < 320; i++)
            {
                HOperatorSet.TupleFind(hv_RowsPolar1, i, out hv_Indices);
                HOperatorSet.TupleSelect(hv_ColumnsPolar1, hv_Indices, out hv_Selected);
                HOperatorSet.TupleSort(hv_Selected, out hv_Sort);
                y1[i] = hv_Sort[hv_Sort.Length - 1].D - 320;

                HOperatorSet.TupleFind(hv_RowsPolar2, i, out hv_Indices);
                HOperatorSet.TupleSelect(hv_ColumnsPolar2, hv_Indices, out hv_Selected);
                HOperatorSet.TupleSort(hv_Selected, out hv_Sort);
                y2[i] = hv_Sort[hv_Sort.Length - 1].D - 320;
            }

            float hv_Function = -1.1f;
            // Any type without a case, such as Bhattacharya, returns the initial -1.1.
            switch (DistanceMeasureFunction)
            {

                case FunctionDistanceType.NCC:
                    hv_Function = computeNCC(y1, y2);
                    break;
                case FunctionDistanceType.PercentageMeanDeviation:
                    hv_Function = computePercMeanDeviationPerRad(y1, y2);
                    break;
                case FunctionDistanceType.MeanPixelDeviation:
                    hv_Function = computeMedianPixelDeviationPerRad(y1, y2);
                    break;
                case FunctionDistanceType.ChiSquare:
                    hv_Function = computeChiSquareNormalized(y1, y2);
                    break;
                case FunctionDistanceType.PercIntersection:
                    hv_Function = computePercIntersection(y1, y2);
                    break;

            }

            return hv_Function;
        }

        /// <summary>
        /// Returns the share of reg1 covered by reg2. 50 shared pixels of a 100-pixel reg1 give
        /// about 0.5.
        /// </summary>
        private void ComputePartition1on2(HObject reg1, HObject reg2, out float PercentIntersection)
        {
            HObject regionSect;
            HOperatorSet.GenEmptyObj(out regionSect);
            HTuple areaBase, row, col, areaTmp;
            HOperatorSet.AreaCenter(reg1, out areaBase, out row, out col);

            regionSect.Dispose();
            HOperatorSet.Intersection(reg1, reg2, out regionSect);
            HOperatorSet.AreaCenter(regionSect, out areaTmp, out row, out col);
            // Adding 0.0001 to the base area keeps the division finite when reg1 is empty, which
            // then yields 0.
            HOperatorSet.TupleAdd(areaBase, 0.0001, out areaBase);

            HTuple function;
            HOperatorSet.TupleDiv(areaTmp, areaBase, out function);
            PercentIntersection = (float)function.D;
        }
        /// <summary>
        /// Stretches the image to the full gray range, then extracts subpixel edges with the
        /// lanser2 filter, using alpha and the two hysteresis thresholds, as XLD contours.
        /// </summary>
        private void genKantenFilterGlobalRegion(HObject inputImage, HTuple alpha, int lowHystThresh, int HighHystThresh,
            out HObject KantenFilterRegionGlobalXLD)
        {
            HObject ho_ImageScaleMax;

            HOperatorSet.ScaleImageMax(inputImage, out ho_ImageScaleMax);
            HOperatorSet.EdgesSubPix(ho_ImageScaleMax, out KantenFilterRegionGlobalXLD, "lanser2", alpha, lowHystThresh,
               HighHystThresh);
            ho_ImageScaleMax.Dispose();
            return;


        }
        /// <summary>
        /// Turns every XLD contour into the region of its sampled points and unites them into one
        /// region.
        /// </summary>
        private void ConvertXLDEdges2Region(HObject region_xld, out HObject region)
        {
            HOperatorSet.GenEmptyObj(out region);

            HTuple number;
            HOperatorSet.CountObj(region_xld, out number);
            for (int sel = 1; sel <= number.I; sel++)
            {
                HObject selCon;
                HOperatorSet.SelectObj(region_xld, out selCon, sel);
                HTuple row, col;
                // The contour points become region pixels; consecutive points are not joined into
                // lines.
                HOperatorSet.GetContourXld(selCon, out row, out col);
                HOperatorSet.GenRegionPoints(out selCon, row, col);
                HOperatorSet.ConcatObj(region, selCon, out region);
            }
            HOperatorSet.Union1(region, out region);

        }
        #endregion

        #endregion
    }
}
