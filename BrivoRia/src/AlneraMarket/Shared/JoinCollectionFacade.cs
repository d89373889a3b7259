/*
 * Presents the entities on one side of a many-to-many link as a plain ICollection by reading and
 * writing the owner's join rows. Reading projects each join's TEntity navigation. Add builds a new
 * join that points at both the item and the owner. Contains and Remove find a join by comparing
 * its TEntity navigation with the item.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AlneraMarket.Shared
{
    /// <summary>
    /// A collection of TEntity seen through the owner's join rows; changes go to the join rows.
    /// </summary>
    public class JoinCollectionFacade<TEntity, TOtherEntity, TJoinEntity> : ICollection<TEntity>
        where TJoinEntity : IJoinEntity<TEntity>, IJoinEntity<TOtherEntity>, new()
    {
        private readonly TOtherEntity _owner;
        private readonly ICollection<TJoinEntity> _joins;

        public JoinCollectionFacade(TOtherEntity owner, ICollection<TJoinEntity> joins)
        {
            _owner = owner;
            _joins = joins;
        }

        public IEnumerator<TEntity> GetEnumerator()
        {
            return _joins.Select(j => ((IJoinEntity<TEntity>)j).Navigation).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(TEntity item)
        {
            // Each call makes a fresh join, even when the item is already linked, so an item added
            // twice gets two joins and Count includes both.
            var join = new TJoinEntity();
            ((IJoinEntity<TEntity>)join).Navigation = item;
            ((IJoinEntity<TOtherEntity>)join).Navigation = _owner;
            _joins.Add(join);
        }

        public void Clear()
        {
            _joins.Clear();
        }

        public bool Contains(TEntity item)
        {
            return _joins.Any(j => Matches(j, item));
        }

        public void CopyTo(TEntity[] array, int arrayIndex)
        {
            this.ToList().CopyTo(array, arrayIndex);
        }

        public bool Remove(TEntity item)
        {
            foreach (var join in _joins)
            {
                if (Matches(join, item))
                {
                    // Only the first matching join is removed; returning at once leaves the loop
                    // before the enumerator moves over the changed collection.
                    return _joins.Remove(join);
                }
            }
            return false;
        }

        public int Count => _joins.Count;

        public bool IsReadOnly => _joins.IsReadOnly;

        private static bool Matches(TJoinEntity join, TEntity item)
        {
            // Uses the default comparer, which is reference equality unless TEntity overrides
            // Equals, so an equal but separate instance may not match.
            return EqualityComparer<TEntity>.Default.Equals(((IJoinEntity<TEntity>)join).Navigation, item);
        }
    }
}
