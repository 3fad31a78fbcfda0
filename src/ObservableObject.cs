using System.ComponentModel;

// An abstract class that implements INotifyPropertyChanged. Inherit this class for any class that must implement INotifyPropertyChanged.
public abstract class ObservableObject : INotifyPropertyChanged
{
    protected ObservableObject()
    {
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void RaisePropertyChanged(string propertyName)
    {
        // Copy the handler first so that an unsubscribe between the null check and the call cannot
        // cause a null reference.
        PropertyChangedEventHandler propertyChangedEventHandler = PropertyChanged;
        if (propertyChangedEventHandler != null)
        {
            propertyChangedEventHandler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
