using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ECalendar.Common
{
    /// <summary>
    /// This IGrouping implementation is used where we want to divide up an already grouped set of items
    /// into smaller groups based on some other characteristic. It is completely generic and can be put to work
    /// in many places.
    /// </summary>
    /// <typeparam name="TKey">The type of the child key group.</typeparam>
    /// <typeparam name="TElement">The element type used, e.g., People. We inherit from List of these so we can contain them.</typeparam>
    public class GroupingLayer<TKey, TElement> : List<TElement>, IGrouping<TKey, TElement>
    {
        /// <summary>
        /// Wraps an existing grouping. The inherited list stays empty, so Count and the indexer do
        /// not reflect the wrapped items. Only enumeration reaches them.
        /// </summary>
        private readonly IGrouping<TKey, TElement> _internalGrouping;     

        public GroupingLayer(IGrouping<TKey, TElement> internalGrouping)
            : base()
          {
             _internalGrouping = internalGrouping;
          }

        /// <summary>
        /// Equality override based on the InternalGrouping rather than
        /// the base List type. We want Equals() to only really compare the
        /// key (i.e. the <Key> group to see if it is the same name.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            GroupingLayer<TKey, TElement> group = obj as GroupingLayer<TKey, TElement>;
           // Two layers are equal when their keys match, whatever items they hold. The Key must
           // not be null.
           return group != null ? Key.Equals(group.Key) : false; 
        }

        /// <summary>
        /// Returns the hash code for the InternalGrouping.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hashes by key only, which agrees with Equals, so layers with the same key collide as
            // one dictionary or set entry.
            return Key.GetHashCode();
        }

        /// <summary>
        /// The Key associated with the internal group.
        /// </summary>
        public TKey Key
        {
            get { return _internalGrouping.Key; }
        }

        /// <summary>
        /// Enumerates the elements of the internal group.
        /// </summary>
        public new IEnumerator<TElement> GetEnumerator()
        {
            return _internalGrouping.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _internalGrouping.GetEnumerator();
        }
    }
}
