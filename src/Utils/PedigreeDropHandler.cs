/*
 * Handles drag-and-drop moves in the pedigree tree. After the user confirms, the default handler
 * moves the node in the bound collections. The moved member's parent, level and sibling order are
 * then written to the genealogy database in one session. When the target's children are still
 * unloaded, the node is taken back out of the collection instead of being updated in place.
 */
using GongSolutions.Wpf.DragDrop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LorneTro.Controls;
using LorneTro.Controllers;
using System.Windows;
using LorneTro.Models;
using LorneTro.Data;

namespace LorneTro.Utils
{
    class PedigreeDropHandler : DefaultDropHandler
    {
        readonly IShellController controller;
        public PedigreeDropHandler(IShellController controller)
        {
            this.controller = controller;
        }

        public override void Drop(IDropInfo dropInfo)
        {
            // Answering No leaves both the tree and the database untouched.
            if (MessageBox.Show("确定要移动?", "确认", MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.No) return;

            // The default handler moves the item first, so the index and sibling order read below
            // reflect its new position.
            base.Drop(dropInfo);
            var dragItem = dropInfo.Data as MemberNode;
            var dragItemInfo = dragItem.MemberIndex;
            var newParentCollection = dropInfo.TargetCollection as IList;
            var newParentInfo = (dragItem.Parent as MemberNode)?.MemberIndex;
            Member member = null;
            int index = newParentCollection.IndexOf(dragItem);
            bool isChildrenNotLoaded = false;
            // A LoadingNode among the siblings marks children that have not been fetched, so the
            // on-screen order cannot be used for numbering.
            foreach(var item in newParentCollection)
            {
                if (item is LoadingNode)
                {
                    isChildrenNotLoaded = true;
                    break;
                }
            }
            using (var cn = controller.GenealogyDb.OpenSession())
            {                
                member = cn.GetMember(dragItemInfo.Id);
                // A member deleted elsewhere is removed from the tree and reported, and the
                // session closes without flushing.
                if (member == null)
                {
                    newParentCollection.Remove(dragItem);
                    controller.Error("指定的成员不存在, 可能已经被删除", null);
                    return;
                }
                member.ParentId = newParentInfo == null ? (int?)null : newParentInfo.Id;
                if (newParentInfo != null)
                {
                    // Level changes only when there is a parent; a move to the top level keeps the
                    // old level.
                    member.Level = newParentInfo.Level + 1;
                }
                var children = cn.GetChildren(newParentInfo?.Id);

                // 没有子节点
                if (isChildrenNotLoaded || newParentCollection.Count == index + 1)
                {
                    // Appends after the children stored in the database; three stored children
                    // give ordinal 4.
                    member.Ordinal = children.Count + 1;
                }
                else
                {
                    // 子节点排序
                    var list = children.ToDictionary(x=>x.Id);
                    int i = 1;
                    Member node = null;
                    // Renumbers the visible siblings 1, 2, 3 in on-screen order; [A, moved, B]
                    // gives A 1, the moved member 2, B 3. Siblings not found in the database
                    // result still advance the counter.
                    foreach (var child in newParentCollection)
                    {
                        if (child is LoadingNode) continue;
                        var t = child as MemberNode;
                        if (t.MemberIndex.Id == dragItem.MemberIndex.Id)
                        {
                            member.Ordinal = i;
                            i++;
                            continue;
                        }

                        if (list.TryGetValue(t.MemberIndex.Id, out node))
                        {
                            node.Ordinal = i;
                        }
                        i++;
                    }
                }
                // Flush runs inside the using block, so the changes are written before the session
                // is disposed.
                cn.Flush();
            }

            if (isChildrenNotLoaded)
            {
                newParentCollection.Remove(dragItem);
                return;
            }
            if (member != null)
            {
                dragItemInfo.Level = member.Level;
                dragItemInfo.Ordinal = member.Ordinal;
                dragItemInfo.ParentId = member.ParentId;
                // The cached index is copied from the saved member and then invalidated.
                dragItemInfo.Invalidate();
            }
        }

    }
}
