/*
 * Describes how one member reached from a left object maps to one member reached from a right
 * object, and copies the value in either direction. The constructor turns each selector expression
 * into a compiled getter plus a reflected member path. The fluent setters store optional
 * converters, pre-map hooks, null defaults and direction or async flags, each returning the same
 * instance for chaining. MapLeftToRight and MapRightToLeft run the hooks, then take the first case
 * that applies: the null default, a plain copy, a converter without the adapter, or a converter
 * that receives the adapter. They write the result through GetOwner and the reflected target
 * member.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ElneTia.Extensions;
using ElneTia.Interfaces;

namespace ElneTia.Adapter
{
    /// <summary>
    /// Implements both the fully typed and the reduced IPropertyMapping interface, so the same
    /// object can be held without its property type parameters.
    /// </summary>
    public class PropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> : IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight>, IPropertyMapping<TAdapter, TLeft, TRight>
    {
        /// <summary>
        /// Compiled from the selector expressions and used to read the source value when mapping,
        /// while the MemberInfo fields below are used for the writes and the null-default check.
        /// </summary>
        private readonly Func<TLeft, TPropLeft> funcLeft;
        private readonly Func<TRight, TPropRight> funcRight;
        /// <summary>
        /// Last member of each selector, written by the opposite direction and read for the
        /// null-default check.
        /// </summary>
        private readonly MemberInfo propertyLeft;
        private readonly MemberInfo propertyRight;
        /// <summary>
        /// Member just before the last in each path, or null when the selector has fewer than two
        /// members; for x =&gt; x.A.B.C it is B.
        /// </summary>
        private readonly MemberInfo rootPropertyLeft;
        private readonly MemberInfo rootPropertyRight;
        /// <summary>
        /// Full member paths in the order GetOwner walks them from the root object; the last entry
        /// is the mapped member itself.
        /// </summary>
        private readonly MemberInfo[] leftMemberPath;
        private readonly MemberInfo[] rightMemberPath;

        /// <summary>
        /// Adapter-receiving converters; the map methods use these only when neither non-adapter
        /// converter of that direction is set.
        /// </summary>
        private Func<TAdapter, TPropLeft, TLeft, TRight, TPropRight> convertLeftToRightAdapter;
        private Func<TAdapter, TPropRight, TRight, TLeft, TPropLeft> convertRightToLeftAdapter;
        private Func<TAdapter, TPropLeft, TPropRight> convertLeftToRightSimpleAdapter;
        private Func<TAdapter, TPropRight, TPropLeft> convertRightToLeftSimpleAdapter;

        /// <summary>
        /// Converters without the adapter; when both the full and the simple form are set, the full
        /// form that also receives both objects wins.
        /// </summary>
        private Func<TPropLeft, TLeft, TRight, TPropRight> convertLeftToRight;
        private Func<TPropRight, TRight, TLeft, TPropLeft> convertRightToLeft;
        private Func<TPropLeft, TPropRight> convertLeftToRightSimple;
        private Func<TPropRight, TPropLeft> convertRightToLeftSimple;
        /// <summary>
        /// Hooks run at the start of every map call, before the default check, so they fire even
        /// when a default or plain copy follows; the non-adapter hook runs before the adapter hook.
        /// </summary>
        private Action<TAdapter, TLeft, TRight> beforeMapLeftToRightAdapter;
        private Action<TAdapter, TRight, TLeft> beforeMapRightToLeftAdapter;

        private Action<TLeft, TRight> beforeMapLeftToRight;
        private Action<TRight, TLeft> beforeMapRightToLeft;

        /// <summary>
        /// The flag records that a default was given, so a default equal to default(TPropLeft)
        /// still takes effect.
        /// </summary>
        private TPropLeft defaultLeft;
        private bool defaultLeftCalled;

        private TPropRight defaultRight;
        private bool defaultRightCalled;

        /// <summary>
        /// Stored by LeftToRightOnly and RightToLeftOnly; MapLeftToRight and MapRightToLeft do not
        /// read it, nor IsAsync.
        /// </summary>
        public MappingDirectionality MappingDirectionality{get; private set;}
        public bool IsAsync { get; set; }

        public PropertyMapping(Expression<Func<TLeft, TPropLeft>> expressionA, Expression<Func<TRight, TPropRight>> expressionB)
        {
            funcLeft = expressionA.Compile();
            funcRight = expressionB.Compile();

            propertyLeft = expressionA.ToPropertyInfo();
            propertyRight = expressionB.ToPropertyInfo();
            var leftMembers = expressionA.GetMemberInfoPath();
            // Second-to-last path entry; a one-member selector such as x => x.Name yields null
            // here.
            rootPropertyLeft = leftMembers.Length >= 2 ? leftMembers[leftMembers.Length - 2] : null;
            leftMemberPath = leftMembers.Cast<MemberInfo>().ToArray();

            var rightMembers = expressionB.GetMemberInfoPath();
            rootPropertyRight = rightMembers.Length >= 2 ? rightMembers[rightMembers.Length - 2] : null;
            rightMemberPath = rightMembers.Cast<MemberInfo>().ToArray();
        }

        /// <summary>
        /// Follows every member but the last, starting at instance, and returns the object that
        /// holds the final member; for path [A, B] and x it returns x.A, and for a one-member path
        /// it returns instance unchanged.
        /// </summary>
        private static object GetOwner(MemberInfo[] path, object instance)
        {
            for (var i = 0; i < path.Length - 1; i++)
            {
                instance = path[i].DoGetValue(instance);
            }

            return instance;
        }


        /// <summary>
        /// Each overload stores its converter in its own field, replacing any earlier one of the
        /// same shape; null is rejected, and converters of other shapes already set stay in place
        /// and may take precedence.
        /// </summary>
        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> ConvertLeftToRight(Func<TAdapter, TPropLeft, TPropRight> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            convertLeftToRightSimpleAdapter = func;
            return this;
        }

        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> ConvertLeftToRight(Func<TAdapter, TPropLeft, TLeft, TRight, TPropRight> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            convertLeftToRightAdapter = func;
            return this;
        }

        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> ConvertLeftToRight(Func<TPropLeft, TPropRight> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            convertLeftToRightSimple = func;
            return this;
        }

        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> ConvertLeftToRight(Func<TPropLeft, TLeft, TRight, TPropRight> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            convertLeftToRight = func;
            return this;
        }


        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> ConvertRightToLeft(Func<TAdapter, TPropRight, TPropLeft> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            convertRightToLeftSimpleAdapter = func;
            return this;
        }

        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> ConvertRightToLeft(Func<TAdapter, TPropRight, TRight, TLeft, TPropLeft> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            convertRightToLeftAdapter = func;
            return this;
        }

        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> ConvertRightToLeft(Func<TPropRight, TPropLeft> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            convertRightToLeftSimple = func;
            return this;
        }

        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> ConvertRightToLeft(Func<TPropRight, TRight, TLeft, TPropLeft> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            convertRightToLeft = func;
            return this;
        }

        /// <summary>
        /// Hooks are kept one per shape, so a later call replaces the earlier hook rather than
        /// adding to it.
        /// </summary>
        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> BeforeMapLeftToRight(Action<TAdapter, TLeft, TRight> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            beforeMapLeftToRightAdapter = action;
            return this;
        }

        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> BeforeMapRightToLeft(Action<TAdapter, TRight, TLeft> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            beforeMapRightToLeftAdapter = action;
            return this;
        }

        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> BeforeMapLeftToRight(Action<TLeft, TRight> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            beforeMapLeftToRight = action;
            return this;
        }

        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> BeforeMapRightToLeft(Action<TRight, TLeft> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            beforeMapRightToLeft = action;
            return this;
        }

        /// <summary>
        /// Used by MapRightToLeft: when the right source value is null, this value is written to
        /// the left member instead of running any converter.
        /// </summary>
        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> DefaultLeft(TPropLeft @default)
        {
            defaultLeft = @default;
            defaultLeftCalled = true;

            return this;
        }

        /// <summary>
        /// Used by MapLeftToRight: when the left source value is null, this value is written to the
        /// right member instead of running any converter.
        /// </summary>
        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> DefaultRight(TPropRight @default)
        {
            defaultRight = @default;
            defaultRightCalled = true;

            return this;
        }

        /// <summary>
        /// Only records the direction; calling RightToLeftOnly afterwards overwrites it.
        /// </summary>
        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> LeftToRightOnly()
        {
            MappingDirectionality = MappingDirectionality.LeftToRightOnly;
            return this;
        }


        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> RightToLeftOnly()
        {
            MappingDirectionality = MappingDirectionality.RightToLeftOnly;
            return this;
        }

        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> Asynchronous()
        {
            IsAsync = true;
            return this;
        }

        public IPropertyMapping<TAdapter, TLeft, TPropLeft, TRight, TPropRight> Synchronous()
        {
            IsAsync = false;
            return this;
        }

        /// <summary>
        /// Order matters: hooks first, then the null default, then a direct copy when no
        /// left-to-right converter is set, then non-adapter converters, then adapter converters;
        /// each branch writes once and returns.
        /// </summary>
        public virtual void MapLeftToRight(TAdapter adapter, TLeft left, TRight right)
        {
            beforeMapLeftToRight?.Invoke(left, right);
            beforeMapLeftToRightAdapter?.Invoke(adapter, left, right);

            // Reads the current left value by reflection through its owner, not via funcLeft; with
            // DefaultRight("n/a") and a null left value, the right member becomes "n/a" and no
            // converter runs.
            if (defaultRightCalled && propertyLeft.DoGetValue(GetOwner(leftMemberPath, left)) == null)
            {
                propertyRight.DoSetValue(GetOwner(rightMemberPath, right), defaultRight);
                return;
            }

            if (convertLeftToRight == null && convertLeftToRightAdapter == null && convertLeftToRightSimple == null && convertLeftToRightSimpleAdapter == null)
            {
                // With no converter, the value from funcLeft is handed as is to DoSetValue on the
                // owner of the right member.
                propertyRight.DoSetValue(GetOwner(rightMemberPath, right), funcLeft(left));
                return;
            }

            if (convertLeftToRight != null || convertLeftToRightSimple != null)
            {
                // convertLeftToRight is preferred over convertLeftToRightSimple when both are set;
                // funcLeft is evaluated once for whichever runs.
                var newValue = convertLeftToRight != null ? convertLeftToRight(funcLeft(left), left, right) : convertLeftToRightSimple(funcLeft(left));
                propertyRight.DoSetValue(GetOwner(rightMemberPath, right), newValue);
                return;
            }

            {
                // Reached only when an adapter converter is set; convertLeftToRightAdapter wins
                // over the simple adapter form.
                var newValue = convertLeftToRightAdapter != null ? convertLeftToRightAdapter(adapter, funcLeft(left), left, right) : convertLeftToRightSimpleAdapter(adapter, funcLeft(left));
                propertyRight.DoSetValue(GetOwner(rightMemberPath, right), newValue);
            }
        }

        /// <summary>
        /// Mirrors MapLeftToRight with the roles swapped; the parameter order is right before left,
        /// unlike MapLeftToRight.
        /// </summary>
        public virtual void MapRightToLeft(TAdapter adapter, TRight right, TLeft left)
        {
            beforeMapRightToLeft?.Invoke(right, left);
            beforeMapRightToLeftAdapter?.Invoke(adapter, right, left);

            // The right value is read through its owner by reflection; a null result writes
            // defaultLeft and skips every converter.
            if (defaultLeftCalled && propertyRight.DoGetValue(GetOwner(rightMemberPath, right)) == null)
            {
                propertyLeft.DoSetValue(GetOwner(leftMemberPath, left), defaultLeft);
                return;
            }

            if (convertRightToLeft == null && convertRightToLeftAdapter == null && convertRightToLeftSimple == null && convertRightToLeftSimpleAdapter == null)
            {
                propertyLeft.DoSetValue(GetOwner(leftMemberPath, left), funcRight(right));
                return;
            }

            if (convertRightToLeft != null || convertRightToLeftSimple != null)
            {
                var newValue = convertRightToLeft != null ? convertRightToLeft(funcRight(right), right, left) : convertRightToLeftSimple(funcRight(right));
                propertyLeft.DoSetValue(GetOwner(leftMemberPath, left), newValue);
                return;
            }

            {
                var newValue = convertRightToLeftAdapter != null ? convertRightToLeftAdapter(adapter, funcRight(right), right, left) : convertRightToLeftSimpleAdapter(adapter, funcRight(right));
                propertyLeft.DoSetValue(GetOwner(leftMemberPath, left), newValue);
            }
        }
    }
}
