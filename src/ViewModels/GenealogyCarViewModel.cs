/*
 * Collects genealogy search results into an observable list: SearchAsync runs a GenealogySearcher
 * over the given folder, falling back to a fixed default path when none is passed, and appends
 * each item it yields to Items.
 */
using System.Collections.ObjectModel;
using LorneTro.ViewModels.Internal;

namespace LorneTro.ViewModels;

public class GenealogyCarViewModel : BaseViewModel
{
    public GenealogyCarViewModel() { 
        Items = new ObservableCollection<ItemViewModel>();
    }

    public virtual ObservableCollection<ItemViewModel> GroupByCategory { get; }

    public virtual ObservableCollection<ItemViewModel> Items { get; }

    public virtual void SearchAsync(string location = null)
    {
        location = location ?? @"C:\Users\dranotor\Documents\我的族谱";
        foreach (var item in new GenealogySearcher().SearchAsync(location))  {
            Items.Add(item);
        }
    }
}
