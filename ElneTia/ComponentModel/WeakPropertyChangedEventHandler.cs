/*
 * Wraps a PropertyChanged handler so that its subscriber object is held only through a weak
 * reference, and the subscriber can be garbage-collected while still subscribed. The constructor
 * splits the handler into a weakly held target and an open delegate that takes the target as its
 * first argument. Invoke calls that open delegate while the target is alive. Once the target has
 * been collected, Invoke calls the unregister callback with the wrapper's own Handler, which is
 * the same delegate the implicit conversion hands out for subscribing.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Reflection;

namespace ElneTia.ComponentModel
{
	public class WeakPropertyChangedEventHandler<T> : IWeakPropertyChangedEventHandler where T : class
	{
		private readonly Action<T, object, PropertyChangedEventArgs> OpenHandler;
		private Action<PropertyChangedEventHandler> Unregister;
		private readonly WeakReference targetRef;
		private readonly PropertyChangedEventHandler handler;

		public WeakPropertyChangedEventHandler( PropertyChangedEventHandler handler,
			Action<PropertyChangedEventHandler> unregister )
		{
			if ( handler == null )
			{
				throw new ArgumentNullException( nameof( handler ) );
			}

			if ( unregister == null )
			{
				throw new ArgumentNullException( nameof( unregister ) );
			}

			targetRef = new WeakReference( handler.Target );
			// Passing a null target to CreateDelegate gives an open delegate, so no strong
			// reference to the subscriber is kept. The handler's method must fit (T, object,
			// PropertyChangedEventArgs) once its instance is moved to the first parameter, or the
			// call throws.
			OpenHandler =
				(Action<T, object, PropertyChangedEventArgs>)
				handler.GetMethodInfo().CreateDelegate( typeof( Action<T, object, PropertyChangedEventArgs> ), null );
			// The delegate is stored once, so Handler returns the same instance on every read and
			// unregister can remove exactly what was subscribed.
			this.handler = Invoke;
			Unregister = unregister;
		}

		public void Invoke( object sender, PropertyChangedEventArgs e )
		{
			var target = TargetRef.Target as T;
			if ( target != null )
			{
				OpenHandler( target, sender, e );
			}
			else if ( Unregister != null )
			{
				Unregister( Handler );
				// Clearing the callback makes unregistration run at most once, even if more events
				// arrive before the removal takes effect.
				Unregister = null;
			}
		}

		public WeakReference TargetRef => targetRef;

		public PropertyChangedEventHandler Handler => handler;

		public static implicit operator PropertyChangedEventHandler(
			WeakPropertyChangedEventHandler<T> handler )
		{
			if ( handler == null )
			{
				throw new ArgumentNullException( nameof( handler ) );
			}

			return handler.Handler;
		}
	}
}
