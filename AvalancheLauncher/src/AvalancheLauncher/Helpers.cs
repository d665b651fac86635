/*
 * Helpers for the launcher UI: an extension that turns a GDI icon into a WPF image source, a
 * binding converter between server addresses and company IDs, and a plain customer record. Each
 * type stands alone.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AvalancheLauncher {
    static class IconUtilities {
        [DllImport("gdi32.dll", SetLastError = true)]
        static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Converts a <see cref="System.Drawing.Icon"/> to a <see cref="System.Windows.Media.ImageSource"/>.
        /// </summary>
        /// <param name="icon">The icon to convert</param>
        /// <returns>An ImageSource</returns>
        public static ImageSource ToImageSource(this Icon icon) {
            // GetHbitmap returns a GDI bitmap handle that the caller owns, so it is deleted once
            // the BitmapSource has been built from it.
            IntPtr hBitmap = icon.ToBitmap().GetHbitmap();
            ImageSource wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(
                hBitmap,
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
            // With SetLastError = true, the Win32Exception carries the error code that
            // DeleteObject left behind.
            if (!DeleteObject(hBitmap)) {
                throw new Win32Exception();
            }
            return wpfBitmap;
        }
    }

    /// <summary>
    /// Converts a company ID into the corresponding company cloud server URL.
    /// </summary>
    public class CompanyIdToServerUriConverter : IValueConverter {
        /// <summary>
        /// Convert turns a bound server address into its company ID for display, and ConvertBack
        /// turns what the user typed back into a server address. Null passes through as null; a
        /// non-string value or target type throws ArgumentException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null) {
                return null;
            }
            if (value is string && targetType == typeof(string)) {
                return BootstrapperUtilities.GetCompanyIdFromServerAddress((string)value);
            }
            throw new ArgumentException();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null) {
                return null;
            }
            if (value is string && targetType == typeof(string)) {
                return BootstrapperUtilities.GetServerAddressFromCompanyId((string)value);
            }
            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Provides simple customer details.
    /// </summary>
    public class Customer {
        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public string Guid { get; set; }
        public string Firstname { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public string Phone { get; set; }

        public string ServerAddress { get; set; }

        public Customer(string firstname, string lastName, string email, string company, string phone, string serverAddress) {
            this.Firstname = firstname;
            this.LastName = lastName;
            this.Email = email;
            this.Company = company;
            this.Phone = phone;
            this.ServerAddress = serverAddress;
        }

        public Customer Clone() {
            // MemberwiseClone makes a shallow copy; because every property is a string, the copy
            // can be changed without touching the original.
            return (Customer)this.MemberwiseClone();
        }
    }
}
