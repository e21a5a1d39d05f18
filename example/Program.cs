/*
 * Runs one frame through the void-reference algorithm from the command line and prints its
 * measurements. Run reads a PGM frame and walks the remaining arguments in order, collecting
 * joints, a resolution, overlay requests and tuning-parameter values. It then wraps the frame and
 * joints as the algorithm's exchange data. It either lists the tuning steps and stops, or it
 * executes, prints every measurement for each joint and renders each requested overlay over a gray
 * copy of the frame as a PNG. Usage errors exit with 2 and algorithm errors with 1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Cytatec.Alg.XT2600;
using Cytatec.Algorithms;
using Cytatec.Algorithms.Imaging;
using Cytatec.Common;
using Cytatec.GraphicsProcessing;
using Cytatec.Imaging;
using Cytatec.Imaging.Rendering;

namespace VoidRefExample
{
    /// <summary>
    /// Does the inspection host's part: loads a frame, hands it with its joints to the algorithm,
    /// runs it, prints the measurements of each joint and draws tuning overlays.
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: VoidRefExample FRAME.pgm [joint=NAME@X,Y ...] [resolution=MM] [PARAM=VALUE ...] [overlay=STEP:OUT.png] [steps]";

        public static int Main(string[] args)
        {
            // Only usage errors and AlgException are caught here; any other exception leaves Main
            // uncaught.
            try
            {
                return Run(args);
            }
            catch (UsageException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 2;
            }
            catch (AlgException ex)
            {
                Console.Error.WriteLine(ex.Message);
                // Each inner error gets its own indented line, with the message of its own inner
                // exception added one level deep.
                foreach (var inner in ex.Exceptions)
                    Console.Error.WriteLine("  " + inner.Message + (inner.InnerException != null ? ": " + inner.InnerException.Message : ""));
                return 1;
            }
        }

        private static int Run(string[] args)
        {
            if (args.Length < 1)
                throw new UsageException(Usage);
            Frame frame;
            // An unreadable or malformed frame file becomes a usage error with exit code 2; other
            // exceptions from the reader propagate.
            try
            {
                frame = PgmReader.Read(args[0]);
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
            {
                throw new UsageException("cannot read frame: " + ex.Message);
            }

            var algorithm = new VoidReferenceDetectionAlgorithm();
            // SetParameter changes the objects in this array in place.
            var parameters = ((ITuningParameters)algorithm.TuningParameters).Parameters;
            var joints = new List<IFrameInspectionItem>();
            var overlays = new List<KeyValuePair<string, string>>();
            bool listSteps = false;

            foreach (string arg in args.Skip(1))
            {
                int eq = arg.IndexOf('=');
                // The split is at the first '=', so a value may contain further '=' signs; an
                // argument with no '=' gets the whole text as key and a null value.
                string key = eq < 0 ? arg : arg.Substring(0, eq), value = eq < 0 ? null : arg.Substring(eq + 1);
                // "steps" is matched against the whole argument, so "steps=1" is handled as a
                // tuning parameter named "steps".
                if (arg == "steps")
                    listSteps = true;
                else if (value == null)
                    throw new UsageException("bad argument " + arg + "; " + Usage);
                else if (key == "joint")
                {
                    string[] nameAt = value.Split('@');
                    string[] xy = nameAt.Length == 2 ? nameAt[1].Split(',') : new string[0];
                    if (xy.Length != 2 || nameAt[0].Length == 0)
                        throw new UsageException("bad joint " + value + ", expected NAME@X,Y");
                    joints.Add(new FrameInspectionItem(nameAt[0], new PointF((float)Number(xy[0], arg), (float)Number(xy[1], arg))));
                }
                else if (key == "resolution")
                    frame.Infos.ResolutionX = frame.Infos.ResolutionY = Number(value, arg);
                else if (key == "overlay")
                {
                    // The split is at the first colon, so the path may contain colons:
                    // "Edges:C:\o.png" gives step "Edges" and path "C:\o.png"; colon < 1 rejects a
                    // missing colon or an empty step name.
                    int colon = value.IndexOf(':');
                    if (colon < 1 || colon == value.Length - 1)
                        throw new UsageException("bad overlay " + value + ", expected STEP:OUT.png");
                    overlays.Add(new KeyValuePair<string, string>(value.Substring(0, colon), value.Substring(colon + 1)));
                }
                else
                    SetParameter(parameters, key, value);
            }

            algorithm.ExchangeData = new FrameInspectionData(frame, joints);
            var steps = algorithm.TuningSteps;
            // Listing the steps returns before the overlay names are checked and before Execute
            // runs.
            if (listSteps)
            {
                foreach (var step in steps)
                    Console.WriteLine(step.Name + ": " + string.Join(" ", step.Parameters.Select(p => p.Name + "=" + ValueOf(p))));
                return 0;
            }
            // Overlay names are checked before Execute, so a misspelt step fails without running
            // the algorithm; "Summary" is accepted in addition to the step names.
            foreach (var overlay in overlays)
                if (overlay.Key != "Summary" && !steps.Any(s => s.Name == overlay.Key))
                    throw new UsageException("unknown tuning step " + overlay.Key);

            algorithm.Execute();

            var descriptions = algorithm.MeasurementDescriptions();
            foreach (var joint in joints)
            {
                Console.WriteLine(joint.Name + " @ " + joint.Location.X.ToString(CultureInfo.InvariantCulture) + "," + joint.Location.Y.ToString(CultureInfo.InvariantCulture));
                foreach (var description in descriptions)
                {
                    // A missing measurement or one without a value prints "-"; "0.####" gives at
                    // most four decimals, so 3.14159 prints "3.1416" and 2 prints "2".
                    var item = joint.Measurements[description.Name];
                    string value = item == null || item.Value == null ? "-" : item.Value.Value.ToString("0.####", CultureInfo.InvariantCulture);
                    Console.WriteLine("  " + description.Name + " " + value + " " + description.Unit);
                }
            }

            foreach (var overlay in overlays)
            {
                var items = overlay.Key == "Summary" ? algorithm.GetSummaryTuningOveralys() : steps.First(s => s.Name == overlay.Key).GetOverlays();
                DrawOverlay(frame, items, overlay.Value);
                Console.WriteLine("overlay " + overlay.Key + " written to " + overlay.Value);
            }
            return 0;
        }

        /// <summary>
        /// Invariant culture with NumberStyles.Float accepts a sign, a decimal point, an exponent
        /// and surrounding spaces, but no thousands separators; the error names the whole argument.
        /// </summary>
        private static double Number(string text, string arg)
        {
            double value;
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new UsageException("bad number in " + arg);
            return value;
        }

        /// <summary>
        /// The lookup uses the exact, case-sensitive name and takes the first match; only double
        /// and bool parameters can be set, and bool.TryParse accepts "true" or "false" in any
        /// letter case.
        /// </summary>
        private static void SetParameter(TuningParameter[] parameters, string name, string value)
        {
            var parameter = parameters.FirstOrDefault(p => p.Name == name);
            bool flag;
            if (parameter is TuningDoubleParameter)
                ((TuningDoubleParameter)parameter).Value = Number(value, name + "=" + value);
            else if (parameter is TuningBoolParameter && bool.TryParse(value, out flag))
                ((TuningBoolParameter)parameter).Value = flag;
            else if (parameter is TuningBoolParameter)
                throw new UsageException("bad value in " + name + "=" + value + ", expected true or false");
            else
                throw new UsageException("unknown parameter " + name);
        }

        private static string ValueOf(TuningParameter parameter)
        {
            var number = parameter as TuningDoubleParameter;
            // Any parameter that is not a double is cast to a bool parameter; the bool is printed
            // in lower case, so the listed text can be passed back as arguments.
            return number != null ? number.Value.ToString(CultureInfo.InvariantCulture) : ((TuningBoolParameter)parameter).Value.ToString().ToLowerInvariant();
        }

        /// <summary>The frame in gray, stretched from its darkest to its brightest pixel, with the items drawn over it.</summary>
        private static void DrawOverlay(Frame frame, IRenderingItem[] items, string path)
        {
            // Pixels are boxed and converted, so any numeric pixel type works; they are indexed
            // row by row, with Width values per row.
            double[] gray = frame.Pixels.Cast<object>().Select(Convert.ToDouble).ToArray();
            // A range of at least 1 avoids a division by zero on a flat frame, which then draws
            // all black; with min 100 and max 300, a pixel of 200 gives 255·100/200 = 127.5,
            // rounded to 128.
            double min = gray.Min(), range = Math.Max(gray.Max() - min, 1);
            using (var bitmap = new Bitmap(frame.Width, frame.Height, PixelFormat.Format24bppRgb))
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, frame.Width, frame.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                // Sizing by Stride covers the padding at the end of each row, and those padding
                // bytes stay zero.
                var bytes = new byte[data.Stride * frame.Height];
                for (int r = 0; r < frame.Height; r++)
                    for (int c = 0; c < frame.Width; c++)
                    {
                        byte g = (byte)Math.Round(255 * (gray[r * frame.Width + c] - min) / range);
                        // Writing the same value to all three colour bytes gives gray, so the byte
                        // order of the format does not matter.
                        bytes[r * data.Stride + 3 * c] = bytes[r * data.Stride + 3 * c + 1] = bytes[r * data.Stride + 3 * c + 2] = g;
                    }
                Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
                // The bits are unlocked before Graphics draws on the bitmap; items render in array
                // order, later ones over earlier ones.
                bitmap.UnlockBits(data);
                using (var graphics = Graphics.FromImage(bitmap))
                    foreach (var item in items)
                        item.Render(graphics);
                bitmap.Save(path, ImageFormat.Png);
            }
        }

        private class UsageException : Exception
        {
            public UsageException(string message)
                : base(message)
            {
            }
        }
    }
}
