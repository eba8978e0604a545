// Stand-in for MvvmCross: view model base, life cycle and state bundle.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    /// <summary>Saved state of a view model.</summary>
    public interface IMvxBundle
    {
        /// <summary>Key/value pairs kept across a restart.</summary>
        IDictionary<string, string> Data { get; }
    }

    /// <summary>A plain state bundle.</summary>
    public class MvxBundle : IMvxBundle
    {
        /// <inheritdoc/>
        public IDictionary<string, string> Data { get; } = new Dictionary<string, string>();
    }

    /// <summary>A view model as navigation and views drive it.</summary>
    public interface IMvxViewModel : INotifyPropertyChanged
    {
        /// <summary>Runs first after construction.</summary>
        void Prepare();
        /// <summary>Runs after Prepare, before the view model is shown.</summary>
        Task Initialize();
        /// <summary>Called by the view.</summary>
        void ViewCreated();
        /// <summary>Called by the view.</summary>
        void ViewAppearing();
        /// <summary>Called by the view.</summary>
        void ViewAppeared();
        /// <summary>Called by the view.</summary>
        void ViewDisappearing();
        /// <summary>Called by the view.</summary>
        void ViewDestroy(bool viewFinishing = true);
        /// <summary>Writes the state into <paramref name="bundle"/>.</summary>
        void SaveState(IMvxBundle bundle);
        /// <summary>Restores the state from <paramref name="state"/>.</summary>
        void ReloadState(IMvxBundle state);
    }

    /// <summary>A view model that takes a navigation parameter.</summary>
    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        /// <summary>Runs after <see cref="IMvxViewModel.Prepare()"/> with the navigation parameter.</summary>
        void Prepare(TParameter parameter);
    }

    /// <summary>Base of view models: property change notices, life cycle, state.</summary>
    public abstract class MvxViewModel : IMvxViewModel
    {
        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <inheritdoc/>
        public virtual void Prepare() { }
        /// <inheritdoc/>
        public virtual Task Initialize() => Task.CompletedTask;
        /// <inheritdoc/>
        public virtual void ViewCreated() { }
        /// <inheritdoc/>
        public virtual void ViewAppearing() { }
        /// <inheritdoc/>
        public virtual void ViewAppeared() { }
        /// <inheritdoc/>
        public virtual void ViewDisappearing() { }
        /// <inheritdoc/>
        public virtual void ViewDestroy(bool viewFinishing = true) { }
        /// <inheritdoc/>
        public void SaveState(IMvxBundle bundle) => SaveStateToBundle(bundle);
        /// <inheritdoc/>
        public void ReloadState(IMvxBundle state) => ReloadFromBundle(state);

        /// <summary>Override to write state.</summary>
        protected virtual void SaveStateToBundle(IMvxBundle bundle) { }
        /// <summary>Override to read state.</summary>
        protected virtual void ReloadFromBundle(IMvxBundle state) { }

        /// <summary>Raises PropertyChanged for the property the lambda names, e.g. <c>() => Title</c>.</summary>
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            RaisePropertyChanged(((MemberExpression)body).Member.Name);
        }

        /// <summary>Raises PropertyChanged for <paramref name="propertyName"/>.</summary>
        public void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>Runs <paramref name="action"/> in place; with <paramref name="maskExceptions"/> its exceptions are swallowed.</summary>
        protected void InvokeOnMainThread(Action action, bool maskExceptions = false)
        {
            try
            {
                action();
            }
            catch (Exception) when (maskExceptions)
            {
            }
        }
    }
}
