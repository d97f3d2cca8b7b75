/*
 * Gives an About window a caller-supplied title and the executing assembly's version, or "Unknown"
 * if reading the version throws.
 */
using System;
using System.Reflection;

namespace Applications.Shared.ViewModel
{
	public class AboutWindowViewModel : ViewModelBase
	{
		private readonly string title;

		private readonly string applicationVersion;

		public string Title
		{
			get
			{
				return title;
			}
		}

		public string ApplicationVersion
		{
			get
			{
				return applicationVersion;
			}
		}

		public AboutWindowViewModel(string title)
		{
			this.title = title;
			try
			{
				// GetExecutingAssembly returns the assembly holding this class, which may differ
				// from the entry executable.
				applicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
			catch (Exception)
			{
				applicationVersion = "Unknown";
			}
		}
	}
}
