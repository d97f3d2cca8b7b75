/*
 * Exposes the about window's title, supplied by the caller, and the version of the assembly that
 * contains this class, falling back to "-" if reading that version throws.
 */
using System;
using System.Reflection;

using Talralor.DotNETLibrary;


namespace Applications.Shared.ViewModel
{
    public class AboutWindowViewModel : ViewModelBase
    {
        private readonly string _title;
        private readonly string _applicationVersion;

        public string Title => _title;
        public string ApplicationVersion => _applicationVersion;


        public AboutWindowViewModel(string title )
        {
            _title = title;
            
            try
            {
                _applicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception)
            {
                _applicationVersion = "-";
            }
        }
    }
}
