/*
 * Holds the drawing settings for one card: a tile kind, a title, a background resource id, four
 * paddings, and background and text colours. Each value sits in a private field with a Get/Set
 * pair that stores it without any check. The two combined padding getters read through the side
 * getters rather than the fields.
 */
using Android.Graphics;

namespace App.Styling
{
    internal class CardStyle
    {
        int tileKind;
        string title;
        int backgroundResId;
        int paddingLeft;
        int paddingTop;
        int paddingRight;
        int paddingBottom;
        Color backgroundColor;
        Color textColor;

        public int GetTileKind() { return this.tileKind;}
        public void SetTileKind(int e) { this.tileKind = e; }
        public string GetTitle() { return this.title; }
        public void SetTitle(string e) { this.title = e; }
        public int GetBackgroundResId() { return this.backgroundResId; }
        public void SetBackgroundResId(int e) { this.backgroundResId = e; }
        public int GetPaddingLeft() { return this.paddingLeft; }
        public void SetPaddingLeft(int e) { this.paddingLeft = e; }
        public int GetPaddingTop() { return this.paddingTop; }
        public void SetPaddingTop(int e) { this.paddingTop = e; }
        public int GetPaddingRight() { return this.paddingRight; }
        public void SetPaddingRight(int e) { this.paddingRight = e; }
        public int GetPaddingBottom() { return this.paddingBottom; }
        public void SetPaddingBottom(int e) { this.paddingBottom = e; }
        public Color GetBackgroundColor() { return this.backgroundColor; }
        public void SetBackgroundColor(Color e) { this.backgroundColor = e; }
        public Color GetTextColor() { return this.textColor; }
        public void SetTextColor(Color e) { this.textColor = e; }

        /// <summary>
        /// Adds left and right; for example, left 8 and right 12 give 20, which is the width the
        /// padding takes from the card.
        /// </summary>
        public int GetHorizontalPadding() { return GetPaddingLeft() + GetPaddingRight(); }
        /// <summary>
        /// Adds top and bottom the same way; with the constructor's zero paddings, both totals
        /// start at 0.
        /// </summary>
        public int GetVerticalPadding() { return GetPaddingTop() + GetPaddingBottom(); }

        public CardStyle()
        {
            // Only the tile kind gets a default (1, a nine-patch); the background id and paddings
            // start at 0, the title at null and both colours at default(Color).
            SetTileKind(1);
        }
    }
}
