/*
 * Defines the shared palette for a paper-and-ink look: warm paper tones for window backgrounds,
 * near-black text, stamp red with a darker pressed shade, and greys for secondary text and rules.
 */
using UnityEngine;

namespace PaperKit
{
    internal static class Ink
    {
        public static readonly Color Paper  = new Color(0.945f, 0.914f, 0.839f);
        public static readonly Color Form   = new Color(0.914f, 0.875f, 0.784f);
        public static readonly Color Shade  = new Color(0.902f, 0.863f, 0.769f);
        public static readonly Color Black  = new Color(0.129f, 0.114f, 0.094f);
        public static readonly Color Red    = new Color(0.784f, 0.157f, 0.118f);   // #c8281e rubber stamp
        public static readonly Color RedDark= new Color(0.6f, 0.11f, 0.08f);       // same ink, fingers on it
        public static readonly Color Grey   = new Color(0.42f, 0.38f, 0.32f);
        public static readonly Color Rule   = new Color(0.549f, 0.506f, 0.439f);   // #8c8170 rule line
        public static readonly Color Faint  = new Color(0.718f, 0.667f, 0.565f);   // #b7aa90 form rule lines
        public static readonly Color Edge   = new Color(0.42f, 0.38f, 0.32f, 0.9f);

        /// <summary>
        /// Returns a copy of c with only its alpha replaced, for semi-transparent stamps; for
        /// example, A(Red, 0.9f) keeps red's channels and sets alpha to 0.9.
        /// </summary>
        public static Color A(Color c, float a) { return new Color(c.r, c.g, c.b, a); }
    }
}
