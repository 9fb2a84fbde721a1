/*
 * Holds an exception for an error dialog, exposing its message and stack trace for binding, plus a
 * command that closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using LorneTro.Commands;
using LorneTro.Controllers;
using LorneTro.Controls;
using LorneTro.Data;
using LorneTro.Models;

namespace LorneTro.ViewModels
{
    public class ReportErrorViewModel: BaseViewModel
    {

        private readonly Window dialog;
        private readonly Exception exception;

        public ReportErrorViewModel(Window dialog,Exception exception)
        {
            this.dialog = dialog;
            this.exception = exception;
            this.CloseCommand = new Command(() => dialog.Close());
        }

        /// <summary>
        /// Both texts are null when no exception was given, through the null-conditional operator.
        /// </summary>
        public virtual string Message => this.exception?.Message;
        public virtual string StackTrace => this.exception?.StackTrace;

        public virtual ICommand CloseCommand { get; }
    }
}
