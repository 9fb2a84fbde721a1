/*
 * Writes an edited member's PuMing and photo back to the database: Update loads the stored member
 * by the view model's Id, copies the values onto it and saves the context in the same call.
 */
using LorneTro.Data;
using LorneTro.Models;
using LorneTro.Utils;

namespace LorneTro.ViewModels
{
    internal class MemberUpdater : IMemberUpdater
    {
        private readonly MemberViewModel viewModel;

        private readonly GenealogyDbContext context;

        public MemberUpdater(MemberViewModel viewModel, GenealogyDbContext context) {
            this.viewModel = viewModel;
            this.context = context;
        }

        public void Update()
        {
            var member = context.Members.Find(viewModel.Id);
            member.PuMing = viewModel.PuMing;
            // A null photo blanks the existing avatar's bytes but keeps the avatar object; a
            // non-null photo reuses the existing avatar when there is one and otherwise attaches a
            // new ByteArray.
            if (viewModel.Photo == null)
            {
                if (member.Avatar != null) {
                    member.Avatar.Value = null;
                } 
            }
            else if (member.Avatar != null)
            {
                member.Avatar.Value = viewModel.Photo;
            }
            else
            {
                member.Avatar = new ByteArray { Value = viewModel.Photo };
            }
            context.SaveChanges();
        }
    }
}
