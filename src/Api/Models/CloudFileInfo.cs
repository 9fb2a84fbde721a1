/*
 * Describes one cloud-stored file, with snake_case fields bound straight from JSON and two command
 * slots for per-file actions.
 */
using System.Windows;
using System.Windows.Input;
using LorneTro.Commands;
using LorneTro.Typographics.Utils;

namespace LorneTro.Api.Models
{
    public class CloudFileInfo
    {
        public int id { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string file_name { get; set; }

        /// <summary>
        /// 文件大小
        /// </summary>
        public string file_size { get; set; }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string file_path { get; set; }

        public string create_time { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public string version { get; set; }

        /// <summary>
        /// Per-entry download command, so each listed file carries its own action.
        /// </summary>
        public ICommand DownloadCommand { get; set; }

        /// <summary>
        /// Per-entry delete command, paired with DownloadCommand.
        /// </summary>
        public ICommand DeleteCommand { get; set; }
    }
}
