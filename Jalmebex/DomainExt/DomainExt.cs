/*
 * Base class for the domain wrappers that raises PropertyChanged for a given property name and
 * does nothing when no handler is attached.
 */
using System.ComponentModel;
using Jalmebex.Util;
using ZenneLix;
using Jalmebex.Domain;

namespace Jalmebex.DomainExt
{
    public abstract class DomainExt : INotifyPropertyChanged
    {
        internal void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
