using System.Windows;

using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Models
{
}
