using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TelsaVio.ViewModels;

/// <summary>Lớp cơ sở cho tất cả view-model: cài đặt INotifyPropertyChanged.</summary>
public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>Gán giá trị và chỉ phát thông báo khi giá trị thay đổi.</summary>
    protected bool Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        // An equal value raises nothing and returns false, so callers can skip dependent
        // notifications.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(name);
        return true;
    }

    /// <summary>
    /// CallerMemberName fills in the property name when called from a setter.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
