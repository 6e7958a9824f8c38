using System;
using System.Linq.Expressions;

namespace Renlenor.Controls.SchemeEditor
{
    /// <summary>
    /// Модель представления, связанная со своим визуальным элементом
    /// </summary>
    public class BaseVM<TView> : PropertyChangedEventFirer
    {
        public TView Visual { get; set; }

        /// <summary>
        /// Изменение свойства со старым и новым значением
        /// </summary>
        public event PropertyValueChange PropertyValueChanged;

        protected void Fire<T>(Expression<Func<T>> property)
        {
            Fire(((MemberExpression)property.Body).Member.Name);
        }

        protected void FireOfValue(string propName, object oldValue, object newValue)
        {
            var handler = PropertyValueChanged;
            if (handler != null)
                handler(this, new PropertyOldValueChanged(propName, oldValue, newValue));
        }
    }
}
