using System;
using System.Windows;
using Sage.PL.JPK.ViewLayer.Fasade;

namespace JpkExample
{
    /// <summary>
    /// The calling module's part: reads the JPK documents folder (defaults are stored on first use), then
    /// opens the folder settings and the signing settings and shows the folder again.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            MessageBox.Show(JpkClientFasade.GetPath(), "Katalog dokumentów JPK");
            JpkClientFasade.ManagePath();
            JpkClientFasade.ManageSign();
            MessageBox.Show(JpkClientFasade.GetPath(), "Katalog dokumentów JPK");
        }
    }
}
