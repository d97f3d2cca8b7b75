/*
 * Exposes a window title passed in by the caller and the version of the assembly containing this
 * class, using a fixed version string if reading it throws.
 */
using System;
using System.Reflection;

namespace Applications.Shared.ViewModel
{
	public class AboutWindowViewModel : ViewModelBase
	{
		private readonly string title;
		private readonly string version;

		public string Title => title;

		public string ApplicationVersion => version;

		public AboutWindowViewModel(string title)
		{
			this.title = title;

			try
			{
				version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
			catch (Exception)
			{
				version = "1.1.0.0";
			}
		}
	}
}
