/*
 * Turns an image and an optional width from a multi-binding into a WPF image source. values[0] is
 * either an IDynamicImage, which renders itself at that width, or a Bitmap converted through
 * CommonAPIs.BitmapToBitmapSource. values[1] is the requested width. Any exception yields an empty
 * BitmapImage.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Security.Cryptography;

namespace ZennoLix.Sign.Utility.ValueConverter
{
    public class GDIImageWPFImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                double dWidth=0;
                // Width is used only when a second value exists and is a nonzero, non-NaN double;
                // a NaN width leaves 0, and a non-double throws InvalidCastException, which is
                // caught below.
                if(values.Length>1 && (double)values[1]!=0 && !double.IsNaN((double)values[1]))
                {
                    dWidth=(double)values[1];
                }
                
                if (values[0] is IDynamicImage)
                {

                    // A width of 0 is passed through unchanged when none was supplied.
                    return ((IDynamicImage)values[0]).CreateImage((int)dWidth);                    
                }
                else
                {
                    // A non-Bitmap becomes null, and reading its Width then throws
                    // NullReferenceException, which is caught below.
                    var source=values[0] as Bitmap;
                    // With no width given, the bitmap's own pixel width is used; a width like
                    // 120.7 is truncated to 120.
                    if(dWidth==0)
                        dWidth = source.Width;

                    return CommonAPIs.BitmapToBitmapSource(source, (int)dWidth);                    
                }
            }
            catch (NullReferenceException)
            {
                return new BitmapImage();
            }
            catch (InvalidCastException)
            {
                return new BitmapImage();
            }
            catch (Exception ex)
            {
                var x=ex.Message;
                return new BitmapImage();
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The binding is one-way; converting back always throws.
            throw new NotImplementedException();
        }
    }
}
