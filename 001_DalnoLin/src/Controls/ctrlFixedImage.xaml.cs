/*
 * Code-behind for an editor whose DataContext must be a FixedImageItem. Choosing an image file
 * through the dialog previews it at 300 by 200 and writes its path to every item in the current
 * template's item list whose type name is FixedImageItem and whose label matches the bound item's
 * label. The reset button clears the path on that same set of items and removes the preview. Both
 * handlers reach the items through ServiceProvider.TemplateManager.CurrentTemplate, so a current
 * template must be loaded before either button is used.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using Microsoft.Win32;

using DalnoLin.Core;
using DalnoLin.Core.Classes;

namespace DalnoLin.Controls
{
    public partial class ctrlFixedImage : UserControl
    {
        public ctrlFixedImage()
        {
            InitializeComponent();
        }

        private void btnChooseImage_Click(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog
            OpenFileDialog dlg= new OpenFileDialog();

            // Set filter for file extension and default file extension
            dlg.Filter = "Image Files (*.jpg, *.jpeg)|*.jpg;*.jpeg|All Files (*.*)|*.*";
            dlg.Title = "Sélectionner l'image fixe";

            // Display OpenFileDialog by calling ShowDialog method
            bool ? result = dlg.ShowDialog();

            if (result == true)
            {
                // Open document
                string _nomItem = (DataContext as FixedImageItem).LabelItem;
                try
                {
                    BitmapImage imgSrc = new BitmapImage(new Uri(dlg.FileName));
                    (this.DataContext as FixedImageItem).ImagePath = dlg.FileName;
                    imgProperty.Source = imgSrc;
                    imgProperty.Width = 300;
                    imgProperty.Height = 200;

                    // Apply values for all list of items misc
                    var found = from _drawItem in ServiceProvider.TemplateManager.CurrentTemplate.ContentTemplate.ItemsList
                                where _drawItem.GetType().Name == "FixedImageItem" && _drawItem.LabelItem == _nomItem
                                select _drawItem;

                    // ToList takes a snapshot of the matches before any ImagePath is written in
                    // the loop.
                    foreach (var item in found.ToList())
                    {
                        // Items already holding the chosen path are left untouched.
                        if ((item as FixedImageItem).ImagePath != dlg.FileName)
                            (item as FixedImageItem).ImagePath = dlg.FileName;
                    }
                }
                catch (Exception except)
                {
                    Devices.Log.Error("Impossible d'ouvrir le fichier sélectionné !", except);
                    MessageBox.Show("Une erreur s'est produte lors de l'ouverture de l'image choisie. "+Environment.NewLine+"Veuillez vérifier que le fichier existe et qu'il est accessible.", "Erreur lecture fichier...", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void btnInitItem_Click(object sender, RoutedEventArgs e)
        {
            string _nomItem = (DataContext as FixedImageItem).LabelItem;

            // Apply values for all list of items misc
            var found = from _drawItem in ServiceProvider.TemplateManager.CurrentTemplate.ContentTemplate.ItemsList
                        where _drawItem.GetType().Name == "FixedImageItem" && _drawItem.LabelItem == _nomItem
                        select _drawItem;

            // The preview is cleared inside the loop, so when no item matches the label the old
            // preview stays on screen.
            foreach (var item in found.ToList())
            {
                (item as FixedImageItem).ImagePath = null;
                imgProperty.Source = null;
            }
        }
    }
}
