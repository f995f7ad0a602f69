namespace Telmero.Storage
{
    /// <summary>
    /// Представляет класс, предоставляющий методы для расчетов по вероятности.
    /// </summary>
    public static class ChanceGenerator
    {
        /// <summary>
        /// Определяет, выпало ли случайное число меньше заданного.
        /// </summary>
        /// <param name="percent">Величина вариантов, от 1 до 100.</param>
        /// <returns>Результат меньшего выбора, true - реализовался, false - не реализовался.</returns>
        public static bool ChanceLessRealized(int percent)
        {
            // The roll is 1 to 100 inclusive, so percent 50 succeeds on 1 to 49, 49%; percent 1
            // never succeeds.
            return RandomGenerator.Next(1, 101) < percent;
        }

        /// <summary>
        /// Определяет, выпало ли случайное число меньше или равное заданному.
        /// </summary>
        /// <param name="percent">Величина вариантов, от 1 до 100.</param>
        /// <returns>Результат меньшего или равного выбора, true - реализовался, false - не реализовался.</returns>
        public static bool ChanceLessOrEqualRealized(int percent)
        {
            return RandomGenerator.Next(1, 101) <= percent;
        }

        /// <summary>
        /// Определяет, выпало ли случайное число больше заданного.
        /// </summary>
        /// <param name="percent">Величина вариантов, от 1 до 100.</param>
        /// <returns>Результат большего выбора, true - реализовался, false - не реализовался.</returns>
        public static bool ChanceMoreRealized(int percent)
        {
            // With percent 30, rolls 31 to 100 succeed, 70%; percent 100 never does.
            return RandomGenerator.Next(1, 101) > percent;
        }

        /// <summary>
        /// Определяет, выпало ли случайное число больше заданного.
        /// </summary>
        /// <param name="percent">Величина вариантов, от 1 до 99.</param>
        /// <returns>Результат большего выбора, true - реализовался, false - не реализовался.</returns>
        public static bool ChanceMoreRealized(double percent)
        {
            // Zero and values of 99 or more are fixed results, without a roll; percent here is on
            // a 0 to 100 scale, divided by 100 to compare with a 0 to 1 double.
            if (percent == 0) return true;
            if (percent >= 99) return false;

            return RandomGenerator.NextDouble() > percent / 100;
        }

        /// <summary>
        /// Определяет, выпало ли случайное число больше или равное заданному.
        /// </summary>
        /// <param name="percent">Величина вариантов, от 1 до 100.</param>
        /// <returns>Результат большего или равного выбора, true - реализовался, false - не реализовался.</returns>
        public static bool ChanceMoreOrEqualRealized(int percent)
        {
            return RandomGenerator.Next(1, 101) >= percent;
        }

        /// <summary>
        /// Определяет, выпало ли случайное число строго между заданными границами.
        /// </summary>
        /// <param name="minimum">Нижняя граница, от 1 до 100.</param>
        /// <param name="maximum">Верхняя граница, от 1 до 100.</param>
        /// <returns>Результат выбора, true - реализовался, false - не реализовался.</returns>
        public static bool ChanceBeetweenRealized(int minimum, int maximum)
        {
            int value = RandomGenerator.Next(1, 101);
            // Both bounds are excluded: minimum 10 and maximum 20 succeed only on 11 to 19, nine
            // chances in a hundred.
            return minimum < value && maximum > value;
        }
    }
}
