namespace Spacetris
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Fisher-Yates, on UnityEngine.Random so a seeded run repeats.
        /// </summary>
        public static void Shuffle(this int[] array)
        {
            for (var i = array.Length - 1; i > 0; i--)
            {
                var j = UnityEngine.Random.Range(0, i + 1);
                (array[i], array[j]) = (array[j], array[i]);
            }
        }
    }
}
