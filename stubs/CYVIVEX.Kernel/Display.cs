// Stand-in for the CYVIVEX kernel (the host program this library talks to, which cannot be had here):
// display data: an object's icon and, for meta classes, the customized code of the class.
using CYVIVEX.Content;

namespace CYVIVEX.Display
{
    public class DisplayData : ContentClass
    {
        private const string ICON = "ICON";

        public byte[] IconImageByteArray()
        {
            return GetValue<byte[]>(ICON, null);
        }

        public void SetIconImageByteArray(byte[] icon)
        {
            SetStoredValue(ICON, icon);
        }
    }

    /// <summary>
    /// Display data of a meta class, holding the customized code of the class.
    /// </summary>
    public class DisplayDataMetaClass : DisplayData
    {
        private const string EVENTCODE = "EVENTCODE";
        private const string METHODCODE = "METHODCODE";
        private const string METAPROPERTYCODE = "METAPROPERTYCODE";
        private const string CUSTOMCODE = "CUSTOMCODE";

        public string EventCode
        {
            get { return GetValue<string>(EVENTCODE, null); }
            set { SetStoredValue(EVENTCODE, value); }
        }

        public string MethodCode
        {
            get { return GetValue<string>(METHODCODE, null); }
            set { SetStoredValue(METHODCODE, value); }
        }

        public string MetaPropertyCode
        {
            get { return GetValue<string>(METAPROPERTYCODE, null); }
            set { SetStoredValue(METAPROPERTYCODE, value); }
        }

        public string CustomCode
        {
            get { return GetValue<string>(CUSTOMCODE, null); }
            set { SetStoredValue(CUSTOMCODE, value); }
        }
    }
}
