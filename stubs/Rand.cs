// Stand-in for the game's seedable random numbers and the collection helpers built on them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse
{
    public static class Rand
    {
        private static Random random = new Random();
        public static int Seed { set { random = new Random(value); } }
        public static float Value => (float)random.NextDouble();
        public static bool Bool => Value < 0.5f;
        public static float Range(float min, float max) => min + Value * (max - min);
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
        public static int RangeInclusive(int min, int max) => random.Next(min, max + 1);

        /// <summary>True with the chance that an event with a mean time of mtb (in units of
        /// mtbUnit ticks) happens within checkDuration ticks.</summary>
        public static bool MTBEventOccurs(float mtb, float mtbUnit, float checkDuration)
        {
            if (float.IsInfinity(mtb)) return false;
            if (mtb <= 0f) return true;
            return Value < 1.0 - Math.Exp(-checkDuration / (mtb * mtbUnit));
        }
    }

    public static class GenCollection
    {
        public static T RandomElement<T>(this IEnumerable<T> source)
        {
            var list = source as IList<T> ?? source.ToList();
            return list.Count == 0 ? default : list[Rand.Range(0, list.Count)];
        }

        public static bool TryRandomElementByWeight<T>(this IEnumerable<T> source, Func<T, float> weightSelector, out T result)
        {
            var list = source.Where(x => weightSelector(x) > 0f).ToList();
            result = default;
            float roll = Rand.Value * list.Sum(weightSelector);
            foreach (var item in list)
            {
                result = item;
                roll -= weightSelector(item);
                if (roll < 0f) break;
            }
            return list.Count > 0;
        }
    }
}
