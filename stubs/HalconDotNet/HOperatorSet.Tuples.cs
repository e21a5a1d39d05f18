// Working replacement for the HALCON .NET library's tuple operators that this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public static partial class HOperatorSet
    {
        /// <summary>Element-wise; a one-value operand pairs with every element; int with int stays int.</summary>
        private static HTuple Arith(HTuple a, HTuple b, Func<long, long, long> onInts, Func<double, double, double> onDoubles)
        {
            int n = a.Length == 1 ? b.Length : b.Length == 1 ? a.Length : a.Length;
            if (a.Length != b.Length && a.Length != 1 && b.Length != 1)
                throw new HOperatorException("tuple lengths differ: " + a.Length + " and " + b.Length);
            if (a.Length == 0 || b.Length == 0)
                return new HTuple();
            var result = new object[n];
            for (int i = 0; i < n; i++)
            {
                int ia = a.Length == 1 ? 0 : i, ib = b.Length == 1 ? 0 : i;
                if (a.IsInt(ia) && b.IsInt(ib))
                    result[i] = onInts((long)a.Values[ia], (long)b.Values[ib]);
                else
                    result[i] = onDoubles(a.Num(ia), b.Num(ib));
            }
            return new HTuple(result);
        }

        public static void TupleAdd(HTuple s1, HTuple s2, out HTuple sum) { sum = Arith(s1, s2, (x, y) => x + y, (x, y) => x + y); }
        public static void TupleSub(HTuple d1, HTuple d2, out HTuple diff) { diff = Arith(d1, d2, (x, y) => x - y, (x, y) => x - y); }
        public static void TupleMult(HTuple p1, HTuple p2, out HTuple prod) { prod = Arith(p1, p2, (x, y) => x * y, (x, y) => x * y); }
        public static void TupleDiv(HTuple q1, HTuple q2, out HTuple quot) { quot = Arith(q1, q2, (x, y) => x / y, (x, y) => x / y); }

        public static void TupleAbs(HTuple t, out HTuple abs)
        {
            abs = new HTuple(t.Values.Select(v => v is long ? (object)Math.Abs((long)v) : Math.Abs(Convert.ToDouble(v))).ToArray());
        }

        public static void TupleReal(HTuple t, out HTuple real)
        {
            real = new HTuple(t.Doubles());
        }

        public static void TupleGenConst(HTuple length, HTuple constant, out HTuple newTuple)
        {
            newTuple = new HTuple(Enumerable.Repeat(constant.Values[0], length.I).ToArray());
        }

        public static void TupleConcat(HTuple t1, HTuple t2, out HTuple concat)
        {
            concat = new HTuple(t1.Values.Concat(t2.Values).ToArray());
        }

        /// <summary>0-based indices.</summary>
        public static void TupleSelect(HTuple t, HTuple index, out HTuple selected)
        {
            var result = new object[index.Length];
            for (int i = 0; i < index.Length; i++)
            {
                int k = (int)index.Num(i);
                if (k < 0 || k >= t.Length)
                    throw new HOperatorException("TupleSelect: index " + k + " out of range");
                result[i] = t.Values[k];
            }
            selected = new HTuple(result);
        }

        /// <summary>Indices where t holds the value toFind; -1 when there is none.</summary>
        public static void TupleFind(HTuple t, HTuple toFind, out HTuple index)
        {
            var found = new List<object>();
            // Only the first value of toFind is matched here, while HALCON's tuple_find looks for
            // the whole toFind tuple as a run of consecutive elements.
            for (int i = 0; i < t.Length; i++)
                if (Equals(t.Values[i], toFind.Values[0]) || (!(t.Values[i] is string) && !(toFind.Values[0] is string) && t.Num(i) == toFind.D))
                    found.Add((long)i);
            index = found.Count == 0 ? new HTuple(-1) : new HTuple(found.ToArray());
        }

        /// <summary>Ascending and stable.</summary>
        public static void TupleSortIndex(HTuple t, out HTuple indices)
        {
            indices = new HTuple(Enumerable.Range(0, t.Length).OrderBy(i => t.Num(i)).Select(i => (object)(long)i).ToArray());
        }

        public static void TupleSort(HTuple t, out HTuple sorted)
        {
            HTuple order;
            TupleSortIndex(t, out order);
            TupleSelect(t, order, out sorted);
        }

        public static void TupleMedian(HTuple t, out HTuple median)
        {
            HTuple sorted;
            TupleSort(t, out sorted);
            median = sorted[sorted.Length / 2];
        }

        public static void TupleMean(HTuple t, out HTuple mean)
        {
            mean = t.Doubles().Average();
        }

        /// <summary>Sample standard deviation (n - 1).</summary>
        public static void TupleDeviation(HTuple t, out HTuple deviation)
        {
            double[] v = t.Doubles();
            double m = v.Average();
            deviation = v.Length < 2 ? 0.0 : Math.Sqrt(v.Sum(x => (x - m) * (x - m)) / (v.Length - 1));
        }

        public static void TupleMax(HTuple t, out HTuple max)
        {
            HTuple sorted;
            TupleSort(t, out sorted);
            max = sorted[sorted.Length - 1];
        }

        public static void TupleSum(HTuple t, out HTuple sum)
        {
            sum = 0;
            foreach (object v in t.Values)
                TupleAdd(sum, new HTuple(new[] { v }), out sum);
        }
    }
}
