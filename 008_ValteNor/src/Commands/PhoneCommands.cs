using System;
using Microsoft.Win32;
using CommApiInterop;
using ValteNor.Infrastructure;
using ValteNor.Services;

namespace ValteNor.Commands
{
    /// <summary>A phone asks to dial from the computer: its window opens on the dial page.</summary>
    public class DialPhoneCommand : IAppCommand
    {
        public DialPhoneCommand(string address)
        {
            Address = address;
        }

        /// <summary>The phone, as "aa:bb:cc:dd:ee:ff".</summary>
        public string Address { get; private set; }

        public void Execute()
        {
            PhoneFeatureViewModel viewModel = ServiceLocator.GetInstance<PhoneFeatureViewManager>().Open(Address);
            try
            {
                viewModel.SelectedFeatureName = "Dial";
            }
            catch (ArgumentException ex)
            {
                Logging.Warn("The phone {0} has no dial page: {1}", Address, ex.Message);
            }
        }

        /// <summary>Whether the message window opens for a phone with message access (HKLM\SOFTWARE\Pritebex\VistaAddOn, MAPEnable); off when unset.</summary>
        public static int GetEnableMAPValue()
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Pritebex\VistaAddOn");
                object value = key == null ? null : key.GetValue("MAPEnable");
                return value is int ? (int)value : 0;
            }
            catch (Exception ex)
            {
                Logging.Warn("DialPhoneCommand.GetEnableMAPValue : {0}.", ex.Message);
                return 0;
            }
        }
    }

    /// <summary>Brings the window of a device back to the front, opening it when it is closed.</summary>
    public class RestoreCommand : IAppCommand
    {
        public RestoreCommand(Win32.BLUETOOTH_ADDRESS address)
        {
            Address = CommApi.ToBloothAddress(address.rgBytes);
        }

        public string Address { get; private set; }

        public void Execute()
        {
            ServiceLocator.GetInstance<PhoneFeatureViewManager>().Open(Address);
        }
    }
}
