using System.Reflection;

namespace Applications.Shared.Model
{
    public static class AssemblyHelper
    {
        /// <summary>
        /// The product name of the application's assembly (its AssemblyProduct, e.g. "LinkTest").
        /// </summary>
        public static string GetProductName()
        {
            return Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>().Product;
        }
    }
}
