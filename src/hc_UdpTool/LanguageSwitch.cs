/*
 * Gathers the visible wording of a WPF control into LanguageSwitch records, each holding the
 * control's type, an element name and a label. It saves such records as an XML language file,
 * reads them back, and writes them onto a control's elements by element name. FindVisualChildren
 * does the depth-first walk of the visual tree that both GetLanguageList and SetLanguage use. A
 * file is made by GetLanguageList followed by GenerateLanguageFile. A language is applied by
 * ReadLanguageFile followed by SetLanguage, and GetLanguageFileList finds the *.lang files to
 * offer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Windows;
using System.IO;

namespace hc_UdpTool
{
    public class LanguageSwitch
    {
        string _labeling;
        string _window;
        string _elementName;
        public string Window { get { return _window; } set { _window = value; } }
        public string ElementName { get { return _elementName; } set { _elementName = value; } }
        public string Labeling { get { return _labeling; } set { _labeling = value; } }

        /// <summary>
        /// Appends, without clearing the list, records for each TextBlock, then each TextBox, then
        /// each Label in the visual tree of ui. Window is the same full type name for every record
        /// from one call. Every TextBox and Label found must carry a ToolTip, because that
        /// ToolTip's ToString becomes the label.
        /// </summary>
        public static void GetLanguageList(Control ui, List<LanguageSwitch> list)
        {
            string[] txt;
            foreach (TextBlock block in FindVisualChildren<TextBlock>(ui))
            {
                LanguageSwitch ls = new LanguageSwitch();
                // The label is the last colon-separated part with its leading spaces removed.
                // "Port: 5000" splits into "Port" and " 5000" and gives "5000". Text without a
                // colon is taken whole.
                txt = block.Text.Split(':');

                ls.Window = ui.GetType().ToString();
                ls.ElementName = block.Name.ToString();
                ls.Labeling = txt[txt.Length - 1].TrimStart(' ');
                list.Add(ls);

                // With two or more colons, a second record keeps the part before the last one
                // under the element name plus "_KO". For example, "A: B: C" gives "C" for the
                // element and "B" for element_KO.
                if (txt.Length > 2)
                {
                    ls = new LanguageSwitch();
                    ls.Window = ui.GetType().ToString();
                    ls.ElementName = block.Name.ToString() + "_KO";
                    ls.Labeling = txt[txt.Length - 2].TrimStart(' ');
                    list.Add(ls);
                }
            }

            foreach (TextBox block in FindVisualChildren<TextBox>(ui))
            {
                LanguageSwitch ls = new LanguageSwitch();

                ls.Window = ui.GetType().ToString();
                ls.ElementName = block.Name.ToString();
                ls.Labeling = block.ToolTip.ToString();
                list.Add(ls);
            }

            foreach (Label block in FindVisualChildren<Label>(ui))
            {
                LanguageSwitch ls = new LanguageSwitch();

                ls.Window = ui.GetType().ToString();
                ls.ElementName = block.Name.ToString();
                ls.Labeling = block.ToolTip.ToString();
                list.Add(ls);
            }
        }

        /// <summary>
        /// Writes the records in list order as indented XML: a language root holding one w element
        /// per record. Window and element go in the name and element attributes, and the label
        /// becomes the text content. Any exception, such as a locked file, is shown in a message
        /// box and not passed on.
        /// </summary>
        public static void GenerateLanguageFile(string path, List<LanguageSwitch> lang)
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                using (XmlWriter writer = XmlWriter.Create(path, settings))
                {
                    writer.WriteStartDocument();

                    writer.WriteStartElement("language");
                    foreach (LanguageSwitch item in lang)
                    {
                        writer.WriteStartElement("w");
                        writer.WriteAttributeString("name", item.Window);
                        writer.WriteAttributeString("element", item.ElementName);

                        writer.WriteString(item.Labeling);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
            catch (System.Exception exception)
            {
                MessageBox.Show("Could not create language file. Please make sure the file is unlocked \n Exception: " + exception.Message);
            }
        }

        /// <summary>
        /// Replaces the contents of lang with the w elements of the file, in file order. An element
        /// without a name or element attribute gives a null Window or ElementName.
        /// </summary>
        public static void ReadLanguageFile(string path, List<LanguageSwitch> lang)
        {
            string txtTmp;

            using XmlReader reader = XmlReader.Create(path);

            lang.Clear();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "w")
                {
                    LanguageSwitch ls = new LanguageSwitch();

                    ls.Window = reader.GetAttribute("name");
                    ls.ElementName = reader.GetAttribute("element");
                    // The node right after the w start tag supplies the label: for text content,
                    // that is the text trimmed on both sides. When no node follows, the label is
                    // "none".
                    if (reader.Read())
                    {
                        txtTmp = reader.Value.Trim();
                    }
                    else { txtTmp = "none"; }
                    ls.Labeling = txtTmp;

                    lang.Add(ls);
                }
            }
            reader.Close();

        }

        /// <summary>
        /// Matches elements to records by ElementName alone, ignoring Window, and uses the first
        /// matching record in list order. TextBlocks get their text rewritten, while Labels and
        /// TextBoxes get the label as their ToolTip. A null list does nothing.
        /// </summary>
        public static void SetLanguage(Control ui, List<LanguageSwitch> lang)
        {
            if (lang == null) return;

            // Any exception stops the remaining updates and is swallowed. Controls handled before
            // it keep their new wording, and later ones keep their old wording.
            try
            {
                foreach (TextBlock block in FindVisualChildren<TextBlock>(ui))
                {
                    foreach (LanguageSwitch item in lang)
                    {
                        if (block.Name.ToString() == item.ElementName)
                        {
                            string[] txt;
                            txt = block.Text.Split(':');
                            // Keeps the part before the first colon as the caption. "Port: 5000"
                            // with label "6000" becomes "Port: 6000", and text without a colon is
                            // followed by ": " and the label.
                            block.Text = txt[0] + ": " + item.Labeling;
                            break;
                        }
                    }
                }

                foreach (Label block in FindVisualChildren<Label>(ui))
                {
                    foreach (LanguageSwitch item in lang)
                    {
                        if (block.Name.ToString() == item.ElementName)
                        {
                            block.ToolTip = item.Labeling;
                            break;
                        }
                    }
                }

                foreach (TextBox block in FindVisualChildren<TextBox>(ui))
                {
                    foreach (LanguageSwitch item in lang)
                    {
                        if (block.Name.ToString() == item.ElementName)
                        {
                            block.ToolTip = item.Labeling;
                            break;
                        }
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// Yields every descendant of depObj that is a T, depth first in child order, each node
        /// before its own descendants. This includes matches nested inside other matches. A null
        /// depObj yields nothing, and the walk runs lazily as the caller enumerates.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the paths of the *.lang entries directly inside folder, keeping only those that
        /// are not directories; the filter runs when the result is enumerated.
        /// </summary>
        public static IEnumerable<string> GetLanguageFileList(string folder)
        {
            string[] file = Directory.GetFiles(folder, "*.lang");
            return file.Where(file1 => {return Directory.Exists(file1) == false;});
        }
    }
}
