/*
 * Wraps three delegates behind IAccessor: one resolves a single object for a type, one tests
 * whether a type can be resolved, and one resolves every object for a type. The constructor stores
 * them without checks, so a null delegate fails only when a method that needs it is first called.
 * Each method then passes the requested type to its delegate unchanged.
 */
namespace ElneTia
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ElneTia.Interfaces;

	public class Accessor : IAccessor
	{
		private readonly Func<Type, object> _getter;
		private readonly Func<Type, IEnumerable<object>> _getAller;
		private readonly Func<Type, bool> _canGetter;

		public Accessor(Func<Type, object> getter, Func<Type, bool> canGetter, Func<Type, IEnumerable<object>> getAller)
		{
			this._getter = getter;
			this._getAller = getAller;
			this._canGetter = canGetter;
		}

		public object Get(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			var getter = this._getter;
			if (getter == null)
			{
				throw new Exception("Accessor.getter cannot be null");
			}

			return getter(type);
		}

		public T Get<T>() where T : class
		{
			var getter = this._getter;
			if (getter == null)
			{
				throw new Exception("Accessor.getter cannot be null");
			}

			// The result is cast to T, so a delegate returning an object of another type throws
			// InvalidCastException here, while a null result passes through as null.
			return (T)getter(typeof(T));
		}

		public IEnumerable<T> GetAll<T>() where T : class
		{
			var getter = this._getAller;
			if (getter == null)
			{
				throw new Exception("Accessor.getAller cannot be null");
			}

			// Cast<T> is lazy: an element of the wrong type throws only when the sequence is
			// enumerated, not when GetAll returns.
			return getter(typeof(T)).Cast<T>();
		}

		public IEnumerable<object> GetAll(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			var getter = this._getAller;
			if (getter == null)
			{
				throw new Exception("Accessor.getter cannot be null");
			}

			return getter(type);
		}

		public bool CanGet(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			var getter = this._canGetter;
			if (getter == null)
			{
				throw new Exception("Accessor.canGetter cannot be null");
			}

			return getter(type);
		}

		/// <summary>
		/// Invoke yields a bool? that is null only when the delegate is missing, so the throw fires
		/// in exactly that case.
		/// </summary>
		public bool CanGet<T>() where T : class => this._canGetter?.Invoke(typeof(T)) ?? throw new Exception("Accessor.canGetter cannot be null");
	}
}
