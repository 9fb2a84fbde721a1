using System.ComponentModel;

namespace LorneTro.Utils
{
    /// <summary>
    /// A date in one of three formats: a solar date, a lunar date or free text. Format picks the one
    /// GetValue stores and GetFormattedValue prints; the stored value is read back with SetValue.
    /// </summary>
    public class FormattedDate : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly SolarDate solar = new SolarDate();
        private readonly LunarDate lunar = new LunarDate();
        private string text;
        private DateFormat format;

        public FormattedDate()
        {
            // A change to any part counts as a change of the value.
            solar.PropertyChanged += (sender, e) => OnPropertyChanged("Value");
            lunar.PropertyChanged += (sender, e) => OnPropertyChanged("Value");
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public virtual DateFormat Format
        {
            get { return format; }
            set
            {
                if (format != value)
                {
                    format = value;
                    OnPropertyChanged("Format");
                }
            }
        }

        /// <summary>
        /// The solar date part, edited while Format is Solar.
        /// </summary>
        public virtual SolarDate Solar
        {
            get { return solar; }
        }

        /// <summary>
        /// The lunar date part, edited while Format is Lunar.
        /// </summary>
        public virtual LunarDate Lunar
        {
            get { return lunar; }
        }

        /// <summary>
        /// The custom text, edited while Format is Custom; setting it goes through SetValue.
        /// </summary>
        public virtual string Text
        {
            get { return text; }
            set { SetValue(DateFormat.Custom, value); }
        }

        /// <summary>
        /// The stored form for the current format: "year:month:day:hours:minutes" for solar and
        /// lunar dates, the text itself for a custom one. An empty solar date gives "::::".
        /// </summary>
        public virtual string GetValue()
        {
            switch (format)
            {
                case DateFormat.Solar:
                    return solar.GetValue();
                case DateFormat.Lunar:
                    return lunar.GetValue();
                default:
                    return text;
            }
        }

        /// <summary>
        /// Switches to the given format and reads a stored value into it, as SolarDate.SetValue does
        /// for the dated formats; call Clear first for a fresh value.
        /// </summary>
        public virtual void SetValue(DateFormat format, string value)
        {
            Format = format;
            switch (format)
            {
                case DateFormat.Solar:
                    solar.SetValue(value);
                    break;
                case DateFormat.Lunar:
                    lunar.SetValue(value);
                    break;
                default:
                    if (text != value)
                    {
                        text = value;
                        OnPropertyChanged("Text");
                        OnPropertyChanged("Value");
                    }
                    break;
            }
        }

        /// <summary>
        /// The date as printed for the current format, for example "公元1990年5月" or
        /// "农历1984年1月1日"; custom text is given as entered. Null when there is no date.
        /// </summary>
        public virtual string GetFormattedValue()
        {
            switch (format)
            {
                case DateFormat.Solar:
                    return solar.GetFormattedValue();
                case DateFormat.Lunar:
                    return lunar.GetFormattedValue();
                default:
                    return string.IsNullOrEmpty(text) ? null : text;
            }
        }

        /// <summary>
        /// Empties the value in every format; the format itself stays.
        /// </summary>
        public virtual void Clear()
        {
            solar.Clear();
            lunar.Clear();
            if (text != null)
            {
                text = null;
                OnPropertyChanged("Text");
                OnPropertyChanged("Value");
            }
        }
    }
}
