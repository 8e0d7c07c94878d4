/*
 * Holds brightness and contrast values bound to a panel and pushes them onto the black-and-white
 * variable images of the bound template. Apply copies the current Brightness and Contrast into
 * each matching item's Adjust, then broadcasts a "Simulate" notification through the default
 * weak-reference messenger. Reset first restores both values from SaveAdjust and then does the
 * same. Item and SaveAdjust are shared state that callers must assign before either command runs.
 */
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using DalnoLin.Core;
using DalnoLin.Core.Classes;
using DalnoLin.Devices;

namespace DalnoLin.ViewModel;

public class AdjustPanelViewModel : ObservableObject
{
	/// <summary>
	/// Snapshot of the values to return to on Reset. Reset reads its Brightness and Constrast, so
	/// it must be non-null by then.
	/// </summary>
	public Adjust SaveAdjust { get; set; }

	private int m_brightness;
	public int Brightness
	{
		get { return m_brightness; }
		set { m_brightness = value; OnPropertyChanged(nameof(Brightness)); }
	}

	private int m_contrast;
	public int Contrast
	{
		get { return m_contrast; }
		set { m_contrast = value; OnPropertyChanged(nameof(Contrast)); }
	}

	public TemplateItem m_templateItem;
	public TemplateItem Item
	{
		get { return m_templateItem; }
		set { m_templateItem = value; OnPropertyChanged(nameof(Item)); }
	}
	
	public AdjustPanelViewModel()
	{
		Apply = new RelayCommand(() =>
		{
			Log.Debug(" --- Appliquer les valeurs !");
			
			// Only items whose runtime type name is exactly VariableImageItem and whose filter is
			// BlackAndWhite get the panel values; Item must be set first.
			foreach (VariableImageItem imageItem in Item.ContentTemplate.ItemsList.Where(p => p.GetType().Name == "VariableImageItem").ToList())
			{
				if (imageItem.ImgFilter == ImageFilter.BlackAndWhite)
				{
					imageItem.Adjust.Constrast = Contrast;
					imageItem.Adjust.Brightness = Brightness;
				}
			}
			WeakReferenceMessenger.Default.Send<NotificationMessage>(new NotificationMessage("Simulate"));

		});
		// Going through the properties rather than the fields raises change notifications, so the
		// bound controls also show the restored values.
		Reset = new RelayCommand(() =>
		{
			Log.Debug(" --- Appliquer les anciennes valeurs !");
			Brightness = SaveAdjust.Brightness;
			Contrast = SaveAdjust.Constrast;
			foreach (VariableImageItem imageItem in Item.ContentTemplate.ItemsList.Where(p => p.GetType().Name == "VariableImageItem").ToList())
			{
				if (imageItem.ImgFilter == ImageFilter.BlackAndWhite)
				{
					imageItem.Adjust.Constrast = Contrast;
					imageItem.Adjust.Brightness = Brightness;
				}
			}
			WeakReferenceMessenger.Default.Send<NotificationMessage>(new NotificationMessage("Simulate"));

		});
	}

	public RelayCommand Apply { get; set; }
	public RelayCommand Reset { get; set; }
}
