/*
 * Keeps a typed model object for a view model and calls the OnModelChanged hook only when a
 * different reference is stored. Untyped callers read and write it through GetModel and SetModel.
 * The cached variant uses that hook to swap its subscription to the new model's Filtering stream,
 * and it marks itself invalid on each emission.
 */
using System;
using ElneTia.Client.Interfaces;
using ElneTia.Extensions;
using ElneTia.Interfaces;
using ReactiveUI;

namespace ElneTia.Client.Desktop
{
    public class ItemViewModel<TModel> : BaseViewModel where TModel : class
    {
        protected IDisposable Subscription;

        private TModel _model;

        public TModel Model
        {
            get => _model;
            set
            {
                var oldValue = _model;
                // RaiseAndSetIfChanged returns the incoming value, so assigning the same reference
                // again skips the hook.
                if (this.RaiseAndSetIfChanged(ref _model, value) == oldValue)
                    return;
                OnModelChanged();
            }
        }

        protected virtual void OnModelChanged()
        {
        }

        public override object GetModel()
        {
            return Model;
        }

        public override void SetModel(object obj)
        {
            // An object that is not a TModel becomes null through the as-cast, which clears the
            // model.
            Model = obj as TModel;
        }
    }

    public abstract class CachedItemViewModel<TModel> : ItemViewModel<TModel> where TModel : class, ICachedModel
    {
        protected override void OnModelChanged()
        {
            base.OnModelChanged();

            // The old model's subscription is dropped first, so it can no longer invalidate this
            // view model.
            Subscription?.Dispose();
            Subscription = null;

            if (Model == null)
                return;

            Subscription = Model.Filtering
                .Subscribe(_ => { IsValid = false; })
                .RegisterWith(this);
        }
    }
}
