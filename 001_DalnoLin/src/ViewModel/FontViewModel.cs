/*
 * Exposes the current template item as a bindable Item property that raises change notification on
 * each assignment.
 */
using System.Drawing.Printing;
using CommunityToolkit.Mvvm.ComponentModel;
using DalnoLin.Core.Classes;

namespace DalnoLin.ViewModel;

public class FontViewModel : ObservableObject
{
	public TemplateItem m_templateItem;
	public TemplateItem Item
	{
		get { return m_templateItem; }
		set { m_templateItem = value; OnPropertyChanged(nameof(Item)); }
	}
}
