namespace Home.Core.Interfaces
{
    /// <summary>
    /// Implemented by objects whose pending work can be stopped on request.
    /// </summary>
    public interface ICancelable
    {
        /// <summary>
        /// Cancel this instance.
        /// </summary>
        void Cancel();
    }
}
