/*
 * Binds an observable-valued view model property to a read-only output property through
 * ReactiveUI. Each overload follows the latest observable the expression points at, drops repeated
 * values, moves delivery to the main thread scheduler, and builds an ObservableAsPropertyHelper
 * that is returned through the out parameter.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ReactiveUI;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Client.Desktop.Extensions
{
    public static class ViewModelExtensions
    {
        public static IDisposable Bind<TViewModel, T>(this TViewModel viewModel,
            Expression<Func<TViewModel, IObservable<T>>> observableProperty,
            Expression<Func<TViewModel, T>> property, out ObservableAsPropertyHelper<T> helper)
            where TViewModel : ViewModel
        {
            // WhenAnyObservable switches to the newest observable when the property is reassigned.
            // ObserveOn is placed before ToProperty so the output property's change notifications
            // are raised on the UI thread.
            return viewModel.WhenAnyObservable(observableProperty)
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(viewModel, property, out helper)
                .RegisterWith(viewModel);
        }

        public static IDisposable Bind<TViewModel, TSource, TResult>(this TViewModel viewModel,
            Expression<Func<TViewModel, IObservable<TSource>>> observableProperty,
            Func<TSource, TResult> selector,
            Expression<Func<TViewModel, TResult>> property, out ObservableAsPropertyHelper<TResult> helper)
            where TViewModel : ViewModel
        {
            // The selector runs before DistinctUntilChanged, so repeats are judged on the
            // projected value: if two different sources map to the same result, the property
            // changes only once.
            return viewModel.WhenAnyObservable(observableProperty)
                .Select(selector)
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToProperty(viewModel, property, out helper)
                .RegisterWith(viewModel);
        }
    }
}
