using System;
using System.Windows.Data;
using System.Windows;


namespace VallaZa.Wpf.Common.Converters
{
    /// <summary>
    /// Reduces a window icon to a 16x16 frame. A null value falls back to the main window's icon.
    /// </summary>
    public sealed class IconConverter : System.Windows.Data.IValueConverter
    {
        object System.Windows.Data.IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                // Without a WPF main window, the process's main window handle is used instead. If
                // that handle is zero, flow falls through and null is returned.
                if (Application.Current != null && Application.Current.MainWindow != null)
                {
                    try
                    {
                        IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
                        // This icon is returned as is, at the system small icon size, without the
                        // 16x16 frame search below.
                        return GetDefaultIcon(hwnd) as System.Windows.Media.Imaging.BitmapFrame;
                    }
                    catch (InvalidOperationException)
                    {
                        return null;
                    }
                }
                else
                {
                    System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                    if (currentProcess.MainWindowHandle != IntPtr.Zero)
                    {
                        return GetDefaultIcon(currentProcess.MainWindowHandle) as System.Windows.Media.Imaging.BitmapFrame;
                    }
                }
            }

            System.Windows.Media.Imaging.BitmapFrame frame = value as System.Windows.Media.Imaging.BitmapFrame;
            // Only a BitmapFrame with a decoder can list its sibling frames. Anything else gives
            // null.
            if (frame == null || frame.Decoder == null)
            {
                return null;
            }

            // Frames are scanned in decoder order, and the first match wins.
            foreach (System.Windows.Media.Imaging.BitmapFrame icon in frame.Decoder.Frames)
            {
                System.Windows.Media.Imaging.BitmapSource thumbnail = GetThumbnail(icon);
                if (thumbnail != null)
                {
                    return thumbnail;
                }
            }

            //Return the original icon value if no 16x16 icon is found.
            return value;
        }

        private static System.Windows.Media.Imaging.BitmapSource GetThumbnail(System.Windows.Media.Imaging.BitmapSource frame)
        {
            try
            {
                // Matches only 16x16 frames in Bgra32 or Bgr24. Frames of that size in other pixel
                // formats are skipped.
                if (frame != null && frame.PixelWidth == 16 && frame.PixelHeight == 16)
                {
                    if (frame.Format == System.Windows.Media.PixelFormats.Bgra32 || frame.Format == System.Windows.Media.PixelFormats.Bgr24)
                    {
                        return frame;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                // Any exception while inspecting a frame counts as no match, so the scan moves on.
                return null;
            }
        }

        /// <summary>
        /// Extracts the default icon associated with the specified window handle.  If that icon could not be retrieved, the method attempts to fall back on the
        /// default application icon.  If neither of those are successful, <see langword="null"/> is returned.
        /// </summary>
        /// <param name="hwnd">The <see cref="System.IntPtr"/> used to retrieve the icon.</param>
        /// <returns>
        /// if successful, a <see cref="System.Windows.Media.Imaging.BitmapFrame"/> containing the desired icon; otherwise, <see langword="null"/>
        /// </returns>
        private static System.Windows.Media.ImageSource GetDefaultIcon(IntPtr hwnd)
        {
            // A zero handle skips every lookup and gives null.
            if (hwnd != IntPtr.Zero)
            {
                try
                {
                    //Try getting the window's icon, if one exists.
                    IntPtr hicon = NativeMethods.SendMessage(hwnd,
                                                             WindowMessage.WM_GETICON,
                                                             new IntPtr((int)WindowIconType.ICON_SMALL2),
                                                             IntPtr.Zero);

                    //If unsuccessful, try grabbing the class icon assigned to the window.
                    if (hicon == IntPtr.Zero)
                    {
                        //Try using GetClassLong
                        hicon = NativeMethods.GetClassLong(hwnd, ClassLongIndex.GCL_HICONSM);
                    }

                    //If unsuccessful, use the default application icon as a fallback.
                    if (hicon == IntPtr.Zero)
                    {
                        // Reached only when both the window's icon and its class small icon are
                        // missing.
                        hicon = NativeMethods.LoadImage(
                                    IntPtr.Zero, new IntPtr(0x7F00) /*IDI_APPLICATION*/,
                                    (uint)ImageType.IMAGE_ICON,
                                    (int)SystemParameters.SmallIconWidth,
                                    (int)SystemParameters.SmallIconHeight,
                                    (uint)LoadImageFlag.LR_SHARED  /*IDI_APPLICATION is a shared system icon, so use LR_SHARED*/);
                    }

                    //return the icon

                    if (hicon != IntPtr.Zero)
                    {
                        // Whichever lookup produced hicon, it is scaled to the system small icon
                        // size and wrapped in a BitmapFrame, so the caller's cast to BitmapFrame
                        // succeeds.
                        return System.Windows.Media.Imaging.BitmapFrame.Create(
                                        System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                                                    hicon,
                                                    Int32Rect.Empty,
                                                    System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(
                                                        (int)SystemParameters.SmallIconWidth, (int)SystemParameters.SmallIconHeight)));
                    }
                }
                catch
                {
                    //This is a bit of a hack. Basically, our attempts to load an icon have failed.
                    //Rather than letting the exception bubble up, we swallow it and return null out of safety. The calling method is then
                    //responsible for returning a default value where necessary.
                    return null;
                }
            }
            return null;
        }

        object System.Windows.Data.IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // DoNothing leaves the source untouched, so a two-way binding never writes an icon
            // back.
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
