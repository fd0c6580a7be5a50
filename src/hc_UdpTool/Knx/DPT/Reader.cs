using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace hc_UdpTool.Knx.DPT
{
    /// <summary>
    /// Предлагает метод для чтения DPT из файла.
    /// </summary>
    public class Reader
    {
        /// <summary>
        /// Читает типы ДПТ.
        /// </summary>
        public static List<DatapointType> ReadTypes()
        {
            // DPT.xml is an embedded resource. If the resource name is not found, the stream is
            // null and XmlReader.Create throws.
            using var stream = ReadResource("DPT.xml");
            using var reader = XmlReader.Create(stream);
            return StructureUtil.ReadStructure<List<DatapointType>>("DPTs", reader, (item, name, text) =>
            {
                // Only DatapointType elements become list entries. The result keeps only entries
                // whose isSubType is true.
                if (item is List<DatapointType> && name == "DatapointType") ((List<DatapointType>)item).Add(StructureUtil.ReadStructure<DatapointType>("DPT", reader));
            }).Where(item => item.isSubType).ToList();
        }

        /// <summary>
        /// Устанавливает язык типа данных в соответствии с ресурсом «Текст».
        /// </summary>
        /// <param name="list">список для перевода</param>
        public static void SetLanguage(IEnumerable<DatapointType> list)
        {
            SetDisplayText(list);
        }

        /// <summary>
        /// Читает файл в виде потока.
        /// </summary>
        /// <param name="file">путь к файлу</param>
        /// <returns>поток</returns>
        private static Stream ReadResource(string file)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceUtil.GetResourcePath(file));
        }

        /// <summary>
        /// Устанавливает язык типа данных в соответствии с ресурсом «Текст».
        /// </summary>
        /// <param name="list">список целевых типов данных</param>
        private static void SetDisplayText(IEnumerable<DatapointType> list)
        {
            // Items in Translation.xml are matched to types by Id. Ids that are not in the list
            // are ignored. SingleOrDefault throws if the list holds two types with the same Id.
            using var stream = ReadResource("Translation.xml");
            using var reader = XmlReader.Create(stream);

            StructureUtil.ReadStructure("Translation", reader, (obj, name, text) =>
            {
                if (name != "Item") return;

                var id = StructureUtil.ReadAttribute(reader, "Id");

                var type = list.SingleOrDefault(item => item.Id == id);

                if (type != null) type.DisplayText = reader.Value;
            });
        }
    }
}
