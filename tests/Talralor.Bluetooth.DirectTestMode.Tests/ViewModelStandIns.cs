using System;
using System.Collections.Generic;
using Talralor.DotNETLibrary.Communication.Serial.Driver;

// The WPF types the interface setup view model names; WPF does not run here.
namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed,
    }

    public class Window
    {
        public bool? DialogResult { get; set; }

        public void Hide()
        {
        }
    }
}

namespace System.Windows.Input
{
    public static class CommandManager
    {
        public static event EventHandler RequerySuggested;
    }
}

namespace App.Interfaces
{
    /// <summary>
    /// Test helper: stands in for the application's Service inside the view model's namespace, so a test sets the
    /// port list and the saved configuration.
    /// </summary>
    internal static class Service
    {
        public static List<IInterface> Interfaces { get; set; } = new List<IInterface>();

        public static global::DirectTestMode.Model.Configuration Configuration { get; set; } = new global::DirectTestMode.Model.Configuration();

        public static List<IInterface> GetInterfaceList() => new List<IInterface>(Interfaces);

        public static void SaveConfiguration()
        {
        }
    }
}
