/*
 * Base view model that raises PropertyChanged whenever SetValue replaces a NotifyingProperty's
 * value.
 */
using System;
using System.ComponentModel;

namespace Apex.MVVM
{
    public class ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The empty handler keeps the event non-null, so raising it needs no subscriber check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public virtual void NotifyPropertyChanged(String propertyName)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected Object GetValue(NotifyingProperty notifyingProperty)
        {
            return notifyingProperty.Value;
        }

        protected void SetValue(NotifyingProperty notifyingProperty, Object value, Boolean forceUpdate = false)
        {
            // Typed as Object, != compares references, so a reboxed equal number still notifies.
            if ((notifyingProperty.Value != value) || forceUpdate)
            {
                notifyingProperty.Value = value;
                this.NotifyPropertyChanged(notifyingProperty.Name);
            }
        }
    }
}
