/*
 * Carries the settings a document build reads through DocumentBuilderContext, such as naming
 * tables, property values, page and level ranges and the index number length.
 */
namespace LorneTro.Typographics.Builder {
	using System.Collections.Generic;
	using LorneTro.Models;
	using LorneTro.Typographics.Elements;
	public class DocumentBuilderOptions {
		/// <summary>
		/// Only these three values get defaults. The dictionaries, name strings and ancestor
		/// collection start null, and the context's lookups then return null.
		/// </summary>
		public DocumentBuilderOptions() {
			DefaultAncestorName = "始祖";
			IndexLength = 3;
      StartPage = 1;
		}

    public virtual bool ReplaceMoWithZu {get;set;}

    public virtual IDictionary<string, string> Properties {get;set;}
    /// <summary>配偶的称谓</summary>
    public virtual IDictionary<int, string> Spouseships {get;set;}
    /// <summary>父子关系的称谓</summary>
    public virtual IDictionary<int, string> Relationships {get;set;}
    /// <summary>第一代默认的称谓</summary>
    public virtual string DefaultAncestorName {get;set;}
    /// <summary>水印对象</summary>
    public virtual WatermarkElement Watermark {get;set;}
    /// <summary>起始页面编号</summary>
    public virtual int StartPage {get;set;}
    /// <summary>结束生成到第几世</summary>
    public virtual int EndLevel {get;set;}
    /// <summary>自定义的世系表列名</summary>
    public virtual string LevelNames {get;set;}
    /// <summary>
    /// Like LevelNames, each character names one level counted from StartLevel, and
    /// GetSecondaryLevelName reads it the same way.
    /// </summary>
    public virtual string SecondaryLevelNames {get;set;}
    /// <summary>目录的号码长度</summary>
    public virtual int IndexLength {get;set;}
    /// <summary>从这一世开始计算世系</summary>
    public virtual int StartLevel {get;set;}
    /// <summary>指定的起始祖先</summary>
    public virtual ICollection<Member> Ancestors {get;set;}
    /// <summary>格式化日期</summary>
    public virtual bool DateToChinese {get;set;}
  }
}
