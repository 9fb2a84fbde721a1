/*
 * Turns one free-text member record into a list of typed tokens. Parse splits the text at
 * half-width or full-width commas and pulls out 【...】 blocks. The first piece becomes the
 * PuMingToken; CreateToken classifies each later piece using a spouse-term regex and a label
 * regex, which the two setters build from id-to-name maps. SetSpouseshipNames and
 * SetRelationshipNames must therefore be called before parsing anything beyond a single piece.
 * Validate then groups the tokens by spouse and rejects repeats of certain kinds. Any piece or
 * block that cannot be classified ends the parse with an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using LorneTro.Utils;

namespace LorneTro.ViewModels.Internal
{
    public class MemberParser
    {
        #region fields

        private IDictionary<int, string> relationshipNames;
        /// <summary>
        /// blockRegex and spouseRegex stay null until the matching setter runs.
        /// </summary>
        private Regex blockRegex;
        private Regex spouseRegex;
        private static readonly string[] hanDigits = new string[] { "一", "二", "三", "四", "五", "六", "七", "八", "九", "十" };
        #endregion

        #region regex

        static readonly Regex nameRegex = new Regex(@"字|常用名[\s\S]+");

        static readonly Regex birthRegex = new Regex(@"生于[\s\S]+");
        static readonly Regex deathRegex = new Regex(@"殁于[\s\S]+");

        static readonly Regex boysRegex = new Regex(@"生子[\s\S]+");
        static readonly Regex girlsRegex = new Regex(@"生女[\s\S]+");

        static readonly Regex descRegex = new Regex(@"【简介(：|:)[\s\S]+】");
        static readonly Regex historyRegex = new Regex(@"【赞(：|:)[\s\S]+】");
        static readonly Regex appendixRegex = new Regex(@"【后注(：|:)[\s\S]+】");
        static readonly Regex annotationRegex = new Regex(@"【旁注(：|:)[\s\S]+】");

        #endregion

        #region speconames

        private IDictionary<int, string> spouseshipNames;
        private IDictionary<string, int> nameToRelationship;
        private IDictionary<string, int> nameToSpouseship;
        /// <summary>
        /// SetSpouseshipNames overwrites this pattern with one built from the names it is given.
        /// </summary>
        private string spousePattern = @"^(娶|妣|又娶|再娶|又妣|再妣|继妣|原配|元配|正室|侧室)"; // 名称匹配使用的正则字符
        /// <summary>
        /// Builds the reverse map from name to id, skipping empty names; a name listed under two
        /// ids keeps the later id. The resulting alternation is anchored, so a spouse term counts
        /// only at the start of a piece. Returns this for chaining.
        /// </summary>
        public MemberParser SetSpouseshipNames(IDictionary<int, string> spouseshipNames)
        {
            this.spouseshipNames = spouseshipNames;
            nameToSpouseship = new Dictionary<string, int>();
            var enumerator = spouseshipNames.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (String.IsNullOrEmpty(enumerator.Current.Value))
                    continue;
                this.nameToSpouseship[enumerator.Current.Value] = enumerator.Current.Key;
            }
            var spouseNames = this.nameToSpouseship.Keys.ToArray();
            this.spousePattern = @"^(" + string.Join("|", spouseNames) + @")";
            this.spouseRegex = new Regex(spousePattern);
            return this;
        }

        /// <summary>
        /// Entries with key 0 or an empty name are skipped. Each remaining name X adds two
        /// alternatives, X子 and X女, after the fixed labels, so a piece starting with either is
        /// recognised as a relationship label. Returns this for chaining.
        /// </summary>
        public MemberParser SetRelationshipNames(IDictionary<int, string> relationshipNames)
        {
            this.relationshipNames = relationshipNames;
            nameToRelationship = new Dictionary<string, int>();
            var enumerator = relationshipNames.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var item = enumerator.Current;
                if (0 == item.Key || String.IsNullOrEmpty(item.Value))
                    continue;
                this.nameToRelationship[item.Value] = item.Key;
            }
            var names = nameToRelationship.Select(x => x.Key).ToArray();
            var left1 = string.Join("|", names.Select(x => x + "子").ToArray());
            var left2 = string.Join("|", names.Select(x => x + "女").ToArray());
            var pattern = @"^(字|常用名|生于|殁于|生子|生女|" + left1 + "|" + left2 + ")";
            blockRegex = new Regex(pattern);
            return this;
        }

        #endregion

        #region static methods

        public static MemberParser Create()
        {
            return new MemberParser();
        }

        /// <summary>
        /// Tokens before the first SpouseToken form the member's own group, and each SpouseToken
        /// opens a new group that collects tokens up to the next one. For example, PuMing,
        /// BirthDate, Spouse, BirthDate gives two groups with one BirthDateToken each and passes;
        /// two BirthDateTokens before any spouse throw.
        /// </summary>
        public static void Validate(IEnumerable<Token> tokens)
        {
            List<TokenGroup> groups = new List<TokenGroup>();
            TokenGroup group = new TokenGroup();
            groups.Add(group);

            TokenGroup branch = null;
            foreach (var item in tokens)
            {
                if (item is SpouseToken)
                {
                    branch = new TokenGroup();
                    branch.Spouse = item as SpouseToken;
                    groups.Add(branch);
                }
                else if (null != branch)
                {
                    branch.Add(item);
                }
                else
                {
                    group.Add(item);
                }
            }

            groups.ForEach(x => x.CheckDuplication());
        }

        #endregion

        /// <summary>
        /// segIndex marks the start of the piece being collected while index scans forward. A piece
        /// is emitted at each comma, before each 【 block and at the end of the text. For example,
        /// 'A,生于X' gives PuMingToken A at the comma, then BirthDateToken X from the tail.
        /// </summary>
        public IList<Token> Parse(string text)
        {
            int len = text.Length;
            int index = 0;
            int segIndex = 0;
            var tokens = new List<Token>();

            while (index < len)
            {
                char c = text[index];
                if (Array.IndexOf(Comma, c) >= 0)
                {
                    // Empty pieces, such as the gap between two adjacent commas, produce no token.
                    if (index - segIndex > 0)
                    {
                        var seg = text.Substring(segIndex, index - segIndex);
                        if (null != seg && seg.Length > 0)
                            seg = seg.Trim(' ', '\r', '\t', '\n');
                        if (seg.Length > 0)
                        {
                            if (tokens.Count > 0)
                            {
                                tokens.Add(this.CreateToken(seg, tokens));
                            }
                            else
                            {
                                tokens.Add(new PuMingToken(seg));
                            }
                        }
                    }
                    segIndex = index + 1;
                    index++;
                }
                else if (BracketStart == c)
                {
                    // Text directly before 【 with no comma in between is emitted as its own piece
                    // first.
                    var pending = text.Substring(segIndex, index - segIndex).Trim(' ', '\r', '\t', '\n');
                    if (pending.Length > 0)
                        tokens.Add(tokens.Count > 0 ? this.CreateToken(pending, tokens) : new PuMingToken(pending));
                    index++;
                    // Blocks do not nest: a block ends at the first 】, and a missing 】 throws.
                    var max = this.ReadToBracketEnd(text, index);
                    var seg = text.Substring(index, max - index);
                    string keyword = null;
                    // Strips a leading block keyword with its colon and records the keyword
                    // without the colon. A block that lacks one of the four keywords leaves
                    // keyword null and falls to the throwing default.
                    seg = blockPrefixRegex.Replace(seg, x =>
                    {
                        keyword = x.Value.Substring(0, x.Value.Length - 1);
                        return string.Empty;
                    });

                    switch (keyword)
                    {
                        case "简介":
                            tokens.Add(new DescriptionToken(seg));
                            break;
                        case "赞":
                            tokens.Add(new HistoryToken(seg));
                            break;
                        case "后注":
                            tokens.Add(new AppendixToken(seg));
                            break;
                        case "旁注":
                            tokens.Add(new AnnotationToken(seg));
                            break;
                        default:
                            throw new Exception("语句不支持'" + seg + "'");
                    }
                    // Scanning resumes after 】, so text following a block starts a fresh piece.
                    index = max + 1;
                    segIndex = index;
                }
                else
                {
                    index++;
                }
            }

            var content = text.Substring(segIndex);
            if (null != content && content.Length > 0)
                content = content.Trim(' ', '\r', '\t', '\n');
            if (!string.IsNullOrEmpty(content))
            {
                if (tokens.Count > 0)
                {
                    tokens.Add(this.CreateToken(content, tokens));
                }
                else
                {
                    tokens.Add(new PuMingToken(content));
                }
            }
            // Validation runs on every non-empty result, so a duplicated label surfaces as an
            // exception from Parse itself.
            if (tokens.Count > 0)
                Validate(tokens);
            return tokens;
        }

        /// <summary>
        /// Tries the spouse regex first, then the label regex. Both are anchored, so only a prefix
        /// counts, and Replace removes that prefix from text. A piece matching neither is accepted
        /// as a NameToken only right after a SpouseToken or the PuMingToken; otherwise it throws.
        /// </summary>
        private Token CreateToken(string content, IList<Token> list)
        {
            string keyword = null;
            bool isMatched = false;
            var text = this.spouseRegex.Replace(content, match =>
            {
                isMatched = match.Success;
                keyword = match.Value;
                return string.Empty;
            });
            if (isMatched)
            {
                int ship = 0;
                var spouseToken = new SpouseToken(text) { RelationshipName = keyword };
                // keyword comes from a pattern built out of this map's keys, so the lookup finds
                // its id.
                this.nameToSpouseship.TryGetValue(keyword, out ship);
                spouseToken.Spouseship = ship;
                return spouseToken;
            }

            isMatched = false;
            keyword = null;

            text = this.blockRegex.Replace(content, match =>
            {
                isMatched = match.Success;
                keyword = match.Value;
                return string.Empty;
            });

            if (isMatched)
            {
                switch (keyword)
                {
                    case "生于":
                        return new BirthDateToken(text);
                    case "殁于":
                        return new DeathDateToken(text);
                    case "生女":
                        return new GirlsToken(text);
                    case "生子":
                        return new BoysToken(text);
                    case "字":
                    case "常用名":
                        // Unlike the other labels, this NameToken receives the whole piece with
                        // its 字 or 常用名 prefix kept.
                        return new NameToken(content);
                    default:
                        {
                            // The default case is a relationship label. Its last character (子 or
                            // 女) picks the token type, and the rest is looked up for the
                            // relationship id; for example, label X女 gives a GirlsToken whose
                            // Relationship is the id of X.
                            var query = keyword;
                            var tail = query.Last();
                            query = query.Substring(0, query.Length - 1);
                            int rel = 0;
                            this.nameToRelationship.TryGetValue(query, out rel);
                            Token token = null;
                            // 子
                            if ('子' == tail)
                            {
                                token = new BoysToken(text) { Relationship = rel };
                            }
                            else
                            {
                                token = new GirlsToken(text) { Relationship = rel };
                            }
                            return token;
                        }
                }
            }
            var last = list.LastOrDefault();
            if (last is SpouseToken || last is PuMingToken)
            {
                return new NameToken(content);
            }
            else
            {
                throw new Exception("语句无法解析'" + content + "'");
            }
        }

        /// <summary>
        /// Returns the index of the first 】 at or after index.
        /// </summary>
        private int ReadToBracketEnd(string text, int index)
        {
            for (int i = index; i < text.Length; i++)
            {
                if (BracketEnd == text[i])
                {
                    return i;
                }
            }

            throw new Exception("未找到结束标识'】'");
        }

        #region for evaluator

        private static readonly char[] Comma = new char[] { ',', '，' };
        const char BracketStart = '【';
        const char BracketEnd = '】';

        /// <summary>
        /// Matches one of the four block keywords at the start of a block, followed by a half-width
        /// or full-width colon.
        /// </summary>
        private static readonly Regex blockPrefixRegex = new Regex(("^(" + string.Join("|",
            (new string[] { "简介", "赞", "后注", "旁注" })
                .Select(x => ((char)0x28).ToString() + x + "(:|：))").ToArray()) + ")"));

        private static readonly Regex labelPrefixRegex = new Regex(("^(" + string.Join("|", (new string[] { "生于", "殁于", "生子", "生女" })
            .Select(x => ((char)0x28).ToString() + x + ")").ToArray()) + ")"));

        #endregion

        #region for token group

        /// <summary>
        /// Holds the tokens of one person, either the member or one spouse, for the duplication
        /// check.
        /// </summary>
        private class TokenGroup
        {
            private static readonly Dictionary<string, string> typeNames =
                       new Dictionary<string, string>();
            /// <summary>
            /// Only these five token kinds are checked for repeats; others, including annotations,
            /// names and children, may appear more than once.
            /// </summary>
            static TokenGroup()
            {
                typeNames.Add("BirthDateToken", "生于");
                typeNames.Add("DeathDateToken", "殁于");
                typeNames.Add("DescriptionToken", "简介");
                typeNames.Add("HistoryToken", "赞");
                typeNames.Add("AppendixToken", "后注");
            }

            public void Add(Token token)
            {
                this.tokens.Add(token);
            }

            public virtual SpouseToken Spouse { get; set; }

            // 重复输入说明
            public void CheckDuplication()
            {
                // Tokens are matched by runtime class name, so a subclass of a listed token type
                // is not counted.
                var names = tokens.Where(x => typeNames.Keys.Contains(x.GetType().Name))
                    .GroupBy(x => x.GetType().Name)
                    .Where(x => x.Count() > 1)
                    .Select(x => x.Key).ToList();
                if (names.Count > 0)
                {
                    // Only the first duplicated kind is reported, and for a spouse group the
                    // message is prefixed with the spouse's text.
                    var name = names[0];
                    var type = typeNames[name];
                    var message = "【" + type + "】重复输入";
                    if (null != Spouse)
                        message = Spouse.Text + " " + message;
                    throw new Exception(message);
                }
            }

            List<Token> tokens = new List<Token>();
        }

        #endregion
    }
}
