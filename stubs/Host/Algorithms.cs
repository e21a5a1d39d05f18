// Stand-in for the inspection host's algorithm framework: the description attribute and the
// tuning parameters and steps that the host lists and edits.
using System;
using Cytatec.Imaging.Rendering;

namespace Cytatec.Algorithms
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AlgorithmDescriptionAttribute : Attribute
    {
        public AlgorithmDescriptionAttribute(string shortName, string fullName, Type exchangeDataType, bool flag, params int[] numbers)
        {
            ShortName = shortName;
            FullName = fullName;
            ExchangeDataType = exchangeDataType;
            Flag = flag;
            Numbers = numbers;
        }

        public string ShortName { get; private set; }
        public string FullName { get; private set; }
        public Type ExchangeDataType { get; private set; }
        public bool Flag { get; private set; }
        public int[] Numbers { get; private set; }
    }

    public interface ITuningParameters
    {
        TuningParameter[] Parameters { get; }
    }

    public abstract class TuningParameter
    {
        protected TuningParameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class TuningDoubleParameter : TuningParameter
    {
        public TuningDoubleParameter(string name, double value, double minValue, double maxValue, double step)
            : base(name)
        {
            Value = value;
            MinValue = minValue;
            MaxValue = maxValue;
            Step = step;
        }

        public double Value { get; set; }
        public double MinValue { get; private set; }
        public double MaxValue { get; private set; }
        public double Step { get; private set; }
    }

    public class TuningBoolParameter : TuningParameter
    {
        public TuningBoolParameter(string name, bool value)
            : base(name)
        {
            Value = value;
        }

        public bool Value { get; set; }
    }

    public delegate IRenderingItem[] TuningOverlaysGenerator();

    /// <summary>One step of the host's tuning view: its parameters and the overlays drawn for it.</summary>
    public class TuningStep
    {
        private readonly TuningOverlaysGenerator generator;

        public TuningStep(object owner, string name, TuningParameter[] parameters, TuningOverlaysGenerator generator)
        {
            Owner = owner;
            Name = name;
            Parameters = parameters;
            this.generator = generator;
        }

        public object Owner { get; private set; }
        public string Name { get; private set; }
        public TuningParameter[] Parameters { get; private set; }

        public IRenderingItem[] GetOverlays()
        {
            return generator();
        }
    }
}
