// Part of the stand-in for the Bluetooth stack's native side: the native XML reader (UtilsMethods)
// and the MAP message reader (MapObjectParseLibMethods), built on System.Xml. Strings are handed
// out as native memory in the platform's Auto encoding, as Marshal.PtrToStringAuto reads them;
// each belongs to its document and is freed with it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace CommApiInterop.TelriRio
{
    public static class UtilsMethods
    {
        private sealed class Document
        {
            public readonly List<IntPtr> Strings = new List<IntPtr>();
            public readonly List<GCHandle> Handles = new List<GCHandle>();
        }

        private sealed class Node
        {
            public Document Document;
            public XmlElement Element;
        }

        /// <summary>The root element of the file, or IntPtr.Zero when it cannot be read.</summary>
        public static IntPtr LoadXmlObject(string path, string schema)
        {
            XmlDocument xml = new XmlDocument { XmlResolver = null };
            try
            {
                xml.Load(path);
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return IntPtr.Zero;
            }
            return xml.DocumentElement == null ? IntPtr.Zero : Handle(new Document(), xml.DocumentElement);
        }

        public static IntPtr GetXmlElementName(IntPtr handle)
        {
            Node node = From(handle);
            return node == null ? IntPtr.Zero : Text(node.Document, node.Element.Name);
        }

        public static uint GetXmlChildernNumber(IntPtr handle)
        {
            Node node = From(handle);
            return node == null ? 0u : (uint)Children(node).Count;
        }

        public static IntPtr GetXmlChildByIndex(IntPtr handle, uint index)
        {
            Node node = From(handle);
            if (node == null) return IntPtr.Zero;
            List<XmlElement> children = Children(node);
            return index < children.Count ? Handle(node.Document, children[(int)index]) : IntPtr.Zero;
        }

        public static uint GetXmlAttributeNumber(IntPtr handle)
        {
            Node node = From(handle);
            return node == null ? 0u : (uint)node.Element.Attributes.Count;
        }

        public static IntPtr GetXmlAttributeNameByIndex(IntPtr handle, uint index)
        {
            Node node = From(handle);
            return node == null || index >= node.Element.Attributes.Count ? IntPtr.Zero : Text(node.Document, node.Element.Attributes[(int)index].Name);
        }

        public static IntPtr GetXmlAttributeValueByIndex(IntPtr handle, uint index)
        {
            Node node = From(handle);
            return node == null || index >= node.Element.Attributes.Count ? IntPtr.Zero : Text(node.Document, node.Element.Attributes[(int)index].Value);
        }

        /// <summary>Frees the document the handle belongs to, with every handle and string it gave.</summary>
        public static void DestroyXmlObject(IntPtr handle)
        {
            Node node = From(handle);
            if (node == null) return;
            foreach (IntPtr text in node.Document.Strings) Marshal.FreeHGlobal(text);
            foreach (GCHandle h in node.Document.Handles) h.Free();
            node.Document.Strings.Clear();
            node.Document.Handles.Clear();
        }

        private static List<XmlElement> Children(Node node)
        {
            List<XmlElement> children = new List<XmlElement>();
            foreach (XmlNode child in node.Element.ChildNodes)
            {
                XmlElement element = child as XmlElement;
                if (element != null) children.Add(element);
            }
            return children;
        }

        private static IntPtr Handle(Document document, XmlElement element)
        {
            GCHandle handle = GCHandle.Alloc(new Node { Document = document, Element = element });
            document.Handles.Add(handle);
            return GCHandle.ToIntPtr(handle);
        }

        private static Node From(IntPtr handle)
        {
            if (handle == IntPtr.Zero) return null;
            GCHandle h = GCHandle.FromIntPtr(handle);
            return h.IsAllocated ? h.Target as Node : null;
        }

        private static IntPtr Text(Document document, string text)
        {
            IntPtr ptr = Marshal.StringToHGlobalAuto(text);
            document.Strings.Add(ptr);
            return ptr;
        }
    }

    public static class MapObjectParseLibMethods
    {
        private static IntPtr _last;

        /// <summary>
        /// The text of a bMessage file: the lines between BEGIN:MSG and END:MSG. The string stays
        /// valid until the next call.
        /// </summary>
        public static IntPtr ParseMapMessage(string path)
        {
            string[] lines = File.ReadAllLines(path);
            int begin = Array.IndexOf(lines, "BEGIN:MSG"), end = Array.IndexOf(lines, "END:MSG");
            string text = begin >= 0 && end > begin ? string.Join("\r\n", lines, begin + 1, end - begin - 1) : "";
            if (_last != IntPtr.Zero) Marshal.FreeHGlobal(_last);
            _last = Marshal.StringToHGlobalAuto(text);
            return _last;
        }
    }
}
