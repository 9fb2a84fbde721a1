/*
 * Tracks a named task and a tree of sub-tasks for progress display. A root monitor is built with a
 * controller and a task name. CreateSubTask builds children that keep a Parent link and share the
 * same controller. Changes to the sub-task collection and to the task name run as delegates passed
 * to controller.Invoke. Dispose detaches a monitor from its parent's collection, or from the
 * controller when it is a root.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using LorneTro.Controllers;

namespace LorneTro
{
    /// <summary>
    /// 任务进度监视器
    /// </summary>
    class DefaultProgressMonitor : IProgressMonitor
    {
        /// <summary>
        /// Observable so bound views see additions and removals; in this class it is only changed
        /// inside delegates passed to controller.Invoke.
        /// </summary>
        readonly ObservableCollection<IProgressMonitor> subTasks = new ObservableCollection<IProgressMonitor>();
        readonly ShellController controller;
        string taskName;

        /// <summary>
        /// Initializes a new instance of <see cref="DefaultProgressMonitor"/>.
        /// </summary>
        public DefaultProgressMonitor(ShellController controller, string taskName)
        {
            this.taskName = taskName;
            this.controller = controller;
        }

        /// <summary>
        /// Used only by CreateSubTask; the child's task name starts as null until TaskName is set.
        /// </summary>
        protected DefaultProgressMonitor(DefaultProgressMonitor parent, ShellController controller)
        {
            this.Parent = parent;
            this.controller = controller;
        }

        public DefaultProgressMonitor Parent { get; set; }

        /// <summary>
        /// Gets子任务列表
        /// </summary>
        public virtual IEnumerable<IProgressMonitor> SubTasks
        {
            get
            {
                return this.subTasks;
            }
        }

        /// <summary>
        /// 获取一个值，指示任务是否已经被取消
        /// </summary>
        public bool IsCancelled { get { return false; } }

        /// <summary>
        /// 获取或设置进度（取值范围：0-1.0）
        /// </summary>
        public double Progress { get; set; }

        public string TaskName
        {
            get { return this.taskName; }
            set
            {
                // Setting the current value again returns early, so no Invoke call is made and no
                // PropertyChanged event is raised.
                if (this.taskName == value)
                    return;

                // Both the field update and the event run inside the invoked delegate, so
                // listeners see the new name exactly when the event fires.
                this.controller.Invoke((Action)(() =>
                {
                    this.taskName = value;

                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("TaskName"));
                }));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DefaultProgressMonitor"/> is showing.
        /// </summary>
        public bool ShowingDialog { get; set; }

        /// <summary>
        /// 属性改变事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 创建子任务
        /// </summary>
        /// <param name="workAmount">Work amount.</param>
        public IProgressMonitor CreateSubTask(double workAmount = 0)
        {
            // The child is created and returned even though adding it to the collection is handed
            // off to the controller.
            DefaultProgressMonitor sub = new DefaultProgressMonitor(this, controller);
            this.controller.Invoke((Action)(() =>
            {
                this.subTasks.Add(sub);
            }));

            return sub;
        }

        public void Dispose()
        {
            controller.Invoke((Action)(() =>
            {
                // A sub-task removes itself from its parent's collection; a root is handed back to
                // the controller.
                if (this.Parent != null)
                {
                    this.Parent.subTasks.Remove(this);
                }
                else
                {
                    controller.Remove(this);
                }
            }));
        }
    }
}
