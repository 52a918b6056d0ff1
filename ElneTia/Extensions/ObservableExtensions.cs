/*
 * Reactive Extensions operators for batching, throttling, fallback switching and pairing each
 * value with its predecessor. There is also a subscription helper that runs async work one item at
 * a time. The two private classes carry timestamps and state through the Scan in
 * WithFallbackDuringSilentInterval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ElneTia.Interfaces.Attributes;
using Observable = System.Reactive.Linq.Observable;

namespace ElneTia.Extensions {

    [Preserve( AllMembers = true )]
    public static class ObservableExtensions {

        /// <summary>
        /// Cuts the source into windows at each boundary signal and collects every window into a
        /// list. Windows that received no items are dropped, so each emitted array has at least one
        /// element.
        /// </summary>
        public static IObservable<TSource[]> BufferedWindow<TSource, TWindowBoundary>( this IObservable<TSource> source,
            IObservable<TWindowBoundary> windowBoundaries ) {

            IObservable<TSource[]> buffers =
                source.Window( windowBoundaries ).SelectMany( o => o.Aggregate( new List<TSource>(), ( list, x ) => {
                    list.Add( x );
                    return list;
                } ) ).Where( l => l.Count > 0 ).Select( l => l.ToArray() );
            return buffers;
        }

        /// <summary>
        /// Lets the first item through, then ignores items for dueTime after it. For example, with
        /// a 2 s dueTime and items at 1 s, 2 s and 5 s, the window opened at start takes the item
        /// at 1 s. The delayed copy of that item closes the window at 3 s, so the item at 2 s is
        /// skipped. A new window then takes the item at 5 s. Negative durations are clamped to
        /// zero. Publish shares one subscription to the source between the window contents and the
        /// closing timer.
        /// </summary>
        public static IObservable<T> ThrottleSubsequent<T>( this IObservable<T> source, TimeSpan dueTime ) {
            return Observable.Publish( source, o => o.Window( () => Observable.Delay( o,
                TimeSpan.FromMilliseconds( Math.Max( 0, dueTime.TotalMilliseconds ) ) ) ).SelectMany( x => x.Take( 1 ) ) );
        }

        /// <summary>
        ///     Return original with fallback interval that is set using a given time provider
        /// </summary>
        public static IObservable<T> WithFallbackDuringSilentInterval<T>( this                                                IObservable<T>
            original,
            Func<DateTimeOffset> timeProvider,
            TimeSpan fallbackInterval, IObservable<T> fallback ) {
            // Every value is stamped with timeProvider's current time. Original values set
            // OriginalTime and fallback values set FallbackTime, so a default timestamp means "not
            // from this stream".
            IObservable<WithFallbackDuringSilentIntervalSource<T>> o1 =
                original.Select( v => new WithFallbackDuringSilentIntervalSource<T> {OriginalTime = timeProvider(), Value = v} );
            IObservable<WithFallbackDuringSilentIntervalSource<T>> f1 =
                fallback.Select( v => new WithFallbackDuringSilentIntervalSource<T> {FallbackTime = timeProvider(), Value = v} );
            return Observable.Select(
                Observable.Where(
                    o1.Merge( f1 ).Scan( new WithFallbackDuringSilentIntervalContext<T>(),
                        ( seed, next ) => {

                            // An original value always passes and resets the silence clock.
                            if ( next.OriginalTime != default ) {
                                return new WithFallbackDuringSilentIntervalContext<T> {
                                    LastTimeSourceWasObserved = next.OriginalTime,
                                    ValueIsNew = true,
                                    Value = next.Value
                                };
                            }

                            // A fallback value passes only after more than fallbackInterval since
                            // the last original value. With a 5 s interval and an original at
                            // 10:00:00, a fallback at 10:00:03 is suppressed and one at 10:00:07
                            // passes. Fallbacks do not move the clock, so every later fallback
                            // also passes until an original arrives. Before any original, the
                            // clock is DateTimeOffset's default, so fallbacks pass at once.
                            if ( next.FallbackTime != default &&
                                next.FallbackTime - seed.LastTimeSourceWasObserved > fallbackInterval ) {
                                return new WithFallbackDuringSilentIntervalContext<T> {
                                    LastTimeSourceWasObserved = seed.LastTimeSourceWasObserved,
                                    ValueIsNew = true,
                                    Value = next.Value
                                };
                            }

                            return new WithFallbackDuringSilentIntervalContext<T> {
                                LastTimeSourceWasObserved = seed.LastTimeSourceWasObserved,
                                ValueIsNew = false
                            };
                        } ), context => context.ValueIsNew ), context => context.Value );
        }

        /// <summary>
        /// Emits (previous, current) pairs, starting from a seed of two default values. The source
        /// 1, 2, 3 of int gives (0,1), (1,2), (2,3).
        /// </summary>
        public static IObservable<Tuple<T, T>> WithPrevious<T>( this IObservable<T> source ) {
            return source.Scan( Tuple.Create( default( T ), default( T ) ), ( previous, current ) => Tuple.Create( previous.Item2, current ) );
        }

        /// <summary>
        /// The first call to predicate sees default(T) as the previous value.
        /// </summary>
        public static IObservable<T> WithPreviousWhere<T>( this IObservable<T> source, Func<T, T, bool> predicate ) {
            return WithPrevious( source ).Where( t => predicate( t.Item1, t.Item2 ) ).Select( t => t.Item2 );
        }

        /// <summary>
        /// Concat subscribes to each FromAsync only after the previous one completes. Each onNext
        /// therefore starts after the last task finishes, and values that arrive in the meantime
        /// wait their turn. Disposing the result stops further processing.
        /// </summary>
        public static IDisposable SequentialSubscribeAsync<T>( this IObservable<T> source, Func<T, Task> onNext ) {

            return Observable.Concat( source.Select( x => Observable.FromAsync( () => onNext( x ) ) ) ).Subscribe();
        }

        /// <summary>
        /// Only one of the two timestamps is set per instance, depending on which stream the value
        /// came from.
        /// </summary>
        private class WithFallbackDuringSilentIntervalSource<T> {
            public DateTimeOffset OriginalTime;
            public DateTimeOffset FallbackTime;
            public T Value;
        }

        /// <summary>
        /// The Scan accumulator. ValueIsNew marks whether this step emits Value.
        /// </summary>
        private class WithFallbackDuringSilentIntervalContext<T> {
            public DateTimeOffset LastTimeSourceWasObserved;
            public bool ValueIsNew;
            public T Value;
        }

    }

}
