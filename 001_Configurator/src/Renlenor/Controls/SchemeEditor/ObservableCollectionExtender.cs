using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Renlenor.Controls.SchemeEditor
{
    /// <summary>
    ///     Содержит функцию расширения для ObservableCollection
    /// </summary>
    public static class ObservableCollectionExtender
    {
        /// <summary>
        ///     Функция расширения добавляет перечень элементов в ObservableCollection
        /// </summary>
        /// <typeparam name="T">
        ///     Тип элементов коллекции
        /// </typeparam>
        /// <param name="coll">
        ///     Коллекция
        /// </param>
        /// <param name="range">
        ///     Перечень элементов
        /// </param>
        public static void AddRange<T>(this ObservableCollection<T> coll, IEnumerable<T> range)
        {
            foreach (var item in range)
                coll.Add(item);
        }
    }
}
