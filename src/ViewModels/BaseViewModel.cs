/*
 * Gives view models one PropertyChanged event, raised by subclasses through OnPropertyChanged,
 * which does nothing while no handler is attached.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LorneTro.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 触发通知
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
