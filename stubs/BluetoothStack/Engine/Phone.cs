// Part of the stand-in for the Bluetooth stack's native side: the combine agent, which runs the
// handsfree call states of the simulated phones and relays the UI and audio commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace BluetoothStack
{
    /// <summary>One handsfree notice: the event, the phone (raw 8-byte address) and the values it carries.</summary>
    public class PhoneEvent
    {
        public const int UiOpenWindow = 0, Ring = 1, ConnectOn = 2, ConnectOff = 3, ServiceOn = 4, ServiceOff = 5,
            CallConnectOn = 6, CallConnectOff = 7, CallSetupOn = 8, CallSetupOff = 9, DialError = 10,
            IncomingCallNumber = 11, BatteryLevel = 12, SignalLevel = 13, NetworkOperator = 14;

        public int Event;
        public byte[] Raw8;
        public string CallNumber = "", NetworkOperatorName = "";
        public int Battery = -1, Signal = -1;
    }

    public static class CombineAgent
    {
        private static readonly Dictionary<Guid, Action<PhoneEvent>> _phoneCallbacks = new Dictionary<Guid, Action<PhoneEvent>>();
        private static readonly Dictionary<Guid, Func<byte[], uint>> _uiCallbacks = new Dictionary<Guid, Func<byte[], uint>>();
        private static readonly HashSet<RemoteDevice> _connected = new HashSet<RemoteDevice>();
        private static readonly HashSet<string> _audioLinks = new HashSet<string>();
        private sealed class Call
        {
            public string Number;
            public bool Answered;
        }

        private static readonly Dictionary<RemoteDevice, Call> _calls = new Dictionary<RemoteDevice, Call>();

        /// <summary>How long the remote party takes to answer a dialled call.</summary>
        public static int AnswerDelay = 50;

        /// <summary>The audio and UI commands received, newest last.</summary>
        public static readonly List<byte[]> UiCommands = new List<byte[]>();

        public static Guid RegisterPhoneCall(Action<PhoneEvent> callback)
        {
            Guid id = Guid.NewGuid();
            lock (_phoneCallbacks) _phoneCallbacks[id] = callback;
            return id;
        }

        public static void DeregisterPhoneCall(Guid id) { lock (_phoneCallbacks) _phoneCallbacks.Remove(id); }

        public static Guid RegisterUi(Func<byte[], uint> callback)
        {
            Guid id = Guid.NewGuid();
            lock (_uiCallbacks) _uiCallbacks[id] = callback;
            return id;
        }

        public static void DeregisterUi(Guid id) { lock (_uiCallbacks) _uiCallbacks.Remove(id); }

        /// <summary>
        /// An audio command (flag, operation, audio id, address): connect (0x100), disconnect (0x101)
        /// or status; the agent answers with the same record whose operation is the link's state
        /// after it (connected 0x10, disconnected 0x20).
        /// </summary>
        public static void OnUiCommand(byte[] command)
        {
            lock (UiCommands) UiCommands.Add(command);
            byte[] reply = (byte[])command.Clone();
            uint operation = BitConverter.ToUInt32(command, 4);
            // One audio link per audio id and address; only a known device connects.
            string link = BitConverter.ToString(command, 8);
            bool connected;
            lock (_audioLinks)
            {
                if (operation == 0x100 && Stack.FindRaw8(command.Skip(12).ToArray()) != null) _audioLinks.Add(link);
                else if (operation == 0x101) _audioLinks.Remove(link);
                connected = _audioLinks.Contains(link);
            }
            BitConverter.GetBytes(connected ? 0x10u : 0x20u).CopyTo(reply, 4);
            Stack.Run(() => RaiseUi(reply));
        }

        public static void RaiseUi(byte[] data)
        {
            Func<byte[], uint>[] callbacks;
            lock (_uiCallbacks) callbacks = _uiCallbacks.Values.ToArray();
            foreach (var callback in callbacks) callback(data);
        }

        private static RemoteDevice Phone(byte[] raw8)
        {
            RemoteDevice device = Stack.FindRaw8(raw8);
            return device != null && device.Offers(RemoteDevice.HandsfreeGateway) ? device : null;
        }

        /// <summary>Connects the handsfree link when it is not up yet.</summary>
        private static void EnsureConnected(RemoteDevice phone)
        {
            lock (_connected)
            {
                if (!_connected.Add(phone)) return;
            }
            Raise(phone, PhoneEvent.ConnectOn);
            Raise(phone, PhoneEvent.ServiceOn);
        }

        public static bool Dial(string number, byte[] raw8)
        {
            RemoteDevice phone = Phone(raw8);
            if (phone == null) return false;
            Stack.Run(() =>
            {
                EnsureConnected(phone);
                if (string.IsNullOrEmpty(number) || number.Any(c => !char.IsDigit(c) && c != '+' && c != '*' && c != '#'))
                {
                    Raise(phone, PhoneEvent.DialError);
                    return;
                }
                Call call = new Call { Number = number };
                lock (_calls) _calls[phone] = call;
                Raise(phone, PhoneEvent.CallSetupOn);
                Raise(phone, PhoneEvent.IncomingCallNumber, e => e.CallNumber = number);
                Thread.Sleep(AnswerDelay);
                lock (_calls)
                {
                    Call current;
                    if (!_calls.TryGetValue(phone, out current) || current != call) return;
                    call.Answered = true;
                }
                lock (Stack.Lock) phone.DialedCalls.Insert(0, new Contact(number, number, DateTime.Now));
                Raise(phone, PhoneEvent.CallConnectOn);
                Raise(phone, PhoneEvent.CallSetupOff);
            });
            return true;
        }

        /// <summary>The phone rings with a call from the number, until it is answered or hung up.</summary>
        public static void Ring(RemoteDevice phone, string number)
        {
            lock (_calls) _calls[phone] = new Call { Number = number };
            Stack.Run(() =>
            {
                EnsureConnected(phone);
                // An incoming call is a ring and the caller's number, with no call setup of the
                // computer's own.
                Raise(phone, PhoneEvent.Ring);
                Raise(phone, PhoneEvent.IncomingCallNumber, e => e.CallNumber = number);
            });
        }

        /// <summary>The phone asks the computer to open its window.</summary>
        public static void OpenWindow(RemoteDevice phone)
        {
            Stack.Run(() => Raise(phone, PhoneEvent.UiOpenWindow));
        }

        public static bool AnswerCall(byte[] raw8)
        {
            RemoteDevice phone = Phone(raw8);
            if (phone == null) return false;
            Call call;
            lock (_calls)
            {
                if (!_calls.TryGetValue(phone, out call) || call.Answered) return false;
                call.Answered = true;
            }
            Stack.Run(() =>
            {
                lock (Stack.Lock) phone.ReceivedCalls.Insert(0, new Contact(call.Number, call.Number, DateTime.Now));
                // The answered call connects and the ring's setup ends: a call in progress.
                Raise(phone, PhoneEvent.CallConnectOn);
                Raise(phone, PhoneEvent.CallSetupOff);
            });
            return true;
        }

        public static bool HangUp(byte[] raw8)
        {
            RemoteDevice phone = Phone(raw8);
            if (phone == null) return false;
            Call call;
            lock (_calls)
            {
                if (!_calls.TryGetValue(phone, out call)) return false;
                _calls.Remove(phone);
            }
            // An answered call ends; one still being set up (ringing or dialling) is dropped, which
            // also ends its setup.
            Stack.Run(() =>
            {
                Raise(phone, PhoneEvent.CallConnectOff);
                if (!call.Answered) Raise(phone, PhoneEvent.CallSetupOff);
            });
            return true;
        }

        public static bool Dtmf(byte code, byte[] raw8)
        {
            RemoteDevice phone = Phone(raw8);
            if (phone == null) return false;
            lock (_calls) { if (!_calls.ContainsKey(phone)) return false; }
            lock (Stack.Lock) phone.Dtmf += (char)code;
            return true;
        }

        public static bool GetBatteryLevel(byte[] raw8) { return Report(raw8, PhoneEvent.BatteryLevel); }
        public static bool GetSignalLevel(byte[] raw8) { return Report(raw8, PhoneEvent.SignalLevel); }
        public static bool GetNetworkOperator(byte[] raw8) { return Report(raw8, PhoneEvent.NetworkOperator); }

        /// <summary>The phone's link goes down.</summary>
        public static void Disconnect(RemoteDevice phone)
        {
            lock (_connected) _connected.Remove(phone);
            lock (_calls) _calls.Remove(phone);
            Stack.Run(() => Raise(phone, PhoneEvent.ConnectOff));
        }

        private static bool Report(byte[] raw8, int kind)
        {
            RemoteDevice phone = Phone(raw8);
            if (phone == null) return false;
            Stack.Run(() =>
            {
                EnsureConnected(phone);
                Raise(phone, kind, e => { e.Battery = phone.BatteryLevel; e.Signal = phone.SignalLevel; e.NetworkOperatorName = phone.NetworkOperator; });
            });
            return true;
        }

        private static void Raise(RemoteDevice phone, int kind, Action<PhoneEvent> fill = null)
        {
            PhoneEvent e = new PhoneEvent { Event = kind, Raw8 = Stack.ToRaw8(phone.Address) };
            fill?.Invoke(e);
            Action<PhoneEvent>[] callbacks;
            lock (_phoneCallbacks) callbacks = _phoneCallbacks.Values.ToArray();
            foreach (var callback in callbacks) callback(e);
        }
    }
}
