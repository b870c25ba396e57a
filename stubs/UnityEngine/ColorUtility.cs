// Stand-in for UnityEngine.ColorUtility (Unity engine).
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        // Accepts #RGB, #RGBA, #RRGGBB, #RRGGBBAA and the basic colour names.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#')
            {
                switch (htmlString.ToLowerInvariant())
                {
                    case "white": color = Color.white; return true;
                    case "black": color = Color.black; return true;
                    case "red": color = Color.red; return true;
                    case "green": color = new Color(0f, 1f, 0f); return true;
                    case "blue": color = new Color(0f, 0f, 1f); return true;
                    case "yellow": color = new Color(1f, 0.92156863f, 0.015686275f); return true;
                    case "grey": case "gray": color = Color.grey; return true;
                    case "clear": color = Color.clear; return true;
                    // Unity accepts more names, such as cyan, magenta and orange, which return
                    // false here.
                    default: return false;
                }
            }
            string h = htmlString.Substring(1);
            if (h.Length == 3 || h.Length == 4)
            {
                string e = "";
                foreach (char ch in h) e += new string(ch, 2);
                h = e;
            }
            if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
                return false;
            if (h.Length == 6) v = (v << 8) | 0xFF;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }
}
