/*
 * Abstract base for wipe steps. IsRandomStep tells random passes from pattern ones,
 * ToStringProperty exposes ToString for binding, and subclasses can override SendPropertyChanged
 * to react to their own notifications.
 */
using System;
using System.ComponentModel;
using SettingsConfiguration.CustomMethodConfigure;
using SettingsConfiguration.Properties;

namespace SettingsConfiguration.MethodConfigure
{
    public abstract class WipeStep : INotifyPropertyChanged
    {
        #region Notify for property
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((PropertyChanged != null))
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public abstract bool IsRandomStep { get; }

        public string ToStringProperty { get { return ToString(); } }
    }
}
