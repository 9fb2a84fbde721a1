using System.Windows.Controls;

namespace LorneTro.Typographics.Controls
{
    /// <summary>
    /// Section title of the typographic option panels; Header holds the title text.
    /// </summary>
    public class TitleControl : HeaderedContentControl
    {
    }
}
