/*
 * Gives derived models change notification: their setters call SetPropertyValue, which stores the
 * value and raises PropertyChanged only when the value actually changes.
 */
using System.Runtime.CompilerServices;

namespace DraleFen.JLectorCfdi.Models;

public class BaseModel : System.ComponentModel.INotifyPropertyChanged
{
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged =
        delegate { };

    protected virtual void SetPropertyValue<T>(
        ref T member,
        T value,
        [CallerMemberName] string propertyName = "")
    {
        // Static object.Equals treats two nulls as equal, so setting null over null raises no
        // event.
        if (!Equals(member, value))
        {
            member = value;
            PropertyChanged?.Invoke(
                this,
                new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
