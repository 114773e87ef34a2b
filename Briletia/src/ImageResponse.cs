/*
 * Two reply shapes: ImageReponse carries one Results string, and ResposeXML maps an XML root named
 * string, putting its text into Text and its xmlns attribute into Xmlns.
 */
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Briletia
{
    public class ImageReponse
    {
        public string Results { get; set; }
    }

    [XmlRoot(ElementName = "string", Namespace = "https://webservice.example/")]
    public class ResposeXML
    {
        [XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
        [XmlText]
        public string Text { get; set; }
    }

}
