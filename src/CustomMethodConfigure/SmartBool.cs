/*
 * Wraps one bool so a UI can bind to it and observe changes. Its Value setter raises
 * PropertyChanging with an empty name, then PropertyChanged for "Value", with handlers invoked
 * only when subscribed.
 */
using System.ComponentModel;
using System;
using System.Security.Policy;
using SettingsConfiguration.DataModel;

namespace SettingsConfiguration.CustomMethodConfigure
{
    public class SmartBool : INotifyPropertyChanged, INotifyPropertyChanging
    {
        private bool _value;

        /// <summary>
        /// One shared instance serves every changing event, so none is allocated per set.
        /// </summary>
        private static readonly PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);

        public bool Value
        {
            get { return _value; }
            // There is no equality check, so assigning the same value still raises both events.
            set
            {
                SendPropertyChanging();
                _value = value;
                SendPropertyChanged("Value");
            }
        }
        #region Property Changing Notification

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void SendPropertyChanging()
        {
            if ((PropertyChanging != null))
            {
                PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((PropertyChanged != null))
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
