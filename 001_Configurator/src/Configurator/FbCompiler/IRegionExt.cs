using Configurator.FbCompiler;

namespace Configurator.FbCompiler
{

    /// <summary>
    ///     Содержит функции статусного расширения для интерфейса IRegion
    /// </summary>
    public static class IRegionExt
    {
        /// <summary>
        ///     Проверяет на пересечение областей памяти определённых интерфейсами IRegion
        /// </summary>
        /// <param name="reg1">
        ///     Область памяти 1
        /// </param>
        /// <param name="reg2">
        ///     Область памяти 2
        /// </param>
        /// <returns>
        ///     Результат проверки на пересечение
        /// </returns>
        public static bool Intersects(this IRegion reg1, IRegion reg2)
        {
            // проверяем, что регионы не пусты

            if (reg1 == null || reg2 == null) return false;
            var res = reg1 != reg2 && reg1.Start + reg1.Size > reg2.Start && reg2.Start + reg2.Size > reg1.Start;
            // проверка
            return res;
        }
    }
}
