/*
 * Declares an internal handler that reads a message from a BinaryReader and is handed a
 * BinaryWriter for output.
 */
using System.IO;

namespace NetworkManager.ServerAPI
{
    internal interface IMessageHandler
    {
        void OnMessage(BinaryReader _kInput, BinaryWriter _kOutput);
    }
}
