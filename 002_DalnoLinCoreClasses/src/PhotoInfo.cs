/*
 * Renders one photo onto a page laid out by a TemplateItem, either as a preview or as a JPEG
 * written into a task subfolder. Both renderers size a page at 300 dpi from the paper size plus an
 * optional 4 mm strip for the file name. They then walk the template's items one LayoutPosition at
 * a time, highest first, drawing the photo into the VariableImageItem entries and then fixed
 * images, text, QR codes and other items. DoProcess works on Magick.NET images and is the one both
 * public methods call; DoProcessRVB does the same work with System.Drawing bitmaps and a Graphics
 * context. ProcessTemplateAsync runs a saving pass on a worker thread and turns ErrorReason into a
 * ResultProcessing, while SimulateTemplate renders without saving and returns the page.
 */
using ImageMagick;
using DalnoLin.Core.Tools;
using DalnoLin.Devices;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace DalnoLin.Core.Classes
{
    /// <summary>
    /// Holds one photo's names and status values. FullFileName is the path that every load reads,
    /// while FileName supplies the text drawn on the page and the base of the output file name.
    /// ErrorReason is the state shared between the render and its callers: a failed photo load or a
    /// failed save writes it.
    /// </summary>
    public class PhotoInfo
    {
        /// <summary>
        /// Taille de l'image.
        /// </summary>
        public SizeStruct SizeOfImage
        {
            // Each read opens and decodes the whole file at FullFileName with System.Drawing and
            // disposes it again, so the size is not cached and every call costs a full load;
            // FullFileName must point to a readable image.
            get
            {
                using (var _tmpImage = new System.Drawing.Bitmap(FullFileName))
                {
                    return new SizeStruct() { Height = _tmpImage.Height, Width = _tmpImage.Width };
                }
            }
        }

        /// <summary>
        /// Description de l'erreur (si il y en a une).
        /// </summary>
        public string ErrorReason { get; set; }

        /// <summary>
        /// Niveau de risque de la photo
        /// </summary>
        public string Risk { get; set; }

        /// <summary>
        /// La photo n'est pas conforme ?
        /// </summary>
        public bool IsNotValid { get; set; }

        /// <summary>
        /// Photo chargée?
        /// </summary>
        public bool IsLoaded { get; set; }

        /// <summary>
        /// Nom du fichier.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Nom complet du fichier.
        /// </summary>
        public string FullFileName { get; set; }

        /// <summary>
        /// Permet de faire un rendu ou un traitement complet avec sauvegarde.
        /// </summary>
        /// <param name="withSave">true pour sauvegarder</param>
        private BitmapImage DoProcess(bool withSave, TemplateItem _currentTemplate, OutputOptions _outputOptions, string _destDirectory, bool _modeRGB= true)
        {
           
            // Builds the page with Magick.NET in a fixed order: margins for an optional file-name
            // strip, the page image, every layer, the margin file name, then either a JPEG write
            // returning null (withSave true) or a BitmapImage of the page. It also returns null
            // when the photo cannot be loaded, and it writes per-photo values (DisplayText,
            // MyMagickImage) into the template's own items, which keep them after the call.
            bool isSameNameItem = false;
            Log.Info("-- Traitement de la Photo : " + FullFileName);

            PaperOrientation _originalOrientation;
            // Orientation here comes from the paper, not the photo: only a page strictly wider
            // than tall is Landscape. A square page is Portrait and, in the default case below,
            // gets the file name on its right edge.
            if (_currentTemplate.PaperTemplate.PaperSize.Height < _currentTemplate.PaperTemplate.PaperSize.Width)
            {
                _originalOrientation = PaperOrientation.Landscape;
            }
            else
            {
                _originalOrientation = PaperOrientation.Portrait;
            }


            // quelques parametres pour le nom de fichier
            isSameNameItem = _currentTemplate.ContentTemplate.ItemsList.Exists(_drawItem => _drawItem.GetType().Name == nameof(FileNameItem));
            // isSameNameItem is true as soon as the template holds any item whose exact type name
            // is FileNameItem. In that case the margins stay at zero and no margin text is added
            // at the end, because the template already places the name itself.
            double _newMarginX = 0;
            double _newMarginY = 0;
            double _newFileNameX = 0;
            double _newFileNameY = 0;
            double _angleText = 0;
            // Both conditions come from the global ServiceProvider.Settings, and the same test is
            // repeated before the margin text is drawn, so margin size and margin text are decided
            // from the same two values.
            if (ServiceProvider.Settings.AddFileName && !isSameNameItem)
            {
                switch (ServiceProvider.Settings.ChooseFileNameDirection)
                {
                    // Direction "H" adds a 4 mm strip on the right and writes the name turned by
                    // -90 degrees near the bottom of that strip. On a 100 x 150 mm page the anchor
                    // is x = 100 + 4 - 2 = 102, y = 150 - 2 = 148.
                    case "H":
                        _newMarginX = 4;
                        _newFileNameX = _currentTemplate.PaperTemplate.PaperSize.Width + _newMarginX - 2;
                        _newFileNameY = _currentTemplate.PaperTemplate.PaperSize.Height - 2;
                        _angleText = -90;
                        break;

                    // Direction "W" adds a 4 mm strip under the page and writes the name
                    // horizontally. On a 100 x 150 mm page the anchor is x = 2, y = 150 + 4 - 2 =
                    // 152.
                    case "W":
                        _newMarginY = 4;
                        _newFileNameX = 2;
                        _newFileNameY = _currentTemplate.PaperTemplate.PaperSize.Height + _newMarginY - 2;
                        _angleText = 0;
                        break;

                    // Any other value, null included, follows the paper: a Portrait page gets the
                    // "H" layout and a Landscape page the "W" layout.
                    default:
                        if (_originalOrientation == PaperOrientation.Portrait)
                        {
                            _newMarginX = 4;
                            _newFileNameX = _currentTemplate.PaperTemplate.PaperSize.Width + _newMarginX - 2;
                            _newFileNameY = _currentTemplate.PaperTemplate.PaperSize.Height - 2;
                            _angleText = -90;
                        }
                        else
                        {
                            _newMarginY = 4;
                            _newFileNameX = 2;
                            _newFileNameY = _currentTemplate.PaperTemplate.PaperSize.Height + _newMarginY - 2;
                            _angleText = 0;
                        }
                        break;
                }
            }

            #region --- Creation du DrawingContext et rectangle background ---

            // Page size in pixels is taken at 300 dpi: _newMarginX widens the page and _newMarginY
            // makes it taller. For example, a 100 x 150 mm page with direction "H" becomes
            // (100+4) x 150 mm, about 1228 x 1772 px at 300 dpi.
            int _pagePixelWidth = BitmapTool.ConvertMillimetersToPixels(_currentTemplate.PaperTemplate.PaperSize.Width + _newMarginX, 300);
            // The page MagickImage below is a using declaration, so it stays alive until the
            // method returns, after the JPEG write or the BitmapImage conversion.
            int _pagePixelHeight = BitmapTool.ConvertMillimetersToPixels(_currentTemplate.PaperTemplate.PaperSize.Height + _newMarginY, 300);

            using MagickImage _finalMagickImage = BitmapTool.CreateTargetImageCMYK(_pagePixelWidth, _pagePixelHeight, _currentTemplate.BackgroundColor);
            

            #endregion

            #region --- On ordonne les élément et on boucle pour traiter toutes les couches ---

            // Keeps each distinct LayoutPosition once and sorts them in descending order, so the
            // highest position is drawn first and lower ones are drawn later on the same page. An
            // empty ItemsList gives no layers: only the background and the optional margin name
            // are produced, with no watermark.
            var _tmpListAllLayout = _currentTemplate.ContentTemplate.ItemsList.Select(_item => _item.LayoutPosition).GroupBy(grp => grp).Select(grp => grp.First()).Select(_obj => new { LayoutPosition = _obj }).OrderByDescending(_obj => _obj.LayoutPosition).ToList();
            foreach (var _layout in _tmpListAllLayout)
            {
                Log.Info($"---- Traitement de la couche n° {_layout.LayoutPosition}");

                // Types are matched by exact runtime type name, so a subclass of VariableImageItem
                // does not match here and lands in the catch-all list at the end of the layer
                // instead.
                var _tmpListVariableImageItemSameLayout = _currentTemplate.ContentTemplate.ItemsList.Where(_drawItem => _drawItem.GetType().Name == nameof(VariableImageItem) && _drawItem.LayoutPosition.Equals(_layout.LayoutPosition));
                // The anonymous type compares by value over all five properties, so GroupBy plus
                // First yields one entry per distinct combination. For example, two items with
                // equal size, orientation, angle and crop method share one entry, while a third
                // with another angle gets its own.
                var _allDimVariableImageItemSameLayout =
                    _tmpListVariableImageItemSameLayout.Select(_obj => new
                    {
                        LayoutPosition = _obj.LayoutPosition,
                        ItemSize = _obj.ItemSize,
                        ImageOrientation = ((VariableImageItem)_obj).ImageOrientation,
                        ItemAngle = _obj.ItemAngle,
                        CropMethod = _obj.CropMethod
                    })
                    .GroupBy(_item => _item)
                    .Select(grp => grp.First())
                    .ToList();
                // For each combination the matching items are collected, the photo is prepared
                // once, and every one of those items is drawn from that single prepared image.
                foreach (var _itemSize in _allDimVariableImageItemSameLayout)
                {
                    Log.Info($"----- Section VariableImageItem - Traitement des tailles : {_itemSize.ItemSize} -- {_itemSize.ImageOrientation}");
                    // This filter tests every key of the group, CropMethod included, so each item
                    // is drawn once, with its own crop.
                    var _tmpListVariableImageItem = _currentTemplate.ContentTemplate.ItemsList.Where(_item => _item.GetType().Name == nameof(VariableImageItem) && _item.ItemSize.Equals(_itemSize.ItemSize) && _item.ItemAngle.Equals(_itemSize.ItemAngle) && ((VariableImageItem)_item).ImageOrientation.Equals(_itemSize.ImageOrientation) && _item.LayoutPosition.Equals(_itemSize.LayoutPosition) && _item.CropMethod == _itemSize.CropMethod).ToList();
                    try
                    {
                        // The photo is read from disk again for every distinct combination, not
                        // once per page, so a template with three different item sizes loads the
                        // file three times.
                        using (MagickImage _tmpMagickImage = BitmapTool.LoadMagickImageSafely(FullFileName, 0))
                        {

                            // --1-- On fait faire une rotation correspondante à celle de l'image
                            PaperOrientation _tmpImageOrientation;
                            // Both tests use strict comparison, so a square photo and a square
                            // item each count as Portrait; a square photo in a landscape item is
                            // therefore turned.
                            if (_tmpMagickImage.Width > _tmpMagickImage.Height)
                            {
                                _tmpImageOrientation = PaperOrientation.Landscape;
                            }
                            else
                            {
                                _tmpImageOrientation = PaperOrientation.Portrait;
                            }

                            PaperOrientation _tmpTemplateOrientation;
                            if (_itemSize.ItemSize.Width > _itemSize.ItemSize.Height)
                            {
                                _tmpTemplateOrientation = PaperOrientation.Landscape;
                            }
                            else
                            {
                                _tmpTemplateOrientation = PaperOrientation.Portrait;
                            }

                            // Only a mismatch between photo and item orientation triggers
                            // RotateFlipMagick. The turn happens before cropping and resizing, so
                            // those steps see the image in its new orientation.
                            if (_tmpImageOrientation != _tmpTemplateOrientation)
                            {
                                Log.Debug(" ------- On fait pivoter l'image -------");
                                BitmapTool.RotateFlipMagick(_tmpMagickImage);
                            }

                            // --2-- On redimensionne (selon la méthode de recadrage demandée)
                            BitmapTool.CropMagickImage(_tmpMagickImage, _itemSize.ItemSize.Width, _itemSize.ItemSize.Height, _itemSize.CropMethod);
                            // --3-- On le redimensionne !!!! (au cm neuf)
                            BitmapTool.ResizeMagickImage(_tmpMagickImage, _itemSize.ItemSize.Width, _itemSize.ItemSize.Height);

                            // --4-- On applique l'angle de la ObjectVariableImage
                            Log.Debug($" ------- On doit avoir un angle de {_itemSize.ItemAngle} -------");
                            // Order matters: crop with the item's width, height and crop method,
                            // resize to the item's size, then rotate by ItemAngle. The angle
                            // therefore applies to the final-sized image rather than to the raw
                            // photo.
                            BitmapTool.RotateMagickImage(_tmpMagickImage, (float)_itemSize.ItemAngle);

                            // Every matching item is given the very same MagickImage instance. The
                            // using block disposes it once this loop ends, so each item has to
                            // finish with MyMagickImage inside ExecuteOnParent and cannot rely on
                            // it afterwards.
                            foreach (VariableImageItem _objectVariableImage in _tmpListVariableImageItem)
                            {
                                Log.Debug("----- Traitement de l'élément : " + _objectVariableImage.ItemName);
                                _objectVariableImage.MyMagickImage = _tmpMagickImage;

                                _objectVariableImage.ExecuteOnParent(_finalMagickImage);
                            }
                        }
                    }
                    catch (Exception _exLoadException)
                    {
                        // The try covers loading, every transform and every ExecuteOnParent call
                        // of this combination, so a failure while drawing is also reported with
                        // this reading message.
                        ErrorReason = "Problème de lecture du fichier ==> trop volumineux ou corrompu !";
                        Log.Error(_exLoadException);
                        // A photo that cannot be read (out of memory, or a corrupt file that
                        // Magick.NET refuses) aborts the page, and it returns null whether or not
                        // the call was a save.
                        return null;
                    }
                }

                // Fixed images are drawn after all variable images of the same layer, and each one
                // loads its own file, so two fixed items with the same path read it twice.
                var _tmpListFixedImageItem = _currentTemplate.ContentTemplate.ItemsList.Where(_drawItem => _drawItem.GetType().Name == nameof(FixedImageItem) && _drawItem.LayoutPosition.Equals(_layout.LayoutPosition)).ToList();
                foreach (FixedImageItem _item in _tmpListFixedImageItem)
                {
                    Log.Info($"----- Section FixedImageItem - Traitement des tailles : {_item.ItemSize} -- {_item.ImageOrientation}");
                    // An item with no ImagePath is skipped without any log entry or ErrorReason.
                    if (!string.IsNullOrEmpty(_item.ImagePath))
                    {
                        try
                        {
                            string _tmpFullFilePath = "";
                            // A non-empty RessName means ImagePath is taken relative to the
                            // PreviewFolder setting; otherwise ImagePath is used exactly as given.
                            if (!string.IsNullOrEmpty(_item.RessName))
                            {
                                _tmpFullFilePath = Path.Combine(ServiceProvider.Settings.PreviewFolder, _item.ImagePath);
                            }
                            else
                            {
                                _tmpFullFilePath = _item.ImagePath;
                            }
                            // The fixed image goes through the same turn, crop, resize and rotate
                            // steps as the photo, except that the crop method is always "C"
                            // instead of the item's CropMethod.
                            using (MagickImage _tmpMagickImage = BitmapTool.LoadMagickImageSafely(_tmpFullFilePath, 0))
                            {

                                // --1-- On fait faire une rotation correspondante à celle de l'image
                                PaperOrientation _tmpImageOrientation;
                                if (_tmpMagickImage.Width > _tmpMagickImage.Height)
                                {
                                    _tmpImageOrientation = PaperOrientation.Landscape;
                                }
                                else
                                {
                                    _tmpImageOrientation = PaperOrientation.Portrait;
                                }

                                PaperOrientation _tmpTemplateOrientation;
                                if (_item.ItemSize.Width > _item.ItemSize.Height)
                                {
                                    _tmpTemplateOrientation = PaperOrientation.Landscape;
                                }
                                else
                                {
                                    _tmpTemplateOrientation = PaperOrientation.Portrait;
                                }

                                if (_tmpImageOrientation != _tmpTemplateOrientation)
                                {
                                    Log.Debug(" ------- On fait pivoter l'image -------");
                                    BitmapTool.RotateFlipMagick(_tmpMagickImage);
                                }

                                // --2-- On redimensionne (selon la méthode de recadrage demandée)
                                BitmapTool.CropMagickImage(_tmpMagickImage, _item.ItemSize.Width, _item.ItemSize.Height, "C");
                                // --3-- On le redimensionne !!!! (au cm neuf)
                                BitmapTool.ResizeMagickImage(_tmpMagickImage, _item.ItemSize.Width, _item.ItemSize.Height);

                                // --4-- On applique l'angle de la ObjectVariableImage
                                Log.Debug($" ------- On doit avoir un angle de {_item.ItemAngle} -------");
                                BitmapTool.RotateMagickImage(_tmpMagickImage, (float)_item.ItemAngle);


                                Log.Info("----- Traitement de l'élément : " + _item.ItemName);
                                // The prepared image is assigned and drawn inside the using block,
                                // which disposes it right afterwards, just like the shared photo
                                // above.
                                _item.MyMagickImage = _tmpMagickImage;
                                _item.ExecuteOnParent(_finalMagickImage);
                            }
                        }
                        catch (Exception exception)
                        {
                            // Unlike a photo failure, a fixed-image failure is only logged.
                            // ErrorReason is left untouched and the page goes on without that
                            // item, so on its own it does not make ProcessTemplateAsync report a
                            // failure.
                            Log.Error("Erreur lors du traitement de l'image FIXE : ", exception);
                        }
                    }
                }

                //------------------

                var _tmpListFileNameItem = _currentTemplate.ContentTemplate.ItemsList.Where(_drawItem => _drawItem.GetType().Name == nameof(FileNameItem) && _drawItem.LayoutPosition.Equals(_layout.LayoutPosition)).ToList();
                // Each template FileNameItem prints the FileName property rather than the full
                // path. initFontObject runs after DisplayText is set and before the item draws.
                foreach (var _item in _tmpListFileNameItem)
                {
                    Log.Info("----- Section FileNameItem");
                    ((FileNameItem)_item).DisplayText = FileName;
                    ((FileNameItem)_item).initFontObject();
                    _item.ExecuteOnParent(_finalMagickImage);
                }

                // NameFromFileNameItem receives the same FileName text but gets no initFontObject
                // call in this renderer.
                var _tmpListNameFromFileNameItem = _currentTemplate.ContentTemplate.ItemsList.Where(_drawItem => _drawItem.GetType().Name == nameof(NameFromFileNameItem) && _drawItem.LayoutPosition.Equals(_layout.LayoutPosition)).ToList();
                foreach (var _item in _tmpListNameFromFileNameItem)
                {
                    Log.Info("----- Section NameFromFileNameItem");
                    ((NameFromFileNameItem)_item).DisplayText = FileName;
                    _item.ExecuteOnParent(_finalMagickImage);
                }

                // QR code items are drawn as configured; nothing from the photo is passed to them
                // here.
                var _tmpListQRCodeItem = _currentTemplate.ContentTemplate.ItemsList.Where(_drawItem => _drawItem.GetType().Name == nameof(QRCodeItem) && _drawItem.LayoutPosition.Equals(_layout.LayoutPosition)).ToList();

                foreach (var _item in _tmpListQRCodeItem)
                {
                    Log.Info("----- Section QRCodeItem");
                    _item.ExecuteOnParent(_finalMagickImage);
                }

                // Within a layer, DrawCenteredTextItem entries are drawn before DrawTextItem
                // entries, and both kinds have initFontObject called on every render just before
                // drawing.
                var _tmpListDrawCenteredTextItem = _currentTemplate.ContentTemplate.ItemsList.Where(_drawItem => _drawItem.GetType().Name == nameof(DrawCenteredTextItem) && _drawItem.LayoutPosition.Equals(_layout.LayoutPosition)).ToList();
                foreach (var _item in _tmpListDrawCenteredTextItem)
                {
                    Log.Info("----- Section DrawCenteredTextItem");
                    ((DrawCenteredTextItem)_item).initFontObject();
                    _item.ExecuteOnParent(_finalMagickImage);
                }

                var _tmpListDrawTextItem = _currentTemplate.ContentTemplate.ItemsList.Where(_drawItem => _drawItem.GetType().Name == nameof(DrawTextItem) && _drawItem.LayoutPosition.Equals(_layout.LayoutPosition)).ToList();
                foreach (var _item in _tmpListDrawTextItem)
                {
                    Log.Info("----- Section DrawTextItem");
                    ((DrawTextItem)_item).initFontObject();
                    _item.ExecuteOnParent(_finalMagickImage);
                }

                // This catch-all takes every item in the layer whose exact type name is none of
                // the seven handled above, and draws it last within the layer. When a new type
                // gets its own section, it must also be added to this exclusion list, or it will
                // be drawn twice.
                var _tmpListOtherItem = _currentTemplate.ContentTemplate.ItemsList.Where(_drawItem => _drawItem.GetType().Name != nameof(FixedImageItem) && _drawItem.GetType().Name != nameof(VariableImageItem) && _drawItem.GetType().Name != nameof(FileNameItem) && _drawItem.GetType().Name != nameof(NameFromFileNameItem) && _drawItem.GetType().Name != nameof(DrawCenteredTextItem) && _drawItem.GetType().Name != nameof(DrawTextItem) && _drawItem.GetType().Name != nameof(QRCodeItem) && _drawItem.LayoutPosition.Equals(_layout.LayoutPosition)).ToList();
                foreach (var _item in _tmpListOtherItem)
                {
                    Log.Info($"----- Section OtherItem {_item.GetType().Name} : {_item.ItemName}");
                    _item.ExecuteOnParent(_finalMagickImage);
                }

                // The watermark check sits inside the layer loop, so on a Trial or Expired license
                // the stamp is applied once per layer, for example three times for a three-layer
                // template. Without a LicenseManager no watermark is added at all.
                if (ServiceProvider.LicenseManager != null)
                {
                    if (ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.LicenseType == RegistrationType.Trial || ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.LicenseType == RegistrationType.Expired)
                    {
                        // The size passed is the paper size without the file-name strip added
                        // above.
                        BitmapTool.addWatermarkToMagick(_finalMagickImage, _currentTemplate.PaperTemplate.PaperSize);
                    }
                }
            }

            #endregion

            #region --- On écrit le nom de fichier dans la marge s'il faut ---

            if (ServiceProvider.Settings.AddFileName && !isSameNameItem)
            {
                Log.Info("---- Ajout du nom de fichier dans la marge : " + FileName);
                // The margin name is a new FileNameItem, not one from the template. It is anchored
                // at the position computed at the top, uses the -90 or 0 degree angle chosen there
                // and a fixed font description, and is drawn after all layers.
                FileNameItem _item = new FileNameItem() { DisplayText = FileName, ItemPosition = new PositionStruct(_newFileNameX, _newFileNameY), ItemAngle = _angleText, FontDescription = "Arial|4|Normal" };
                _item.initFontObject();
                _item.ExecuteOnParent(_finalMagickImage);
            }

            #endregion

            // With withSave the page is written and null is returned even when the write succeeds;
            // the BitmapImage conversion at the end runs only when withSave is false.
            if (withSave)
            {
                // creation du sous-dossier final
                if (!Directory.Exists(Path.Combine(_destDirectory, _outputOptions.TaskName)))
                {
                    // The TaskName subfolder of _destDirectory is created on demand, and
                    // CreateDirectory also creates any missing parent folders. An exception here
                    // is outside any try block and propagates to the caller.
                    Directory.CreateDirectory(Path.Combine(_destDirectory, _outputOptions.TaskName));
                }

                // on calcule le nouveau nom du fichier selon le prefix et/ou suffix
                string _tmpOriginalFileName = Path.GetFileNameWithoutExtension(FileName);
                // Output name = trimmed prefix + file name without extension + trimmed suffix +
                // ".jpg". For FileName "IMG_01.png", prefix " A_" and suffix "_v2" this gives
                // "A_IMG_01_v2.jpg". A prefix of only spaces passes the emptiness check and trims
                // to nothing.
                if (!string.IsNullOrEmpty(_outputOptions.PrefixValue))
                {
                    _tmpOriginalFileName = _outputOptions.PrefixValue.Trim() + _tmpOriginalFileName;
                }

                if (!string.IsNullOrEmpty(_outputOptions.SuffixValue))
                {
                    _tmpOriginalFileName += _outputOptions.SuffixValue.Trim();
                }


                _tmpOriginalFileName += ".jpg";

                // Two photos whose names differ only by extension, such as a.png and a.tif, map to
                // the same a.jpg in the task folder.
                string _tmpSavedFilename = Path.Combine(_destDirectory, _outputOptions.TaskName, _tmpOriginalFileName);
                
                try
                {
                    // A write failure is logged and stored in ErrorReason instead of being thrown,
                    // so callers learn of it only through ErrorReason.
                    _finalMagickImage.Write(_tmpSavedFilename);
                }
                catch (Exception exception)
                {
                    Log.Error("Erreur lors de la sauvegarde du fichier", exception);
                    ErrorReason = "Erreur lors de la sauvegarde ! " + exception.Message;
                }

                return null;
            }

            // on retourne le BitmapSource       
            return BitmapTool.SafeToBitmapImage(_finalMagickImage);
        }

        /// <summary>
        /// Runs the same pipeline as DoProcess on System.Drawing: the page is a Bitmap tagged at
        /// 300 dpi, items draw through one Graphics via Execute, and each variable or fixed item
        /// receives its own clone of the prepared bitmap. It differs in the margin-name anchors,
        /// the fixed-image loader, which types get initFontObject, and the catch-all list. Without
        /// withSave it returns a clone of the page.
        /// </summary>
        private System.Drawing.Bitmap DoProcessRVB(bool withSave, TemplateItem _currentTemplate, OutputOptions _outputOptions, string _destDirectory)
        {

            bool isSameNameItem = false;
            Log.Info("-- Traitement de la Photo : " + FullFileName);

            PaperOrientation _originalOrientation;
            if (_currentTemplate.PaperTemplate.PaperSize.Height < _currentTemplate.PaperTemplate.PaperSize.Width)
            {
                _originalOrientation = PaperOrientation.Landscape;
            }
            else
            {
                _originalOrientation = PaperOrientation.Portrait;
            }

            // quelques parametres pour le nom de fichier
            isSameNameItem = _currentTemplate.ContentTemplate.ItemsList.Exists(_drawItem => _drawItem.GetType().Name == nameof(FileNameItem));
            double _newMarginX = 0;
            double _newMarginY = 0;
            double _newFileNameX = 0;
            double _newFileNameY = 0;
            double _angleText = 0;
            if (ServiceProvider.Settings.AddFileName && !isSameNameItem)
            {
                switch (ServiceProvider.Settings.ChooseFileNameDirection)
                {
                    case "H":
                        _newMarginX = 4;
                        // Here the "H" anchor is 2 mm further left and the "W" anchor 3 mm higher
                        // than in DoProcess. On a 100 x 150 mm page, "H" gives x = 100 + 4 - 4 =
                        // 100, y = 148, and "W" gives x = 2, y = 150 + 4 - 5 = 149.
                        _newFileNameX = _currentTemplate.PaperTemplate.PaperSize.Width + _newMarginX - 4;
                        _newFileNameY = _currentTemplate.PaperTemplate.PaperSize.Height - 2;
                        _angleText = -90;
                        break;

                    case "W":
                        _newMarginY = 4;
                        _newFileNameX = 2;
                        _newFileNameY = _currentTemplate.PaperTemplate.PaperSize.Height + _newMarginY - 5;
                        _angleText = 0;
                        break;

                    default:
                        if (_originalOrientation == PaperOrientation.Portrait)
                        {
                            _newMarginX = 4;
                            _newFileNameX = _currentTemplate.PaperTemplate.PaperSize.Width + _newMarginX - 4;
                            _newFileNameY = _currentTemplate.PaperTemplate.PaperSize.Height - 2;
                            _angleText = -90;
                        }
                        else
                        {
                            _newMarginY = 4;
                            _newFileNameX = 2;
                            _newFileNameY = _currentTemplate.PaperTemplate.PaperSize.Height + _newMarginY - 5;
                            _angleText = 0;
                        }
                        break;
                }
            }

            #region --- Creation du DrawingContext et rectangle background ---

            int _pagePixelWidth = BitmapTool.ConvertMillimetersToPixels(_currentTemplate.PaperTemplate.PaperSize.Width + _newMarginX, 300);
            int _pagePixelHeight = BitmapTool.ConvertMillimetersToPixels(_currentTemplate.PaperTemplate.PaperSize.Height + _newMarginY, 300);
            using (System.Drawing.Bitmap newImage = BitmapTool.DrawFilledRectangle(_pagePixelWidth, _pagePixelHeight, _currentTemplate.BackgroundColor))
            {
                // The bitmap's resolution is set to the same 300 dpi used to compute its pixel
                // size from millimetres.
                newImage.SetResolution(300, 300);
                // Every item on the page draws through this one Graphics. It is disposed before
                // the save branch, so all drawing is finished when newImage is written.
                using (System.Drawing.Graphics _finalDrawingContext = System.Drawing.Graphics.FromImage(newImage))
                {

                    #endregion

                    #region --- On ordonne les élément et on boucle pour traiter toutes les couches ---

                    // Layer order and grouping are the same as in DoProcess: distinct
                    // LayoutPosition values, highest first.
                    var _tmpListAllLayout = _currentTemplate.ContentTemplate.ItemsList.Select(_item => _item.LayoutPosition).GroupBy(grp => grp).Select(grp => grp.First()).Select(_obj => new { LayoutPosition = _obj }).OrderByDescending(_obj => _obj.LayoutPosition).ToList();
                    foreach (var _layout in _tmpListAllLayout)
                    {
                        Log.Info($"---- Traitement de la couche n° {_layout.LayoutPosition}");
                        var _tmpListVariableImageItemSameLayout = _currentTemplate.ContentTemplate.ItemsList.Where(_drawItem => _drawItem.GetType().Name == nameof(VariableImageItem) && _drawItem.LayoutPosition.Equals(_layout.LayoutPosition));
                        var _allDimVariableImageItemSameLayout =
                            _tmpListVariableImageItemSameLayout.Select(_obj => new
                            {
                                LayoutPosition = _obj.LayoutPosition,
                                ItemSize = _obj.ItemSize,
                                ImageOrientation = ((VariableImageItem)_obj).ImageOrientation,
                                ItemAngle = _obj.ItemAngle,
                                CropMethod = _obj.CropMethod
                            })
                            .GroupBy(_item => _item)
                            .Select(grp => grp.First())
                            .ToList();
                        foreach (var _itemSize in _allDimVariableImageItemSameLayout)
                        {
                            Log.Info($"----- Section VariableImageItem - Traitement des tailles : {_itemSize.ItemSize} -- {_itemSize.ImageOrientation}");
                            var _tmpListVariableImageItem = _currentTemplate.ContentTemplate.ItemsList.Where(_item => _item.GetType().Name == nameof(VariableImageItem) && _item.ItemSize.Equals(_itemSize.ItemSize) && _item.ItemAngle.Equals(_itemSize.ItemAngle) && ((VariableImageItem)_item).ImageOrientation.Equals(_itemSize.ImageOrientation) && _item.LayoutPosition.Equals(_itemSize.LayoutPosition) && _item.CropMethod == _itemSize.CropMethod).ToList();
                            try
                            {
                                // As in DoProcess, the photo is reloaded for every distinct
                                // combination, and any failure in this block, drawing included, is
                                // reported with the reading message and ends the render with null.
                                using (System.Drawing.Image _originalImage = BitmapTool.LoadImageSafely(FullFileName, 0))
                                {
                                    // --1-- On fait faire une rotation correspondante à celle de l'image
                                    PaperOrientation _tmpImageOrientation;
                                    if (_originalImage.Width > _originalImage.Height)
                                    {
                                        _tmpImageOrientation = PaperOrientation.Landscape;
                                    }
                                    else
                                    {
                                        _tmpImageOrientation = PaperOrientation.Portrait;
                                    }

                                    PaperOrientation _tmpTemplateOrientation;
                                    if (_itemSize.ItemSize.Width > _itemSize.ItemSize.Height)
                                    {
                                        _tmpTemplateOrientation = PaperOrientation.Landscape;
                                    }
                                    else
                                    {
                                        _tmpTemplateOrientation = PaperOrientation.Portrait;
                                    }

                                    if (_tmpImageOrientation != _tmpTemplateOrientation)
                                    {
                                        Log.Debug(" ------- On fait pivoter l'image -------");

                                        // A mismatch requests Rotate270FlipNone, which in
                                        // System.Drawing means a 270-degree clockwise turn without
                                        // flipping.
                                        BitmapTool.SafeRotateFlip(_originalImage, System.Drawing.RotateFlipType.Rotate270FlipNone);
                                    }

                                    // --2-- On redimensionne (selon la méthode de recadrage demandée)
                                    using (System.Drawing.Image _croppedImage = BitmapTool.CropImage(_originalImage, _itemSize.ItemSize.Width, _itemSize.ItemSize.Height, _itemSize.CropMethod))
                                    {
                                        // --3-- On le redimensionne !!!! (au cm neuf)
                                        using (System.Drawing.Bitmap _resizedImage = BitmapTool.ResizeImage(_croppedImage, _itemSize.ItemSize.Width, _itemSize.ItemSize.Height))
                                        {
                                            // --4-- On applique l'angle de la ObjectVariableImage
                                            Log.Debug($" ------- On doit avoir un angle de {_itemSize.ItemAngle} -------");
                                            // Crop, resize and rotate each produce a new image
                                            // held in its own using, so all the intermediates are
                                            // disposed once the combination is done.
                                            using (System.Drawing.Bitmap _rotatedImage = BitmapTool.RotateImage(_resizedImage, _itemSize.ItemAngle))
                                            {
                                                foreach (VariableImageItem _objectVariableImage in _tmpListVariableImageItem)
                                                {
                                                    Log.Debug("----- Traitement de l'élément : " + _objectVariableImage.ItemName);
                                                    // Each item gets its own copy of the bitmap, because
                                                    // _rotatedImage is disposed when the using block ends.
                                                    _objectVariableImage.ImageBitmap = (System.Drawing.Bitmap)_rotatedImage.Clone();
                                                    _objectVariableImage.Execute(_finalDrawingContext);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception _exLoadException)
                            {
                                ErrorReason = "Problème de lecture du fichier ==> trop volumineux ou corrompu !";
                                Log.Error(_exLoadException);
                                return null;
                            }
                        }

                        var _tmpListFixedImageItem = _currentTemplate.ContentTemplate.ItemsList.Where(_drawItem => _drawItem.GetType().Name == nameof(FixedImageItem) && _drawItem.LayoutPosition.Equals(_layout.LayoutPosition)).ToList();
                        foreach (FixedImageItem _item in _tmpListFixedImageItem)
                        {
                            Log.Info($"----- Section FixedImageItem - Traitement des tailles : {_item.ItemSize} -- {_item.ImageOrientation}");
                            if (!string.IsNullOrEmpty(_item.ImagePath))
                            {
                                try
                                {
                                    string _tmpFullFilePath = "";
                                    if (!string.IsNullOrEmpty(_item.RessName))
                                    {
                                        _tmpFullFilePath = Path.Combine(ServiceProvider.Settings.PreviewFolder, _item.ImagePath);
                                    }
                                    else
                                    {
                                        _tmpFullFilePath = _item.ImagePath;
                                    }

                                    // Fixed images here load through Image.FromFile, not through
                                    // the safe loader used for the photo. A missing or unreadable
                                    // file throws, and the catch below only logs it.
                                    using (System.Drawing.Image _originalImage = System.Drawing.Image.FromFile(_tmpFullFilePath))
                                    {
                                        // --1-- On fait faire une rotation correspondante à celle de l'image
                                        PaperOrientation _tmpImageOrientation;
                                        if (_originalImage.Width > _originalImage.Height)
                                        {
                                            _tmpImageOrientation = PaperOrientation.Landscape;
                                        }
                                        else
                                        {
                                            _tmpImageOrientation = PaperOrientation.Portrait;
                                        }

                                        PaperOrientation _tmpTemplateOrientation;
                                        if (_item.ItemSize.Width > _item.ItemSize.Height)
                                        {
                                            _tmpTemplateOrientation = PaperOrientation.Landscape;
                                        }
                                        else
                                        {
                                            _tmpTemplateOrientation = PaperOrientation.Portrait;
                                        }

                                        if (_tmpImageOrientation != _tmpTemplateOrientation)
                                        {
                                            Log.Debug(" ------- On fait pivoter l'image -------");

                                            BitmapTool.SafeRotateFlip(_originalImage, System.Drawing.RotateFlipType.Rotate270FlipNone);
                                        }

                                        // --2-- On redimensionne (selon la méthode de recadrage demandée)
                                        using (System.Drawing.Image _croppedImage = BitmapTool.CropImage(_originalImage, _item.ItemSize.Width, _item.ItemSize.Height, "C"))
                                        {
                                            // --3-- On le redimensionne !!!! (au cm neuf)
                                            using (System.Drawing.Bitmap _resizedImage = BitmapTool.ResizeImage(_croppedImage, _item.ItemSize.Width, _item.ItemSize.Height))
                                            {
                                                // --4-- On applique l'angle de la ObjectVariableImage
                                                Log.Debug($" ------- On doit avoir un angle de {_item.ItemAngle} -------");
                                                using (System.Drawing.Bitmap _rotatedImage = BitmapTool.RotateImage(_resizedImage, _item.ItemAngle))
                                                {
                                                    Log.Info("----- Traitement de l'élément : " + _item.ItemName);
                                                    _item.ImageBitmap = (System.Drawing.Bitmap)_rotatedImage.Clone();
                                                    _item.Execute(_finalDrawingContext);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception exception)
                                {
                                    Log.Error("Erreur lors du traitement de l'image FIXE : ", exception);
                                }
                            }
                        }

                        //------------------

                        var _tmpListFileNameItem = _currentTemplate.ContentTemplate.ItemsList.Where(_drawItem => _drawItem.GetType().Name == nameof(FileNameItem) && _drawItem.LayoutPosition.Equals(_layout.LayoutPosition)).ToList();
                        foreach (var _item in _tmpListFileNameItem)
                        {
                            Log.Info("----- Section FileNameItem");
                            ((FileNameItem)_item).DisplayText = FileName;
                            // In this renderer, template FileNameItem entries and the margin name
                            // are drawn without calling initFontObject first.
                            _item.Execute(_finalDrawingContext);
                        }

                        var _tmpListNameFromFileNameItem = _currentTemplate.ContentTemplate.ItemsList.Where(_drawItem => _drawItem.GetType().Name == nameof(NameFromFileNameItem) && _drawItem.LayoutPosition.Equals(_layout.LayoutPosition)).ToList();
                        foreach (var _item in _tmpListNameFromFileNameItem)
                        {
                            Log.Info("----- Section NameFromFileNameItem");
                            ((NameFromFileNameItem)_item).DisplayText = FileName;
                            _item.Execute(_finalDrawingContext);
                        }

                        var _tmpListQRCodeItem = _currentTemplate.ContentTemplate.ItemsList.Where(_drawItem => _drawItem.GetType().Name == nameof(QRCodeItem) && _drawItem.LayoutPosition.Equals(_layout.LayoutPosition)).ToList();

                        foreach (var _item in _tmpListQRCodeItem)
                        {
                            Log.Info("----- Section QRCodeItem");
                            _item.Execute(_finalDrawingContext);
                        }

                        // This catch-all excludes only five types, so DrawCenteredTextItem and
                        // DrawTextItem are drawn in this group, after the QR codes and without
                        // initFontObject.
                        var _tmpListOtherItem = _currentTemplate.ContentTemplate.ItemsList.Where(_drawItem => _drawItem.GetType().Name != nameof(FixedImageItem) && _drawItem.GetType().Name != nameof(VariableImageItem) && _drawItem.GetType().Name != nameof(FileNameItem) && _drawItem.GetType().Name != nameof(NameFromFileNameItem) && _drawItem.GetType().Name != nameof(QRCodeItem) && _drawItem.LayoutPosition.Equals(_layout.LayoutPosition)).ToList();
                        foreach (var _item in _tmpListOtherItem)
                        {
                            Log.Info($"----- Section OtherItem {_item.GetType().Name} : {_item.ItemName}");
                            _item.Execute(_finalDrawingContext);
                        }

                        if (ServiceProvider.LicenseManager != null)
                        {
                            if (ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.LicenseType == RegistrationType.Trial || ServiceProvider.LicenseManager.SoftwareManager.SoftwareProperties.LicenseType == RegistrationType.Expired)
                            {
                                // As in DoProcess, the watermark is stamped once per layer on
                                // Trial or Expired licenses, here through the Graphics context and
                                // on the paper size without the margin.
                                BitmapTool.addWatermark(_finalDrawingContext, _currentTemplate.PaperTemplate.PaperSize);
                            }
                        }
                    }

                    #endregion

                    #region --- On écrit le nom de fichier dans la marge s'il faut ---

                    if (ServiceProvider.Settings.AddFileName && !isSameNameItem)
                    {
                        Log.Info("---- Ajout du nom de fichier dans la marge : " + FileName);
                        // No FontDescription is set here, so the margin name uses whatever font a
                        // new FileNameItem has by default.
                        FileNameItem _tmpItem = new FileNameItem() { DisplayText = FileName, ItemPosition = new PositionStruct(_newFileNameX, _newFileNameY), ItemAngle = _angleText };
                        _tmpItem.Execute(_finalDrawingContext);
                    }

                    #endregion
                }







                // The Graphics is already disposed at this point. Saving returns null; otherwise
                // execution falls through to return a clone of newImage, made before the outer
                // using disposes the original, and that clone belongs to the caller, who must
                // dispose it.
                if (withSave)
                {

                    #region --- On écrit l'image au fichier

                    // creation du sous-dossier final
                    if (!Directory.Exists(Path.Combine(_destDirectory, _outputOptions.TaskName)))
                    {
                        Directory.CreateDirectory(Path.Combine(_destDirectory, _outputOptions.TaskName));
                    }

                    // GetEncoder looks up the JPEG codec. The quality parameter set below is 100,
                    // the top JPEG quality setting, which still compresses with loss.
                    System.Drawing.Imaging.ImageCodecInfo _tmpEncoder = BitmapTool.GetEncoder(System.Drawing.Imaging.ImageFormat.Jpeg);

                    // Create an Encoder object based on the GUID
                    // for the Quality parameter category.
                    System.Drawing.Imaging.Encoder _myEncoder = System.Drawing.Imaging.Encoder.Quality;

                    // Create an EncoderParameters object.
                    // An EncoderParameters object has an array of EncoderParameter
                    // objects. In this case, there is only one
                    // EncoderParameter object in the array.
                    System.Drawing.Imaging.EncoderParameters _myEncoderParameters = new System.Drawing.Imaging.EncoderParameters(1);
                    System.Drawing.Imaging.EncoderParameter _myEncoderParameter = new System.Drawing.Imaging.EncoderParameter(_myEncoder, 100L);
                    _myEncoderParameters.Param[0] = _myEncoderParameter;


                    // on calcule le nouveau nom du fichier selon le prefix et/ou suffix
                    string _tmpOriginalFileName = Path.GetFileNameWithoutExtension(FileName);
                    if (!string.IsNullOrEmpty(_outputOptions.PrefixValue))
                    {
                        _tmpOriginalFileName = _outputOptions.PrefixValue.Trim() + _tmpOriginalFileName;
                    }

                    if (!string.IsNullOrEmpty(_outputOptions.SuffixValue))
                    {
                        _tmpOriginalFileName += _outputOptions.SuffixValue.Trim();
                    }

                    // changement d'extension pour mettre en JPEG
                    _tmpOriginalFileName += ".jpg";

                    // The file name follows the same prefix, suffix and ".jpg" rule as in
                    // DoProcess.
                    string _tmpSavedFilename = Path.Combine(_destDirectory, _outputOptions.TaskName, _tmpOriginalFileName);

                    try
                    {
                        // Save writes through GDI+ with the JPEG codec and the quality parameter.
                        // As in DoProcess, a failure is logged and stored in ErrorReason, not
                        // thrown.
                        newImage.Save(_tmpSavedFilename, _tmpEncoder, _myEncoderParameters);

                    }
                    catch (Exception exception)
                    {
                        Log.Error("Erreur lors de la sauvegarde du fichier", exception);
                        ErrorReason = "Erreur lors de la sauvegarde ! " + exception.Message;
                    }

                    return null;

                    #endregion
                }

                #region --- On retourne le BitmapSource

                // on retourne le BitmapSource            
                return (System.Drawing.Bitmap)newImage.Clone();



                #endregion
            }


        }

        /// <summary>
        /// Traiter et generer le fichier image en fonction du template selectionn,
        /// et les options de sortie.
        /// </summary>
        /// <param name="_currentTemplate">template</param>
        /// <param name="_outputOptions">les options</param>
        /// <param name="_destDirectory">Repertoire de destination</param>
        /// <param name="_modeRGB">Mode rgb</param>
        /// <returns></returns>
        public async Task<ResultProcessing> ProcessTemplateAsync(TemplateItem _currentTemplate, OutputOptions _outputOptions, string _destDirectory, bool _modeRGB)
        {

            // _result is filled inside the worker lambda and read after the await, so it is set
            // whenever Task.Run completes without an exception.
            ResultProcessing _result = null;


            // Task.Run moves the whole render, including file loading and writing, off the calling
            // thread. An exception thrown outside DoProcess's own try blocks, such as from
            // creating the folder, propagates through the await, and no result is returned.
            await Task.Run(() =>
            {
                Log.Info("Application modèle : " + _currentTemplate.TemplateLabel);

                // on fait le traitement ; ErrorReason ne garde que l'erreur de ce traitement
                ErrorReason = null;
                // withSave is true here, so DoProcess returns null in every case and its return
                // value is ignored; success is judged from ErrorReason alone.
                DoProcess(true, _currentTemplate, _outputOptions, _destDirectory, _modeRGB);

                // on retourne un resultat traité, ou l'erreur qui l'a empêché
                _result = new ResultProcessing()
                {
                    ErrorCode = string.IsNullOrEmpty(ErrorReason) ? 0 : 1,
                    Message = string.IsNullOrEmpty(ErrorReason) ? "Fichier : " + FileName + " traité..." : "Fichier : " + FileName + " non traité : " + ErrorReason,
                };

            });

            // ErrorCode is 0 with a "traité" message when ErrorReason is empty, and 1 with the
            // reason appended otherwise. A fixed-image failure leaves ErrorReason empty and so
            // still yields 0.
            return _result;
        }

        /// <summary>
        /// Renders the page for preview only and never writes a file. ErrorReason is not cleared
        /// here, so after a successful preview it may still hold the message from an earlier run.
        /// </summary>
        public BitmapImage SimulateTemplate(TemplateItem _currentTemplate, OutputOptions _outputOptions, string _destDirectory)
        {
            Log.Info("- Simulation modèle : " + _currentTemplate.TemplateLabel);

            // This renders without saving and returns a BitmapImage of the page, or null when the
            // photo could not be loaded (out of memory, or a file that cannot be read).
            return DoProcess(false, _currentTemplate, _outputOptions,_destDirectory);     

        }
    }
}
