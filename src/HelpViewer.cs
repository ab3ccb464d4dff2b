/*
 * Opens a read-only window titled Release Notes. The constructor builds a wrapping text box and
 * fills it once from ReadNotes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrimeLor
{
    /// <summary>
    /// The "Release Notes" window: shows ReleaseNotes.txt from the program's folder, or a line
    /// saying it was not found.
    /// </summary>
    public class HelpViewer : Window
    {
        public const string RELEASENOTESFILE = "ReleaseNotes.txt";

        public HelpViewer()
        {
            Title = "Release Notes";
            Width = 640;
            Height = 480;

            TextBox text = new TextBox();
            text.IsReadOnly = true;
            text.TextWrapping = TextWrapping.Wrap;
            text.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            text.FontFamily = new FontFamily("Consolas");
            text.Text = ReadNotes();
            Content = text;
        }

        private static string ReadNotes()
        {
            // The path is built from the entry assembly's folder, not from the working directory.
            string file = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), RELEASENOTESFILE);
            // A read error becomes text naming the file and the error, so the window still opens.
            try
            {
                return File.ReadAllText(file);
            }
            catch (Exception ex)
            {
                return "Release notes not found: " + file + " (" + ex.Message + ")";
            }
        }
    }
}
