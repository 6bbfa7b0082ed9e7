// Stand-in for WPF's System.Windows.Media.Color, which these machines do not have: it only
// holds the red, green and blue that Gene.Color makes it from.
namespace System.Windows.Media
{
    public struct Color
    {
        public byte R { get; private set; }

        public byte G { get; private set; }

        public byte B { get; private set; }

        public static Color FromRgb(byte r, byte g, byte b)
        {
            return new Color { R = r, G = g, B = b };
        }
    }
}
