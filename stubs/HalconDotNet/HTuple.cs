// Working replacement for the HALCON .NET library's control tuple, written from this project's
// calls: an ordered list of integers (long), doubles or strings.
using System;
using System.Linq;

namespace HalconDotNet
{
    public class HTuple
    {
        internal readonly object[] Values;

        public HTuple()
        {
            Values = new object[0];
        }

        internal HTuple(object[] values)
        {
            Values = values;
        }

        public HTuple(int value) : this(new object[] { (long)value }) { }
        public HTuple(long value) : this(new object[] { value }) { }
        public HTuple(double value) : this(new object[] { value }) { }
        public HTuple(string value) : this(new object[] { value }) { }
        public HTuple(double[] values) : this(values.Cast<object>().ToArray()) { }
        public HTuple(HTuple tuple) : this((object[])tuple.Values.Clone()) { }

        public static implicit operator HTuple(int value) { return new HTuple(value); }
        public static implicit operator HTuple(long value) { return new HTuple(value); }
        public static implicit operator HTuple(double value) { return new HTuple(value); }
        public static implicit operator HTuple(string value) { return new HTuple(value); }
        public static implicit operator HTuple(double[] values) { return new HTuple(values); }
        public static explicit operator int(HTuple tuple) { return tuple.I; }

        public int Length { get { return Values.Length; } }

        /// <summary>
        /// A numeric string converts to its number here, where HALCON's D throws on a string
        /// element.
        /// </summary>
        public double D { get { return Num(0); } }
        public int I { get { return (int)Num(0); } }
        public string S { get { return (string)First; } }

        /// <summary>
        /// This indexer gives a one-element HTuple and has no setter, unlike HALCON's, which gives
        /// an HTupleElement that can be assigned.
        /// </summary>
        public HTuple this[int index]
        {
            get { return new HTuple(new[] { Values[index] }); }
        }

        public HTuple Clone()
        {
            return new HTuple(this);
        }

        private object First
        {
            get
            {
                if (Values.Length == 0)
                    throw new HOperatorException("empty tuple");
                return Values[0];
            }
        }

        internal bool IsInt(int i) { return Values[i] is long; }
        internal double Num(int i) { return Convert.ToDouble(i == 0 ? First : Values[i]); }
        internal double[] Doubles() { return Values.Select(Convert.ToDouble).ToArray(); }

        public static HTuple operator +(HTuple a, HTuple b) { HTuple r; HOperatorSet.TupleAdd(a, b, out r); return r; }
        public static HTuple operator -(HTuple a, HTuple b) { HTuple r; HOperatorSet.TupleSub(a, b, out r); return r; }
        public static HTuple operator *(HTuple a, HTuple b) { HTuple r; HOperatorSet.TupleMult(a, b, out r); return r; }
        public static HTuple operator /(HTuple a, HTuple b) { HTuple r; HOperatorSet.TupleDiv(a, b, out r); return r; }
        public static bool operator >(HTuple a, HTuple b) { return a.D > b.D; }
        public static bool operator <(HTuple a, HTuple b) { return a.D < b.D; }

        public HTuple TupleSelect(HTuple index) { HTuple r; HOperatorSet.TupleSelect(this, index, out r); return r; }
        public HTuple TupleMax() { HTuple r; HOperatorSet.TupleMax(this, out r); return r; }
        public HTuple TupleSum() { HTuple r; HOperatorSet.TupleSum(this, out r); return r; }
        public HTuple TupleAbs() { HTuple r; HOperatorSet.TupleAbs(this, out r); return r; }
        public HTuple TupleSortIndex() { HTuple r; HOperatorSet.TupleSortIndex(this, out r); return r; }
        public HTuple TupleConcat(HTuple other) { HTuple r; HOperatorSet.TupleConcat(this, other, out r); return r; }
        /// <summary>
        /// Only the first elements are compared here, while HALCON's tuple_less compares the tuples
        /// element by element.
        /// </summary>
        public HTuple TupleLess(HTuple other) { return new HTuple(D < other.D ? 1 : 0); }
        public HTuple TupleGreater(HTuple other) { return new HTuple(D > other.D ? 1 : 0); }
    }
}
