using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

using DalnoLin.Core;
using DalnoLin.Core.Classes;

namespace DalnoLin.Controls
{
    /// <summary>
    /// Editor of a DrawTextItem: text, font, face and size. The render reads FontDescription, so
    /// every change is written back there, and text and description are copied to every text item
    /// of the current template with the same ItemName.
    /// </summary>
    public partial class ctrlTextEdit : UserControl
    {
        private readonly DrawTextItem m_item;

        public ctrlTextEdit(DrawTextItem _item)
        {
            InitializeComponent();
            m_item = _item;
            m_item.initFontObject();
            // The faces of the font are listed; the one read from FontDescription stays selected.
            var _typeface = m_item.SelectedTypeface;
            m_item.LoadAvailableTypefaces();
            m_item.SelectedTypeface = m_item.AvailableTypefaces.FirstOrDefault(o => o.Equals(_typeface)) ?? _typeface ?? m_item.SelectedTypeface;
            m_item.PropertyChanged += Item_PropertyChanged;
            DataContext = m_item;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "WriteText":
                case "SelectedFont":
                case "SelectedTypeface":
                case "SizeMM":
                    ApplyToItems();
                    break;
            }
        }

        private void ApplyToItems()
        {
            if (m_item.SelectedFont != null)
            {
                m_item.FontDescription = string.Join("|", m_item.SelectedFont.Source, m_item.SizeMM, m_item.FontStyleWpf, m_item.FontWeightWpf, m_item.FontStretchWpf);
            }

            // Items that share a name share one text and one font.
            foreach (var _textItem in ServiceProvider.TemplateManager.CurrentTemplate.ContentTemplate.ItemsList.OfType<DrawTextItem>().Where(o => o.ItemName == m_item.ItemName && o != m_item).ToList())
            {
                _textItem.DisplayText = m_item.DisplayText;
                _textItem.FontDescription = m_item.FontDescription;
            }
        }
    }
}
