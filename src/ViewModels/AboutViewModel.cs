using System;
using System.Windows;
using System.Windows.Input;
using LorneTro.Commands;

namespace LorneTro.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        private const string copyright = "本计算机程序受著作权法和国际公约的保护，未经授权擅自复制或传播本程序的部分或全部，可能受到严厉的民事或刑事制裁，并将在法律许可的范围内受到最大可能的起诉。";

        private readonly Window dialog;
        private readonly ICommand closeCommand;

        public AboutViewModel(Window dialog)
        {
            this.dialog = dialog;
            this.ProductName = Platform.ProductName;
            this.Copyright = copyright;
            // The version shown is the product version followed by the build in parentheses.
            this.Version = Platform.ProductVersion + " (" + Platform.Build + ")";
            this.OSVersion = Environment.OSVersion.ToString();
            // The label records whether the OS is 64-bit, not whether this process is.
            if(Environment.Is64BitOperatingSystem) {
                this.OSVersion += " (x64)";
            }
            else {
                this.OSVersion += " (x86)";
            }
            // The CLR version is appended straight after the bitness, with no separating space.
            this.OSVersion += "(" + Environment.Version.ToString() + ")";
            this.closeCommand = new Command(() => dialog.Close(), null);
        }

        public virtual string ProductName { get; set; }
        public virtual string Version { get; set; }
        public virtual string OSVersion { get; set; }
        public virtual string Copyright { get; set; }
        public virtual ICommand CloseCommand { get { return closeCommand; } }
    }
}
