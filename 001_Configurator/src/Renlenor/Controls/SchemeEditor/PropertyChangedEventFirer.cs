using System;
using System.ComponentModel;
using System.Windows;

namespace Renlenor.Controls.SchemeEditor
{
    /// <summary>
    /// Основа моделей представления: извещает об изменении свойств и отслеживает изменение сохраняемых данных.
    /// IsChanged: null - не отслеживается (новый объект), false - без изменений, true - изменён
    /// </summary>
    public class PropertyChangedEventFirer : DependencyObject, INotifyPropertyChanged
    {
        private bool? _isChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Изменились данные, которые надо сохранять
        /// </summary>
        public event Action<string> ValuableDataChanged;

        protected void Fire(string propName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propName));
            if (IsValuableData(propName))
            {
                if (IsChanged == false)
                    IsChanged = true;
                var valuableHandler = ValuableDataChanged;
                if (valuableHandler != null)
                    valuableHandler(propName);
            }
        }

        public bool? IsChanged
        {
            get { return _isChanged; }
            set
            {
                if (_isChanged != value)
                {
                    _isChanged = value;
                    DoOnSetIsChanged(value);
                }
            }
        }

        protected virtual void DoOnSetIsChanged(bool? isChanged)
        {
        }

        /// <summary>
        /// Изменения сохранены
        /// </summary>
        public virtual void ApplyChanges()
        {
            IsChanged = false;
        }

        protected virtual bool IsValuableData(string propName)
        {
            return true;
        }
    }
}
