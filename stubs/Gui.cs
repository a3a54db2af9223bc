// Stand-in for the game's GUI: a listing hands out rows top to bottom and the widgets record what
// they draw as lines of text. A slider returns the value it was dragged to, else its value.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Verse
{
    public class Listing_Standard
    {
        private Rect area;
        private float curY;

        public void Begin(Rect rect) { area = rect; curY = 0f; }
        public void Gap(float gapHeight = 12f) => curY += gapHeight;
        public void End() { }

        public Rect GetRect(float height)
        {
            var rect = new Rect(area.x, area.y + curY, area.width, height);
            curY += height;
            return rect;
        }
    }

    public static class Widgets
    {
        public static readonly List<string> page = new List<string>();
        private static Dictionary<int, float> drags;
        private static int sliderCount;

        public static void StartPage(Dictionary<int, float> sliderDrags)
        {
            page.Clear();
            drags = sliderDrags ?? new Dictionary<int, float>();
            sliderCount = 0;
        }

        public static void Label(Rect rect, string label) => page.Add(label);

        public static float HorizontalSlider(Rect rect, float value, float leftValue, float rightValue, bool middleAlignment = false, string label = null)
        {
            int index = sliderCount++;
            if (drags != null && drags.TryGetValue(index, out float dragged))
                value = Mathf.Clamp(dragged, leftValue, rightValue);
            page.Add(string.Format(CultureInfo.InvariantCulture, "  slider {0}{1}: {2} [{3} .. {4}]",
                index, label == null ? "" : " " + label, value, leftValue, rightValue));
            return value;
        }
    }
}
