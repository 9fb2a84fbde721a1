/*
 * A page is a rectangle with a number and an ordered list of drawable contents, plus layout state
 * used while pages are filled. Previous, Next and Document are links set from inside the library;
 * PageCollection.Add sets Previous and Next. Those links and the layout state carry XmlIgnore, so
 * XML serialization skips them. Rendering goes through the same list twice, so that every
 * LineContent is drawn before any other content.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;
using System.Xml.Serialization;

namespace LorneTro.Typographics.Models
{
    public class Page : IPage
    {
        private Rect bounds;
        private int number;
        private List<IContent> contents = new List<IContent>();
        /// <summary>
        /// Exposed as TaggedRows without copying, so internal callers edit this list directly.
        /// </summary>
        List<TaggedRow> seperators = new List<TaggedRow>();

        public Page()
        {
        }

        public virtual Page Parent { get; internal set; }

        public Page(int number, Rect bounds)
        {
            this.number = number;
            this.bounds = bounds;
        }

        public virtual Page SetBounds(Rect bounds)
        {
            this.bounds = bounds;
            return this;
        }

        public virtual Page SetNumber(int number)
        {
            this.number = number;
            return this;
        }

        [XmlIgnore]
        public virtual Document Document { get; internal set; }

        [XmlIgnore]
        public virtual Page Previous { get; internal set; }

        [XmlIgnore]
        public virtual Page Next { get; internal set; }

        [XmlIgnore]
        public virtual double ContentStart { get; set; }          //重新分栏的起始位置

        [XmlIgnore]
        internal virtual int LastCellIndex { get; set; }      //最后一个栏目的序号

        [XmlIgnore]
        internal virtual int StartCellIndex { get; set; }

        [XmlIgnore]
        internal virtual int LastLinedIndex { get; set; }     //最后一个分栏装饰线的序号

        internal virtual IList<TaggedRow> TaggedRows => seperators;

        public virtual void AddDebugBox(Rect rect)
        {
        }

        public virtual void AddRange(IEnumerable<IContent> contents)
        {
            this.contents.AddRange(contents);
        }

        public virtual void Add(IContent content)
        {
            contents.Add(content);
        }

        public virtual Rect Bounds => bounds;
        public virtual double Left => bounds.Left;
        public virtual double Top => bounds.Top;
        public virtual double Width => bounds.Width;
        public virtual double Height => bounds.Height;
        /// <summary>
        /// The getter hands out the live list, so calling Add or AddRange while a caller enumerates
        /// it makes that enumeration throw. The internal setter copies the given sequence into a
        /// new list.
        /// </summary>
        public virtual IEnumerable<IContent> Contents
        {
            get
            {
                return contents;
            }
            internal set
            {
                contents = new List<IContent>(value);
            }
        }

        public virtual int Number
        {
            get => number;
            set => number = value;
        }

        [XmlIgnore]
        public virtual double Position { get; set; }

        [XmlIgnore]
        public virtual MemberGroup LastGroup { get; set; }

        public virtual void Render(DrawingContext drawingContext)
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException(nameof(drawingContext));
            }

            // Later drawing lands on top in a DrawingContext, so drawing lines in a first pass
            // keeps them beneath every other content. Within each pass the original order is kept.
            var list = contents;

            foreach (var content in list){
                if (content is LineContent)
                    content.Render(drawingContext);
            }
            
            foreach (var content in list)
            {
                if (!(content is LineContent))
                    content.Render(drawingContext);
            }
        }

        /// <summary>
        /// Uses the same two-pass order as the DrawingContext overload, so both output paths layer
        /// contents the same way.
        /// </summary>
        public virtual void Render(IContentRenderer renderer)
        {
            if (renderer == null)
            {
                throw new ArgumentNullException(nameof(renderer));
            }

            var list = contents;

            foreach (var content in list)
            {
                if (content is LineContent)
                    content.Render(renderer);
            }

            foreach (var content in list)
            {
                if (!(content is LineContent))
                    content.Render(renderer);
            }
        }
    }
}
