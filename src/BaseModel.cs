using System;
using System.ComponentModel;

namespace CALRILIO
{
    /// <summary>
    /// Shared base for the view models: property change notification and event clean-up.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void ProcPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Drops every handler of this model's events, so a page that is gone no longer listens.
        /// </summary>
        public virtual void ClearEvents()
        {
            PropertyChanged = null;
        }

        public void Dispose()
        {
            ClearEvents();
        }
    }
}
