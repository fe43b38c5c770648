using CloudProviders;
using CloudProviders.Interfaces;
using Ionic.Zip;
using MAMP.Properties;
using MAMP.Utility;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace MAMP.Cloud
{
    /// <summary>
    /// Moves a folder to and from the cloud as one zip archive, encrypted when a key is given.
    /// The archive is made and taken apart in PackFolder.
    /// </summary>
    public static class MAMPCloudZipperExtensions
    {
        /// <summary>
        /// The local cloud folder; ends with a separator.
        /// </summary>
        public static string PackFolder { get; set; }

        /// <summary>
        /// (archive, encrypted archive, key): false when it fails.
        /// </summary>
        public static Func<string, string, string, bool> EncryptionFunc { get; set; }

        /// <summary>
        /// (encrypted archive, archive, key): false when it fails, as with another key.
        /// </summary>
        public static Func<string, string, string, bool> DecryptionFunc { get; set; }

        /// <summary>
        /// Zips the folder and uploads it to "/" + remoteName; an encrypted archive is named
        /// remoteName with ".encrypted" before its extension. Returns the error, or null.
        /// </summary>
        public static async Task<Exception> ZippedUpload(IMAMPUploadSession session, string folder, string remoteName, string encryptionKey, Action onUploadStarting)
        {
            CancellationToken token = CloudController.Token;
            string zipFile = PackFolder + remoteName;
            string uploadFile = zipFile;
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    using (ZipFile zip = new ZipFile())
                    {
                        zip.AddDirectory(folder);
                        zip.Save(zipFile);
                    }
                });
                if (encryptionKey != null)
                {
                    remoteName = Path.ChangeExtension(remoteName, ".encrypted" + Path.GetExtension(remoteName));
                    uploadFile = PackFolder + remoteName;
                    if (!await Task.Factory.StartNew(() => EncryptionFunc(zipFile, uploadFile, encryptionKey)))
                    {
                        throw new CryptographicException(Resources.Unknown_Error);
                    }
                }
                if (onUploadStarting != null)
                {
                    onUploadStarting();
                }
                await session.Upload(uploadFile, "/" + remoteName, token);
                return null;
            }
            catch (Exception exc)
            {
                SimpleLogger.Add2LogDirectly("Cloud upload failed: " + exc);
                return exc;
            }
            finally
            {
                DeleteFiles(zipFile, uploadFile);
            }
        }

        /// <summary>
        /// Downloads the archive, decrypts it when a key is given and unzips it into the output
        /// folder. Returns the error, or null.
        /// </summary>
        public static async Task<Exception> ZippedDownload(IMAMPDownloadSession session, string remoteFile, string outputFolder, string encryptionKey, Action onDownloadStarting)
        {
            CancellationToken token = CloudController.Token;
            string downloadFile = PackFolder + CloudProviderExtensions.GetRemoteFilename(remoteFile);
            string zipFile = encryptionKey == null ? downloadFile : downloadFile + ".decrypted";
            try
            {
                if (onDownloadStarting != null)
                {
                    onDownloadStarting();
                }
                await session.Download(remoteFile, downloadFile, token);
                if (encryptionKey != null && !await Task.Factory.StartNew(() => DecryptionFunc(downloadFile, zipFile, encryptionKey)))
                {
                    throw new CryptographicException(Resources.ControlPanel_CloudFileEncryptedError);
                }
                if (!await Task.Factory.StartNew(() => FileManager.ZipExtract(zipFile, outputFolder)))
                {
                    throw new InvalidDataException(Resources.CloudDownload_UnknownError);
                }
                return null;
            }
            catch (Exception exc)
            {
                SimpleLogger.Add2LogDirectly("Cloud download failed: " + exc);
                return exc;
            }
            finally
            {
                DeleteFiles(downloadFile, zipFile);
            }
        }

        private static void DeleteFiles(params string[] files)
        {
            foreach (string file in files)
            {
                if (FileManager.FileExists(file))
                {
                    FileManager.DeleteFile(file);
                }
            }
        }
    }
}
