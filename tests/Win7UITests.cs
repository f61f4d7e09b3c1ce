/*
 * Tests drive the application's start-up singleton, the class-of-device lookups and the low-energy
 * client through the shared test base, which supplies the stack, the test addresses and the Make
 * and Wait helpers. ApplicationInfo.Instance is one object shared by the tests, so each start test
 * calls Initialize first and reads Status, the device info and Title only after it. The low-energy
 * test first waits for an alerted event to arrive through OnLeEvent. It then copies a profile list
 * through unmanaged memory, checks the unlock command sequence and ends with a device that has no
 * low-energy service.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using BluetoothStack;
using CommApiInterop;
using CommApiInterop.TelriRio;
using Prism.Modules.LowEnergy;
using Win7UI.Infrastructure;
using Xunit;

namespace Tests
{
    /// <summary>The logic of Win7UI and its low-energy module that runs without WPF, against the stack stand-in.</summary>
    public class Win7UITests : StackTest
    {
        [Fact]
        public void TheWindowStartsFromTheDeviceAddress()
        {
            // With the known address and the radio on, Initialize succeeds and Title joins the
            // device name with the colon-separated address.
            ApplicationInfo.Instance.Initialize(new CommApi.BD_ADDR { addr = Plain6 });
            Assert.Equal(ApplicationInfo.InitializeStatus.InitializeSuccessful, ApplicationInfo.Instance.Status);
            Assert.Equal("Test Phone", ApplicationInfo.Instance.DeviceInfo.Name);
            // The local name is read from the stack rather than written as a literal, so the test
            // follows the stack's setting.
            Assert.Equal(Stack.LocalName, ApplicationInfo.Instance.g_LocalDevice.Name);
            Assert.Equal("Test Phone(00:11:22:33:44:55)", ApplicationInfo.Instance.Title);
            Assert.Equal("phone", CommData.GetImageName(ApplicationInfo.Instance.DeviceInfo.DeviceClass));
            Assert.Equal("computer", CommData.GetImageName(ApplicationInfo.Instance.g_LocalDevice.DeviceClass));
        }

        [Fact]
        public void AnUnknownDeviceOrNoAdapterStopsTheStart()
        {
            // An address the stack doesn't know leaves Title null, so callers must check Status
            // before using the title.
            ApplicationInfo.Instance.Initialize(new CommApi.BD_ADDR { addr = new byte[] { 1, 2, 3, 4, 5, 6 } });
            Assert.Equal(ApplicationInfo.InitializeStatus.DeviceNotFound, ApplicationInfo.Instance.Status);
            Assert.Null(ApplicationInfo.Instance.Title);

            // The known address is used again here, so the missing adapter alone is what yields
            // LocalAdapterNotFound.
            Stack.SetRadio(false);
            ApplicationInfo.Instance.Initialize(new CommApi.BD_ADDR { addr = Plain6 });
            Assert.Equal(ApplicationInfo.InitializeStatus.LocalAdapterNotFound, ApplicationInfo.Instance.Status);
        }

        [Theory]
        [InlineData(0x5A020Cu, "phone", "Phone")]
        [InlineData(0x002580u, "mouse", "Peripheral")]
        [InlineData(0x002540u, "keyboard", "Peripheral")]
        [InlineData(0x240404u, "headset", "Audio/Video")]
        [InlineData(0x000000u, "", "Unknown")]
        public void TheClassOfDeviceGivesTheIconAndKind(uint _uClass, string _sImage, string _sKind)
        {
            // An all-zero class maps to an empty image name and the kind Unknown, giving no icon
            // rather than an error.
            Assert.Equal(_sImage, CommData.GetImageName(_uClass));
            Assert.Equal(_sKind, CommData.GetDeviceTypeFromBtClass(_uClass));
        }

        [Fact]
        public void TheLowEnergyEventAndProfilesReadAsTheModuleReadsThem()
        {
            using (LeClient client = Make(() => new LeClient()))
            {
                tLE_EVENT received = default(tLE_EVENT);
                bool got = false;
                // The handler gets only a pointer, so it copies the event into a managed struct
                // before setting the flag handed to Wait.
                client.OnLeEvent += data => { received = (tLE_EVENT)Marshal.PtrToStructure(data, typeof(tLE_EVENT)); got = true; };
                LeAgent.Alert(Phone, (int)tLE_EVENT_CODE.LE_LINK_CONNECTED);
                Wait(() => got, "LE event");
                Assert.Equal(tLE_EVENT_CODE.LE_LINK_CONNECTED, received.e);
                Assert.Equal(Plain6, received.remote.addr);

                // The array is allocated before the struct is measured and copied, so the struct
                // has its full layout in unmanaged memory.
                tLE_PROFILES profiles = new tLE_PROFILES { profiles = new tLE_PROFILE_CODE[31] };
                IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(profiles));
                try
                {
                    // Passing false tells StructureToPtr that the fresh buffer holds no earlier
                    // struct to free.
                    Marshal.StructureToPtr(profiles, buffer, false);
                    Assert.Equal(0, client.SendLeCommand(Address, buffer));
                    // The command writes its answer into the same buffer, so the struct is read
                    // back before the finally block frees it.
                    profiles = (tLE_PROFILES)Marshal.PtrToStructure(buffer, typeof(tLE_PROFILES));
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
                Assert.Equal(2u, profiles.count);
                Assert.Equal(new[] { tLE_PROFILE_CODE.LE_PROFILE_FINDME, tLE_PROFILE_CODE.LE_PROFILE_PROXIMITY }, new[] { profiles.profiles[0], profiles.profiles[1] });
                // The unlock request gets the window handle, reports success as 1 and turns the unlock on.
                Assert.NotEqual(0, client.SendLeCommand(1216, Address));
                Assert.Equal(1, client.SendLeCommand(1217, Address, new IntPtr(0x1234)));
                // Once the unlock is on, the same query returns 0, the opposite of the first
                // check.
                Assert.Equal(0, client.SendLeCommand(1216, Address));

                // A device without low energy supports none of it.
                RemoteDevice mouse = Stack.Add(new RemoteDevice { Address = Stack.Parse("00:aa:bb:cc:dd:ee"), Name = "Mouse", ClassOfDevice = 0x2580, Services = { RemoteDevice.Hid } });
                // The mouse address is converted into the Win32 address form that the client's
                // commands take.
                Win32.BLUETOOTH_ADDRESS mouseAddress = new Win32.BLUETOOTH_ADDRESS { rgBytes = Stack.ToRaw8(mouse.Address) };
                Assert.NotEqual(0, client.SendLeCommand(1102, mouseAddress));
                // Even with no window handle passed, the unlock must not report success for a
                // device without low energy.
                Assert.NotEqual(1, client.SendLeCommand(1217, mouseAddress, IntPtr.Zero));
            }
        }
    }
}
