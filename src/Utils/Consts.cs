/*
 * Holds the fixed lookup tables for the genealogy program: clan property names, spouse and
 * parent-child relationship labels, member statuses and text orientation choices. The
 * relationship, spouse and status getters number each label by its array position, so a label's
 * stored integer code is its index. The name lookups reverse that mapping over the same arrays.
 * Reordering or inserting into any of those arrays therefore changes what existing codes mean.
 */
using System.Collections.Generic;
using LorneTro.Typographics.Elements;

namespace LorneTro.Utils
{
    /// <summary>
    /// 整个系统将用到的数据项
    /// </summary>
    public static class Consts
    {
        // 字块方向列表
        static readonly List<DictionaryItem<TextOrientation>> textOrientationSource = new List<DictionaryItem<TextOrientation>>();

        // 宗谱属性列表
        static readonly string[] propertyNames = { "宗谱名称", "堂号", "卷册", "届次", "始修年号", "始起支目", "页边眉目名", "派语", "辅助派语" };

        /// <summary>
        /// Each label's position is its spouse code: GetSpouseships numbers the labels from 0, and
        /// GetSpouseshipName indexes back into this same array.
        /// </summary>
        static readonly string[] spouseships = { "妻", "配", "原配", "正室", "继配", "继娶", "续弦", "继室", "妾", "偏房", "侧室", "聘", "庶室",
            "再娶", "三娶", "四娶", "五娶", "六娶", "妣", "又娶", "又妣", "三妣", "四妣", "五妣", "六妣", "继妣", "娶", "元配", "夫", "适", "招赘"};

        /// <summary>
        /// Parent-child codes are these positions, 0 to 4; for example, code 1 names "嗣".
        /// </summary>
        static readonly string[] relationships = { "子女", "嗣", "祧", "养", "赘" };

        static readonly string[] statusValues = { "在世", "已故" , "未知" };
        public static IEnumerable<string> PropertyNames => propertyNames;

        /// <summary>
        /// Static field initializers run before the static constructor, so textOrientationSource
        /// already exists when entries are added here.
        /// </summary>
        static Consts()
        {
            // Entries are added in this order, so TextOrientationSource lists Default, Horizontal,
            // Vertical.
            textOrientationSource.Add(new DictionaryItem<TextOrientation> { Name = "默认", Value = TextOrientation.Default });
            textOrientationSource.Add(new DictionaryItem<TextOrientation> { Name = "水平", Value = TextOrientation.Horizontal });
            textOrientationSource.Add(new DictionaryItem<TextOrientation> { Name = "垂直", Value = TextOrientation.Vertical });
        }
        public static IEnumerable<DictionaryItem<TextOrientation>> TextOrientationSource => textOrientationSource;

        // 宗谱属性元素
        public static IEnumerable<SettingsItem<string>> GetDefaultProperties()
        {
            // Each call builds a new list with one setting per property name, in array order, and
            // each setting has a null value.
            var result = new List<SettingsItem<string>>();

            foreach (var propertyName in propertyNames)
            {
                result.Add(new SettingsItem<string>(propertyName, null));
            }
            return result;
        }

        // 默认父子连接类型
        public static IEnumerable<SettingsItem<int>> GetDefaultRelationships()
        {
            // Copies each relationship label and its index code into a setting;
            // GetDefaultSpouseships does the same from the spouse table.
            var result = new List<SettingsItem<int>>();

            foreach (var relationship in GetRelationships())
            {
                result.Add(new SettingsItem<int>(relationship.Name, relationship.Value));
            }
            return result;
        }
        // 默认婚嫁关系
        public static IEnumerable<SettingsItem<int>> GetDefaultSpouseships()
        {
            var result = new List<SettingsItem<int>>();

            foreach (var relationship in GetSpouseships())
            {
                result.Add(new SettingsItem<int>(relationship.Name, relationship.Value));
            }
            return result;
        }

        // 父子连接类型
        public static IEnumerable<DictionaryItem<int>> GetRelationships()
        {
            var result = new List<DictionaryItem<int>>();
            // Value is the loop index; for example, "养" gets code 3.
            for (int i = 0; i < relationships.Length; i++)
            {
                var item = new DictionaryItem<int>();
                item.Value = i;
                item.Name = relationships[i];
                result.Add(item);
            }
            // The list is returned behind a read-only wrapper.
            return result.AsReadOnly();
        }

        // 婚嫁关系
        public static IEnumerable<DictionaryItem<int>> GetSpouseships()
        {
            var result = new List<DictionaryItem<int>>();
            for (int i = 0; i < spouseships.Length; i++)
            {
                var item = new DictionaryItem<int>();
                item.Value = i;
                item.Name = spouseships[i];
                result.Add(item);
            }
            return result.AsReadOnly();
        }

        public static string[] SpouseshipNames => spouseships;

        // 成员状态
        public static IEnumerable<DictionaryItem<int>> GetStatuses()
        {
            var result = new List<DictionaryItem<int>>();
            // Status codes follow the array: 0 "在世", 1 "已故", 2 "未知".
            for (int i = 0; i < statusValues.Length; i++)
            {
                var item = new DictionaryItem<int>();
                item.Value = i;
                item.Name = statusValues[i];
                result.Add(item);
            }
            return result.AsReadOnly();
        }

        /// <summary>
        /// Maps a code back to its label; a code below 0 or past the last index returns null
        /// instead of throwing, so 5 gives null.
        /// </summary>
        public static string GetRelationshipName(int value)
        {
            if (value<0 || value >= relationships.Length)
            {
                return null;
            }
            return relationships[value];
        }

        /// <summary>
        /// Uses the same range check as GetRelationshipName over the 31 spouse labels, so valid
        /// codes run from 0 to 30.
        /// </summary>
        public static string GetSpouseshipName(int value)
        {
            if (value < 0 || value >= spouseships.Length)
            {
                return null;
            }
            return spouseships[value];
        }

    }
}
