/*
 * Describes a drawn line by its enable flag, thickness, colour and dash style, and turns those
 * settings into a WPF Pen through CreatePen. Each setter raises a change notification only when
 * the value actually differs. ReadXml and WriteXml keep the four settings as attributes on
 * whatever element the caller has open, and ReadXml sets the fields directly, so loading raises no
 * notifications. DashStyleDescriptor pairs each LineDashStyle value with the dash pattern of the
 * matching WPF DashStyles entry, and LineElement offers five of them as its choice list.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using LorneTro.Utils;

namespace LorneTro.Typographics.Elements
{
    public class LineElement : BaseElement
    {
        /// <summary>
        /// Used by the constructor and as the ReadXml fallback when the Thickness attribute is
        /// absent.
        /// </summary>
        public static readonly double DefaultThickness = 0.5;

        public static readonly Color DefaultColor = Colors.Black;

        /// <summary>
        /// The choice list in display order Solid, Dash, Dot, DashDot, DashDotDot, shared by every
        /// instance through AvailableDashStyles.
        /// </summary>
        private static readonly DashStyleDescriptor[] dashStyles =
            new DashStyleDescriptor[] {
            DashStyleDescriptor.Solid,
            DashStyleDescriptor.Dash,
            DashStyleDescriptor.Dot,
            DashStyleDescriptor.DashDot,
            DashStyleDescriptor.DashDotDot
        };

        private static readonly double[] thicknesses =
            new double[] { .25, .5, .75, 1, 1.5, 2.25, 3, 4.25, 6 };

        /// <summary>
        /// Holds the same values as thicknesses with 0 prepended, and is exposed through
        /// ThicknessesIncludeZero.
        /// </summary>
        private static readonly double[] thicknessesIncludeZero =
            new double[] { 0, .25, .5, .75, 1, 1.5, 2.25, 3, 4.25, 6 };

        /// <summary>
        /// A new line is solid black at 0.5 and stays disabled unless the caller passes true.
        /// </summary>
        public LineElement(bool isEnabled = false)
        {
            this.isEnabled = isEnabled;
            this.thickness = DefaultThickness;
            this.color = DefaultColor;
            this.dashStyle = LineDashStyle.Solid;
        }

        #region Properties

        protected bool isEnabled;

        public virtual bool IsEnabled
        {
            get { return this.isEnabled; }
            set
            {
                if (this.isEnabled == value)
                {
                    return;
                }

                this.isEnabled = value;
                this.OnPropertyChanged("IsEnabled");
            }
        }

        public virtual IEnumerable<double> RecommandedThicknesses
        {
            get { return thicknesses; }
        }

        public virtual IEnumerable<double> ThicknessesIncludeZero
        {
            get { return thicknessesIncludeZero; }
        }

        public virtual IEnumerable<DashStyleDescriptor> AvailableDashStyles
        {
            get { return dashStyles; }
        }

        protected double thickness;

        public virtual double Thickness
        {
            get { return this.thickness; }
            set
            {
                if (this.thickness == value)
                {
                    return;
                }

                this.thickness = value;
                this.OnPropertyChanged("Thickness");
            }
        }

        protected Color color;

        public virtual Color Color
        {
            get { return this.color; }
            set
            {
                if (this.color == value)
                {
                    return;
                }

                this.color = value;
                this.OnPropertyChanged("Color");
            }
        }

        /// <summary>
        /// Builds a new Pen on each call from a SolidColorBrush of Color and from Thickness. Solid
        /// keeps the Pen's default dash style. The switch maps the other four LineDashStyle values
        /// to the matching DashStyles entry, and any value it does not list also leaves the line
        /// solid.
        /// </summary>
        public virtual Pen CreatePen()
        {
            var pen = new Pen(new SolidColorBrush(this.Color), this.Thickness);
            if (this.DashStyle != LineDashStyle.Solid)
            {
                switch (this.DashStyle)
                {
                    case LineDashStyle.Dash :
                        pen.DashStyle = DashStyles.Dash;
                        break;

                    case LineDashStyle.DashDot :
                        pen.DashStyle = DashStyles.DashDot;
                        break;

                    case LineDashStyle.DashDotDot :
                        pen.DashStyle = DashStyles.DashDotDot;
                        break;

                    case LineDashStyle.Dot :
                        pen.DashStyle = DashStyles.Dot;
                        break;
                }
            }
            return pen;
        }

        protected LineDashStyle dashStyle;

        public virtual LineDashStyle DashStyle
        {
            get { return this.dashStyle; }
            set
            {
                if (this.dashStyle == value)
                {
                    return;
                }

                this.dashStyle = value;
                this.OnPropertyChanged("DashStyle");
            }
        }

        #endregion Properties

        #region ITypographicVisitable Members

        /// <summary>
        /// Double dispatch: the call binds to the visitor's overload for LineElement.
        /// </summary>
        public override void Accept(ITypographicVisitor visitor)
        {
            visitor.Visit(this);
        }

        #endregion ITypographicVisitable Members

        #region IXmlPersistable Members

        /// <summary>
        /// A missing attribute falls back to the constructor default, except IsEnabled, which
        /// becomes false. A null or empty Color gives black; any other text goes through
        /// ColorConverter, which throws when it cannot parse it.
        /// </summary>
        public override void ReadXml(XElement element)
        {
            this.isEnabled = element.GetBoolean("IsEnabled", false);
            this.thickness = element.GetDouble("Thickness", DefaultThickness);
            var colorString = element.GetString("Color", null);
            if (!string.IsNullOrEmpty(colorString))
            {
                this.color = (Color)ColorConverter.ConvertFromString(colorString);
            }
            else
            {
                this.color = DefaultColor;
            }
            this.dashStyle = element.GetEnum<LineDashStyle>("DashStyle", LineDashStyle.Solid);
        }

        /// <summary>
        /// Color.ToString produces a #AARRGGBB string that ColorConverter in ReadXml reads back.
        /// The dash style is written by its enum name.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("IsEnabled", this.isEnabled.ToString());
            writer.WriteAttributeString("Thickness", this.thickness.ToString());
            writer.WriteAttributeString("Color", this.color.ToString());
            writer.WriteAttributeString("DashStyle", this.dashStyle.ToString());
        }

        #endregion IXmlPersistable Members
    }

    public class DashStyleDescriptor
    {
        public static readonly DashStyleDescriptor Solid =
            new DashStyleDescriptor(LineDashStyle.Solid, DashStyles.Solid);

        public static readonly DashStyleDescriptor Dash =
            new DashStyleDescriptor(LineDashStyle.Dash, DashStyles.Dash);

        public static readonly DashStyleDescriptor Dot =
            new DashStyleDescriptor(LineDashStyle.Dot, DashStyles.Dot);

        public static readonly DashStyleDescriptor DashDot =
            new DashStyleDescriptor(LineDashStyle.DashDot, DashStyles.DashDot);

        public static readonly DashStyleDescriptor DashDotDot =
            new DashStyleDescriptor(LineDashStyle.DashDotDot, DashStyles.DashDotDot);

        /// <summary>
        /// Keeps only the key plus the Dashes collection and Offset of the given DashStyle, not the
        /// DashStyle object itself.
        /// </summary>
        public DashStyleDescriptor(LineDashStyle key, DashStyle dashStyle)
        {
            this.Key = key;
            this.Dashes = dashStyle.Dashes;
            this.Offset = dashStyle.Offset;
        }

        public virtual LineDashStyle Key { get; protected set; }

        public double Offset { get; protected set; }

        public DoubleCollection Dashes { get; protected set; }
    }
}
