// Stand-in for Caliburn.Micro, which the registry does not serve: only the members the view models use
// (PropertyChangedBase, Screen, Conductor<T>, BindableCollection<T>), with no view-binding conventions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Caliburn.Micro
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
        }
    }

    public class Screen : PropertyChangedBase
    {
        public object Parent { get; set; }

        public virtual void CanClose(Action<bool> callback)
        {
            callback(true);
        }
    }

    public class Conductor<T> : Screen where T : class
    {
        public T ActiveItem { get; private set; }

        /// <summary>
        /// Unlike Caliburn.Micro, which asks the current item whether it can close, deactivates it
        /// and activates the new one, this stub only sets Parent and swaps ActiveItem.
        /// </summary>
        public void ActivateItem(T item)
        {
            if (item is Screen screen)
            {
                screen.Parent = this;
            }
            ActiveItem = item;
            NotifyOfPropertyChange(() => ActiveItem);
        }

        public override void CanClose(Action<bool> callback)
        {
            if (ActiveItem is Screen screen)
            {
                screen.CanClose(callback);
            }
            else
            {
                callback(true);
            }
        }
    }

    public class BindableCollection<T> : ObservableCollection<T>
    {
        public BindableCollection()
        {
        }

        public BindableCollection(IEnumerable<T> collection) : base(collection)
        {
        }
    }
}
