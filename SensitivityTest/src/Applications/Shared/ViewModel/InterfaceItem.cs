/*
 * Wraps one device interface so it can be shown in a selection list. The interface is fixed at
 * construction, and ToString returns SharedUtility.GetText for it, which is the text a list
 * control shows for an item without a template.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using Talralor.DotNETLibrary;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Hid.Net;
using Talralor.DotNETLibrary.Log;

namespace Applications.Shared.ViewModel
{
    public class InterfaceItem
    {
        #region Properties
        private readonly IInterface _interface;
        public IInterface Interface
        {
            get { return _interface; }
        }
        #endregion


        #region Constructor
        public InterfaceItem(IInterface @interface)
        {
            _interface = @interface;
        }
        #endregion


        #region Methods
        public override String ToString()
        {
            return SharedUtility.GetText(Interface);
        }
        #endregion
    }
}
