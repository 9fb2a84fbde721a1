// Stand-in for GongSolutions.Wpf.DragDrop, which no registry here serves: the drop target
// interface, the drop information and the default handler that moves the dragged item from its
// collection into the target collection at the insert index.
using System.Collections;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropInfo
    {
        object Data { get; }

        IEnumerable SourceCollection { get; }

        IEnumerable TargetCollection { get; }

        int InsertIndex { get; }
    }

    public interface IDropTarget
    {
        void Drop(IDropInfo dropInfo);
    }

    public class DropInfo : IDropInfo
    {
        public DropInfo(object data, IEnumerable sourceCollection, IEnumerable targetCollection, int insertIndex)
        {
            Data = data;
            SourceCollection = sourceCollection;
            TargetCollection = targetCollection;
            InsertIndex = insertIndex;
        }

        public object Data { get; }

        public IEnumerable SourceCollection { get; }

        public IEnumerable TargetCollection { get; }

        public int InsertIndex { get; }
    }

    public class DefaultDropHandler : IDropTarget
    {
        public virtual void Drop(IDropInfo dropInfo)
        {
            var source = dropInfo.SourceCollection as IList;
            var target = dropInfo.TargetCollection as IList;
            if (dropInfo.Data == null || target == null) return;
            int index = dropInfo.InsertIndex;
            if (source != null)
            {
                int oldIndex = source.IndexOf(dropInfo.Data);
                if (oldIndex >= 0)
                {
                    source.RemoveAt(oldIndex);
                    if (source == target && oldIndex < index) index--;
                }
            }
            if (index < 0 || index > target.Count) index = target.Count;
            target.Insert(index, dropInfo.Data);
        }
    }
}
