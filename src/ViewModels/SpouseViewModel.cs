/*
 * Edit view model for a spouse, built on PersonViewModel. It holds the Spouse entity, the
 * spouseship choices and a resolver that turns a relationship code into a name. Save either
 * updates the stored record found by Id or inserts the held entity, and copies its Id back after
 * the flush. ToQuickInputSource builds a one-line text summary: relationship and names, dates and
 * notes, then sons and daughters grouped by relationship code, then the appendix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LorneTro.Controls;
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Utils;

namespace LorneTro.ViewModels
{
    public class SpouseViewModel : PersonViewModel
    {
        /// <summary>
        /// May be null, and then RelationshipName is null too.
        /// </summary>
        private readonly Func<int, string> relationshipNameResolver;

        /// <summary>
        /// Rebuilds the edit control whatever the flag's value.
        /// </summary>
        internal override void RaiseOldVersionChanged(bool isOldVersion) =>
            this.Control = new SpouseEditControl { DataContext = this };

        public SpouseViewModel(Spouse spouse, IEnumerable<DictionaryItem<int>> spouseships, Func<int, string> relationshipNameResolver)
        {
            // Base initialisation runs before the entity and resolver are stored.
            Init(spouse);
            this.spouse = spouse;
            this.Spouseships = spouseships;
            this.relationshipNameResolver = relationshipNameResolver;
            // An Id of 0 or less marks a spouse not yet saved, which sends Save to its insert
            // branch.
            Id = spouse.Id;
            Control = new SpouseEditControl { DataContext = this };
        }

        /// <summary>
        /// Returns false with a message when the Id no longer exists or when the four-argument Save
        /// overload fails. In both cases nothing is flushed.
        /// </summary>
        internal bool Save(ISession session, bool formatDescriptionDate, out string message)
        {
            message = string.Empty;
            Spouse record;
            if (Id > 0)
            {
                record = session.FindSpouse(Id);
                if (record == null)
                {
                    message = string.Format("配偶[{0}]不存在, 可能已被删除", Id);
                    return false;
                }

                record.Ordinal = Ordinal;
                if (!Save(session, record, formatDescriptionDate, out message))
                {
                    return false;
                }

                session.Flush();
            }
            else
            {
                // The new-record path adds the held entity itself rather than a copy, so whatever
                // Id the flush gives it is readable from spouse.
                record = spouse;
                record.Ordinal = Ordinal;
                if (!Save(session, record, formatDescriptionDate, out message))
                {
                    return false;
                }

                session.Add(record);
                session.Flush();


                // Copying the Id back means a later Save with a positive Id takes the update
                // branch.
                Id = spouse.Id;
            }

            return true;
        }

        private Spouse spouse;

        public virtual Spouse Spouse => spouse;

        public override string RelationshipName => relationshipNameResolver?.Invoke(Relationship);

        /// <summary>
        /// Lets a caller make bindings re-read both the relationship code and its resolved name.
        /// </summary>
        internal void RaiseSpouseshipsChanges()
        {
            this.OnPropertyChanged("Relationship");
            this.OnPropertyChanged("RelationshipName");
        }

        public virtual IEnumerable<DictionaryItem<int>> Spouseships { get; }

        /// <summary>
        /// The passed relationshipResolver names the child groups, while the spouse's own
        /// relationship goes through the stored resolver. Each optional part is added only when
        /// non-empty and starts with a full-width comma.
        /// </summary>
        public virtual string ToQuickInputSource(Func<int, string> relationshipResolver)
        {
            StringBuilder builder = new StringBuilder();
            // RelationshipName and PuMing are joined with no separator, and a null name adds
            // nothing.
            builder.Append(RelationshipName);
            builder.Append(PuMing);
            if (!string.IsNullOrEmpty(Name))
            {
                builder.Append('，');
                builder.Append(Name);
            }

            string birthDate = BirthDate.GetFormattedValue();
            if (!string.IsNullOrEmpty(birthDate))
            {
                builder.Append("，生于");
                builder.Append(birthDate);
            }

            string deathDate = DeathDate.GetFormattedValue();
            if (!string.IsNullOrEmpty(deathDate))
            {
                builder.Append("，殁于");
                builder.Append(deathDate);
            }

            if (!string.IsNullOrEmpty(Description))
            {
                builder.Append("，【简介：");
                builder.Append(Description);
                builder.Append('】');
            }

            if (!string.IsNullOrEmpty(History))
            {
                builder.Append("，【赞：");
                builder.Append(History);
                builder.Append('】');
            }

            if (!string.IsNullOrEmpty(Annotation))
            {
                builder.Append("，【纲旁注：");
                builder.Append(Annotation);
                builder.Append('】');
            }

            // Children with Gender Male or null count as sons and Female as daughters; any other
            // value appears in neither loop. GroupBy keeps the Ordinal order inside each group,
            // and groups come out by ascending relationship code.
            if (spouse != null && spouse.Children != null)
            {
                foreach (var group in spouse.Children
                    .Where(x => x.Gender == Models.Gender.Male || x.Gender == null)
                    .OrderBy(x => x.Ordinal)
                    .GroupBy(x => x.Relationship)
                    .OrderBy(x => x.Key).ToArray())
                {

                    // 0表示是亲生
                    if (group.Key == 0)
                    {
                        // Only code 0 adds a count before the names. For two such sons named A and
                        // B, the text gets the count from FromNumeric and then A/B.
                        builder.Append("，生子");
                        builder.Append(group.Count().FromNumeric());
                        var names = group.Select(x => x.PuMing).ToArray();
                        builder.Append(string.Join("/", names));
                    }
                    else
                    {
                        // Groups with other codes get the resolver's name plus the son marker and
                        // the names, with no count.
                        builder.Append("，");
                        builder.Append(relationshipResolver(group.Key));
                        builder.Append("子");
                        var names2 = group.Select(x => x.PuMing).ToArray();
                        builder.Append(string.Join("/", names2));
                    }
                }

                // Same grouping as for sons, using the daughter marker.
                foreach (var group in spouse.Children
                    .Where(x => x.Gender == Models.Gender.Female)
                    .OrderBy(x => x.Ordinal)
                    .GroupBy(x => x.Relationship)
                    .OrderBy(x => x.Key).ToArray())
                {

                    // 0表示是亲生
                    if (group.Key == 0)
                    {
                        builder.Append("，生女");
                        builder.Append(group.Count().FromNumeric());
                        var names = group.Select(x => x.PuMing).ToArray();
                        builder.Append(string.Join("/", names));
                    }
                    else
                    {
                        builder.Append("，");
                        builder.Append(relationshipResolver(group.Key));
                        builder.Append("女");
                        var names2 = group.Select(x => x.PuMing).ToArray();
                        builder.Append(string.Join("/", names2));
                    }
                }
            }

            // The appendix always comes last, after the children.
            if (!string.IsNullOrEmpty(Appendix))
            {
                builder.Append("，【后注：");
                builder.Append(Appendix);
                builder.Append('】');
            }

            return builder.ToString();
        }
    }
}
