/*
 * Extends EditText to report soft keyboard changes to the TextMessageBase held in Screen, but only
 * while the view has a parent. Creating an input connection reports the keyboard as shown, and
 * Back before the input method or the Done action reports it as hidden.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using Android.Views.InputMethods;

namespace AppLib
{
    public class TextMessageEditText : EditText
    {
        /// <summary>
        /// Must be assigned before the view gets a parent, because each callback calls it without a
        /// null check.
        /// </summary>
        public TextMessageBase Screen { get; set; }

        public TextMessageEditText(Context context) : base(context)
        {
        }

        public TextMessageEditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextMessageEditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public override bool OnKeyPreIme(Keycode keyCode, KeyEvent e)
        {
            // The base result is returned unchanged, so Back still reaches the input method and
            // the notice only adds to it.
            bool result = base.OnKeyPreIme(keyCode, e);
            if (e.KeyCode == Keycode.Back && Parent != null) { Screen.OnKeypadDown(); }
            return result;
        }

        public override void OnEditorAction(ImeAction actionCode)
        {
            base.OnEditorAction(actionCode);
            if (actionCode == ImeAction.Done)
            {
                if (Parent != null) { Screen.OnKeypadDown(); }
            }
        }

        public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
        {
            // Android requests a connection when an input method attaches, which is taken as the
            // keyboard coming up.
            if (Parent != null) { Screen.OnKeypadUp(); }
            return base.OnCreateInputConnection(outAttrs);
        }
    }
}
