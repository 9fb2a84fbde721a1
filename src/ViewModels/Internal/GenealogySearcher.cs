/*
 * Lists the .zpx files in one directory, newest created first, as item view models flagged as
 * loading. It then starts one background task per item to run Process on it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace LorneTro.ViewModels.Internal
{
    public class GenealogySearcher
    {
        public virtual IList<ItemViewModel> SearchAsync(string path)
        {
            List<ItemViewModel> items = new List<ItemViewModel>();
            DirectoryInfo ds = new DirectoryInfo(path);

            foreach (var file in ds.GetFiles("*.zpx")
                .OrderByDescending(x => x.CreationTime).ToArray())
            {
                var item = new ItemViewModel();
                item.IsLoading = true;
                item.Subject = file.Name;
                item.FileName = file.FullName;
                item.Created = file.CreationTime;

                items.Add(item);
            }

            // The list is returned without waiting for these tasks, so IsLoading changes on worker
            // threads after the caller already holds the items.
            items.ForEach(vm =>
            {
                Task.Factory.StartNew(() => { Process(vm); });
            });

            return items;
        }

        protected virtual void Process(ItemViewModel item)
        {
            item.IsLoading = false;
        }
    }
}
