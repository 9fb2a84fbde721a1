/*
 * Holds the user-editable display options (fonts, sizes, a colour, tree item flags, quick input
 * mode and a watermark) and moves them between three places: the running WPF application resources
 * and controller objects, a JSON settings string, and this view model bound to the options dialog.
 * The two-argument constructor reads the live values. FromJson rebuilds an instance from saved
 * JSON and restores the watermark from its embedded XML. Apply pushes the values back into the
 * application. ApplyCommand does the same, then serializes the watermark and stores the whole
 * object as JSON through Platform.SetAppSettings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using LorneTro.Controllers;
using LorneTro.Commands;
using System.Windows.Markup;
using LorneTro.Utils;
using LorneTro.Data;
using System.Windows.Input;
using LorneTro.Typographics.Elements;
using System.Xml.Linq;
using System.Xml;

namespace LorneTro.ViewModels
{
    public class OptionsViewModel : BaseViewModel
    {
        private double globalFontSize;
        private double menuFontSize;
        /// <summary>
        /// Multiplier applied on top of the font's own line spacing when Apply computes the edit
        /// control's line height; 1.8 stays in effect unless a setter or saved JSON changes it.
        /// </summary>
        private double memberEditControlLineSpacing = 1.8;
        private string familyTreeFont;
        private string memberEditControlFont;
        private double familyTreeFontSize;
        private double memberEditControlFontSize;
        private Color familyTreeFemaleColor;
        private bool memberEditControlQuickInputMode;

        private IShellController controller;
        /// <summary>
        /// Set only by the two-argument constructor, so an instance from FromJson leaves it null;
        /// CloseCommand closes the window passed to Init, not this field.
        /// </summary>
        private readonly Window dialog;
        private bool treeItemHasOrdinal;
        private bool treeItemHasSpouseName;
        /// <summary>
        /// Created with the instance, so FromJson can read XML into it and ApplyCommand can write
        /// it out without a null check.
        /// </summary>
        private WatermarkElement watermark = new WatermarkElement();

        /// <summary>
        /// JsonIgnore keeps these lookup lists out of the saved settings, so only the option values
        /// themselves are serialized.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<string> FontFamilies => FontUtility.GetFontNames();

        [JsonIgnore]
        public IEnumerable<double> FontSizes => FontUtility.GetFontSizes();

        [JsonIgnore]
        public virtual IEnumerable<double> LineSpacingSource => FontUtility.LineSpacingSource;

		/// <summary>
		/// Picks the language used to read a localized family name from a FontFamily; if the
		/// Chinese tag cannot be obtained, the exception is swallowed and the English tag is used.
		/// </summary>
		private static XmlLanguage GetLanguage()
        {
            try
            {
                return XmlLanguage.GetLanguage("zh-cn");
            }
            catch
            {
                return XmlLanguage.GetLanguage("en-us");
            }
        }

        /// <summary>
        /// Serialized form of the watermark, filled by ApplyCommand just before ToJson so the JSON
        /// carries the current watermark; null when no watermark was saved.
        /// </summary>
        public string WatermarkXml { get; set; }

        [JsonIgnore]
        public virtual WatermarkElement Watermark => watermark;

        /// <summary>
        /// Property values come straight from JSON through the setters. The watermark is not a
        /// serialized property, so its XML is parsed and read into the existing Watermark instance.
        /// The result has no controller and no commands, so SetController and Init must be called
        /// before Apply or ApplyCommand is used.
        /// </summary>
        public static OptionsViewModel FromJson(string json)
        {
            var options = JsonConvert.DeserializeObject<OptionsViewModel>(json);
            string watermarkXml = options.WatermarkXml;
            if (watermarkXml != null)
            {
                var doc = XDocument.Parse(watermarkXml);
                var root = doc.Root;
                options.Watermark.ReadXml(root);
            }
			return options;
		}

        /// <summary>
        /// Used when building from JSON; leaves the controller, the dialog and the commands unset.
        /// </summary>
        internal OptionsViewModel()
        {
        }

        internal void SetController(IShellController controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Builds the commands. Apply runs first, so the application already shows the values that
        /// are then saved.
        /// </summary>
        internal void Init(Window dialog)
        {
            ApplyCommand = new Command(() =>
            {
                Apply();
                var sb = new StringBuilder();
                // The outer Watermark element gives the XML a single root, which FromJson needs
                // when it parses the text with XDocument.Parse and hands the root to ReadXml.
                using (XmlWriter xw = XmlWriter.Create(sb))
                {
                    xw.WriteStartElement("Watermark");	
                    watermark.WriteXml(xw);
                    xw.WriteEndElement();
                    xw.Flush();
                }
                this.WatermarkXml = sb.ToString();
    		    // WatermarkXml must already be assigned at this point, since ToJson serializes it
    		    // together with the other option properties.
    		    Platform.SetAppSettings(ToJson());
                controller.Information("操作成功");
            });
            CloseCommand = new Command(() => dialog.Close());
        }

        /// <summary>
        /// Seeds each field from the live state, so the dialog opens on the values in use. The
        /// resource keys must exist with these types (double, FontFamily, SolidColorBrush), or the
        /// casts fail.
        /// </summary>
        internal OptionsViewModel(IShellController controller, Window dialog)
        {
            this.controller = controller;
            this.dialog = dialog;
            var app = Application.Current;
            this.treeItemHasSpouseName = controller.Tree.HasSpouseName;
            this.treeItemHasOrdinal = controller.Tree.HasOrdinal;
            this.memberEditControlQuickInputMode = controller.Workspace.IsQuickInput;
            menuFontSize = (double)app.TryFindResource("MenuFontSize");
            familyTreeFontSize = (double)app.TryFindResource("FamilyTreeFontSize");
            globalFontSize = (double)app.TryFindResource("GlobalFontSize");
            var familyTreeFontFamily = (FontFamily)app.TryFindResource("FamilyTreeFont");
            var language = GetLanguage();
            // If the family has no name in the chosen language, TryGetValue leaves the font string
            // null, and Apply then leaves that font resource as it was.
            familyTreeFontFamily.FamilyNames.TryGetValue(language, out familyTreeFont);
            ((FontFamily)app.TryFindResource("MemberEditControlFont")).FamilyNames.TryGetValue(language, out memberEditControlFont);
            var brush = (SolidColorBrush)app.TryFindResource("FamilyTreeFemaleColor");
            familyTreeFemaleColor = brush.Color;
            memberEditControlFontSize = (double)app.TryFindResource("MemberEditControlFontSize");
            Init(dialog);
        }

        /// <summary>
        /// Builds a comma-separated WPF font fallback list: a name "X" becomes "X," followed by
        /// Platform.SpecialCharacterFontName, so characters missing from the chosen font are drawn
        /// with the second font.
        /// </summary>
        private string GetFontName(string name)
        {
            return name + "," + Platform.SpecialCharacterFontName;
        }
        #region Virtual Methods
        public virtual void Apply()
        {
            // A new dictionary is merged on every call. WPF resolves a key from the last merged
            // dictionary that defines it, so these values override the earlier ones without
            // editing them.
            var rd = new ResourceDictionary();
            rd.Add("MenuFontSize", menuFontSize);
            rd.Add("FamilyTreeFontSize", familyTreeFontSize);
            rd.Add("FamilyTreeFemaleColor", new SolidColorBrush(familyTreeFemaleColor));
            // A null font is skipped, so the previously merged font resource stays in effect.
            if (familyTreeFont != null)
                rd.Add("FamilyTreeFont", new FontFamily(GetFontName(familyTreeFont)));
            rd.Add("MemberEditControlFontSize", memberEditControlFontSize);

            FontFamily memberEditControlFontFamily = null;
            if (memberEditControlFont != null) {
                memberEditControlFontFamily = new FontFamily(GetFontName(memberEditControlFont));
                rd.Add("MemberEditControlFont", memberEditControlFontFamily);
            }
            rd.Add("GlobalFontSize", globalFontSize);
            Application.Current.Resources.MergedDictionaries.Add(rd);
			var tree = controller.Tree;

			tree.HasOrdinal = this.treeItemHasOrdinal;
			tree.HasSpouseName = this.treeItemHasSpouseName;

            controller.Workspace.IsQuickInput = memberEditControlQuickInputMode;
            var control = controller.Workspace.EditControl;
            var fs = memberEditControlFontSize;
            // Line height is set only when a member edit font was chosen. For example, size 14, a
            // font LineSpacing of 1.2 and the 1.8 multiplier give 14 × 1.2 × 1.8 = 30.24, rounded
            // up to 31. BlockLineHeight makes that exact height apply to every line.
            if (memberEditControlFontFamily != null) {
                double lineHeight = Math.Ceiling(fs * memberEditControlFontFamily.LineSpacing * memberEditControlLineSpacing);
                control.SetValue(TextBlock.LineHeightProperty, lineHeight);
                control.SetValue(TextBlock.LineStackingStrategyProperty, LineStackingStrategy.BlockLineHeight);
            }
        }

        /// <summary>
        /// Includes every public property without JsonIgnore, which covers the option values and
        /// WatermarkXml.
        /// </summary>
        public virtual string ToJson() => JsonConvert.SerializeObject(this);
        #endregion

        #region Public Properties

        /// <summary>
        /// Each setter returns early on an equal value, so no change notification is raised for an
        /// unchanged option.
        /// </summary>
        public virtual double GlobalFontSize
        {
            get => globalFontSize;
            set
            {
                if (globalFontSize == value)
                    return;
                globalFontSize = value;
                OnPropertyChanged(nameof(GlobalFontSize));
            }
        }

        public virtual double MenuFontSize
        {
            get => menuFontSize;
            set
            {
                if (menuFontSize == value)
                    return;
                menuFontSize = value;
                OnPropertyChanged(nameof(MenuFontSize));
            }
        }

        public virtual double FamilyTreeFontSize
        {
            get => familyTreeFontSize;
            set
            {
                if (familyTreeFontSize == value)
                    return;
                familyTreeFontSize = value;
                OnPropertyChanged(nameof(FamilyTreeFontSize));
            }
        }

        public virtual string FamilyTreeFont
        {
            get => familyTreeFont;
            set
            {
                if (familyTreeFont == value)
                    return;
                familyTreeFont = value;
                OnPropertyChanged(nameof(FamilyTreeFont));
            }
        }

        public virtual Color FamilyTreeFemaleColor
        {
            get => familyTreeFemaleColor;
            set
            {
                if (familyTreeFemaleColor == value)
                    return;
                familyTreeFemaleColor = value;
                OnPropertyChanged(nameof(FamilyTreeFemaleColor));
            }
        }

        public virtual string MemberEditControlFont
        {
            get => memberEditControlFont;
            set
            {
                if (memberEditControlFont == value)
                    return;
                memberEditControlFont = value;
                OnPropertyChanged(nameof(MemberEditControlFont));
            }
        }

        public virtual double MemberEditControlLineSpacing
        {
            get => memberEditControlLineSpacing;
            set
            {
                if (memberEditControlLineSpacing == value)
                    return;
                memberEditControlLineSpacing = value;
                OnPropertyChanged(nameof(MemberEditControlLineSpacing));
            }
        }

        public virtual double MemberEditControlFontSize
        {
            get => memberEditControlFontSize;
            set
            {
                if (memberEditControlFontSize == value)
                    return;
                memberEditControlFontSize = value;
                OnPropertyChanged(nameof(MemberEditControlFontSize));
            }
        }

        public virtual bool MemberEditControlQuickInputMode
        {
            get => memberEditControlQuickInputMode;
            set
            {
                if (memberEditControlQuickInputMode == value)
                    return;
                memberEditControlQuickInputMode = value;
                OnPropertyChanged(nameof(MemberEditControlQuickInputMode));
            }
        }

		public virtual bool TreeItemHasOrdinal
		{
			get => treeItemHasOrdinal;
			set
			{
				if (treeItemHasOrdinal == value)
					return;
				treeItemHasOrdinal = value;
                OnPropertyChanged(nameof(TreeItemHasOrdinal));
			}
		}

		public virtual bool TreeItemHasSpouseName
		{
			get => treeItemHasSpouseName;
			set
			{
				if (treeItemHasSpouseName == value)
					return;
				treeItemHasSpouseName = value;
                OnPropertyChanged(nameof(TreeItemHasSpouseName));
			}
		}
        #endregion

        #region Commands

        /// <summary>
        /// Commands are excluded from JSON and stay null until Init runs.
        /// </summary>
        [JsonIgnore]
        public virtual ICommand ApplyCommand { get; private set; }

        [JsonIgnore]
        public virtual ICommand CloseCommand { get; private set; }
        #endregion
    }
}
