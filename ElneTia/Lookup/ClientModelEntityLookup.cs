/*
 * Model-to-entity lookup whose Find returns null when the base lookup raises
 * NotSupportedException; any other exception still propagates to the caller.
 */
using System;
using ElneTia.Adapter;
using ElneTia.Interfaces;

namespace ElneTia.Lookup
{
	public abstract class ClientModelEntityLookup<TModel, TEntity, TKey> : ModelEntityLookup<TModel, TEntity, TKey> where TEntity : class, IEntity<TKey>
	{
		protected ClientModelEntityLookup(EntityFactory<TEntity> factory, IAccessor accessor) : base(factory, accessor)
		{
		}

		public override TEntity Find(TModel @in)
		{
			try
			{
				return base.Find(@in);
			}
			catch (NotSupportedException)
			{
                return null;
			}
		}
	}
}
