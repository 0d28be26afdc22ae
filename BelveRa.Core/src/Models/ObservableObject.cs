/*
 * Base class for view models. SetProperty writes a field and raises PropertyChanged under the
 * calling property's name, but only when the default equality comparer finds the value different.
 * OnPropertyChanged lets subclasses announce derived properties.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelveRa.Core.Models;

/// <summary>
/// プロパティの変更を通知するビューモデルの基底クラス。
/// </summary>
public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// 値が変わったときだけ field を更新して PropertyChanged を発生させる。
    /// </summary>
    /// <returns>値が変わったとき true。</returns>
    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }
        // The field is written before the event is raised, so handlers that read the property back
        // see the new value.
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
