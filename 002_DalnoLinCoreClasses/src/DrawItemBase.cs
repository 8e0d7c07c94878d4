using DalnoLin.Devices.Classes;
using ImageMagick;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;

namespace DalnoLin.Core.Classes
{
    /// <summary>
    /// Élément d'un modèle ; positions et tailles en millimètres, angle en degrés.
    /// </summary>
    public abstract class DrawItemBase : BaseFieldClass
    {
        /// <summary>
        /// Nom de la classe, écrit dans le modèle pour que JsonDrawItemConverter la retrouve.
        /// </summary>
        public string Type => GetType().Name;

        public string ItemName { get; set; }

        public string LabelItem { get; set; }

        public string RessName { get; set; }

        public PositionStruct ItemPosition { get; set; }

        public SizeStruct ItemSize { get; set; }

        public double ItemAngle { get; set; }

        public int LayoutPosition { get; set; }

        public string CropMethod { get; set; }

        public abstract void Execute(Graphics _grphBMP);

        public abstract void ExecuteOnParent(MagickImage _canvas);
    }

    public class DrawItemList
    {
        private List<DrawItemBase> m_itemsList = new List<DrawItemBase>();

        public List<DrawItemBase> ItemsList
        {
            get => m_itemsList;
            set => m_itemsList = value ?? new List<DrawItemBase>();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Items of a kind unknown to JsonDrawItemConverter are read as null: the template loads without them.
            m_itemsList.RemoveAll(_item => _item == null);
        }
    }
}
