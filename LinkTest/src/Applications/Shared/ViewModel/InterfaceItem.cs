/*
 * Wraps a serial driver interface so it can be placed in a list-bound control, with ToString
 * supplying the displayed text through SharedUtility.
 */
#region Using statements

using Talralor.DotNETLibrary.Communication.Serial.Driver;

#endregion

namespace Applications.Shared.ViewModel
{
    public class InterfaceItem
    {
        private readonly IInterface iface;

        #region Construction

        public InterfaceItem(IInterface @interface)
        {
            this.iface = @interface;
        }

        #endregion

        #region Public properties

        public IInterface Interface
        {
            get
            {
                return this.iface;
            }
        }

        #endregion

        #region SYSTEM OVERRIDES

        public override string ToString()
        {
            // Item controls without a template display this string, so it decides how each
            // interface appears in the list.
            return SharedUtility.GetText(this.Interface);
        }

        #endregion
    }
}
