/*
 * About window that puts the running assembly's version number, taken from its assembly metadata,
 * into the ver_txt text block.
 */
using System;
using System.Reflection;
using System.Windows;

namespace BrimeLor {
    /// <summary>
    /// AboutBrimeLor.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutBrimeLor : Window {
        public AboutBrimeLor() {
            InitializeComponent();

            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            ver_txt.Text = "Version: " + version;
        }
    }
}
