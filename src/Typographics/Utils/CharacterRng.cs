/*
 * Immutable pairing of one character with the WPF point where it is placed.
 */
using System.Windows;

namespace LorneTro.Typographics.Utils
{
    public class CharacterRng
    {
        public CharacterRng(char ch, Point location)
        {
            Char = ch;
            Location = location;
        }

        public char Char { get; }

        public Point Location { get; }
    }
}
