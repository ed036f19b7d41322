/*
 * An Image that turns grey when disabled. It does this by overriding the IsEnabled metadata for
 * its own type. On disable it reloads the bitmap from the source URI, shows a Gray32Float
 * conversion of it, and uses the colour bitmap as an opacity mask so transparent pixels stay
 * transparent. On re-enable it swaps the converted bitmap back for that bitmap's own source and
 * clears the mask.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IXDELIA.PriraDex.Business.Toolkit.UserControls
{
    public class AutoGreyableImage : Image
    {
        static AutoGreyableImage()
        {
            IsEnabledProperty.OverrideMetadata(typeof(AutoGreyableImage), new FrameworkPropertyMetadata(true, OnAutoGreyScaleImageIsEnabledPropertyChanged));
        }
        private static void OnAutoGreyScaleImageIsEnabledPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var currentAutoGreyableImage = source as AutoGreyableImage;
            var isEnabled = Convert.ToBoolean(args.NewValue);

            // Nothing happens without a Source, so an image whose Source is set after it was
            // disabled stays in colour.
            if (currentAutoGreyableImage == null || currentAutoGreyableImage.Source == null) return;

            if (!isEnabled)
            {
                // The bitmap is rebuilt from Source.ToString(), so the source must print as an
                // absolute URI; new Uri throws UriFormatException on a relative string.
                var greyScaleBitmap = new BitmapImage(new Uri(currentAutoGreyableImage.Source.ToString()));
                currentAutoGreyableImage.Source = new FormatConvertedBitmap(greyScaleBitmap, PixelFormats.Gray32Float, null, 0);
                currentAutoGreyableImage.OpacityMask = new ImageBrush(greyScaleBitmap);
            }
            else if (currentAutoGreyableImage.Source is FormatConvertedBitmap convertedBitmap)
            {
                // This restores the BitmapImage loaded when the image was disabled, not the Source
                // object that was assigned before.
                currentAutoGreyableImage.Source = convertedBitmap.Source;
                currentAutoGreyableImage.OpacityMask = null;
            }
        }
    }
}
