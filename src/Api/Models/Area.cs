/*
 * District entry returned by GetAreas: id, code and name.
 */
using Newtonsoft.Json;

namespace LorneTro.Api.Models
{
    public class Area
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

    }
}
