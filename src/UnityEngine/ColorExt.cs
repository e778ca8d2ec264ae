/*
 * Supplies named colours as static properties, each decoding a packed 32-bit constant into a Color
 * through ColorFromUINT. Because the class sits in namespace UnityEngine, Color here is Unity's
 * struct with 0-to-1 float channels, not the XNA type brought in by the using. Hex literals read
 * alpha, blue, green, red from left to right, so the last two digits are red.
 */
using Microsoft.Xna.Framework;

namespace UnityEngine
{
    public class ColorExt
    {
        /// <summary>
        /// This is a shared scratch value that every getter overwrites. Color is a struct, so each
        /// caller receives its own copy of the result.
        /// </summary>
        static Color temp;

        /// <summary>
        /// Bits 0–7 become red, bits 8–15
        /// green, bits 16–23 blue and bits 24–31 alpha. Each channel is byte / 255, so 0xff0000ff
        /// gives r = 1, g = 0, b = 0, a = 1.
        /// </summary>
        static Color ColorFromUINT(uint packedValue)
        {
            byte g_byte = (byte)(packedValue >> 8);
            byte r_byte = (byte)packedValue;
            byte b_byte = (byte)(packedValue >> 16);
            byte a_byte = (byte)(packedValue >> 24);
            // Dividing by 255f forces float division; integer division would leave each channel at
            // either 0 or 1.
            temp.r = r_byte / 255f;
            temp.g = g_byte / 255f;
            temp.b = b_byte / 255f;
            temp.a = a_byte / 255f;
            return temp;
        }

        #region XNA Colors

        public static Color TransparentBlack
        {
            // All four bytes are 0, so alpha is 0 as well: fully transparent, unlike Black, which
            // has alpha 1.
            get { return ColorFromUINT(0); }
        }

        public static Color Transparent
        {
            // Same packed value as TransparentBlack.
            get { return ColorFromUINT(0); }
        }
        

        public static Color AliceBlue
        {
            // r = 240/255 ≈ 0.941, g = 248/255 ≈ 0.973, b = 1.
            get { return ColorFromUINT(0xfffff8f0); }
        }

        public static Color AntiqueWhite
        {
            get { return ColorFromUINT(0xffd7ebfa); }
        }

        public static Color Aqua
        {
            // r = 0 with g and b at 1; Cyan returns the identical value.
            get { return ColorFromUINT(0xffffff00); }
        }

        public static Color Aquamarine
        {
            get { return ColorFromUINT(0xffd4ff7f); }
        }

        public static Color Azure
        {
            get { return ColorFromUINT(0xfffffff0); }
        }

        public static Color Beige
        {
            get { return ColorFromUINT(0xffdcf5f5); }
        }

        public static Color Bisque
        {
            get { return ColorFromUINT(0xffc4e4ff); }
        }

        public static Color Black
        {
            // Only the alpha byte is set, giving r = g = b = 0 and a = 1.
            get { return ColorFromUINT(0xff000000); }
        }

        public static Color BlanchedAlmond
        {
            get { return ColorFromUINT(0xffcdebff); }
        }

        public static Color Blue
        {
            // The 0xff in bits 16–23 makes b = 1, with r and g at 0.
            get { return ColorFromUINT(0xffff0000); }
        }

        public static Color BlueViolet
        {
            get { return ColorFromUINT(0xffe22b8a); }
        }

        public static Color Brown
        {
            // Red byte 0xa5 gives r ≈ 0.647, while g and b are both 0x2a ≈ 0.165.
            get { return ColorFromUINT(0xff2a2aa5); }
        }

        public static Color BurlyWood
        {
            get { return ColorFromUINT(0xff87b8de); }
        }

        public static Color CadetBlue
        {
            get { return ColorFromUINT(0xffa09e5f); }
        }

        public static Color Chartreuse
        {
            // r = 127/255 ≈ 0.498, g = 1, b = 0.
            get { return ColorFromUINT(0xff00ff7f); }
        }

        public static Color Chocolate
        {
            get { return ColorFromUINT(0xff1e69d2); }
        }

        public static Color Coral
        {
            get { return ColorFromUINT(0xff507fff); }
        }

        public static Color CornflowerBlue
        {
            // r = 100/255 ≈ 0.392, g = 149/255 ≈ 0.584, b = 237/255 ≈ 0.929.
            get { return ColorFromUINT(0xffed9564); }
        }

        public static Color Cornsilk
        {
            get { return ColorFromUINT(0xffdcf8ff); }
        }

        public static Color Crimson
        {
            // r = 220/255 ≈ 0.863, g = 20/255 ≈ 0.078, b = 60/255 ≈ 0.235.
            get { return ColorFromUINT(0xff3c14dc); }
        }

        public static Color Cyan
        {
            // Same packed value as Aqua.
            get { return ColorFromUINT(0xffffff00); }
        }

        public static Color DarkBlue
        {
            // Only blue is set, at 139/255 ≈ 0.545.
            get { return ColorFromUINT(0xff8b0000); }
        }

        public static Color DarkCyan
        {
            get { return ColorFromUINT(0xff8b8b00); }
        }

        public static Color DarkGoldenrod
        {
            get { return ColorFromUINT(0xff0b86b8); }
        }

        public static Color DarkGray
        {
            // All three colour bytes are 0xa9, so r = g = b ≈ 0.663, lighter than Gray at 0.502.
            get { return ColorFromUINT(0xffa9a9a9); }
        }

        public static Color DarkGreen
        {
            // g = 100/255 ≈ 0.392, with r and b at 0.
            get { return ColorFromUINT(0xff006400); }
        }

        public static Color DarkKhaki
        {
            get { return ColorFromUINT(0xff6bb7bd); }
        }

        public static Color DarkMagenta
        {
            get { return ColorFromUINT(0xff8b008b); }
        }

        public static Color DarkOliveGreen
        {
            get { return ColorFromUINT(0xff2f6b55); }
        }

        public static Color DarkOrange
        {
            get { return ColorFromUINT(0xff008cff); }
        }

        public static Color DarkOrchid
        {
            get { return ColorFromUINT(0xffcc3299); }
        }

        public static Color DarkRed
        {
            // r = 139/255 ≈ 0.545, the same level DarkBlue uses for blue.
            get { return ColorFromUINT(0xff00008b); }
        }

        public static Color DarkSalmon
        {
            get { return ColorFromUINT(0xff7a96e9); }
        }

        public static Color DarkSeaGreen
        {
            get { return ColorFromUINT(0xff8bbc8f); }
        }

        public static Color DarkSlateBlue
        {
            get { return ColorFromUINT(0xff8b3d48); }
        }

        public static Color DarkSlateGray
        {
            get { return ColorFromUINT(0xff4f4f2f); }
        }

        public static Color DarkTurquoise
        {
            get { return ColorFromUINT(0xffd1ce00); }
        }

        public static Color DarkViolet
        {
            get { return ColorFromUINT(0xffd30094); }
        }

        public static Color DeepPink
        {
            get { return ColorFromUINT(0xff9314ff); }
        }

        public static Color DeepSkyBlue
        {
            get { return ColorFromUINT(0xffffbf00); }
        }

        public static Color DimGray
        {
            // Each colour channel is 105/255 ≈ 0.412.
            get { return ColorFromUINT(0xff696969); }
        }

        public static Color DodgerBlue
        {
            get { return ColorFromUINT(0xffff901e); }
        }

        public static Color Firebrick
        {
            get { return ColorFromUINT(0xff2222b2); }
        }

        public static Color FloralWhite
        {
            get { return ColorFromUINT(0xfff0faff); }
        }

        public static Color ForestGreen
        {
            get { return ColorFromUINT(0xff228b22); }
        }

        public static Color Fuchsia
        {
            // r = b = 1 and g = 0; Magenta returns the same value.
            get { return ColorFromUINT(0xffff00ff); }
        }

        public static Color Gainsboro
        {
            // Each colour channel is 220/255 ≈ 0.863.
            get { return ColorFromUINT(0xffdcdcdc); }
        }

        public static Color GhostWhite
        {
            get { return ColorFromUINT(0xfffff8f8); }
        }

        public static Color Gold
        {
            // r = 1, g = 215/255 ≈ 0.843, b = 0.
            get { return ColorFromUINT(0xff00d7ff); }
        }

        public static Color Goldenrod
        {
            get { return ColorFromUINT(0xff20a5da); }
        }

        public static Color Gray
        {
            // Each colour channel is 128/255 ≈ 0.502.
            get { return ColorFromUINT(0xff808080); }
        }

        public static Color Green
        {
            // Green is half intensity, g ≈ 0.502; full green is Lime.
            get { return ColorFromUINT(0xff008000); }
        }

        public static Color GreenYellow
        {
            get { return ColorFromUINT(0xff2fffad); }
        }

        public static Color Honeydew
        {
            get { return ColorFromUINT(0xfff0fff0); }
        }

        public static Color HotPink
        {
            get { return ColorFromUINT(0xffb469ff); }
        }

        public static Color IndianRed
        {
            get { return ColorFromUINT(0xff5c5ccd); }
        }

        public static Color Indigo
        {
            // r = 75/255 ≈ 0.294, g = 0, b = 130/255 ≈ 0.510.
            get { return ColorFromUINT(0xff82004b); }
        }

        public static Color Ivory
        {
            get { return ColorFromUINT(0xfff0ffff); }
        }

        public static Color Khaki
        {
            get { return ColorFromUINT(0xff8ce6f0); }
        }

        public static Color Lavender
        {
            get { return ColorFromUINT(0xfffae6e6); }
        }

        public static Color LavenderBlush
        {
            get { return ColorFromUINT(0xfff5f0ff); }
        }

        public static Color LawnGreen
        {
            get { return ColorFromUINT(0xff00fc7c); }
        }

        public static Color LemonChiffon
        {
            get { return ColorFromUINT(0xffcdfaff); }
        }

        public static Color LightBlue
        {
            get { return ColorFromUINT(0xffe6d8ad); }
        }

        public static Color LightCoral
        {
            get { return ColorFromUINT(0xff8080f0); }
        }

        public static Color LightCyan
        {
            get { return ColorFromUINT(0xffffffe0); }
        }

        public static Color LightGoldenrodYellow
        {
            get { return ColorFromUINT(0xffd2fafa); }
        }

        public static Color LightGray
        {
            // Each colour channel is 211/255 ≈ 0.827.
            get { return ColorFromUINT(0xffd3d3d3); }
        }

        public static Color LightGreen
        {
            get { return ColorFromUINT(0xff90ee90); }
        }

        public static Color LightPink
        {
            get { return ColorFromUINT(0xffc1b6ff); }
        }

        public static Color LightSalmon
        {
            get { return ColorFromUINT(0xff7aa0ff); }
        }

        public static Color LightSeaGreen
        {
            get { return ColorFromUINT(0xffaab220); }
        }

        public static Color LightSkyBlue
        {
            get { return ColorFromUINT(0xffface87); }
        }

        public static Color LightSlateGray
        {
            // r = 0x77 ≈ 0.467, g = 0x88 ≈ 0.533, b = 0x99 = 0.6; the hex lists blue first when
            // read left to right.
            get { return ColorFromUINT(0xff998877); }
        }

        public static Color LightSteelBlue
        {
            get { return ColorFromUINT(0xffdec4b0); }
        }

        public static Color LightYellow
        {
            get { return ColorFromUINT(0xffe0ffff); }
        }

        public static Color Lime
        {
            // Only the green byte is 0xff, so g = 1 with r and b at 0.
            get { return ColorFromUINT(0xff00ff00); }
        }

        public static Color LimeGreen
        {
            get { return ColorFromUINT(0xff32cd32); }
        }

        public static Color Linen
        {
            get { return ColorFromUINT(0xffe6f0fa); }
        }

        public static Color Magenta
        {
            // Same packed value as Fuchsia.
            get { return ColorFromUINT(0xffff00ff); }
        }

        public static Color Maroon
        {
            // r ≈ 0.502 only; Navy sets the same level in blue.
            get { return ColorFromUINT(0xff000080); }
        }

        public static Color MediumAquamarine
        {
            get { return ColorFromUINT(0xffaacd66); }
        }

        public static Color MediumBlue
        {
            // b = 205/255 ≈ 0.804, with r and g at 0.
            get { return ColorFromUINT(0xffcd0000); }
        }

        public static Color MediumOrchid
        {
            get { return ColorFromUINT(0xffd355ba); }
        }

        public static Color MediumPurple
        {
            get { return ColorFromUINT(0xffdb7093); }
        }

        public static Color MediumSeaGreen
        {
            get { return ColorFromUINT(0xff71b33c); }
        }

        public static Color MediumSlateBlue
        {
            get { return ColorFromUINT(0xffee687b); }
        }

        public static Color MediumSpringGreen
        {
            get { return ColorFromUINT(0xff9afa00); }
        }

        public static Color MediumTurquoise
        {
            get { return ColorFromUINT(0xffccd148); }
        }

        public static Color MediumVioletRed
        {
            get { return ColorFromUINT(0xff8515c7); }
        }

        public static Color MidnightBlue
        {
            get { return ColorFromUINT(0xff701919); }
        }

        public static Color MintCream
        {
            get { return ColorFromUINT(0xfffafff5); }
        }

        public static Color MistyRose
        {
            get { return ColorFromUINT(0xffe1e4ff); }
        }

        public static Color Moccasin
        {
            get { return ColorFromUINT(0xffb5e4ff); }
        }

        public static Color NavajoWhite
        {
            get { return ColorFromUINT(0xffaddeff); }
        }

        public static Color Navy
        {
            // b ≈ 0.502, with r and g at 0.
            get { return ColorFromUINT(0xff800000); }
        }

        public static Color OldLace
        {
            get { return ColorFromUINT(0xffe6f5fd); }
        }

        public static Color Olive
        {
            // r = g ≈ 0.502 and b = 0.
            get { return ColorFromUINT(0xff008080); }
        }

        public static Color OliveDrab
        {
            get { return ColorFromUINT(0xff238e6b); }
        }

        public static Color Orange
        {
            // r = 1, g = 165/255 ≈ 0.647, b = 0.
            get { return ColorFromUINT(0xff00a5ff); }
        }

        public static Color OrangeRed
        {
            get { return ColorFromUINT(0xff0045ff); }
        }

        public static Color Orchid
        {
            get { return ColorFromUINT(0xffd670da); }
        }

        public static Color PaleGoldenrod
        {
            get { return ColorFromUINT(0xffaae8ee); }
        }

        public static Color PaleGreen
        {
            get { return ColorFromUINT(0xff98fb98); }
        }

        public static Color PaleTurquoise
        {
            get { return ColorFromUINT(0xffeeeeaf); }
        }

        public static Color PaleVioletRed
        {
            get { return ColorFromUINT(0xff9370db); }
        }

        public static Color PapayaWhip
        {
            get { return ColorFromUINT(0xffd5efff); }
        }

        public static Color PeachPuff
        {
            get { return ColorFromUINT(0xffb9daff); }
        }

        public static Color Peru
        {
            get { return ColorFromUINT(0xff3f85cd); }
        }

        public static Color Pink
        {
            // r = 1, g = 192/255 ≈ 0.753, b = 203/255 ≈ 0.796.
            get { return ColorFromUINT(0xffcbc0ff); }
        }

        public static Color Plum
        {
            get { return ColorFromUINT(0xffdda0dd); }
        }

        public static Color PowderBlue
        {
            get { return ColorFromUINT(0xffe6e0b0); }
        }

        public static Color Purple
        {
            // r = b ≈ 0.502 and g = 0.
            get { return ColorFromUINT(0xff800080); }
        }

        public static Color Red
        {
            get { return ColorFromUINT(0xff0000ff); }
        }

        public static Color RosyBrown
        {
            get { return ColorFromUINT(0xff8f8fbc); }
        }

        public static Color RoyalBlue
        {
            get { return ColorFromUINT(0xffe16941); }
        }

        public static Color SaddleBrown
        {
            get { return ColorFromUINT(0xff13458b); }
        }

        public static Color Salmon
        {
            get { return ColorFromUINT(0xff7280fa); }
        }

        public static Color SandyBrown
        {
            get { return ColorFromUINT(0xff60a4f4); }
        }

        public static Color SeaGreen
        {
            get { return ColorFromUINT(0xff578b2e); }
        }

        public static Color SeaShell
        {
            get { return ColorFromUINT(0xffeef5ff); }
        }

        public static Color Sienna
        {
            get { return ColorFromUINT(0xff2d52a0); }
        }

        public static Color Silver
        {
            // Each colour channel is 192/255 ≈ 0.753.
            get { return ColorFromUINT(0xffc0c0c0); }
        }

        public static Color SkyBlue
        {
            // r = 135/255 ≈ 0.529, g = 206/255 ≈ 0.808, b = 235/255 ≈ 0.922.
            get { return ColorFromUINT(0xffebce87); }
        }

        public static Color SlateBlue
        {
            get { return ColorFromUINT(0xffcd5a6a); }
        }

        public static Color SlateGray
        {
            // r = 112/255 ≈ 0.439, g ≈ 0.502, b = 144/255 ≈ 0.565.
            get { return ColorFromUINT(0xff908070); }
        }

        public static Color Snow
        {
            // r = 1 with g = b = 250/255 ≈ 0.980.
            get { return ColorFromUINT(0xfffafaff); }
        }

        public static Color SpringGreen
        {
            get { return ColorFromUINT(0xff7fff00); }
        }

        public static Color SteelBlue
        {
            get { return ColorFromUINT(0xffb48246); }
        }

        public static Color Tan
        {
            get { return ColorFromUINT(0xff8cb4d2); }
        }

        public static Color Teal
        {
            // g = b ≈ 0.502 and r = 0.
            get { return ColorFromUINT(0xff808000); }
        }

        public static Color Thistle
        {
            // r = b = 216/255 ≈ 0.847, g = 191/255 ≈ 0.749.
            get { return ColorFromUINT(0xffd8bfd8); }
        }

        public static Color Tomato
        {
            // r = 1, g = 99/255 ≈ 0.388, b = 71/255 ≈ 0.278.
            get { return ColorFromUINT(0xff4763ff); }
        }

        public static Color Turquoise
        {
            // r = 64/255 ≈ 0.251, g = 224/255 ≈ 0.878, b = 208/255 ≈ 0.816.
            get { return ColorFromUINT(0xffd0e040); }
        }

        public static Color Violet
        {
            // r = b = 238/255 ≈ 0.933, g = 130/255 ≈ 0.510.
            get { return ColorFromUINT(0xffee82ee); }
        }

        public static Color Wheat
        {
            get { return ColorFromUINT(0xffb3def5); }
        }

        public static Color White
        {
            // Every byte is 0xff, so all four channels are exactly 1.
            get { return ColorFromUINT(0xffffffff); }
        }

        public static Color WhiteSmoke
        {
            // Each colour channel is 245/255 ≈ 0.961.
            get { return ColorFromUINT(0xfff5f5f5); }
        }

        public static Color Yellow
        {
            // The low two bytes are 0xff, so r = g = 1 and b = 0.
            get { return ColorFromUINT(0xff00ffff); }
        }

        public static Color YellowGreen
        {
            // r = 154/255 ≈ 0.604, g = 205/255 ≈ 0.804, b = 50/255 ≈ 0.196.
            get { return ColorFromUINT(0xff32cd9a); }
        }

        #endregion

    }
}
