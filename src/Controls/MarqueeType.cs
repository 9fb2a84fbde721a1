/*
 * Directions in which a marquee can scroll its content: up, down, left or right.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LorneTro.Api.Models;
using LorneTro.Utils;
using System.Xml.XPath;

namespace LorneTro.Controls
{
    public enum MarqueeType
    {
        Up,
        Down,
        Left,
        Right
    }
}
