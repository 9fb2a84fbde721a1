/*
 * Wraps a stored Typographic record for display in a list. It keeps editable copies of the name,
 * category and description that raise change notifications, while Id and Created are read directly
 * from the wrapped record. Invalidate refreshes those copies from another record after it has been
 * edited elsewhere.
 */
using System;
using LorneTro.Models;
using LorneTro.ViewModels;

namespace LorneTro.Typographics.ViewModels
{
    public class ItemViewModel : BaseViewModel
    {
        private string name;
        private string category;
        private string description;

        /// <summary>
        /// Copies the fields directly, without raising PropertyChanged; a null item throws
        /// NullReferenceException.
        /// </summary>
        public ItemViewModel(Typographic item)
        {
            this.Item = item;
            this.name = item.Name;
            this.category = item.Category;
            this.description = item.Description;
        }
        
        /// <summary>
        /// Goes through the setters, so only values that differ raise PropertyChanged. Item itself
        /// is not replaced, so Id and Created still come from the original record.
        /// </summary>
        public virtual void Invalidate(Typographic source)
        {            
            this.Name = source.Name;
            this.Category = source.Category;
            this.Description = source.Description;
            
        }

        public virtual int Id 
        {
            get { return Item.Id; }
        }

        public virtual bool CanPrint {
            get; private set;
        }

        public virtual bool IsReadOnly
        {
            get; set;
        }

        public virtual string Name {
            get { return this.name; }
            set {
                if (this.name == value) {
                    return;
                }
                this.name = value;
                OnPropertyChanged("Name");
            }
        }

        public virtual string Category {
            get { return category; }
            set {
                if (category == value) {
                    return;
                }
                this.category = value;
                OnPropertyChanged("Category");
            }
        }

        public virtual DateTime Created
        {
            get { return Item.Created; }
        }

        public virtual string Description
        {
            get { return this.description; }
            set {
                if (description == value) {
                    return;
                }
                this.description = value;
                OnPropertyChanged("Description");
            }
        }

        public virtual Typographic Item { get; private set; }
    }
}
