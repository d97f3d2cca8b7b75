/*
 * Supplies the about dialog's bindable title and the version of the executing assembly, which is
 * read once in the constructor.
 */
using System;
using System.Reflection;

namespace Applications.Shared.ViewModel
{
	public class AboutWindowViewModel : ViewModelBase
	{
		private readonly string applicationVersion;
		private readonly string title;

		public string Title
		{
			get { return title; }
		}

		public string ApplicationVersion
		{
			get { return applicationVersion; }
		}

		public AboutWindowViewModel( string title )
		{
			this.title = title;

			try
			{
				applicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
			catch ( Exception )
			{
				// Any failure while reading the version, including a missing version, falls back
				// to a fixed placeholder text.
				applicationVersion = @"Unknown";
			}
		}
	}
}
