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
            Assembly entry = Assembly.GetEntryAssembly();
            string dir = entry != null ? Path.GetDirectoryName(entry.Location) : AppDomain.CurrentDomain.BaseDirectory;
            string file = Path.Combine(dir, RELEASENOTESFILE);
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
