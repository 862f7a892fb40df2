/*
 * Holds a mutable set of integer, string and color values behind pass-through properties, plus two
 * sums derived from them. No setter validates or reacts, so values may be set in any order; the
 * derived properties read the current fields on each access.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace CodeIDE.Views
{
    internal class ColorSliderLayout
    {
        #region Vars
        private int visWith;
        private string hex;
        private int with;
        private int min;
        private int ofsFix;
        private int ofsMax;
        private int percent;
        private Android.Graphics.Color pCol1;
        private Android.Graphics.Color pCol2;
        #endregion
        #region Properties
        public int vis
        {
            get => visWith;
            set => visWith = value;
        }
        public string hex1
        {
            get => hex;
            set => hex = value;
        }
        public int w1
        {
            get => with;
            set => with = value;
        }
        public int w2
        {
            get => min;
            set => min = value;
        }
        public int ofs1
        {
            get => ofsFix;
            set => ofsFix = value;
        }
        public int ofs2
        {
            get => ofsMax;
            set => ofsMax = value;
        }
        public int pw
        {
            get => percent;
            set => percent = value;
        }
        public Color pcol1
        {
            get => pCol1;
            set => pCol1 = value;
        }
        public Color pcol2
        {
            get => pCol2;
            set => pCol2 = value;
        }
        /// <summary>
        /// Recomputed on every read from the backing fields of w2 and ofs2: w2 = 40 and ofs2 = 10
        /// give 50.
        /// </summary>
        public int pwrk => w2 + ofs2;
        /// <summary>
        /// Sum of ofs1 and pw, for example 5 + 20 gives 25.
        /// </summary>
        public int pwth => ofs1 + pw;
        #endregion
        public ColorSliderLayout()
        {
            // Only vis gets a starting value; hex1 stays null, the other integers 0, and both
            // colors all-zero.
            vis = 1;
        }
    }
}
