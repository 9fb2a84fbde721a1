/*
 * Edits one genealogy member on top of PersonViewModel: Load fills the bindable fields from a
 * Member, and Save writes them back through an ISession, flushing only if the base save succeeds.
 * Options must be built by InitOptions before Load, SetOptions or GetOptions run, since all three
 * read the Options list. The mother choice is held as an index into Mothers, whose first entry
 * after Load is a null placeholder. ToQuickInputSource renders the member and those children with
 * no MotherId as one line of comma-separated text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using LorneTro.Commands;
using LorneTro.Controls;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Utils;

namespace LorneTro.ViewModels;

public class MemberViewModel : PersonViewModel
{
    /// <summary>
    /// Choices for the mother picker: after Load, entry 0 is the null placeholder and the parent's
    /// spouses follow in their stored order.
    /// </summary>
    private ObservableCollection<DictionaryItem<int?>> mothers = new ObservableCollection<DictionaryItem<int?>>();

    private string branchTitle;

    private string childSuffix;

    private string hangName;

    private int? hangNo;

    private string village;

    /// <summary>
    /// Position in Mothers, so 0 selects the placeholder and n selects the nth spouse.
    /// </summary>
    private int motherIndex;

    private int level;
    private string fatherName;
    #region 选项
    /// <summary>
    /// Checkable items built by InitOptions; each Value is one bit of the member's Options integer.
    /// </summary>
    private IEnumerable<CheckableItem<int>> options;
    #endregion

    #region 特吊坠
    /// <summary>
    /// Shared by every instance: a null-valued prompt entry first, then one unnamed entry per
    /// character from FontUtility.GetMemberPendants.
    /// </summary>
    private static readonly IEnumerable<DictionaryItem<char?>> pendantSource;

    public virtual IEnumerable<DictionaryItem<char?>> Pendants => pendantSource;

    private char? pendant;
    
    private string motherLabel;

    /// <summary>
    /// Runs once for the type; a failure while reading the pendant characters is rethrown wrapped,
    /// and the type then fails to initialize.
    /// </summary>
    static MemberViewModel()
    {
        try
        {
            var pendants = new List<DictionaryItem<char?>>();
            pendants.Add(new DictionaryItem<char?> { Name = "==选择特吊坠==", Value = null });
            foreach (var val in FontUtility.GetMemberPendants()) {
                pendants.Add(new DictionaryItem<char?>(string.Empty, val));
            }
            pendantSource = pendants;
        }
        catch (Exception exception) {
            throw new Exception("MemberViewModel initialize failed.", exception);
        }
    }
    #endregion

    private readonly Func<int, string> relationshipResolver;

    public Func<int, string> RelationshipResolver => relationshipResolver;

    public virtual string BranchTitle
    {
        get => branchTitle;
        set{
            if(branchTitle == value)  return;
            branchTitle = value;
            OnPropertyChanged(nameof(BranchTitle));
        }
    }

    public virtual string ChildSuffix
    {
        get => childSuffix;
        set{
            if(childSuffix == value)  return;
            childSuffix = value;
            OnPropertyChanged(nameof(ChildSuffix));
        }
    }

    public virtual string HangName
    {
        get => hangName;
        set{
            if(hangName == value) return;
            hangName = value;
            OnPropertyChanged(nameof(HangName));
        }
    }

    public virtual int? HangNo
    {
        get => hangNo;
        set{
            if (hangNo == value) return;
            hangNo = value;
            OnPropertyChanged(nameof(HangNo));
        }
    }

    public virtual int MotherIndex
    {
        get => motherIndex;
        set{
            if(motherIndex == value)  return;
            motherIndex = value;
            OnPropertyChanged(nameof(MotherIndex));
        }
    }

    public virtual string Village
    {
        get => village;
        set{
            if(village == value) return;
            village = value;
            OnPropertyChanged(nameof(Village));
        }
    }

    public virtual string FatherName
    {
        get => fatherName;
        set {
            if (fatherName == value) return;
            fatherName = value;
            OnPropertyChanged(nameof(FatherName));
        }
    }

    public virtual int Level
    {
        get => level;
        set {
            if(level == value) return;
            level = value;
            OnPropertyChanged(nameof(Level));
        }
    }

    public virtual string MotherLabel {
        get => motherLabel;
        set {
            if(Object.Equals(motherLabel, value)) return;
            motherLabel = value;
            OnPropertyChanged(nameof(MotherLabel));
        }
    }

    public virtual void Load(Member member)
    {
        Init(member);
        BranchTitle = member.BranchTitle;
        ChildSuffix = member.ChildSuffix;
        HangName = member.HangName;
        HangNo = member.HangNo;
        Pendant = member.Pendant.HasValue ? (char?)member.Pendant.GetValueOrDefault() : null;
        Village = member.Village;
        Level = member.Level;
        FatherName = member.Parent?.PuMing;
        SetOptions(member.Options);
        // Rebuilds the mother choices on every load so entries from a previously loaded member do
        // not remain.
        mothers.Clear();
        mothers.Add(new DictionaryItem<int?>("==请选择==", null));
        if (member.Parent != null)
        {
            var spouses = member.Parent.Spouses;
            if (spouses != null)
            {
                spouses.ForEach(x => {
                    mothers.Add (new DictionaryItem<int?> (x.PuMing, x.Id));
                });
                var any = spouses.Select(x => x.Id).ToList();
                // MotherIndex is the spouse's list position plus one to skip the placeholder: with
                // spouse ids [7, 9] and MotherId 9, IndexOf gives 1 and MotherIndex becomes 2; a
                // MotherId not among the spouses gives -1 + 1 = 0, the placeholder.
                if (any.Count > 0 && member.MotherId.HasValue) {
                    MotherIndex = any.IndexOf(member.MotherId.Value) + 1;
                } else {
                    MotherIndex = 0; 
                }
            }
            else {
                MotherIndex = 0;
            }
            // The label names the other parent: any parent not recorded as female gets the mother
            // label, a female parent gets the father label.
            MotherLabel = (member.Parent.Gender != Models.Gender.Female) ? "母亲:" : "父亲:";
        }
        else {
            // With no parent there are no spouses to list, so only the placeholder is offered and
            // selected.
            MotherLabel = "母亲:";
            MotherIndex = 0;
        }
    }

    private ImageSource qrCode;
    public virtual ImageSource QrCode {
      get{ return qrCode;}
    }

    public virtual ICommand ScreenCaptureCommand { get; set; }

    public MemberViewModel(IEnumerable<DictionaryItem<int>> relationships, Func<int, string> relationshipResolver) {
        Relationships = relationships;
        this.relationshipResolver = relationshipResolver;
        Control = new MemberTabPanel { DataContext = this };
    }

    internal void InitOptions() {
        var list = new List<CheckableItem<int>>();
        var formOptions = FormOptions;
        // A current-version form offers only the flags it supports; with no form options or an
        // old-version form all four flags are offered.
        if (formOptions != null && !formOptions.IsOldVersion)
        {
            if (formOptions.HasNonStatChildren) {
                list.Add(new CheckableItem<int> { Name = "不统计子女", Value = 1 });
            }
            
            if (formOptions.HasHiddenFromDetails) {
                list.Add(new CheckableItem<int> { Name = "目隐藏", Value = 2 });
            }

            
            if (formOptions.HasHiddenFromOutline) {
                list.Add(new CheckableItem<int> { Name = "纲隐藏", Value = 4 });
            }

            
            if (formOptions.HasAppendGong) {
                list.Add(new CheckableItem<int> { Name = "追加公", Value = 64 });
            }
        }
        else {
            list.Add(new CheckableItem<int> { Name = "不统计子女", Value = 1 });
            list.Add(new CheckableItem<int> { Name = "目隐藏", Value = 2 });
            list.Add(new CheckableItem<int> { Name = "纲隐藏", Value = 4 });
            list.Add(new CheckableItem<int> { Name = "追加公", Value = 64 });
        }
        // Each item re-raises Options when it changes, so observers of Options learn of a box
        // being ticked even though the list itself is the same object.
        list.ForEach(x => {
           x.PropertyChanged += HandleOptionPropertyChanged;
        });
        Options = list;
    }

    internal override void RaiseOldVersionChanged(bool isOldVersion) {
        // Replaces the panel with a fresh one bound to this instance when the old-version setting
        // changes.
        Control = new MemberTabPanel { DataContext = this };
    }
    private void HandleOptionPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        OnPropertyChanged(nameof(Options));
    }

    /// <summary>
    /// RelationshipName is computed through the resolver, so it is notified together with
    /// Relationship when relationship data change.
    /// </summary>
    internal void RaiseRelationshipsChanges() {
        OnPropertyChanged(nameof(Relationship));
        OnPropertyChanged(nameof(RelationshipName));
    }

    public virtual IEnumerable<DictionaryItem<int>> Relationships { get; }

    public override string RelationshipName => relationshipResolver?.Invoke(Relationship);

    public virtual IEnumerable<CheckableItem<int>> Options {
        get {
            return options;
        }
        set {
            if (!Equals(options, value))
            {
                options = value;
                OnPropertyChanged(nameof(Options));
            }
        }
    }

    /// <summary>
    /// ORs the values of the selected items: with 目隐藏 (2) and 追加公 (64) selected the result is 66;
    /// with nothing selected it is 0.
    /// </summary>
    public virtual int GetOptions() {
        var flags = 0;
        var list = Options.Where(x => x.IsSelected).Select(x => x.Value).ToList();
        if (list.Count > 0) {
            list.ForEach(x => {
                flags |= x;
            });
        }
        return flags;
    }

    public virtual ObservableCollection<DictionaryItem<int?>> Mothers { get { return mothers; } }

    /// <summary>
    /// Ticks each item whose bit is set in value: 5 selects the items valued 1 and 4; null clears
    /// every item.
    /// </summary>
    public virtual void SetOptions(int? value) {
        foreach (var x in Options)
        {
            if (value != null)
            {
                x.IsSelected = ((value & x.Value) != 0);
            }
            else {
                x.IsSelected = false;
            }
        }
    }

    public virtual char? Pendant {
        get {
            return pendant;
        }
        set {
            // Equality is checked on the integer codes, so null to null is no change and only a
            // real change raises PropertyChanged.
            int? oldCode = (pendant != null) ? ((int?)pendant) : null;
            int? newCode = (value != null) ? ((int?)value) : null;
            if (!(oldCode == newCode))
            {
                pendant = value;
                OnPropertyChanged(nameof(Pendant));
            }
        }
    }

    internal bool Save(ISession session, bool formatDescriptionDate, out string message)
    {
        Member member = session.GetMember(Id);
        member.Pendant = ((pendant != null) ? ((int?)pendant) : null);
        member.BranchTitle = branchTitle;
        member.HangName = HangName;
        member.HangNo = hangNo;
        member.Village = village;
        member.Options = GetOptions();
        member.ChildSuffix =  childSuffix;
        // After Load, Mothers holds the placeholder plus any spouses, so more than one entry means
        // spouses exist; MotherId then takes the value at motherIndex, which is null for index 0.
        var list = Mothers.Select(x => x.Value).ToList();
        if (list.Count > 1)
        {
            member.MotherId = list[motherIndex];
        }
        else {
            member.MotherId = null;
        }
        // On failure false is returned with the base class's message and the session is not
        // flushed here.
        if (!base.Save(session, member, formatDescriptionDate, out message)) return false;
        session.Flush();
        return true;
    }

    public virtual string ToQuickInputSource(Member member)
    {
        if (member == null) {
            throw new ArgumentNullException ("member");
        }
        var stringBuilder = new System.Text.StringBuilder();
        // Fields are appended in fixed order, each optional one preceded by a full-width comma and
        // skipped when empty; the four text sections are wrapped in 【】 after their label.
        stringBuilder.Append (PuMing);
        if (!string.IsNullOrEmpty (Name)) {
            stringBuilder.Append("，");
            stringBuilder.Append(Name);
        }
        var birthDateText = BirthDate.GetFormattedValue ();
        if (!string.IsNullOrEmpty (birthDateText)) {
            stringBuilder.Append("，生于");
            stringBuilder.Append(birthDateText);
        }
        var deathDateText = DeathDate.GetFormattedValue();
        if (!string.IsNullOrEmpty (deathDateText)) {
            stringBuilder.Append("，殁于");
            stringBuilder.Append(deathDateText);
        }
        if (!string.IsNullOrEmpty(Description)) {
            stringBuilder.Append("，【简介：");
            stringBuilder.Append(Description);
            stringBuilder.Append ('】');
        }
        if (!string.IsNullOrEmpty(History)) {
            stringBuilder.Append("，【赞：");
            stringBuilder.Append(History);
            stringBuilder.Append ('】');
        }
        if (!string.IsNullOrEmpty(Annotation)) {
            stringBuilder.Append("，【旁注：");
            stringBuilder.Append(Annotation);
            stringBuilder.Append ('】');
        }
        if (!string.IsNullOrEmpty(Appendix)) {
            stringBuilder.Append("，【后注：");
            stringBuilder.Append(Appendix);
            stringBuilder.Append ('】');
        }
        // Only children with no MotherId are listed, in Ordinal order; sons are those male or of
        // unknown gender, daughters those female, and each side is grouped by Relationship in
        // ascending key order.
        var list = Enumerable.OrderBy (Enumerable.Where (member.Children, x => !x.MotherId.HasValue), x => x.Ordinal).ToList ();
        var sonGroups = Enumerable.OrderBy (Enumerable.GroupBy (Enumerable.Where (list, x => x.Gender == Models.Gender.Male || !x.Gender.HasValue), x => x.Relationship), x => x.Key).ToArray ();
        var daughterGroups = Enumerable.OrderBy (Enumerable.GroupBy (Enumerable.Where (list, x => x.Gender == Models.Gender.Female), x => x.Relationship), x => x.Key).ToArray ();
        if (sonGroups.Length != 0) {
            for (var i = 0; i < sonGroups.Length; i++) {
                var group = sonGroups[i];
                // Key 0 is written as 生子 plus the count from StringUtility.FromNumeric and the
                // names joined by /; other keys put the resolved relationship name before 子.
                // Example: sons A and B with key 0 and son C with key 3 give "，生子" +
                // FromNumeric(2) + "A/B" then "，" + resolver(3) + "子C".
                if (group.Key == 0) {
                    stringBuilder.Append("，生子");
                    stringBuilder.Append(StringUtility.FromNumeric(group.Count()));
                    var names = Enumerable.ToArray (Enumerable.Select (group, x => x.PuMing));
                    stringBuilder.Append(string.Join("/", names));
                } else {
                    stringBuilder.Append("，");
                    stringBuilder.Append(relationshipResolver(group.Key));
                    stringBuilder.Append("子");
                    var names = Enumerable.ToArray (Enumerable.Select (group, x => x.PuMing));
                    stringBuilder.Append(string.Join("/", names));
                }
            }
        }
        if (daughterGroups.Length != 0) {
            for (var i = 0; i < daughterGroups.Length; i++) {
                var group = daughterGroups[i];
                // Daughters follow the same scheme, using 生女 for key 0 and 女 after a resolved
                // relationship name.
                if (group.Key == 0) {
                    stringBuilder.Append("，生女");
                    stringBuilder.Append(StringUtility.FromNumeric(group.Count()));
                    var names = Enumerable.ToArray(Enumerable.Select (group, x => x.PuMing));
                    stringBuilder.Append(string.Join("/", names));
                } else {
                    stringBuilder.Append("，");
                    stringBuilder.Append(relationshipResolver(group.Key));
                    stringBuilder.Append("女");
                    var names = Enumerable.ToArray(Enumerable.Select(group, x => x.PuMing));
                    stringBuilder.Append(string.Join("/", names));
                }
            }
        }
        return stringBuilder.ToString();
    }
}
