/*
 * Builds a nine-page fixed document off the UI thread and exposes it, with a status title, for
 * binding. CreateCommand starts an STA background thread that runs Create. Each page there is a
 * 400 by 400 FixedPage holding a red RenderTargetCanvas, whose OnRender asks each ZRect in its
 * list to draw. The finished document and the title Completed are then set through a dispatcher
 * Invoke, and each setter raises PropertyChanged.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using LorneTro.Commands;

namespace LorneTro.ViewModels
{
    public class DocumentViewModel2 : BaseViewModel
    {
        /// <summary>
        /// 渲染目标
        /// </summary>
        private class RenderTargetCanvas : Canvas
        {
            private readonly IEnumerable<ZRect> contents;
            public RenderTargetCanvas()
            { }

            public RenderTargetCanvas( IEnumerable<ZRect> contents)
            {
                this.contents = contents;
            }
            /// <summary>
            /// Draws the base background first, so each item's drawing lands on top of the red
            /// fill.
            /// </summary>
            protected override void OnRender(DrawingContext dc)
            {
                base.OnRender(dc);
                foreach (var item in contents)
                {
                    item.Render(dc);

                }
            }
        }
        private class ZRect
        {
            public virtual Rect Bounds { get; set; }

            /// <summary>
            /// Draws the same blue 2-pixel line from (10,10) to (200,200), whatever Bounds holds.
            /// </summary>
            public virtual void Render(DrawingContext dc)
            {
                var pen = new Pen(Brushes.Blue, 2);
                dc.DrawLine(pen, new Point(10, 10), new Point(200, 200));
            }
        }



        public DocumentViewModel2(Window window)
        {
            title = "test";
            document = new FixedDocument();
            CreateCommand = new RelayCommand(args =>
            {
                Title = "Generating";
                var thread = new Thread(ThreadProc);
                // WPF elements such as Canvas and FixedPage must be created on an STA thread.
                // IsBackground keeps this thread from holding the process open.
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
            });
        }


        private void ThreadProc()
        {
            var doc = Create();
            Action upd = () =>
            {
                Document = doc;
                Title = "Completed";
            };
            Dispatcher.CurrentDispatcher.Invoke(upd);
        }

        private FixedDocument Create()
        {
            var view = new DrawingVisual();
            var render = new List<object>();
            view.RenderOpen().Close();
             
            var doc = new FixedDocument();

            // i runs from 1 to 9, giving nine pages, each with one canvas holding a single ZRect.
            for (int i = 1; i < 10; i++)
            {
                var f = new RenderTargetCanvas(new[] {
            new ZRect()
        });
                f.Width = 400;
                f.Height = 400;
                f.Background = Brushes.Red;

                var p = new FixedPage();
                p.Width = 400;
                p.Height = 400;
                p.Children.Add(f);

                var pageContent = new PageContent();
                ((IAddChild)pageContent).AddChild(p);
                doc.Pages.Add(pageContent);
            }
            return doc;
        }





      
        private FixedDocument document;
        public virtual FixedDocument Document { get => document; set
            {
                document = value;
                OnPropertyChanged(nameof(Document));

            }
        }
        private string title;
        public virtual string Title
        {
            get => title; 
            set { title = value;
                OnPropertyChanged(nameof(Title));
            }
        } 


        public virtual ICommand CreateCommand { get; }
    }
}
