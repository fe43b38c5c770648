using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MAMP.Model;
using Microsoft.Win32;
using MAMP.Utility;
using MAMPLib.Utility;
using MAMP.Properties;

namespace MAMP.Windows
{
    /// <summary>
    /// Interaction logic for CloudSetEncryption.xaml
    /// </summary>
    public partial class CloudSetEncryption : WindowBase
    {
        #region member vars

        private ModelEncryptionBox datax;

        #endregion

        #region public methods

        public CloudSetEncryption(MAMPSettings datas)
        {
            InitializeComponent();

            dataGeneral = datas;
            datax = new ModelEncryptionBox(datas);
            // Both codes start from the same decoded key, so the two entries begin equal.
            datax.FirstCode = Conversions.basicconverttodec(datax.dataMAMP.CloudEncryptionKey);
            datax.SecondCode = Conversions.basicconverttodec(datax.dataMAMP.CloudEncryptionKey);
            tbFirstKey.Password = datax.FirstCode;
            tbSecondKey.Password = datax.SecondCode;

            DataContext = datax;
            // Closing runs on every way out: OK, Cancel and the title bar.
            this.Closing += new CancelEventHandler(CloudSetEncryption_Closing);
        }

        private void CloudSetEncryption_Closing(object sender, CancelEventArgs e)
        {
            // Unless a matching pair was confirmed in OK, closing turns cloud encryption off.
            if (dataGeneral.IsCloudEncrypted && !passwordOk)
                dataGeneral.IsCloudEncrypted = false;
        }


        #endregion

        #region button events

        private void LoadDesktop_Click(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog 
            OpenFileDialog dlg = new OpenFileDialog();

            // Set filter for file extension and default file extension 
            dlg.DefaultExt = ".txt";
            dlg.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = dlg.ShowDialog();

            // Load the text of the selected file into the model
            if (result == true)
            {
                //get the text from the file
                string filetext = FileManager.LoadTextFromFile(dlg.FileName);

                // A key file must hold 16 to 32 characters inclusive. For example, 15 or 33
                // characters are rejected and both codes keep their previous values.
                if (filetext.Length < 16 || filetext.Length > 32)
                {
                    //error
                    MessageBox.Show(MAMP.Properties.Resources.Encryption_AtLeast16Description, MAMP.Properties.Resources.title_LoadFile, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                //store the text in the model passwordbox
                datax.FirstCode = filetext;
                datax.SecondCode = filetext;
                tbFirstKey.Password = filetext;
                tbSecondKey.Password = filetext;
            }
        }

        private string GetEncryptionFileName()
        {
            // Dots replace colons, which Windows file names cannot contain. The second-level
            // timestamp gives each save a new file name.
            string filename = "MAMP Cloud Encryption Key " + DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss");

            string root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            return root + "\\" + filename + ".txt";
        }
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // The typed entries go through the model's rules: the key is stored and passwordOk set
            // only when both are 16 to 32 characters long and match.
            datax.SecondCode = tbSecondKey.Password;
            datax.FirstCode = tbFirstKey.Password;
            if (!datax.HasErrors)
            {
                datax.dataMAMP.CloudEncryptionKey = Conversions.basicconverttoenc(tbFirstKey.Password);
                // This must be set before Close so that the Closing handler keeps the encryption
                // flag.
                passwordOk = true;

                if (cbCreateDesktop.IsChecked ?? false)
                {
                    // The file holds the decoded form, which is the same form LoadDesktop_Click
                    // reads back into both codes.
                    FileManager.SaveTextToFile(GetEncryptionFileName(), Conversions.basicconverttodec(datax.dataMAMP.CloudEncryptionKey), null);
                }
            }
            else
            {
                // The window stays open, so the user can correct the entries.
                MessageBox.Show(((List<string>)datax.GetErrors("FirstCode"))[0]);
                return;
            }

            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        private MAMPSettings dataGeneral { get; set; }

        private bool passwordOk {get;set;}


    }
}
