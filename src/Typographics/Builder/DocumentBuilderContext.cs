/*
 * Holds the shared state a document build reads and writes: the options, the target document, the
 * model element, the genealogy database and a progress monitor. These are set through chainable
 * Set methods that each return the context. Page-number lookups derive the next number from the
 * document's last page, falling back to options.StartPage. Per-member dictionaries cache index and
 * reference contents created before their target pages exist. SetOutlinePage and
 * NotifyDetailsNodeAdded later write the page numbers into them, so content pushed for a member
 * after its page is placed is not updated.
 */
namespace LorneTro.Typographics.Builder {
  using LorneTro.Data;
  using LorneTro.Typographics.Elements;
  using LorneTro.Typographics.Models;
  using LorneTro.Typographics.Utils;
  using LorneTro.Utils;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  public class DocumentBuilderContext {
    protected IProgressMonitor progressMonitor;
    private TypographicElement model;
    private GenealogyDb genealogy;
    protected Rect bounds;
    protected int startPageNumber = 0;
    protected string defaultAncestorName;
    protected Document document;
    protected DocumentBuilderOptions options;
    /// <summary>
    /// Computed once in SetModel, so changing the model's layout afterwards does not update it.
    /// </summary>
    private bool isDoublePage;

    public virtual bool ReplaceMoWithZu {get{return options.ReplaceMoWithZu;}}

    public virtual string GetRelationshipName(int key) {
      string name;
      var names = options.Relationships;
      // Returns null both when Relationships is unset and when the key has no entry.
      if(names != null && names.TryGetValue(key, out name)) return name;
      return null;
    }

    public virtual string GetProperty(string name) {
      string value = null;
      var properties = options.Properties;
      if(properties != null) {
        // An explicit entry in Properties wins over the page-number form, and when Properties is
        // null even page-number names yield null.
        if(properties.TryGetValue(name, out value)) return value;
        // A name with the three-character page-number prefix yields the number of the page about
        // to be added: the last page's number plus one, or StartPageNumber for an empty document,
        // so a last page of 7 gives 8. The text after the prefix picks the format, and an unknown
        // or missing suffix falls back to StringUtility.FromNumeric.
        if(name.StartsWith("页码:")) {
          var page = document.Pages.LastOrDefault();
          int number = this.StartPageNumber;
          if(page != null) number = page.Number + 1;
          if(name.Length > 3) {
            switch(name.Substring(3)) {
              case "一二三": return NumberConverter.ToShortHan(number);
              case "一百二十三": return StringUtility.FromNumeric(number);
              case "123": return number.ToString();
              default: break;
            }
          }
          return StringUtility.FromNumeric(number);
        }
      }
      return null;
    }

    public virtual string GetPropertyNext(string name) {
      string value = null;
      var properties = options.Properties;
      if(properties != null) {
        if(properties.TryGetValue(name, out value)) return value;
        // Same as GetProperty but one page further ahead: a last page of 7 gives 9, and an empty
        // document gives StartPageNumber + 1.
        if(name.StartsWith("页码:")) {
          var page = document.Pages.LastOrDefault();
          int number = this.StartPageNumber + 1;
          if(page != null) number = page.Number + 2;
          if(name.Length > 3) {
            switch(name.Substring(3)) {
              case "一二三": return NumberConverter.ToShortHan(number);
              case "一百二十三": return StringUtility.FromNumeric(number);
              case "123": return number.ToString();
              default: break;
            }
          }
          return StringUtility.FromNumeric(number);
        }
      }
      return null;
    }

    public virtual string GetIndexSampleText(IndexElement indexElement) {
      int maxLength = options.IndexLength;
      var sb = new System.Text.StringBuilder();
      if(indexElement.Glyph.HasValue) sb.Append(indexElement.Glyph);
      // Appends the digits 1 through IndexLength - 1 after the glyph, so with the default
      // IndexLength of 3 the sample is the glyph followed by "12".
      for(int i = 1; i < maxLength; i++) sb.Append(i);
      return sb.ToString();
    }

    public virtual Size GetIndexSize(IndexElement indexElement) {
      int maxLength = options.IndexLength;
      var sb = new System.Text.StringBuilder();
      if(indexElement.Glyph.HasValue) sb.Append(indexElement.Glyph);
      // This loop runs through IndexLength itself, so for length 3 the measured text is the glyph
      // followed by "123".
      for(int i = 1; i <= maxLength; i++) sb.Append(i);
      return TextRenderer.Measure(sb.ToString(), indexElement, false);
    }

    public virtual string GetSpouseshipName(int key) {
      string name;
      var names = options.Spouseships;
      if(names != null && names.TryGetValue(key, out name)) return name;
      return null;
    }

    public virtual DocumentBuilderContext SetOptions(DocumentBuilderOptions options) {
      this.options = options;
      return this;
    }

    public virtual DocumentBuilderContext SetDocument(Document document) {
      this.document = document;
      if(this.document != null) {
        // Bounds cover one whole page from the origin; a null document leaves the previous bounds
        // in place.
        this.bounds = new Rect(0, 0, document.PageWidth, document.PageHeight);
      }
      return this;
    }

    public virtual char? GetLevelName(int level) {
      // Names are indexed from StartLevel: with StartLevel 1, level 3 maps to the third character
      // of LevelNames. Levels below StartLevel or past the string's end give null.
      int index = level - this.options.StartLevel;
      if(index < 0) return null;
      var names = this.options.LevelNames;
      if(names != null && names.Length > index) return names[index];
      return null;
    }

    public virtual char? GetSecondaryLevelName(int level) {
      // Same mapping as GetLevelName, over SecondaryLevelNames.
      int index = level - this.options.StartLevel;
      if(index < 0) return null;
      var names = this.options.SecondaryLevelNames;
      if(names != null && names.Length > index) return names[index];
      return null;
    }

    /// <summary>
    /// All of these maps are keyed by member id and hold pages or contents collected during the
    /// build, so page numbers can be filled in once a member's pages are known.
    /// </summary>
    private Dictionary<int, AnchorableIndexContent> repeatOutlineIndexContents = new Dictionary<int, AnchorableIndexContent>();
    private Dictionary<int, Page> memberToOutlinePage = new Dictionary<int, Page>();
    private Dictionary<int, Page> memberToDetailsPage = new Dictionary<int, Page>();
    private Dictionary<int, AnchorableIndexContent> outlineIndexContents = new Dictionary<int, AnchorableIndexContent>();
    private Dictionary<int, AnchorableIndexContent> detailsIndexContents = new Dictionary<int, AnchorableIndexContent>();
    private Dictionary<int, ReferenceNameContent> referenceMapping = new Dictionary<int, ReferenceNameContent>();
    /// <summary>
    /// Entries here are removed once their number is set, unlike the other maps.
    /// </summary>
    private Dictionary<int, IndexContent> childIndexMapping = new Dictionary<int, IndexContent>();

    public virtual string DefaultAncestorName {get{return defaultAncestorName;}}

    public virtual DocumentBuilderOptions Options {get{return options;}}

    public virtual Document Document {get{return this.document;}}

    public virtual TypographicElement Model {get{return this.model;}}

    public virtual GenealogyDb Genealogy { get{return this.genealogy;} }

    public virtual Rect Bounds {get{return this.bounds;}}

    public virtual IProgressMonitor ProgressMonitor {get{return this.progressMonitor;}}

    /// <summary>
    /// True for a double-sided model while the document has an odd page count, so the answer
    /// changes as pages are added.
    /// </summary>
    public virtual bool IsAlternative { get{return !this.model.IsSingleSided && document.PageCount % 2 != 0;} }

    public virtual DocumentBuilderContext SetStatus(string status) {
      if(progressMonitor != null) progressMonitor.TaskName = status;
      return this;
    }

    public virtual DocumentBuilderContext SetDefaultAncestorName(string defaultAncestorName) {
      this.defaultAncestorName = defaultAncestorName;
      return this;
    }

    public virtual DocumentBuilderContext SetProgressMonitor(IProgressMonitor progressMonitor) {
      this.progressMonitor = progressMonitor;
      return this;
    }

    public virtual DocumentBuilderContext SetStartPageNumber(int pageNumber) {
      this.startPageNumber = pageNumber;
      return this;
    }

    public virtual DocumentBuilderContext SetGenealogy(GenealogyDb genealogy) {
      this.genealogy = genealogy ?? throw new ArgumentNullException("genealogy");
      return this;
    }

    public virtual DocumentBuilderContext SetModel(TypographicElement model) {
      this.model = model ?? throw new ArgumentNullException("model");
      // Double-page mode needs both the Middle layout and the model's own IsDoublePage flag.
      this.isDoublePage = (model.Layout == TypographicLayout.Middle && this.model.IsDoublePage);
      return this;
    }

    public virtual bool IsDoublePage {get{return isDoublePage;} }

    public virtual int StartPageNumber {
      get{return this.options.StartPage;}
    }

    public virtual int GetNextPageNumber() {
      // An empty document gives options.StartPage, otherwise the last page's number plus one, so a
      // last page of 4 gives 5.
      var page = document.Pages.LastOrDefault();
      if(page != null) {
        return page.Number + 1;
      }
      return this.options.StartPage;
    }

    public virtual ReferenceNameContent GetReference(int memberId) {
      ReferenceNameContent content = null;
      if(referenceMapping.TryGetValue(memberId, out content)) {
        return content;
      }
      return null;
    }
      
    public virtual DocumentBuilderContext SetOutlinePage(int memberId, Page page) {
      if(page == null) throw new ArgumentNullException("page");
      var referenceNameContent = GetReference(memberId);
      // A reference content pushed earlier for this member receives the outline page number. Only
      // the first outline page recorded for a member is kept.
      if(referenceNameContent != null) referenceNameContent.SetOutlineRef(page.Number); //设置目录引用
      if(!memberToOutlinePage.ContainsKey(memberId)) memberToOutlinePage.Add(memberId, page);
      return this;
    }

    public virtual AnchorableIndexContent GetOutlineIndex(int memberId) {
      AnchorableIndexContent content = null;
      if(outlineIndexContents.TryGetValue(memberId, out content)) {
        return content;
      }
      return null;
    }

    public virtual Page GetDetailsPage(int memberId) {
      Page page = null;
      if(memberToDetailsPage.TryGetValue(memberId, out page)) return page;
      return null;
    }

    public virtual Page GetOutlinePage(int memberId) {
      Page page = null;
      if(memberToOutlinePage.TryGetValue(memberId, out page)) return page;
      return null;
    }

    //刷新孙子节点所对应的目录内容的页码
    public virtual IndexContent RefreshChildIndex(int memberId, int pageNumber) {
      IndexContent content = null;
      // Sets the cached content's number and drops it from the cache, so each pushed child index
      // is filled once and a second call for the same member returns null.
      if(childIndexMapping.TryGetValue(memberId, out content)) { //report indexlist page number
        content.SetNumber(pageNumber);
        childIndexMapping.Remove(memberId);
        return content;
      }
      return null;
    }

    //将目录内容暂时缓存起来
    public virtual void PushChildIndex(int memberId, IndexContent indexContent) {
      // The first content pushed for a member is kept, and later pushes for the same id are
      // ignored.
      if(childIndexMapping.ContainsKey(memberId)) return;
      childIndexMapping.Add(memberId, indexContent);
    }

    //缓存xs目录内容
    public virtual DocumentBuilderContext PushOutlineIndex(int memberId, AnchorableIndexContent indexContent) {
      // Duplicate ids are ignored here as well, keeping the first content.
      if(!outlineIndexContents.ContainsKey(memberId)) outlineIndexContents.Add(memberId, indexContent);
      return this;
    }

    //缓存fs目录内容
    public virtual DocumentBuilderContext PushRepeatOutlineIndex(int memberId, AnchorableIndexContent indexContent) {
      // Null contents are rejected, and as with the outline cache the first content per member
      // wins.
      if(indexContent == null) throw new ArgumentNullException("indexContent");
      if(!repeatOutlineIndexContents.ContainsKey(memberId)) repeatOutlineIndexContents.Add(memberId, indexContent);
      return this;
    }

    //缓存zs目录内容
    public virtual DocumentBuilderContext PushDetailsIndex(int memberId, AnchorableIndexContent indexContent) {
      // Dictionary.Add throws ArgumentException if the member already has an entry, unlike the
      // outline and child caches.
      detailsIndexContents.Add(memberId, indexContent);
      return this;
    }

    public virtual DocumentBuilderContext NotifyDetailsNodeAdded(Node node) {
      if(node == null) throw new ArgumentNullException("node");
      // The node's Member and Page are dereferenced without checks, so both must be set before the
      // node is reported.
      int memberId = node.Member.Id;
      var page = node.Page;
      var referenceNameContent = GetReference(memberId);
      // Backfills the details page number into every cached entry for this member: the reference
      // content, the outline index, the pending child index and the repeat outline index. The
      // first details page seen for the member is the one recorded.
      if(referenceNameContent != null) referenceNameContent.SetDetailsRef(page.Number);
      AnchorableIndexContent sectionPageIndex = null;
      if(outlineIndexContents.TryGetValue(memberId, out sectionPageIndex)) sectionPageIndex.SetNumber(page.Number);
      if(!memberToDetailsPage.ContainsKey(memberId)) memberToDetailsPage.Add(memberId, page);
      RefreshChildIndex(memberId, page.Number);
      if(repeatOutlineIndexContents.Count > 0 && repeatOutlineIndexContents.TryGetValue(memberId, out sectionPageIndex)) { //重复支系
        sectionPageIndex.SetNumber(page.Number);
      }
      return this;
    }

    public virtual DocumentBuilderContext PushReference(int memberId, ReferenceNameContent content) {
      // Add throws ArgumentException on a duplicate member id, so each member can hold only one
      // reference content.
      referenceMapping.Add(memberId, content);
      return this;
    }
  }
}
