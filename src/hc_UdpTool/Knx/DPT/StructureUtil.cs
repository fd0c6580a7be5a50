using System;
using System.Globalization;
using System.Xml;

namespace hc_UdpTool.Knx.DPT
{
    /// <summary>
    /// Reads an XML element into an object: the element's attributes set the object's public
    /// properties of the same name, and each child element is handed to a callback.
    /// </summary>
    public class StructureUtil
    {
        /// <summary>
        /// Reads the element the reader stands on (at the start of a document, the root) into a new
        /// T and returns it.
        /// </summary>
        /// <param name="name">name of the structure, passed on to the callback</param>
        /// <param name="reader">reader on the element, or at the start of the document</param>
        /// <param name="callback">called for each child element with the item, the child's name
        /// and the structure's name, while the reader stands on the child's start tag; it may read
        /// the child</param>
        public static T ReadStructure<T>(string name, XmlReader reader, Action<object, string, string> callback = null) where T : new()
        {
            var item = new T();
            Read(item, name, reader, callback);
            return item;
        }

        /// <summary>
        /// Same walk as ReadStructure&lt;T&gt;, for a structure that only the callback reads.
        /// </summary>
        public static void ReadStructure(string name, XmlReader reader, Action<object, string, string> callback)
        {
            Read(null, name, reader, callback);
        }

        /// <summary>
        /// Returns the attribute of the element the reader stands on, then steps into the element,
        /// so that reader.Value holds its text.
        /// </summary>
        public static string ReadAttribute(XmlReader reader, string name)
        {
            var value = reader.GetAttribute(name);
            if (!reader.IsEmptyElement) reader.Read();
            return value;
        }

        private static void Read(object item, string name, XmlReader reader, Action<object, string, string> callback)
        {
            reader.MoveToContent();
            var depth = reader.Depth;
            var isEmpty = reader.IsEmptyElement;

            if (item != null && reader.MoveToFirstAttribute())
            {
                do
                {
                    var property = item.GetType().GetProperty(reader.LocalName);
                    if (property != null)
                        property.SetValue(item, Convert.ChangeType(reader.Value, property.PropertyType, CultureInfo.InvariantCulture));
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            if (isEmpty) return;

            // Ends on the structure's own end tag, the first node back at its depth.
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1)
                    callback?.Invoke(item, reader.LocalName, name);
            }
        }
    }
}
