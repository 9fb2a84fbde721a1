/*
 * Copies people from an old-format Member table into the new model. One DbCommand reads the old
 * rows, and a separate EF context writes the new ones, on the same file or on another. All
 * qualifying rows are first read into MemberV10 snapshots. Then, member by member, the spouses
 * listed in MemberSpouses are read, both are converted field by field, and the member is added and
 * saved with its spouses. The caller owns the transaction; nothing here commits.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using LorneTro.Models;
using LorneTro.Utils;

namespace LorneTro.Data.Internal
{
    internal class UpgradeFromV10Task
    {
        /// <summary>
        /// Every query on the old file goes through this command. The queries run one after
        /// another, each reader closed before the next query starts.
        /// </summary>
        private readonly DbCommand cmd;
        private readonly IProgressMonitor progressMonitor;
        public UpgradeFromV10Task(DbCommand cmd, IProgressMonitor progressMonitor)
        {
            this.cmd = cmd;
            this.progressMonitor = progressMonitor;
        }

        /// <summary>
        /// Reading every member into a list first frees cmd for the per-member spouse queries.
        /// Members arrive ordered by Position, then Ordinal, so they are saved generation by
        /// generation, lowest Position first.
        /// </summary>
        public void Execute(GenealogyDbContext context)
        {
            var members = GetMembers();

            // Ids of spouses already attached. A spouse row linked to several members goes only to
            // the first one processed. Example: if spouse 7 belongs to members 3 and 5, only
            // member 3 gets it.
            var ids = new List<int>();
            foreach (var item in members)
            {
                var member = new Member();
                // The old MemberId becomes the new key, so ids copied from the row, such as
                // FatherId, keep referring to the same numbers.
                member.Id = item.Id;

                SetMemberProps(item, member);

                var spouses = GetSpouses(item.Id);
                if (spouses.Count > 0)
                {
                    member.Spouses = new List<Spouse>();
                    foreach (var sp in spouses)
                    {
                        if (ids.Contains(sp.Id)) continue;
                        var spouse = new Spouse();
                        spouse.Id = sp.Id;
                        // Setting both OwnerId and Owner links the spouse to the member in the
                        // same SaveChanges.
                        spouse.OwnerId = member.Id;
                        spouse.Owner = member;
                        SetSpouseProps(sp, spouse);
                        member.Spouses.Add(spouse);
                        ids.Add(spouse.Id);
                    }
                }

                // progressMonitor may be null; otherwise it shows each member's PuMing as it is
                // copied.
                if (progressMonitor != null) progressMonitor.TaskName = member.PuMing;

                context.Members.Add(member);
                // Each member and its spouses are inserted before the next member is built.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Copies each column that has a value. NULL columns have no key, so they leave the
        /// Member's default in place.
        /// </summary>
        private void SetMemberProps(MemberV10 item, Member member)
        {
            object value = null;

            // Only positive ids count as links; 0 or a negative FatherId or MotherId leaves the
            // field unset.
            if (item.TryGetValue("FatherId", out value) && value != null)
            {
                int id = Convert.ToInt32(value);
                if (id > 0)
                    member.ParentId = id;
            }

            if (item.TryGetValue("MotherId", out value) && value != null)
            {
                int id = Convert.ToInt32(value);
                if (id > 0)
                    member.MotherId = id;
            }
            if (item.TryGetValue("Relationship", out value) && value != null)
            {
                member.Relationship = Convert.ToInt32(value);
            }

            if (item.TryGetValue("Ordinal", out value) && value != null)
            {
                member.Ordinal = Convert.ToInt32(value);
            }

            // The old Position column becomes the new Level.
            if (item.TryGetValue("Position", out value) && value != null)
            {
                member.Level = Convert.ToInt32(value);
            }
            if (item.TryGetValue("Status", out value) && value != null)
            {
                member.Status = Convert.ToInt32(value);
            }
            if (item.TryGetValue("HangNo", out value) && value != null)
            {
                member.HangNo = Convert.ToInt32(value);
            }
            // PrintingFlags must be copied before FlagIndex, because the pendant is picked only
            // when bit 16 of Options is set.
            if (item.TryGetValue("PrintingFlags", out value) && value != null)
            {
                member.Options = Convert.ToInt32(value);
            }
            if (item.TryGetValue("FlagIndex", out value) && value != null)
            {
                if ((member.Options & 16) != 0)
                {
                    int index = Convert.ToInt32(value);
                    var pendants = FontUtility.GetDefaultPendants();
                    // An index past the end of the default pendant list is ignored. Example: with
                    // 10 pendants, index 10 leaves Pendant unset.
                    if (index < pendants.Count())
                    {
                        member.Pendant = pendants.ElementAt(index);
                    }
                }
            }
            if (item.TryGetValue("Gender", out value) && value != null)
            {
                member.Gender = (Gender)Convert.ToInt32(value);
            }
            // Name and PuMing are cut to 20 characters by GetString.
            if (item.TryGetValue("Name", out value) && value != null)
            {
                member.Name = GetString(value.ToString(), 20);
            }
            if (item.TryGetValue("PuMing", out value) && value != null)
            {
                member.PuMing = GetString(value.ToString(), 20);
            }
            // An empty or missing PuMing is replaced by a fixed placeholder, so every member has
            // one.
            if (string.IsNullOrEmpty(member.PuMing))
            {
                member.PuMing = "缺";
            }
            string appendix = null;
            if (item.TryGetValue("DetailsInfo", out value) && value != null)
            {
                string description = value.ToString();
                int index = 0;
                // Text after the first '@@' is kept as a fallback appendix. Example: 'abc@@xyz'
                // gives Description 'abc' and appendix 'xyz'.
                if ((index = description.IndexOf("@@")) >= 0)
                {
                    member.Description = description.Substring(0, index);
                    appendix = description.Substring(index+2);
                }
                else
                {
                    member.Description = description;
                }
            }
            if (item.TryGetValue("HistoryInfo", out value) && value != null)
            {
                member.History = value.ToString();
            }
            if (item.TryGetValue("Annotation", out value) && value != null)
            {
                member.Annotation = value.ToString();
            }
            // A non-NULL Appendix column wins. NULL columns never reach the dictionary, so a NULL
            // Appendix falls to the else branch and the '@@' tail is used.
            if (item.TryGetValue("Appendix", out value))
            {
                if (value != null)
                {
                    member.Appendix = value.ToString();
                }
            }
            else
            {
                member.Appendix = appendix;
            }
            if (item.TryGetValue("HangName", out value) && value != null)
            {
                member.HangName = value.ToString();
            }
            if (item.TryGetValue("BranchTitle", out value) && value != null)
            {
                member.BranchTitle = value.ToString();
            }
            if (item.TryGetValue("DateOfBirth", out value) && value != null)
            {
                string dv = value.ToString();
                // Values of 3 characters or fewer, and the literal '0::0:0:0:0', mean no date.
                // Otherwise the text after the first two characters is stored and the first
                // character picks the format. Example: '1:abc' stores 'abc' as Solar. A leading
                // '2' also passes the text through LunarDate.FromOldVersion. Any other leading
                // character keeps the text and leaves the format unchanged.
                if (!string.IsNullOrEmpty(dv) && dv != "0::0:0:0:0" && dv.Length > 3)
                {
                    string ds = dv.Substring(2);
                    member.BirthDate = ds;
                    switch (dv[0])
                    {
                        case '0':
                            {
                                member.BirthDateFmt = DateFormat.Custom;
                                break;
                            }
                        case '1':
                            {
                                member.BirthDateFmt = DateFormat.Solar;
                                break;
                            }
                        case '2':
                            {
                                member.BirthDateFmt = DateFormat.Lunar;
                                member.BirthDate = LunarDate.FromOldVersion(ds);
                                break;
                            }
                    }
                }
            }
            // Follows the same rules as the birth date.
            if (item.TryGetValue("DateOfDeath", out value) && value != null)
            {
                string dv = value.ToString();
                if (!string.IsNullOrEmpty(dv) && dv != "0::0:0:0:0" && dv.Length > 3)
                {
                    member.DeathDate = dv.Substring(2);
                    switch (dv[0])
                    {
                        case '0':
                            {
                                member.DeathDateFmt = DateFormat.Custom;
                                break;
                            }
                        case '1':
                            {
                                member.DeathDateFmt = DateFormat.Solar;
                                break;
                            }
                        case '2':
                            {
                                member.DeathDateFmt = DateFormat.Lunar;
                                member.DeathDate = LunarDate.FromOldVersion(member.DeathDate);
                                break;
                            }
                    }
                }
            }
            if (item.TryGetValue("PhotoData", out value) && value != null)
            {
                // A value that is not a byte array gives an Avatar whose Value is null.
                member.Avatar = new ByteArray { Value = value as byte[] };
            }
        }

        /// <summary>
        /// Truncates to maxLength characters; str must not be null. Example: a 25-character name
        /// keeps its first 20 characters.
        /// </summary>
        private string GetString(string str, int maxLength)
        {
            if (str.Length <= maxLength) return str;

            return str.Substring(0, maxLength);
        }

        /// <summary>
        /// Applies the same conversions as SetMemberProps to the fields a Spouse has. Parent,
        /// mother, level, hang, options, pendant and branch title columns are not copied.
        /// </summary>
        private void SetSpouseProps(MemberV10 item, Spouse member)
        {
            object value = null;

            if (item.TryGetValue("Relationship", out value) && value != null)
            {
                member.Relationship = Convert.ToInt32(value);
            }
            if (item.TryGetValue("Ordinal", out value) && value != null)
            {
                member.Ordinal = Convert.ToInt32(value);
            }
            if (item.TryGetValue("Status", out value) && value != null)
            {
                member.Status = Convert.ToInt32(value);
            }
            if (item.TryGetValue("Gender", out value) && value != null)
            {
                member.Gender = (Gender)Convert.ToInt32(value);
            }
            if (item.TryGetValue("Name", out value) && value != null)
            {
                member.Name = GetString(value.ToString(), 20);
            }
            if (item.TryGetValue("PuMing", out value) && value != null)
            {
                member.PuMing = GetString(value.ToString(), 20);
            }
            if (string.IsNullOrEmpty(member.PuMing))
            {
                member.PuMing = "缺";
            }
            string appendix = null;
            if (item.TryGetValue("DetailsInfo", out value) && value != null)
            {
                string description = value.ToString();
                int index = 0;
                if ((index = description.IndexOf("@@")) >= 0)
                {
                    member.Description = description.Substring(0, index);
                    appendix = description.Substring(index + 2);
                }
                else
                {
                    member.Description = description;
                }
            }
            if (item.TryGetValue("HistoryInfo", out value) && value != null)
            {
                member.History = value.ToString();
            }
            if (item.TryGetValue("Annotation", out value) && value != null)
            {
                member.Annotation = value.ToString();
            }
            if (item.TryGetValue("Appendix", out value))
            {
                member.Appendix = value != null ? value.ToString() : null;
            }
            else
            {
                member.Appendix = appendix;
            }
            if (item.TryGetValue("DateOfBirth", out value) && value != null)
            {
                string dv = value.ToString();
                if (!string.IsNullOrEmpty(dv) && dv != "0::0:0:0:0" && dv.Length > 3)
                {
                    member.BirthDate = dv.Substring(2);
                    switch (dv[0])
                    {
                        case '0':
                            {
                                member.BirthDateFmt = DateFormat.Custom;
                                break;
                            }
                        case '1':
                            {
                                member.BirthDateFmt = DateFormat.Solar;
                                break;
                            }
                        case '2':
                            {
                                member.BirthDateFmt = DateFormat.Lunar;
                                member.BirthDate = LunarDate.FromOldVersion(member.BirthDate);
                                break;
                            }
                    }
                }
            }
            if (item.TryGetValue("DateOfDeath", out value) && value != null)
            {
                string dv = value.ToString();
                if (!string.IsNullOrEmpty(dv) && dv != "0::0:0:0:0" && dv.Length > 3)
                {
                    member.DeathDate = dv.Substring(2);
                    switch (dv[0])
                    {
                        case '0':
                            {
                                member.DeathDateFmt = DateFormat.Custom;
                                break;
                            }
                        case '1':
                            {
                                member.DeathDateFmt = DateFormat.Solar;
                                break;
                            }
                        case '2':
                            {
                                member.DeathDateFmt = DateFormat.Lunar;
                                member.DeathDate = LunarDate.FromOldVersion(member.DeathDate);
                                break;
                            }
                    }
                }
            }
            if (item.TryGetValue("PhotoData", out value) && value != null)
            {
                member.Avatar = new ByteArray { Value = value as byte[] };
            }
        }

        private IList<MemberV10> GetSpouses(int memberId)
        {
            var list = new List<MemberV10>();
            // Returns the full Member rows of the spouses recorded for memberId. 'a.*' keeps only
            // Member columns, so column names stay unique for MemberV10's dictionary. memberId is
            // formatted as a plain integer.
            cmd.CommandText = "select a.* from [Member] a inner join [MemberSpouses] b on a.MemberId=b.SpouseId and b.MemberId=" + memberId.ToString();
            // Disposing the reader before returning frees cmd for the next query.
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = new MemberV10(reader);
                    list.Add(item);
                }
            }
            return list;
        }

        private IList<MemberV10> GetMembers()
        {
            var list = new List<MemberV10>();
            // Rows with a negative or NULL FatherId are skipped here. They reach the new file only
            // if some member lists them as a spouse.
            cmd.CommandText = "select * from [Member] where [FatherId] >= 0 order by [Position],[Ordinal]";
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = new MemberV10(reader);
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// A snapshot of one reader row, taken in the constructor, so it stays usable after the
        /// reader moves on or closes.
        /// </summary>
        private class MemberV10
        {
            private readonly DbDataReader dr;
            private readonly Dictionary<string, object> values;

            public MemberV10(DbDataReader dr)
            {
                // MemberId must not be NULL, because Convert.ToInt32 throws on DBNull.
                this.Id = Convert.ToInt32(dr["MemberId"]);

                this.dr = dr;
                this.values = new Dictionary<string, object>();
                for (int i = 0; i < dr.FieldCount; i++)
                {
                    // NULL columns are left out, which is what makes TryGetValue return false for
                    // them.
                    if (!dr.IsDBNull(i))
                    {
                        string name = dr.GetName(i);
                        object value = dr.GetValue(i);
                        if (value != null)
                        {
                            // Keys are the reader's column names and match case-sensitively. A
                            // repeated column name would make Add throw.
                            values.Add(name, value);
                        }
                    }
                }
            }

            public virtual int Id { get; set; }

            /// <summary>
            /// Returns null for a column that is absent or was NULL.
            /// </summary>
            public virtual object GetValue(string name)
            {
                object value = null;
                values.TryGetValue(name, out value);
                return value;
            }
            /// <summary>
            /// Returns true only for columns that held a non-NULL value; otherwise value is null.
            /// </summary>
            public virtual bool TryGetValue(string name, out object value)
            {
                value = null;
                return values.TryGetValue(name, out value);
            }
        }
    }


}
