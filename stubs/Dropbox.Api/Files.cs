// Stand-in for the Dropbox.Api client library: the file calls work on the account folder's files.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dropbox.Api.Files
{
    /// <summary>
    /// Paths are account paths: "/" separated, starting with "/", "" for the root.
    /// </summary>
    public class FilesUserRoutes
    {
        private readonly string root;

        internal FilesUserRoutes(string root)
        {
            this.root = Path.GetFullPath(root);
        }

        private string Local(string path)
        {
            return Path.Combine(root, path.Trim('/').Replace('/', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// The file's metadata; the program works on files only, so a folder is not found.
        /// </summary>
        private FileMetadata Describe(string local)
        {
            string path = "/" + Path.GetRelativePath(root, local).Replace(Path.DirectorySeparatorChar, '/');
            if (!File.Exists(local))
            {
                throw new ApiException("path/not_found/" + path);
            }
            FileInfo info = new FileInfo(local);
            // Rev is built from the last write time and the length, so it changes only when those
            // do; Dropbox gives each upload its own rev.
            return new FileMetadata { PathDisplay = path, Rev = info.LastWriteTimeUtc.Ticks.ToString("x") + info.Length.ToString("x"), Size = (ulong)info.Length };
        }

        /// <summary>
        /// Writes the body to the path, replacing a file that is there.
        /// </summary>
        public async Task<FileMetadata> UploadAsync(string path, Stream body)
        {
            string local = Local(path);
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            using (FileStream file = File.Create(local))
            {
                await body.CopyToAsync(file);
            }
            return Describe(local);
        }

        public Task<DownloadResponse> DownloadAsync(string path)
        {
            return Task.Factory.StartNew(() =>
            {
                string local = Local(path);
                return new DownloadResponse(Describe(local), local);
            });
        }

        public Task<ListFolderResult> ListFolderAsync(string path, bool recursive)
        {
            return Task.Factory.StartNew(() =>
            {
                string local = Local(path);
                if (!Directory.Exists(local))
                {
                    throw new ApiException("path/not_found/" + path);
                }
                SearchOption depth = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                // Only files are listed, all in one result; Dropbox also lists the folders and can
                // page the entries behind a cursor.
                return new ListFolderResult { Entries = Directory.EnumerateFiles(local, "*", depth).Select(Describe).ToList<Metadata>() };
            });
        }

        public Task<Metadata> GetMetadataAsync(string path)
        {
            return Task.Factory.StartNew<Metadata>(() => Describe(Local(path)));
        }

        public Task<Metadata> DeleteV2Async(string path)
        {
            return Task.Factory.StartNew(() =>
            {
                string local = Local(path);
                Metadata metadata = Describe(local);
                File.Delete(local);
                return metadata;
            });
        }
    }

    public class Metadata
    {
        public string PathDisplay { get; internal set; }
    }

    public class FileMetadata : Metadata
    {
        public string Rev { get; internal set; }
        public ulong Size { get; internal set; }
    }

    public class ListFolderResult
    {
        public List<Metadata> Entries { get; internal set; }
    }

    public class DownloadResponse
    {
        private readonly string file;

        internal DownloadResponse(FileMetadata response, string file)
        {
            Response = response;
            this.file = file;
        }

        public FileMetadata Response { get; }

        public Task<Stream> GetContentAsStreamAsync()
        {
            return Task.FromResult<Stream>(File.OpenRead(file));
        }
    }
}
