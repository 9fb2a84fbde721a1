/*
 * Applies parsed quick-input tokens to a member and its spouses and children. Execute resets the
 * spouse state, clears the member's text fields and visits each token. Person tokens write to the
 * member until a spouse token appears and to that spouse afterwards, while boy and girl tokens
 * collect RelatedChild entries tagged with the current spouse. Execute then swaps the workspace's
 * spouse items on the UI thread through Controller.Invoke. ExecutePostAction must follow: it
 * deletes dropped spouses, matches collected children to stored ones by PuMing, inserts or
 * renumbers them, flushes the session and refreshes the view.
 */
using System.Windows.Controls;
using LorneTro.Data;
using LorneTro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace LorneTro.ViewModels.Internal
{
    class QuickInputUpdater : ITokenVisitor
    {
        /// <summary>
        /// Ids of stored spouses missing from the latest input; computed by Execute and consumed by
        /// ExecutePostAction.
        /// </summary>
        private List<int> spousesToRemove;
        /// <summary>
        /// Spouse that the following person tokens apply to; null means the member itself.
        /// </summary>
        private SpouseViewModel lastSpouse;
        /// <summary>
        /// One-based position handed to each spouse token in turn; only newly created spouses store
        /// it.
        /// </summary>
        private int spouseOrdinal;
        /// <summary>
        /// Filled by the boy and girl visits and read by ExecutePostAction. Execute does not reset
        /// these lists, unlike the spouse state.
        /// </summary>
        private List<RelatedChild> boys = new List<RelatedChild>();
        private List<RelatedChild> girls = new List<RelatedChild>();
        private List<SpouseViewModel> spouses;
        private readonly WorkspaceViewModel viewModel;
        private ISession session;

        public QuickInputUpdater(WorkspaceViewModel viewModel)
        {
            this.viewModel = viewModel;
        }

        public virtual void Execute(ISession session, IEnumerable<Token> tokens)
        {
            this.session = session;

            lastSpouse = null;
            spouseOrdinal = 1;
            spouses = new List<SpouseViewModel>();
            PersonViewModel source = Source;
            // Source is the member here because lastSpouse was just cleared. Only the free-text
            // fields are cleared; PuMing and the dates keep their values unless a token sets them.
            source.Name = null;
            source.Annotation = null;
            source.Description = null;
            source.Appendix = null;
            source.History = null;

            // Token order matters: person tokens after a spouse token go to that spouse, and child
            // tokens take the most recent spouse as mother.
            foreach (var token in tokens)
            {
                token.Accept(this);
            }

            var allSpouseItems = viewModel.Items.OfType<SpouseViewModel>().ToList();
            // Shown spouses with Id > 0, minus those that reappear in the parsed list; only Id > 0
            // counts as stored.
            var spousesToRemove = allSpouseItems.Where(x => x.Id > 0).Select(x => x.Id).ToList();
            var itemsToUpdate = spouses.Where(x => x.Id > 0).Select(x => x.Id).ToList();
            spousesToRemove.RemoveAll(x => itemsToUpdate.Contains(x));
            this.spousesToRemove = spousesToRemove;

            viewModel.Controller.Invoke(() =>
            {
                // All spouse items are removed and re-added, so the workspace follows the input
                // order.
                allSpouseItems.ForEach(x => viewModel.Items.Remove(x));

                foreach (var spouse in spouses)
                {
                    viewModel.Items.Add(spouse);
                }

                viewModel.ActiveItem = viewModel.MemberViewModel;
            });
        }

        public virtual void ExecutePostAction()
        {
            // Deletes are flushed before the children are handled.
            if (spousesToRemove != null && spousesToRemove.Count > 0)
            {
                spousesToRemove.ForEach(sid => 
                {
                    var spouse = session.FindSpouse(sid);
                    if (spouse != null)
                    {
                        session.Remove(spouse);
                    }
                });

                session.Flush();
            }

            // Maps each shown spouse's PuMing to its Id so children's mothers can be resolved;
            // with duplicate names, the last one wins.
            var puming2Spouse = new Dictionary<string, int>();
            foreach (var spouse in viewModel.Items.OfType<SpouseViewModel>())
            {
                puming2Spouse[spouse.PuMing] = spouse.Id;
            }

            var memberId = viewModel.MemberViewModel.Id;
            // Stored children keyed by PuMing; a repeated name keeps the last child.
            var children = session.GetChildren(memberId);
            var puming2Member = new Dictionary<string, Models.Member>();
            foreach (var child in children)
            {
                puming2Member[child.PuMing] = child;
            }

            var childrenToInsert = new List<Models.Member>();

            int newOrdinal = 1, motherId;

            // Boys come first, then girls, so every boy is numbered before any girl. For example,
            // two boys and one girl get ordinals 1, 2 and 3.
            var tempAllChild = new List<RelatedChild>(boys);
            tempAllChild.AddRange(girls);

            Models.Member member = null;
            foreach (var child in tempAllChild)
            {
                child.Ordinal = newOrdinal++;

                // A known name updates the stored child in place. The mother changes only when the
                // named spouse is found; otherwise the old MotherId stays.
                if (puming2Member.TryGetValue(child.Name, out member))
                {
                    member.Relationship = (int)child.Relationship;
                    member.Gender = (Models.Gender)child.Gender;
                    member.Ordinal = child.Ordinal;

                    if (child.Mother != null && puming2Spouse.TryGetValue(child.Mother, out motherId))
                    {
                        member.MotherId = motherId;
                    }
                }
                else
                {
                    // An unknown name becomes a new child one level below the member, with the
                    // member as parent.
                    var dbMember = new Models.Member();

                    if (child.Mother != null && puming2Spouse.TryGetValue(child.Mother, out motherId))
                    {
                        dbMember.MotherId = motherId;
                    }

                    dbMember.PuMing = child.Name;
                    dbMember.Relationship = (int)child.Relationship;
                    dbMember.Level = viewModel.MemberViewModel.Level + 1;
                    dbMember.ParentId = viewModel.MemberViewModel.Id;
                    dbMember.Gender = (Models.Gender)child.Gender;
                    dbMember.Ordinal = child.Ordinal;

                    childrenToInsert.Add(dbMember);
                }
            }

            childrenToInsert.ForEach(child => session.Add(child));

            // Stored children the input no longer names are kept, moved after the listed ones and
            // detached from any mother. With three listed children, an unlisted one gets ordinal
            // 4.
            newOrdinal = tempAllChild.Count + 1;
            var tempAllChildPuming = tempAllChild.Select(x => x.Name).ToList();
            foreach (var child in children)
            {
                if (!tempAllChildPuming.Contains(child.PuMing))
                {
                    child.Ordinal = newOrdinal;
                    child.Level = viewModel.MemberViewModel.Level + 1;
                    child.MotherId = null;
                    newOrdinal++;
                }
            }



            // This flush saves the inserts and in-place changes before the member is reloaded for
            // the view.
            session.Flush();

            var refreshedMember = session.GetMemberWithRelatedObjects(viewModel.MemberViewModel.Id);
            viewModel.Controller.Invoke(() =>
            {
                viewModel.InvalidateQuickInputItems(refreshedMember);
            });
        }

        private PersonViewModel Source
        {
            // Current target of person tokens: the last spouse if any, otherwise the member.
            get { return (PersonViewModel)lastSpouse ?? viewModel.MemberViewModel; }
        }

        void ITokenVisitor.Visit(PuMingToken token)
        {
            // PuMing is cut to its first 10 characters.
            if (token.Text.Length > 10)
            {
                Source.PuMing = token.Text.Substring(0, 10);
            }
            else
            {
                Source.PuMing = token.Text;
            }
        }

        void ITokenVisitor.Visit(NameToken token)
        {
            Source.Name = token.Text;
        }

        void ITokenVisitor.Visit(BirthDateToken token)
        {
            // The raw token text is stored with the Custom date format.
            Source.BirthDate.SetValue(DateFormat.Custom, token.Text);
        }

        void ITokenVisitor.Visit(DeathDateToken token)
        {
            Source.DeathDate.SetValue(DateFormat.Custom, token.Text);
        }

        void ITokenVisitor.Visit(BoysToken token)
        {
            // Segments are split on /, with empty ones dropped; no segments means no children are
            // added.
            var texts = token.Text.Split('/');
            texts = texts.Where(x => !string.IsNullOrEmpty(x)).ToArray();
            if (texts.Length == 0)
            {
                return;
            }

            // With Relationship 0, the first segment must start with the number of names, as
            // Arabic digits or the StringUtility.FromNumeric form, and that prefix is stripped.
            // For example, 2张三/李四 gives 张三 and 李四.
            if (token.Relationship == 0)
            {
                var numeric = texts.Length;
                var converted = StringUtility.FromNumeric(numeric);
                var countDigits = numeric.ToString();
                if (texts[0].StartsWith(countDigits))
                {
                    texts[0] = texts[0].Substring(countDigits.Length);
                }
                else if (texts[0].StartsWith(converted))
                {
                    texts[0] = texts[0].Substring(converted.Length);
                }
                else 
                {
                    throw new Exception("无效的【生】子格式: " + token.Text);
                }

            }

            foreach (var text in texts)
            {
                // The mother is the last spouse's PuMing, or null before any spouse token.
                var relatedChild = new RelatedChild(text, Models.Gender.Male, token.Relationship);
                if (lastSpouse != null)
                {
                    relatedChild.Mother = lastSpouse.PuMing;
                }

                boys.Add(relatedChild);
            }
            
        }

        void ITokenVisitor.Visit(GirlsToken token)
        {
            var texts = token.Text.Split('/');
            texts = texts.Where(x => !string.IsNullOrEmpty(x)).ToArray();
            if (texts.Length == 0)
            {
                return;
            }

            if (token.Relationship == 0)
            {
                // Same count-prefix rule as for boys, with its own error text.
                var numeric = texts.Length;
                var converted = StringUtility.FromNumeric(numeric);
                var countDigits = numeric.ToString();
                if (texts[0].StartsWith(countDigits))
                {
                    texts[0] = texts[0].Substring(countDigits.Length);
                }
                else if (texts[0].StartsWith(converted))
                {
                    texts[0] = texts[0].Substring(converted.Length);
                }
                else 
                {
                    throw new Exception("无效的【生】女格式: " + token.Text);
                }
            }
            foreach (var text in texts)
            {
                var relatedChild = new RelatedChild(text, Models.Gender.Female, token.Relationship);
                relatedChild.Mother = lastSpouse == null ? null : lastSpouse.PuMing;
                girls.Add(relatedChild);
            }
        }

        void ITokenVisitor.Visit(SpouseToken token)
        {
            // Quick input cannot tell apart two spouses with the same PuMing, so more than one
            // match stops the run.
            if (viewModel.Items.OfType<SpouseViewModel>().Where(x => x.PuMing == token.Text).Count() > 1)
            {
                throw new Exception("配偶[" + token.Text + "]存在重名, 请切换到常规录入模式进行编辑");
            }
            // An existing spouse item is reused, so its Id is kept and it is left out of the
            // delete list.
            lastSpouse = viewModel.Items.OfType<SpouseViewModel>().Where(x => x.PuMing == token.Text).SingleOrDefault();

            if (lastSpouse == null)
            {
                var spouse = new Models.Spouse();
                spouse.PuMing = token.Text;
                spouse.Relationship = token.Spouseship;
                spouse.OwnerId = viewModel.MemberViewModel.Id;
                spouse.Ordinal = spouseOrdinal;

                // The view model is created on the UI thread. The spouses.Add below reads
                // lastSpouse, so it relies on the delegate having run by the time Invoke returns.
                viewModel.Controller.Invoke(() =>
                {
                    lastSpouse = new SpouseViewModel(spouse, viewModel.Spouseships, viewModel.GetSpouseshipName);
                });

            }
            else
            {
                // A reused spouse loses its text fields, the same reset Execute applies to the
                // member.
                lastSpouse.Name = null;
                lastSpouse.Annotation = null;
                lastSpouse.Description = null;
                lastSpouse.History = null;
                lastSpouse.Appendix = null;
            }

            spouses.Add(lastSpouse);

            // Incremented for reused spouses too, so a new spouse's ordinal is its position among
            // all spouse tokens.
            spouseOrdinal++;
        }

        void ITokenVisitor.Visit(DescriptionToken token)
        {
            if (viewModel.FormatDescriptionDate)
            {
                // When the workspace option is on, era-year dates in the text gain the Gregorian
                // year and stem-branch pair.
                Source.Description = DescriptionUtility.CheckDate(token.Text);
            }
            else
            {
                Source.Description = token.Text;
            }
            
        }

        void ITokenVisitor.Visit(HistoryToken token)
        {
            Source.History = token.Text;
        }

        void ITokenVisitor.Visit(AnnotationToken token)
        {
            Source.Annotation = token.Text;
        }

        void ITokenVisitor.Visit(AppendixToken token)
        {
            Source.Appendix = token.Text;
        }


    }

    /// <summary>
    /// One child named in the input. Name, Gender and Relationship are fixed at construction, while
    /// Mother is set during parsing and Ordinal in ExecutePostAction.
    /// </summary>
    public class RelatedChild
    {
        public RelatedChild(string name, Models.Gender gender, int relationship = 0)
        {
            this.Name = name;
            this.Gender = gender;
            this.Relationship = relationship;
        }

        public Models.Gender Gender { get; private set; }

        public string Mother { get; set; }

        public int Ordinal { get; set; }

        public string Name { get; private set; }

        public int Relationship { get; private set; }
    }
}
