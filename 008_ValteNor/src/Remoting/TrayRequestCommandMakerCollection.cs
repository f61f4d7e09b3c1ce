/*
 * Keyed list of tray request command makers, looked up by each maker's Request string, plus a
 * maker that answers the HID setting request with a new HidSettingCommand without reading its
 * data.
 */
using System;
using System.Collections.ObjectModel;
using ValteNor.Commands;
using ValteNor.Infrastructure;

namespace ValteNor.Remoting
{
    public class TrayRequestCommandMakerCollection : KeyedCollection<string, ITrayRequestCommandMaker>
    {
        /// <summary>
        /// Adding two makers with the same Request throws ArgumentException.
        /// </summary>
        protected override string GetKeyForItem(ITrayRequestCommandMaker item)
        {
            return item.Request;
        }
    }

    class HidSettingCommandMaker : ITrayRequestCommandMaker
    {
        #region ITrayRequestCommandMaker 成员

        public string Request
        {
            get { return "COPYDATA_ID_HIDSETTING"; }
        }

        public IAppCommand Process(IntPtr pdata, uint datasize)
        {
            return new HidSettingCommand();
        }

        #endregion
    }
}
