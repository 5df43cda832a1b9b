using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace VallaZa.Wpf.Common
{
    /// <summary>
    /// DPAPI wrapper. File layout: 16 random entropy bytes in the clear, followed by the
    /// ProtectedData blob. Decryption reads the entropy back from the file.
    /// </summary>
    public class Cryptography
    {
        /// <summary>
        /// Fresh bytes for every encryption, so identical data produces different files.
        /// </summary>
        private static byte[] CreateRandomEntropy()

        {
            byte[] randomBytes = new byte[16];
            var rng = new RNGCryptoServiceProvider();
            rng.GetBytes(randomBytes);

            return randomBytes;
        }

        public static void EncryptDataToStream(byte[] data, Stream S)
        {
            byte[] Entropy = CreateRandomEntropy();
            // LocalMachine scope: any account on this machine can decrypt, matching the shared
            // CommonApplicationData location. Files from another machine cannot be decrypted.
            EncryptDataToStream(data, Entropy, DataProtectionScope.LocalMachine, S);
        }
        private static void EncryptDataToStream(byte[] Buffer, byte[] Entropy, DataProtectionScope Scope, Stream S)
        {
            if (Buffer.Length == 0)
            {
                throw new ArgumentException("Buffer");
            }
            if (Buffer == null)
            {
                throw new ArgumentNullException("Buffer");
            }
            if (Entropy.Length == 0)
            {
                throw new ArgumentException("Entropy");
            }
            if (Entropy == null)
            {
                throw new ArgumentNullException("Entropy");
            }
            if (S == null)
            {
                throw new ArgumentNullException("S");
            }

            byte[] encryptedData = ProtectedData.Protect(Buffer, Entropy, Scope);
            if (S.CanWrite && encryptedData != null)
            {
                // Entropy is written first and must be exactly 16 bytes, because
                // DecryptDataFromStream reads a fixed 16-byte prefix.
                S.Write(Entropy, 0, Entropy.Length);
                S.Write(encryptedData, 0, encryptedData.Length);
            }
        }

        public static byte[] DecryptDataFromStream(Stream S)
        {
            // The prefix length must match CreateRandomEntropy.
            byte[] Entropy = new byte[16];
            S.Read(Entropy, 0, Entropy.Length);
            return DecryptDataFromStream(Entropy, DataProtectionScope.LocalMachine, S);
        }
        private static byte[] DecryptDataFromStream(byte[] Entropy, DataProtectionScope Scope, Stream S)
        {
            if (S == null)
            {
                throw new ArgumentNullException("S");
            }
            if (Entropy == null)
            {
                throw new ArgumentNullException("Entropy");
            }
            if (Entropy.Length == 0)
            {
                throw new ArgumentException("Entropy");
            }

            // S.Length counts from the stream start, so the entropy must be the only bytes read so
            // far. A 116-byte file leaves 100 bytes of blob. The stream must be seekable.
            byte[] inBuffer = new byte[S.Length - Entropy.Length];
            byte[] outBuffer;

            if (S.CanRead)
            {
                S.Read(inBuffer, 0, inBuffer.Length);
                // Unprotect throws CryptographicException for data written on another machine or
                // altered after writing.
                outBuffer = ProtectedData.Unprotect(inBuffer, Entropy, Scope);
            }
            else
            {
                throw new IOException("Could not read the stream.");
            }
            return outBuffer;
        }

    }

    /// <summary>
    /// Attached properties that fill a WPF Grid's row and column definitions from short XAML
    /// strings.
    /// </summary>
    public static class Grid
    {
        public static readonly DependencyProperty AutoRowsProperty = DependencyProperty.RegisterAttached("AutoRows", typeof(int), typeof(Grid), new PropertyMetadata(0, AutoRowsChanged));
        public static readonly DependencyProperty RowsProperty = DependencyProperty.RegisterAttached("Rows", typeof(string), typeof(Grid), new PropertyMetadata("", RowsChanged));
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.RegisterAttached("Columns", typeof(string), typeof(Grid), new PropertyMetadata("", ColumnsChanged));
        public static int GetAutoRows(DependencyObject obj)
        {
            return (int)obj.GetValue(AutoRowsProperty);
        }
        public static void SetAutoRows(DependencyObject obj, int value)
        {
            obj.SetValue(AutoRowsProperty, value);
        }
        /// <summary>
        /// Only valid on a System.Windows.Controls.Grid. Each change appends that many Auto rows
        /// and removes none.
        /// </summary>
        private static void AutoRowsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var grid = sender as System.Windows.Controls.Grid;
            for (int i = 0; i < (int)e.NewValue; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            }
        }

        public static string GetRows(DependencyObject obj)
        {
            return (string)obj.GetValue(RowsProperty);
        }
        public static void SetRows(DependencyObject obj, string value)
        {
            obj.SetValue(RowsProperty, value);
        }

        /// <summary>
        /// Comma- or space-separated list: "*" is one star, "Auto" is auto, anything else is a
        /// pixel size parsed with the current culture. "Auto,*,30" gives three rows. Matching is
        /// case-sensitive, and rows are appended on every change.
        /// </summary>
        private static void RowsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var rows = e.NewValue.ToString().Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var grid = sender as System.Windows.Controls.Grid;
            foreach (var row in rows)
            {
                if (row == "*")
                {
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                }
                else if (row == "Auto")
                {
                    grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                }
                else
                {
                    grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(double.Parse(row)) });
                }
            }
        }

        public static string GetColumns(DependencyObject obj)
        {
            return (string)obj.GetValue(ColumnsProperty);
        }
        public static void SetColumns(DependencyObject obj, string value)
        {
            obj.SetValue(ColumnsProperty, value);
        }
        /// <summary>
        /// Same format and append behaviour as RowsChanged.
        /// </summary>
        private static void ColumnsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var columns = e.NewValue.ToString().Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var grid = sender as System.Windows.Controls.Grid;
            foreach (var column in columns)
            {
                if (column == "*")
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                }
                else if (column == "Auto")
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                }
                else
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(double.Parse(column)) });
                }
            }
        }
    }
}
