/*
 * Base for view models that report property changes; derived classes raise PropertyChanged for one
 * name or, through OnPropertiesChanged, once per name in order.
 */
using System.Runtime.Serialization;

namespace SetupBundleUI
{
    [DataContract]
    public class ViewModelBase :System.ComponentModel.INotifyPropertyChanged
    {
        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertiesChanged(params string[] propertyNames)
        {
            // A null array or no subscribers makes this a no-op; an empty array raises nothing.
            if (propertyNames != null && PropertyChanged != null)
            {
                for (int i = 0; i < propertyNames.Length; i++)
                {
                    RaisePropertyChanged(propertyNames[i]);
                }
            }
        }
    }
}
