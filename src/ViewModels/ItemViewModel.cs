/*
 * Represents one listed item for data binding, raising PropertyChanged for its loading flag and
 * for an attached exception so a view can show progress and error text.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using LorneTro.Commands;

namespace LorneTro.ViewModels;

public class ItemViewModel : INotifyPropertyChanged
{
    private bool isLoading;
    private Exception exception;
    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName){
        if(PropertyChanged != null)
        {
            PropertyChanged(this,new PropertyChangedEventArgs(propertyName));
        }
    }

    public virtual bool IsLoading {
        get => isLoading;
        set{
            if(isLoading == value) return;
            isLoading = value;
            OnPropertyChanged(nameof(IsLoading));
        }
    }
    public virtual ICommand OpenCommand { get; }

    public virtual string FileName { get; set; }

    public virtual bool HasError => Exception != null;

    public string Category { get; }

    public string Subject { get; set; }

    public ItemViewModel()
    {
        OpenCommand = new RelayCommand(args => { }, null);
    }

    /// <summary>
    /// Setting Exception also notifies ExceptionText and HasError, because both are computed from
    /// it and a bound view would otherwise keep stale values; assigning the same instance again
    /// raises nothing.
    /// </summary>
    public Exception Exception {
      get{ return exception;}
      set {if(exception == value) return;exception=value;
        OnPropertyChanged(nameof(Exception));
        OnPropertyChanged(nameof(ExceptionText));
        OnPropertyChanged(nameof(HasError));
      } 
    }

    public virtual string ExceptionText => Exception?.Message;

    public virtual DateTime Created { get; set; }
}
