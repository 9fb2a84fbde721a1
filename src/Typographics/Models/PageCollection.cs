/*
 * Keeps pages in insertion order in a linked list. As each page is appended, Add wires its
 * Previous and Next links to its neighbour, so pages can be walked without the collection. Add is
 * the only place in this class that sets these links. Clear empties the list but leaves the links
 * on the removed pages as they were.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LorneTro.Typographics.Models
{
    public class PageCollection
      : IEnumerable<Page>
    {
        protected LinkedList<Page> items;

        public PageCollection()
        {
            items = new LinkedList<Page>();
        }

        public virtual Page First => items.First?.Value;
        public virtual Page Last => items.Last?.Value;
        public virtual int Count => items.Count;

        public virtual bool IsReadOnly => false;

        public virtual IEnumerator<Page> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        public virtual ReadOnlyCollection<Page> AsReadOnly()
        {
            return new ReadOnlyCollection<Page>(this.items.ToList());
        }

        public virtual void Add(Page item)
        {
            var node = items.AddLast(item);

            // The first page has no predecessor, so its Previous stays unset. For a later page,
            // appending C after A and B sets B.Next to C and C.Previous to B.
            if (node.Previous != null)
            {
                var prev = node.Previous;
                prev.Value.Next = item;
                item.Previous = prev.Value;
            }
        }

        public virtual void AddRange(IEnumerable<Page> pages)
        {
            if (pages == null)
            {
                throw new ArgumentNullException(nameof(pages));
            }

            foreach (var page in pages)
            {
                this.Add(page);
            }
        }

        public virtual void Clear()
        {
            this.items.Clear();
        }

        public virtual bool Contains(Page item)
        {
            return this.items.Contains(item);
        }

        public virtual void CopyTo(Page[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

    }
}
