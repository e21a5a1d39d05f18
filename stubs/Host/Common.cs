// Stand-in for the inspection host's common types: the algorithm exception and the measurements
// an algorithm writes on each joint.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cytatec.Common
{
    /// <summary>An algorithm's error that gathers the errors of single joints.</summary>
    public class AlgException : Exception
    {
        private readonly List<Exception> exceptions = new List<Exception>();

        public AlgException(string message)
            : base(message)
        {
        }

        public IList<Exception> Exceptions
        {
            get { return exceptions; }
        }

        public void AddException(Exception exception)
        {
            exceptions.Add(exception);
        }
    }
}

namespace Cytatec.Common.Measurements
{
    public class MeasurementDescrItem
    {
        public MeasurementDescrItem(string name, string unit)
        {
            Name = name;
            Unit = unit;
        }

        public string Name { get; private set; }
        public string Unit { get; private set; }
    }

    public class MeasurementItem
    {
        /// <summary>An item registered without a value yet.</summary>
        public MeasurementItem(MeasurementDescrItem description)
        {
            Description = description;
        }

        public MeasurementItem(MeasurementDescrItem description, double value)
        {
            Description = description;
            Value = value;
        }

        public MeasurementDescrItem Description { get; private set; }
        public double? Value { get; private set; }
    }

    public class MeasurementCollection : IEnumerable<MeasurementItem>
    {
        private readonly List<MeasurementItem> items = new List<MeasurementItem>();

        /// <summary>The item of the descriptor with that name, or null.</summary>
        public MeasurementItem this[string name]
        {
            get { return items.Find(i => i.Description.Name == name); }
        }

        /// <summary>Replaces the item of the same descriptor name in place, else appends.</summary>
        public void Add(MeasurementItem item)
        {
            int index = items.FindIndex(i => i.Description.Name == item.Description.Name);
            if (index >= 0)
                items[index] = item;
            else
                items.Add(item);
        }

        public IEnumerator<MeasurementItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
