using System;
using System.Windows;
using LorneTro.Controls;
using LorneTro.Data;

namespace LorneTro.Controllers
{
    /// <summary>
    /// Shell中的操作
    /// </summary>
    public interface IShellController
    {
        /// <summary>
        /// 启动
        /// </summary>
        void Start();

        /// <summary>
        /// 回到首页
        /// </summary>
        void Home();

        /// <summary>
        /// 获取族谱数据库
        /// </summary>
        /// <value>The genealogy db.</value>
        GenealogyDb GenealogyDb { get; }

        /// <summary>
        /// 获取族谱目录树
        /// </summary>
        /// <value>The tree.</value>
        ViewModels.FamilyTreeViewModel Tree { get; }

        /// <summary>
        /// 获取当前工作区
        /// </summary>
        /// <value>The workspace.</value>
        ViewModels.WorkspaceViewModel Workspace { get; }

        /// <summary>
        /// 获取照片管理器
        /// </summary>
        /// <value>The photos.</value>
        ViewModels.PhotosViewModel Photos { get; }

        /// <summary>
        /// 获取窗口
        /// </summary>
        /// <value>The window.</value>
        Window Window { get; }

        /// <summary>
        /// Runs action with no arguments; the overload below passes arguments through.
        /// </summary>
        void Invoke(Action action);

        /// <summary>
        /// The arguments are handed to the delegate, and params lets callers list them inline.
        /// </summary>
        void Invoke(Delegate @delegate, params object[] arguments);

        /// <summary>
        /// The action gets an IProgressMonitor for reporting Progress and checking IsCancelled;
        /// taskName names the task.
        /// </summary>
        void BeginAction(Action<IProgressMonitor> action, string taskName);

        /// <summary>
        /// 退出
        /// </summary>
        void Exit();

        /// <summary>
        /// 关闭
        /// </summary>
        void Close();

        /// <summary>
        /// 打开
        /// </summary>
        void Open();

        /// <summary>
        /// 从启动页打开
        /// </summary>
        /// <param name="fileName">File name.</param>
        void OpenFromStart(string fileName);

        void Upgrade();

        /// <summary>
        /// 新建
        /// </summary>
        void New();

        /// <summary>
        /// 新建
        /// </summary>
        void New(string fileName);

        /// <summary>
        /// 编辑指定的节点
        /// </summary>
        /// <param name="memberNode">Member node.</param>
        void Edit(MemberNode memberNode);

        /// <summary>
        /// 修复目录
        /// </summary>
        void RepairLevel();

        /// <summary>
        /// 重新整理
        /// </summary>
        void Rearrage();

        /// <summary>
        /// 删除选中的成员
        /// </summary>
        void Delete();

        /// <summary>
        /// 显示错误信息
        /// </summary>
        void Error(string message, Exception exception = null);

        /// <summary>
        /// Counterpart of Error for ordinary messages; it takes no exception.
        /// </summary>
        void Information(string message);

        /// <summary>
        /// 显示询问对话框
        /// </summary>
        /// <returns>The question.</returns>
        /// <param name="message">Message.</param>
        bool AskQuestion(string message);

        /// <summary>
        /// 刻印工具
        /// </summary>
        void Typographics();

        /// <summary>
        /// 图片浏览器
        /// </summary>
        void ImageExplorer();

        /// <summary>
        /// 打印
        /// </summary>
        void Print();

        /// <summary>
        /// 地址查询
        /// </summary>
        void AddressSearch();

        /// <summary>
        /// 阳历转中国农历
        /// </summary>
        void DateConverter();

        /// <summary>
        /// 九族查询
        /// </summary>
        void NineNationality();

        /// <summary>
        /// 官位查询
        /// </summary>
        void OfficialPosition();

        /// <summary>
        /// 寻根觅祖
        /// </summary>
        void Search();

        /// <summary>
        /// 行第生字辈编辑器
        /// </summary>
        void HangEdit();

        /// <summary>
        /// 属性面板
        /// </summary>
        void Properties();

        /// <summary>
        /// 会员资料管理
        /// </summary>
        void UserProfile();

        /// <summary>
        /// 选项
        /// </summary>
        void Options();
        /// <summary>
        /// 关于我们
        /// </summary>
        void About();
        /// <summary>
        /// 跳转到网站
        /// </summary>
        void WebSite();

        void Stat();
    }
}
