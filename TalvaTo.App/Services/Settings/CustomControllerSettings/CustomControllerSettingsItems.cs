using System;
using System.Xml.Linq;
using TalvaTo.App.Detector.Enums;

namespace TalvaTo.App.Services.Settings.CustomControllerSettings
{
    /// <summary>
    /// One sensor's or button's stored name and bar look, kept as the attributes of one element.
    /// Colours are #RRGGBBAA strings; an empty one means "not set".
    /// </summary>
    public class CustomControllerSettingsItems
    {
        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public ValueBarType ValueBarType { get; set; } = ValueBarType.None;
        public string ValueBarColor { get; set; } = string.Empty;
        public string ValueBarMarkerColor { get; set; } = string.Empty;
        public string ValueBarBgColor { get; set; } = string.Empty;
        public string ValueBarFgColor { get; set; } = string.Empty;
        public string ValueBarColorBgColor { get; set; } = string.Empty;

        public CustomControllerSettingsItems()
        {
        }

        public CustomControllerSettingsItems(XElement xe)
        {
            // ID is required and must parse as an int. The other attributes fall back to their
            // defaults when absent.
            ID = int.Parse(xe.Attribute("ID").Value);
            Name = (string)xe.Attribute("Name") ?? string.Empty;
            // Enum.Parse is case-sensitive and also accepts numeric strings. An unknown name
            // throws.
            ValueBarType = Enum.Parse<ValueBarType>((string)xe.Attribute("ValueBarType") ?? nameof(ValueBarType.None));
            ValueBarColor = (string)xe.Attribute("ValueBarColor") ?? string.Empty;
            ValueBarMarkerColor = (string)xe.Attribute("ValueBarMarkerColor") ?? string.Empty;
            ValueBarBgColor = (string)xe.Attribute("ValueBarBgColor") ?? string.Empty;
            ValueBarFgColor = (string)xe.Attribute("ValueBarFgColor") ?? string.Empty;
            ValueBarColorBgColor = (string)xe.Attribute("ValueBarColorBgColor") ?? string.Empty;
        }

        public XElement ToXElement(string elementName)
        {
            XElement xe = new XElement(elementName);
            xe.SetAttributeValue("ID", ID);
            // SetAttributeValue with null removes the attribute, so a null Name or colour is read
            // back as empty.
            xe.SetAttributeValue("Name", Name);
            // Written as the member's name, which the constructor's Enum.Parse reads back.
            xe.SetAttributeValue("ValueBarType", ValueBarType);
            xe.SetAttributeValue("ValueBarColor", ValueBarColor);
            xe.SetAttributeValue("ValueBarMarkerColor", ValueBarMarkerColor);
            xe.SetAttributeValue("ValueBarBgColor", ValueBarBgColor);
            xe.SetAttributeValue("ValueBarFgColor", ValueBarFgColor);
            xe.SetAttributeValue("ValueBarColorBgColor", ValueBarColorBgColor);
            return xe;
        }
    }
}
