/*
 * Defines three typographic features. Each one fills the inherited options list with label/value
 * pairs in its constructor and overrides Apply to push a chosen value onto a TypographicElement.
 * Of the three, only LayoutFeature's Apply changes the element, by setting its Layout.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LorneTro.Typographics.Controls;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.OneFamily;

namespace LorneTro.Typographics.Features
{
    /// <summary>
    /// 表示谱式排版件属性的类。
    /// </summary>
    public class ArtifectsFeature : TypographicFeature
    {
        /// <summary>
        /// 初始化 <see cref="ArtifectsFeature"/> 类的新实例。
        /// </summary>
        public ArtifectsFeature()
        {
            // This is the label the feature exposes through Name. Category and Description stay
            // null here because this constructor never sets them.
            name = "输出项目";
            // Marks the feature as multi-select, so any combination of the four artifact types
            // below can be chosen together.
            isMultiple = true;
            options.AddRange(new[]
            {
                new KeyValuePair<string, object>("索引表", ArtifectType.ReferenceTable),
                new KeyValuePair<string, object>("纲", ArtifectType.Outline),
                new KeyValuePair<string, object>("目", ArtifectType.Details),
                new KeyValuePair<string, object>("统计", ArtifectType.Statistics)
            });
        }

        public override void Apply(TypographicElement model, object value)
        {

        }
    }

    /// <summary>
    /// 表示输出图谱式样式的属性的类。
    /// </summary>
    public class DetailsArtifectFeature : TypographicFeature
    {
        /// <summary>
        /// 初始化 <see cref="DetailsArtifectFeature"/> 类的新实例。
        /// </summary>
        public DetailsArtifectFeature()
        {
            // Both option values are null, so a consumer can tell these two entries apart only by
            // their labels.
            options.AddRange(new[]
            {
                new KeyValuePair<string, object>("表格式", null),
                new KeyValuePair<string, object>("吊线式", null)
            });
        }

        public override void Apply(TypographicElement model, object value)
        {

        }
    }
    /// <summary>
    /// 表示布局选项特效的类。
    /// </summary>
    public class LayoutFeature : TypographicFeature
    {
        public LayoutFeature()
        {
            name = "谱眉位置";
            category = "基本";
            description = "谱眉所在位置选项";
            // Options exposes these entries in the order they are added here. Each value is a
            // TypographicLayout that Apply casts back from object.
            options.Add(new KeyValuePair<string, object>("左/右", TypographicLayout.LeftOrRight));
            options.Add(new KeyValuePair<string, object>("中间", TypographicLayout.Middle));
            options.Add(new KeyValuePair<string, object>("上/下", TypographicLayout.TopOrBottom));
        }

        public override void Apply(TypographicElement model, object value)
        {
            // The value must be one of the TypographicLayout values from options; a value of any
            // other type makes this cast throw.
            model.Layout = (TypographicLayout)value;
        }
    }
}
