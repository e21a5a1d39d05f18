// Stand-in for the inspection host's base class of HALCON-based algorithms: it holds the tuning
// parameters and the exchange data, turns the frame into an HALCON image and runs the algorithm.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using Cytatec.Algorithms.Imaging;
using Cytatec.Common.Measurements;
using Cytatec.Imaging.Rendering;
using HalconDotNet;

namespace Cytatec.Algorithms.Halcon
{
    public abstract class HObjectAlgorithmBase<T> where T : ITuningParameters, new()
    {
        private IFrameInspectionData exchangeData;

        protected HObjectAlgorithmBase()
        {
            TuningParameters = new T();
        }

        public T TuningParameters { get; private set; }

        public IFrameInspectionData ExchangeData
        {
            get { return exchangeData; }
            set
            {
                exchangeData = value;
                OnExchangeDataChanged();
            }
        }

        /// <summary>The frame as an HALCON image: "byte" for 8-bit pixels, "uint2" for 16-bit.</summary>
        protected HObject Image { get; private set; }

        public AlgorithmDescriptionAttribute AlgorithmDescription
        {
            get { return (AlgorithmDescriptionAttribute)Attribute.GetCustomAttribute(GetType(), typeof(AlgorithmDescriptionAttribute)); }
        }

        public virtual bool IsGrayOnly
        {
            get { return false; }
        }

        /// <summary>The steps the host shows for tuning, in order.</summary>
        public IList<TuningStep> TuningSteps
        {
            get { return GetTuningSteps(); }
        }

        protected virtual void OnExchangeDataChanged()
        {
            Image = null;
            if (exchangeData == null || exchangeData.Frame == null)
                return;
            var frame = exchangeData.Frame;
            GCHandle pixels = GCHandle.Alloc(frame.Pixels, GCHandleType.Pinned);
            try
            {
                HObject image;
                HOperatorSet.GenImage1(out image, frame.Pixels is byte[] ? "byte" : "uint2", frame.Width, frame.Height,
                    pixels.AddrOfPinnedObject().ToInt64());
                Image = image;
            }
            finally
            {
                pixels.Free();
            }
        }

        public void Execute()
        {
            ExecuteCore();
        }

        protected abstract void ExecuteCore();

        protected abstract IList<TuningStep> GetTuningSteps();

        protected virtual void CleanUp()
        {
        }

        public virtual IRenderingItem[] GetSummaryTuningOveralys()
        {
            return new IRenderingItem[0];
        }

        public abstract MeasurementDescrItem[] MeasurementDescriptions();
    }

    public static class HObjectExtensions
    {
        /// <summary>The outline of each connected part of the region; empty for an object with no elements.</summary>
        public static GraphicsPath ToGraphicsPath(this HObject region)
        {
            var path = new GraphicsPath();
            HObject contours;
            HOperatorSet.GenContourRegionXld(region, out contours, "border");
            for (int i = 1; i <= contours.CountObj(); i++)
            {
                HTuple rows, cols;
                HOperatorSet.GetContourXld(contours[i], out rows, out cols);
                var points = new PointF[rows.Length];
                for (int p = 0; p < points.Length; p++)
                    points[p] = new PointF((float)cols[p].D, (float)rows[p].D);
                path.StartFigure();
                path.AddLines(points);
                path.CloseFigure();
            }
            return path;
        }
    }
}
