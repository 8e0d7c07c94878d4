using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

using DalnoLin.Core;
using DalnoLin.Core.Classes;

namespace DalnoLin.Controls
{
    /// <summary>
    /// Editor of the text of a centred text item, whose font is set by the template. The text is
    /// copied to every text item of the current template with the same ItemName.
    /// </summary>
    public partial class ctrlTextWOFontEdit : UserControl
    {
        private readonly DrawCenteredTextItem m_item;

        public ctrlTextWOFontEdit(DrawCenteredTextItem _item)
        {
            InitializeComponent();
            m_item = _item;
            m_item.PropertyChanged += Item_PropertyChanged;
            DataContext = m_item;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "WriteText")
            {
                return;
            }

            foreach (var _textItem in ServiceProvider.TemplateManager.CurrentTemplate.ContentTemplate.ItemsList.OfType<DrawTextItem>().Where(o => o.ItemName == m_item.ItemName && o != m_item).ToList())
            {
                _textItem.DisplayText = m_item.DisplayText;
            }
        }
    }
}
