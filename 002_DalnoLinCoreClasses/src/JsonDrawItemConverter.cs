using Newtonsoft.Json.Linq;
using System;

namespace DalnoLin.Core.Classes
{
    /// <summary>
    /// Picks the concrete element class from the "Type" field of each item.
    /// </summary>
    public class JsonDrawItemConverter : JsonCreationConverter<DrawItemBase>
    {
        protected override DrawItemBase Create(Type objectType, JObject jsonObject)
        {
            // A missing "Type" field leaves itemType null, and the ToString call then throws.
            var itemType = jsonObject["Type"];

            switch (itemType.ToString())
            {
                case "DrawCenteredTextItem":
                    return new DrawCenteredTextItem();
                case "NameFromFileNameItem":
                    return new NameFromFileNameItem();
                case "FileNameItem":
                    return new FileNameItem();
                case "DrawTextItem":
                    return new DrawTextItem();
                case "FixedImageItem":
                    return new FixedImageItem();
                case "VariableImageItem":
                    return new VariableImageItem();
                case "RectangleItem":
                    return new RectangleItem();
                case "QRCodeItem":
                    return new QRCodeItem();
                // An unknown type returns null: ReadJson gives null, which DrawItemList leaves out.
                default:
                    return null;

            }

        }


      

    }
}
