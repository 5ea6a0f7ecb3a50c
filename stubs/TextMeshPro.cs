// Stand-in for TextMeshPro (TMPro): a UI text with its colour, the count of characters it shows, and
// a font asset that holds a set of characters. Nothing is drawn; the screen shows the visible text.
using System.Linq;
using UnityEngine;

namespace TMPro
{
    public sealed class TMP_FontAsset : Object
    {
        private readonly string _characters;

        public TMP_FontAsset(string characters)
        {
            _characters = characters;
        }

        public bool HasCharacters(string text) => text.All(character => _characters.IndexOf(character) >= 0);
    }

    public sealed class TextMeshProUGUI : Behaviour
    {
        public string text { get; set; } = string.Empty;
        public Color color { get; set; } = Color.white;
        public int maxVisibleCharacters { get; set; } = 99999;
        public TMP_FontAsset font { get; set; }

        internal override string Describe()
        {
            string visible = text.Length > maxVisibleCharacters ? text.Substring(0, maxVisibleCharacters) : text;
            return "text \"" + visible + "\"" + (color.r == 1f && color.g == 1f && color.b == 1f ? string.Empty : " " + color);
        }
    }
}
