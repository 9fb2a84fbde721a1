/*
 * Holds one package record; property names match the snake_case JSON keys directly.
 */
namespace LorneTro.Api.Models
{
    public class AppPackageInfo
    {
        public string file_path { get; set; }

        public string version { get; set; }

        public string file_name { get; set; }

        public string commit { get; set; }

        public string create_time { get; set; }
    }
}
