/*
 * Extension helpers for Windows Forms controls. BeginControlUpdate and EndControlUpdate bracket a
 * batch of changes: the first suspends layout and turns window redrawing off with WM_SETREDRAW,
 * and the second turns both back on. InvokeIfRequired runs a delegate on the control's thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DNA.Utils.Forms
{
    public static class Extensions
    {
        private const int WM_SETREDRAW = 11;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private extern static IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr w, IntPtr l);

        public static void BeginControlUpdate(this Control control)
        {
            // Layout suspension is undone only by the ResumeLayout in EndControlUpdate, so each
            // begin call needs a matching end call.
            control.SuspendLayout();
            Message msgSuspendUpdate = Message.Create(control.Handle, WM_SETREDRAW, IntPtr.Zero,
                                                       IntPtr.Zero);

            NativeWindow window = NativeWindow.FromHandle(control.Handle);
            // The message goes straight to the default window procedure rather than through the
            // control's own WndProc override.
            window.DefWndProc(ref msgSuspendUpdate);
        }

        public static void EndControlUpdate(this Control control)
        {
            // Create a C "true" boolean as an IntPtr
            IntPtr wparam = new IntPtr(1);
            // A wParam of 1 turns redrawing back on.
            Message msgResumeUpdate = Message.Create(control.Handle, WM_SETREDRAW, wparam,
                                                      IntPtr.Zero);

            NativeWindow window = NativeWindow.FromHandle(control.Handle);
            window.DefWndProc(ref msgResumeUpdate);
            // Everything changed while redraw was off is invalidated and then repainted at once.
            control.Invalidate();
            control.Refresh();
            control.ResumeLayout();
        }

        public static void SetState(this ProgressBar pBar, int state)
        {
            // Sends message 1040 to the bar's window, with state as wParam.
            SendMessage(pBar.Handle, 1040, (IntPtr)state, IntPtr.Zero);
        }

        public static void InvokeIfRequired(this Control control, MethodInvoker action)
        {
            if (control.InvokeRequired)
            {
                // Invoke blocks until the action has run on the control's thread.
                control.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
