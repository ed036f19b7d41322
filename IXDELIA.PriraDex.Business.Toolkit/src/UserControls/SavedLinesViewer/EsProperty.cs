using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Business.Toolkit.UserControls.SavedLinesViewer
{
    /// <summary>
    /// One setting stored with the saved lines: Id is "&lt;assembly&gt;.&lt;property&gt;", Name the
    /// display name. Visible unless set otherwise.
    /// </summary>
    [XmlRoot]
    public class EsProperty
    {
        public EsProperty()
        {
            IsVisible = true;
        }

        [XmlElement]
        public string Id { get; set; }

        [XmlElement]
        public string Name { get; set; }

        [XmlElement]
        public object Value { get; set; }

        [XmlElement]
        public bool IsVisible { get; set; }
    }
}
