/*
 * Holds a page watermark's settings: its type, one of five positions, opacity and angle flags, a
 * primary and an alternative image kept as raw file bytes, and primary and alternative text
 * content. Derived view properties such as HasContent, HasImage and the two visibilities are
 * computed from these values, and the setters of their sources raise their notifications too.
 * Commands cached on first use let a view pick images from disk or clear them. ReadXml and
 * WriteXml persist the values as attributes, base64 image elements and nested content elements.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Commands;

namespace LorneTro.Typographics.Elements
{
    public class WatermarkElement : BaseElement
    {
        protected WatermarkType type;
        protected WatermarkPosition position;
        protected bool hasOpacity;
        protected bool hasAngle;
        /// <summary>
        /// Raw bytes, either as read from the chosen file or as decoded from base64; null means no
        /// image.
        /// </summary>
        protected Byte[] image;
        protected Byte[] alternativeImage;
        protected ContentElement content;
        protected ContentElement alternativeContent;
        protected bool isAlternativeEnabled;

        /// <summary>
        /// A new watermark has no type, position A, no images and alternative content disabled. Its
        /// two empty content elements are later filled in place by ReadXml.
        /// </summary>
        public WatermarkElement()
        {
            this.type = WatermarkType.None;
            this.position = WatermarkPosition.A;
            this.isAlternativeEnabled = false;
            this.image = null;
            this.alternativeImage = null;
            this.content = new ContentElement();
            this.alternativeContent = new ContentElement();
        }

        /// <summary>
        /// Fixed list of the five positions offered for selection.
        /// </summary>
        private static readonly WatermarkPosition[] positionSource = new WatermarkPosition[] 
        {
            WatermarkPosition.A, WatermarkPosition.B, 
            WatermarkPosition.C, WatermarkPosition.D, 
            WatermarkPosition.E
        };

        [JsonIgnore]
        public virtual IEnumerable<WatermarkPosition> PositionSource
        {
            get { return positionSource; }
        }

        /// <summary>
        /// True only for the Image and Text types; None and any other type have no content to show.
        /// </summary>
        [JsonIgnore]
        public virtual bool HasContent
        {
            get
            {
                return this.type == WatermarkType.Image || this.type == WatermarkType.Text;
            }
        }

        public virtual WatermarkType Type
        {
            get { return type; }
            set
            {
                // Type drives HasContent and both visibilities, so those notifications are raised
                // along with Type's own.
                if (type == value)
                    return;
                this.type = value;
                OnPropertyChanged("Type");
                OnPropertyChanged("HasContent");
                OnPropertyChanged("ImageVisibility");
                OnPropertyChanged("TextVisibility");
            }
        }
        [JsonIgnore]
        public virtual bool HasImage
        {
            get { return this.image != null; }
        }
        /// <summary>
        /// Needs both alternative bytes and IsAlternativeEnabled; either one alone yields false.
        /// </summary>
        [JsonIgnore]
        public virtual bool HasAlternativeImage
        {
            get { return this.alternativeImage != null && isAlternativeEnabled; }
        }

        private ICommand pickImageCommand;
        [JsonIgnore]
        public virtual ICommand PickImageCommand
        {
            get 
            {
                // Created once on first access and cached, so every binding gets the same command
                // instance.
                if (pickImageCommand == null)
                {
                    pickImageCommand = new RelayCommand(x =>
                    {
                        OpenFileDialog ofd = new OpenFileDialog();
                        ofd.Title = "选择图片...";
                        ofd.Filter = "图片文件|*.png;*.jpg;*.jpeg;*.bmp";
                        ofd.Multiselect = false;
                        // A cancelled or closed dialog leaves the current image as it is.
                        // Otherwise the whole file is loaded into memory unchanged, with no check
                        // that it decodes as an image.
                        if (!ofd.ShowDialog().GetValueOrDefault())
                            return;
                        this.Image = File.ReadAllBytes(ofd.FileName);
                    });
                }
                return this.pickImageCommand; 
            }
        }

        private ICommand removeImageCommand;
        [JsonIgnore]
        public virtual ICommand RemoveImageCommand
        {
            get 
            {
                if (this.removeImageCommand == null)
                {
                    // Can run only while an image is set. Removing goes through the Image setter
                    // so that HasImage is notified too.
                    this.removeImageCommand = new RelayCommand(x =>
                        {
                            this.Image = null;
                        }, p => this.image != null);
                }
                return this.removeImageCommand;
            }
        }

        private ICommand pickAlternativeImageCommand;
        [JsonIgnore]
        public virtual ICommand PickAlternativeImageCommand
        {
            get
            {
                if (pickAlternativeImageCommand == null)
                {
                    // Same flow as PickImageCommand, but it stores into AlternativeImage and has
                    // no can-execute check.
                    pickAlternativeImageCommand = new RelayCommand(x =>
                    {
                        OpenFileDialog ofd = new OpenFileDialog();
                        ofd.Title = "选择图片...";
                        ofd.Filter = "图片文件|*.png;*.jpg;*.jpeg;*.bmp";
                        ofd.Multiselect = false;
                        if (!ofd.ShowDialog().GetValueOrDefault())
                            return;
                        this.AlternativeImage = File.ReadAllBytes(ofd.FileName);
                    });
                }
                return this.pickAlternativeImageCommand;
            }
        }


        private ICommand removeAlternativeImageCommand;
        [JsonIgnore]
        public virtual ICommand RemoveAlternativeImageCommand
        {
            get 
            {
                if (this.removeAlternativeImageCommand == null)
                {
                    // Enabled only while alternative bytes exist.
                    this.removeAlternativeImageCommand = new RelayCommand(x =>
                        {
                            this.AlternativeImage = null;
                        }, x=> this.alternativeImage != null);
                }
                return this.removeAlternativeImageCommand;
            }
        }


        [JsonIgnore]
        public virtual Visibility ImageVisibility
        {
            get 
            {
                // Collapsed for every type but Image, so a bound element takes no layout space.
                if (this.type != WatermarkType.Image)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
           
        }
        [JsonIgnore]
        public virtual Visibility TextVisibility
        {
            get
            {
                // Collapsed for every type but Text.
                if (this.type != WatermarkType.Text)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }

        }
        public virtual WatermarkPosition Position
        {
            get { return position; }
            set
            {
                if (position == value)
                    return;
                this.position = value;
                OnPropertyChanged("Position");
            }
        }


        public virtual bool IsAlternativeEnabled
        {
            get { return this.isAlternativeEnabled; }
            set
            {
                if (this.isAlternativeEnabled == value)
                    return;
                this.isAlternativeEnabled = value;
                OnPropertyChanged("IsAlternativeEnabled");
            }
        }

        public virtual bool HasOpacity
        {
            get { return this.hasOpacity; }
            set
            {
                if (this.hasOpacity == value)
                    return;
                this.hasOpacity = value;
                OnPropertyChanged("HasOpacity");
            }
        }

        public virtual bool HasAngle
        {
            get { return this.hasAngle; }
            set
            {
                if (this.hasAngle == value)
                    return;
                this.hasAngle = value;
                OnPropertyChanged("HasAngle");
            }
        }


        public virtual Byte[] Image
        {
            get { return this.image; }
            set
            {
                // Compares array references, not contents. Assigning a different array with equal
                // bytes still notifies, while reassigning the same array does not.
                if (image == value)
                    return;
                image = value;
                OnPropertyChanged("Image");
                OnPropertyChanged("HasImage");
            }
        }
        public virtual Byte[] AlternativeImage
        {
            get { return this.alternativeImage; }
            set
            {
                if (alternativeImage == value)
                    return;
                alternativeImage = value;
                OnPropertyChanged("AlternativeImage");
                OnPropertyChanged("HasAlternativeImage");
            }
        }
        public virtual ContentElement Content
        {
            get { return this.content; }
        }

        public virtual ContentElement AlternativeContent
        {
            get { return this.alternativeContent; }
        }
        /// <summary>
        /// Double dispatch to the visitor's WatermarkElement overload.
        /// </summary>
        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Attributes are copied straight into fields, so no change notifications fire during a
        /// read. Unknown child elements are ignored.
        /// </summary>
        public override void ReadXml(System.Xml.Linq.XElement element)
        {
            this.type = element.GetEnum<WatermarkType>("Type", WatermarkType.None);
            this.position = element.GetEnum<WatermarkPosition>("Position",WatermarkPosition.A);
            this.hasOpacity = element.GetBoolean("HasOpacity", false);
            this.hasAngle = element.GetBoolean("HasAngle", false);
            this.isAlternativeEnabled = element.GetBoolean("IsAlternativeEnabled", false);
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                switch (name)
                {
                    case "Image":
                        // An empty element is skipped, leaving the previous value, which is null
                        // on a new instance. Text that is not valid base64 makes
                        // Convert.FromBase64String throw FormatException.
                        if (string.IsNullOrEmpty(child.Value))
                            break;
                        this.image = Convert.FromBase64String(child.Value);
                        break;
                    case "AlternativeImage":
                        if (string.IsNullOrEmpty(child.Value))
                            break;
                        this.alternativeImage = Convert.FromBase64String(child.Value);
                        break;
                    // Content is read into the existing instance rather than replacing it.
                    case "Content":
                        this.content.ReadXml(child);
                        break;
                    case "AlternativeContent":
                        this.alternativeContent.ReadXml(child);
                        break;
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Type", this.type.ToString());
            writer.WriteAttributeString("Position", this.position.ToString());
            writer.WriteAttributeString("HasOpacity", this.hasOpacity.ToString());
            writer.WriteAttributeString("HasAngle", this.hasAngle.ToString());
            writer.WriteAttributeString("IsAlternativeEnabled", this.isAlternativeEnabled.ToString());
            // Images are written as base64 only when non-null. A zero-length array writes an empty
            // element, which ReadXml skips, so it reads back as null.
            if (this.image != null)
            {
                writer.WriteStartElement("Image");
                writer.WriteBase64(this.image, 0, this.image.Length);
                writer.WriteEndElement();
            }
            if (this.alternativeImage != null)
            {
                writer.WriteStartElement("AlternativeImage");
                writer.WriteBase64(this.alternativeImage, 0, this.alternativeImage.Length);
                writer.WriteEndElement();
            }

            // Content and alternative content follow as nested elements, each written by its own
            // WriteXml.
            if (this.content != null)
            {
                writer.WriteStartElement("Content");
                this.content.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (this.alternativeContent != null)
            {
                writer.WriteStartElement("AlternativeContent");
                this.alternativeContent.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
