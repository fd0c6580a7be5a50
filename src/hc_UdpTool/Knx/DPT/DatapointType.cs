namespace hc_UdpTool.Knx.DPT
{
    /// <summary>
    /// Data holder filled from DPT.xml. Id is the key used by the formatting switch and by the
    /// import filters, so it has to match them exactly and case-sensitively, spaces included.
    /// </summary>
    public class DatapointType
    {
        private string _id;
        private bool _subType;
        private int _number;

        private string _name, _text;

        private int _sizeInBit;

        private bool _default;

        private string _displayText;

        private string _unit;

        /// <summary>
        /// Получает или устанавливает идентификатор.
        /// </summary>
        public string Id
        {
            get { return this._id; }

            set { this._id = value; }
        }

        /// <summary>
        /// Получает или задает значение, указывающее, является ли тип данных подтипом.
        /// </summary>
        public bool isSubType
        {
            // ReadTypes returns only entries where this is true.
            get { return this._subType; }

            set { this._subType = value; }
        }

        /// <summary>
        /// Получает или задает порядковый номер.
        /// </summary>
        public int Number
        {
            get { return this._number; }

            set { this._number = value; }

        }

        /// <summary>
        /// Получает или задает имя.
        /// </summary>
        public string Name
        {
            get { return this._name; }

            set { this._name = value; }
        }

        /// <summary>
        /// Получает или устанавливает текст.
        /// </summary>
        public string Text
        {
            get { return this._text; }

            set { this._text = value; }
        }

        /// <summary>
        /// Получает или задает размер в битах.
        /// </summary>
        public int SizeInBit
        {
            get { return this._sizeInBit; }

            set { this._sizeInBit = value; }
        }

        /// <summary>
        /// Значение по умолчанию.
        /// </summary>
        public bool Default
        {
            get { return this._default; }

            set { this._default = value; }
        }

        /// <summary>
        /// Показан текст.
        /// </summary>
        public string DisplayText
        {
            // Set by Reader.SetLanguage from Translation.xml. It stays null for types with no
            // translation item.
            get { return this._displayText; }

            set { this._displayText = value; }
        }

        /// <summary>
        /// Единица.
        /// </summary>
        public string Unit
        {
            get { return this._unit; }
            set { this._unit = value; }
        }
    }
}
