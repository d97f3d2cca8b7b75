/*
 * Supplies the about window with a title given by the caller and the version of the executing
 * assembly, both fixed at construction.
 */
#region Using statements

using Talralor.DotNETLibrary.Log;
using DirectTestModeApp.Properties;
using System;
using System.Reflection;

#endregion

namespace Applications.Shared.ViewModel
{
    public class AboutWindowViewModel : ViewModelBase
    {
        private readonly string title;
        private readonly string applicationVersion;

        #region Construction

        public AboutWindowViewModel(string title)
        {
            this.title = title;
            try
            {
                // Reads the version of the assembly holding this code. If that lookup throws, the
                // resource text for an unknown version is shown instead.
                this.applicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch(Exception)
            {
                this.applicationVersion = Resources.ABOUT_UNKNOWN_VERSION;
            }
        }
        #endregion

        #region Public properties

        public string Title { get { return title; } }
        public string ApplicationVersion { get { return applicationVersion; } }

        #endregion
    }
}
