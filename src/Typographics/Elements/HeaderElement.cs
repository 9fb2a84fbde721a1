/*
 * Holds a header made of an ordered, observable list of HeaderColumnElement plus a size, a margin
 * and a border, and exposes commands an editor binds to for adding, reordering and removing
 * columns. ActiveColumn marks the column those commands act on, and a CollectionChanged handler
 * keeps IsEmpty in step with the column count. ReadXml rebuilds the list from Column children,
 * numbering columns 1 to n in document order and giving each column's contents this header's
 * PropertySource. WriteXml writes the attributes and border, then one Column element per column in
 * list order.
 */
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LorneTro.Commands;

namespace LorneTro.Typographics.Elements
{
    public class HeaderElement : BaseElement
    {
        #region 属性

        /// <summary>
        /// Copied into each column's contents when that column is created or loaded; assigning it
        /// later does not update existing columns.
        /// </summary>
        [JsonIgnore]
        public virtual IEnumerable<string> PropertySource { get; internal set; }

        protected double size;
        protected double margin;
        protected BorderElement border;
        protected ObservableCollection<HeaderColumnElement> columns;
        private HeaderColumnElement activeColumn;
        private bool isEmpty;

        public HeaderElement()
        {
            // These defaults apply only to a new header; ReadXml uses 0 for a missing Size or
            // Margin.
            size = 20;
            margin = 2;
            border = new BorderElement(false);
            columns = new ObservableCollection<HeaderColumnElement>();

            // The new Id is one more than the highest existing Id, not the count: ids 1, 4 and 2
            // give 5. Casting to int? makes Max return null on an empty list instead of throwing,
            // which selects Id 1.
            AddCommand = new RelayCommand(args =>
            {
                var maxId = Columns.Select(e => (int?)e.Id).Max();
                var element = new HeaderColumnElement();
                element.Content.PropertySource = this.PropertySource;
                element.AlternativeContent.PropertySource = this.PropertySource;

                if (maxId.HasValue)
                {
                    element.Id = maxId.Value + 1;
                }
                else
                {
                    element.Id = 1;
                }

                Columns.Add(element);
                // The new column becomes active, so the reorder and remove commands act on it
                // next.
                ActiveColumn = element;
            });

            // Moves the active column one slot toward the front: with [A, B, C] and B active, B is
            // removed and reinserted at index 0, giving [B, A, C]. Can-execute is false when
            // nothing is active or the active column is already first.
            SweepBeforeCommand = new RelayCommand(x =>
            {
                if (activeColumn == null) return;
                var index = columns.IndexOf(activeColumn);

                if (index > 0)
                {
                    var element = activeColumn;
                    Columns.Remove(element);
                    Columns.Insert(index - 1, element);
                    // Re-assigned after the move; the setter raises a notification only if the
                    // field changed during the Remove and Insert.
                    ActiveColumn = element;
                }
            }, x => activeColumn == null ? false : columns.IndexOf(activeColumn) > 0);

            // Moves the active column one slot back by moving its right-hand neighbour in front of
            // it: with [A, B, C] and B active, C is removed and reinserted at index 1, giving [A,
            // C, B].
            SweepAfterCommand = new RelayCommand(x =>
            {
                // Captured in a local so that the same column is re-selected afterwards, even if
                // the field changes while the list is edited.
                var activeColumn = this.activeColumn;
                if (activeColumn == null) return;
                var index = columns.IndexOf(activeColumn);

                if (index < (columns.Count - 1))
                {
                    var element = columns[index + 1];
                    Columns.Remove(element);
                    Columns.Insert(index, element);
                    ActiveColumn = activeColumn;
                }
            }, x =>
            {
                if (this.activeColumn == null) return false;
                var activeColumn = this.activeColumn;
                return columns.IndexOf(activeColumn) < (columns.Count - 1);
            });

            // Asks for confirmation, using the window that contains the command parameter as owner
            // and defaulting to No; the column is removed only on Yes.
            RemoveCommand = new RelayCommand(x =>
            {
                var activeColumn = this.activeColumn;
                if (activeColumn == null) return;
                var dr = MessageBox.Show(Window.GetWindow(x as Control), "确定要删除该栏目?", "警告",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);

                if (dr == MessageBoxResult.Yes)
                {
                    columns.Remove(activeColumn);
                }
            }, x => activeColumn != null);

            // Starts true for the empty list; the handler subscribed next keeps it in step with
            // every later add, remove, move or clear.
            isEmpty = true;
            columns.CollectionChanged += HandleColumnsChanged;
        }

        /// <summary>
        /// Ignores the change kind and just recounts, so a Clear, which raises a Reset, also sets
        /// IsEmpty to true.
        /// </summary>
        void HandleColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsEmpty = columns.Count == 0;
        }

        public virtual BorderElement Border
        {
            get { return border; }
        }

        public virtual double Size
        {
            get { return size; }
            set
            {
                if (size == value) return;
                size = value;
                OnPropertyChanged("Size");
            }
        }

        public virtual double Margin
        {
            get { return margin; }
            set
            {
                if (margin == value) return;
                margin = value;
                OnPropertyChanged("Margin");
            }
        }

        /// <summary>
        /// Not serialized to JSON; after a load, ReadXml selects the first column.
        /// </summary>
        [JsonIgnore]
        public virtual HeaderColumnElement ActiveColumn
        {
            get { return activeColumn; }
            set
            {
                if (activeColumn == value) return;
                activeColumn = value;
                OnPropertyChanged("ActiveColumn");
            }
        }

        public virtual ObservableCollection<HeaderColumnElement> Columns
        {
            get { return columns; }
        }

        public virtual bool IsEmpty
        {
            get { return isEmpty; }
            set
            {
                if (isEmpty == value) return;
                isEmpty = value;
                OnPropertyChanged("IsEmpty");
            }
        }

        [JsonIgnore]
        public virtual ICommand AddCommand { get; private set; }

        [JsonIgnore]
        public virtual ICommand SweepBeforeCommand { get; private set; }

        [JsonIgnore]
        public virtual ICommand SweepAfterCommand { get; private set; }

        [JsonIgnore]
        public virtual ICommand RemoveCommand { get; private set; }

        #endregion

        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Any ids in the XML are ignored: columns are renumbered in document order, so the n-th
        /// Column child always becomes Id n. Only children named Column are read.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            size = element.GetDouble("Size", 0);
            margin = element.GetDouble("Margin", 0);
            var columns = element.Elements(XName.Get("Column"));
            // Clearing raises CollectionChanged, which sets IsEmpty to true until the first column
            // is added back.
            this.columns.Clear();
            int id = 1;

            foreach (var x in columns)
            {
                var column = new HeaderColumnElement();
                column.Content.PropertySource = this.PropertySource;
                column.AlternativeContent.PropertySource = this.PropertySource;
                // Id and PropertySource are set before column.ReadXml, which reads neither of
                // them.
                column.Id = id;
                column.ReadXml(x);
                this.columns.Add(column);
                id++;
            }

            if (this.columns.Count > 0)
            {
                // Assigned through the field, so no ActiveColumn notification is raised here.
                this.activeColumn = this.columns[0];
            }

            // Border settings are read from this element's own attributes, alongside Size and
            // Margin.
            border.ReadXml(element);
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Size", size.ToString());
            writer.WriteAttributeString("Margin", margin.ToString());
            // Runs before the first Column element is started, so any attributes the border writes
            // still belong to this element.
            border.WriteXml(writer);

            // Column order in the file is the list order, which ReadXml turns back into Ids 1 to
            // n.
            foreach (var x in columns)
            {
                writer.WriteStartElement("Column");
                x.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
