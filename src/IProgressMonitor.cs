using System;

namespace LorneTro
{
    /// <summary>
    /// 进度监控器
    /// </summary>
    public interface IProgressMonitor : IDisposable
    {
        /// <summary>
        /// 是否已经取消
        /// </summary>
        /// <value><c>true</c> if this instance is cancelled; otherwise, <c>false</c>.</value>
        bool IsCancelled { get; }
        /// <summary>
        /// 进度
        /// </summary>
        /// <value>The progress.</value>
        double Progress { get; set; }

        /// <summary>
        /// 创建子任务
        /// </summary>
        /// <param name="workAmount">Work amount.</param>
        IProgressMonitor CreateSubTask(double workAmount = 0);

        /// <summary>
        /// Name of the running task, settable so long work can relabel its current step.
        /// </summary>
        string TaskName { get; set; }

        bool ShowingDialog { get; set; }
    }
}
