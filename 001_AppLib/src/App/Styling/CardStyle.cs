using Android.Graphics;

namespace App.Styling
{
    /// <summary>
    /// Setters store any value as given, with no range checks.
    /// </summary>
    internal class CardStyle
    {
        int cornerRadius;
        string title;
        int borderWidth;
        int paddingLeft;
        int paddingTop;
        int paddingRight;
        int paddingBottom;
        Color backgroundColor;
        Color borderColor;

        public int GetCornerRadius() { return this.cornerRadius;}
        public void SetCornerRadius(int e) { this.cornerRadius = e; }
        public string GetTitle() { return this.title; }
        public void SetTitle(string e) { this.title = e; }
        public int GetBorderWidth() { return this.borderWidth; }
        public void SetBorderWidth(int e) { this.borderWidth = e; }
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
        public Color GetBorderColor() { return this.borderColor; }
        public void SetBorderColor(Color e) { this.borderColor = e; }

        /// <summary>
        /// Total side padding the layout reserves across the card, e.g. left 8 and right 12 give
        /// 20.
        /// </summary>
        public int GetHorizontalPadding() { return GetPaddingLeft() + GetPaddingRight(); }
        /// <summary>
        /// Top 4 and bottom 6 give 10.
        /// </summary>
        public int GetVerticalPadding() { return GetPaddingTop() + GetPaddingBottom(); }

        public CardStyle()
        {
            // Only the corner radius gets a default; widths and paddings start at 0, the title at
            // null and both colours at default(Color).
            SetCornerRadius(1);
        }
    }
}
