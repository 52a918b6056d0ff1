/*
 * Base for two-way property adapters between a left and a right type. It is configured through
 * static registration calls and run through the Load and Get methods. The registration lists are
 * static fields of a generic class, so each closed type, in practice each derived adapter T, keeps
 * its own lists, shared by all its instances. A load runs the plain before-hooks, then the
 * adapter-aware before-hooks, then the synchronous mappings, then the asynchronous mappings
 * awaited together, then the after-hooks in the same two groups. Synchronous or Asynchronous must
 * be called before any Map call, because the flag is applied as each mapping is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ElneTia.Interfaces;

namespace ElneTia.Adapter
{
    public abstract class AbstractAdapter<T, TLeft, TRight> : IAdapter<TLeft, TRight>
    where T : AbstractAdapter<T, TLeft, TRight>
    where TLeft : class
    where TRight : class
    {
        /// <summary>
        /// Mappings in registration order; each one runs in one or both directions according to its
        /// MappingDirectionality and its IsAsync flag.
        /// </summary>
        private static readonly List<IPropertyMapping<T, TLeft, TRight>> Mappings = new List<IPropertyMapping<T, TLeft, TRight>>();
        private static readonly List<Action<TLeft, TRight>> BeforeLeftToRightActions = new List<Action<TLeft, TRight>>();
        private static readonly List<Action<TRight, TLeft>> BeforeRightToLeftActions = new List<Action<TRight, TLeft>>();
        private static readonly List<Action<TLeft, TRight>> AfterLeftToRightActions = new List<Action<TLeft, TRight>>();
        private static readonly List<Action<TRight, TLeft>> AfterRightToLeftActions = new List<Action<TRight, TLeft>>();
        /// <summary>
        /// Adapter-aware hooks receive the running adapter cast to T, so they can reach members of
        /// the derived class; they run after the plain hooks of the same stage.
        /// </summary>
        private static readonly List<Action<T, TLeft, TRight>> BeforeLeftToRightAdapterActions = new List<Action<T, TLeft, TRight>>();
        private static readonly List<Action<T, TRight, TLeft>> BeforeRightToLeftAdapterActions = new List<Action<T, TRight, TLeft>>();
        private static readonly List<Action<T, TLeft, TRight>> AfterLeftToRightAdapterActions = new List<Action<T, TLeft, TRight>>();
        private static readonly List<Action<T, TRight, TLeft>> AfterRightToLeftAdapterActions = new List<Action<T, TRight, TLeft>>();
        /// <summary>
        /// Map applies this default to mappings created after it is set; it is false unless
        /// Asynchronous is called.
        /// </summary>
        private static bool IsAsynchronous;

        #region Overrides (most can be ignored)

        /// <summary>
        /// Without a lookup there is no way to obtain a target, so it throws; AbstractLookupAdapter
        /// overrides this to supply a stored lookup. With a lookup, the target comes from
        /// lookup.FindOrCreate and is then filled by LoadRightToLeft, so the returned object has
        /// had every right-to-left mapping and hook applied.
        /// </summary>
        public virtual TLeft GetLeftFromRight(TRight right, Interfaces.ILookup<TRight, TLeft> lookup = null)
        {
            if (lookup == null)
            {
                throw new NotImplementedException();
            }

            TLeft left = lookup.FindOrCreate(right);
            LoadRightToLeft(right, left);
            return left;
        }

        /// <summary>
        /// Mirror of GetLeftFromRight, filling the target with LoadLeftToRight.
        /// </summary>
        public virtual TRight GetRightFromLeft(TLeft left, Interfaces.ILookup<TLeft, TRight> lookup = null)
        {
            if (lookup == null)
            {
                throw new NotImplementedException();
            }

            TRight right = lookup.FindOrCreate(left);
            LoadLeftToRight(left, right);
            return right;
        }

        public virtual void LoadLeftToRight(TLeft left, TRight right)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            // Hooks run in the order they were added; an action added twice runs twice.
            BeforeLeftToRightActions.ForEach(x => x(left, right));
            BeforeLeftToRightAdapterActions.ForEach(x => x(this as T, left, right));

            // Mappings marked RightToLeftOnly are skipped; LeftToRightOnly and two-way mappings run in
            // registration order.
            Mappings.Where(m => m.MappingDirectionality != MappingDirectionality.RightToLeftOnly && !m.IsAsync).ToList().ForEach(m => m.MapLeftToRight(this as T, left, right));

            // Asynchronous mappings start only after every synchronous one has finished, and the
            // pass blocks until all the tasks from Dispatch.Async complete, so the after-hooks see
            // their results. With no async mappings the array is empty and WaitAll returns at
            // once.
            Task.WaitAll(Mappings.Where(m => m.MappingDirectionality != MappingDirectionality.RightToLeftOnly && m.IsAsync).Select(m => Dispatch.Async(() => m.MapLeftToRight(this as T, left, right))).ToArray());

            AfterLeftToRightActions.ForEach(x => x(left, right));
            AfterLeftToRightAdapterActions.ForEach(x => x(this as T, left, right));
        }

        public virtual void LoadRightToLeft(TRight right, TLeft left)
        {
            // Checks left before right, so when both are null the exception names left.
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            BeforeRightToLeftActions.ForEach(x => x(right, left));
            BeforeRightToLeftAdapterActions.ForEach(x => x(this as T, right, left));

            // Mirror of the left-to-right pass: mappings marked LeftToRightOnly are skipped.
            Mappings.Where(m => m.MappingDirectionality != MappingDirectionality.LeftToRightOnly && !m.IsAsync).ToList().ForEach(m => m.MapRightToLeft(this as T, right, left));

            Task.WaitAll(Mappings.Where(m => m.MappingDirectionality != MappingDirectionality.LeftToRightOnly && m.IsAsync).Select(m => Dispatch.Async(() => m.MapRightToLeft(this as T, right, left))).ToArray());

            AfterRightToLeftActions.ForEach(x => x(right, left));
            AfterRightToLeftAdapterActions.ForEach(x => x(this as T, right, left));
        }
        #endregion

        #region Protected Set up methods (all but Map can be ignored)

        /// <summary>
        /// Adds the mapping to the shared list and returns it so the caller can configure it
        /// further; mapping the same pair twice registers it twice. If Asynchronous was called
        /// beforehand, the mapping is marked asynchronous here.
        /// </summary>
        protected static PropertyMapping<T, TLeft, TPropLeft, TRight, TPropRight> Map<TPropLeft, TPropRight>(Expression<Func<TLeft, TPropLeft>> leftExpression, Expression<Func<TRight, TPropRight>> rightExpression)
        {
            if (leftExpression == null)
            {
                throw new ArgumentNullException("leftExpression");
            }

            if (rightExpression == null)
            {
                throw new ArgumentNullException("rightExpression");
            }

            PropertyMapping<T, TLeft, TPropLeft, TRight, TPropRight> mapping = new PropertyMapping<T, TLeft, TPropLeft, TRight, TPropRight>(leftExpression, rightExpression);

            if (IsAsynchronous)
            {
                mapping.Asynchronous();
            }

            Mappings.Add(mapping);
            return mapping;
        }

        /// <summary>
        /// Each Before and After overload picks its list by delegate signature: (TLeft, TRight)
        /// hooks run in the left-to-right pass, and (TRight, TLeft) hooks run in the right-to-left
        /// pass.
        /// </summary>
        protected static void Before(Action<TLeft, TRight> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            BeforeLeftToRightActions.Add(action);
        }

        protected static void Before(Action<TRight, TLeft> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            BeforeRightToLeftActions.Add(action);
        }

        protected static void Before(Action<T, TLeft, TRight> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            BeforeLeftToRightAdapterActions.Add(action);
        }

        protected static void Before(Action<T, TRight, TLeft> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            BeforeRightToLeftAdapterActions.Add(action);
        }

        protected static void After(Action<TLeft, TRight> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            AfterLeftToRightActions.Add(action);
        }

        protected static void After(Action<TRight, TLeft> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            AfterRightToLeftActions.Add(action);
        }

        protected static void After(Action<T, TLeft, TRight> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            AfterLeftToRightAdapterActions.Add(action);
        }

        protected static void After(Action<T, TRight, TLeft> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            AfterRightToLeftAdapterActions.Add(action);
        }

        /// <summary>
        /// The flag only affects mappings created later, which is why it is refused once any
        /// mapping exists; existing mappings keep whatever mode they were created with.
        /// </summary>
        protected static void Synchronous()
        {
            if (Mappings.Count > 0)
            {
                throw new InvalidOperationException("Synchronous and Asynchronous must be called prior to calling Map");
            }

            IsAsynchronous = false;
        }

        protected static void Asynchronous()
        {
            if (Mappings.Count > 0)
            {
                throw new InvalidOperationException("Synchronous and Asynchronous must be called prior to calling Map");
            }

            IsAsynchronous = true;
        }
        #endregion
    }
}
