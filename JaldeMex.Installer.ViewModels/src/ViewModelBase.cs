/*
 * Common base of the view models: an observable flag for the Next button, two helpers that pass a
 * property name on to the toolkit's OnPropertyChanged, and a Cleanup method that every subclass
 * must implement.
 */
using System;
using System.Linq.Expressions;
using CommunityToolkit.Mvvm.ComponentModel;

namespace JaldeMex.Installer.ViewModels
{
    /// <summary>
    /// Base of every view model that the main window or a dialog shows.
    /// </summary>
    public abstract class ViewModelBase : ObservableObject
    {
        private bool _enableNextBtn;

        public bool EnableNextBtn
        {
            get => _enableNextBtn;
            set
            {
                _enableNextBtn = value;
                RaisePropertyChanged(nameof(EnableNextBtn));
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // The expression body must be a plain member access such as () => Name; any other body
            // fails the cast with an InvalidCastException.
            OnPropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }

        public abstract void Cleanup();
    }
}
