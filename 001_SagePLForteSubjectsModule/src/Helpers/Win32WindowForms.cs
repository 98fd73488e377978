/*
 * Wraps a raw window handle as an IWin32Window for Windows Forms calls that need one.
 */
using System;
using System.Windows.Forms;

namespace Sage.PL.Forte.Subjects.Module.Helpers
{
    public class Win32WindowForms : IWin32Window
    {
        public IntPtr Handle { get; set; }

        public Win32WindowForms(IntPtr handle)
        {
            this.Handle = handle;
        }
    }
}
