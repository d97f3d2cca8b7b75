/*
 * Bundles an update provider with optional source and options objects, matching the parameters of
 * IUpdateProvider.UpdateAsync.
 */
namespace Talralor.BleLibrary.Extention
{
  public class UpdateSetup
  {
    public IUpdateProvider Provider { get; private set; }
    public object Source { get; private set; }
    public object Options { get; private set; }

    /// <summary>
    /// Source and options default to null; all three values are stored as given.
    /// </summary>
    public UpdateSetup(IUpdateProvider provider, object source = null, object options = null)
    {
      this.Provider = provider;
      this.Source = source;
      this.Options = options;
    }
  }
}
