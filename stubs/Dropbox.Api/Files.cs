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

        private Metadata Describe(string local)
        {
            string path = "/" + Path.GetRelativePath(root, local).Replace(Path.DirectorySeparatorChar, '/');
            if (File.Exists(local))
            {
                FileInfo info = new FileInfo(local);
                return new FileMetadata { Name = info.Name, PathDisplay = path, Rev = info.LastWriteTimeUtc.Ticks.ToString("x") + info.Length.ToString("x"), Size = (ulong)info.Length };
            }
            if (Directory.Exists(local))
            {
                return new FolderMetadata { Name = Path.GetFileName(local), PathDisplay = path };
            }
            throw new ApiException("path/not_found/" + path);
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
            return (FileMetadata)Describe(local);
        }

        public Task<DownloadResponse> DownloadAsync(string path)
        {
            return Task.Run(() =>
            {
                string local = Local(path);
                return new DownloadResponse(Describe(local) as FileMetadata ?? throw new ApiException("path/not_file/" + path), local);
            });
        }

        public Task<ListFolderResult> ListFolderAsync(string path, bool recursive)
        {
            return Task.Run(() =>
            {
                string local = Local(path);
                if (!Directory.Exists(local))
                {
                    throw new ApiException("path/not_found/" + path);
                }
                SearchOption depth = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                return new ListFolderResult { Entries = Directory.EnumerateFileSystemEntries(local, "*", depth).Select(Describe).ToList() };
            });
        }

        public Task<Metadata> GetMetadataAsync(string path)
        {
            return Task.Run(() => Describe(Local(path)));
        }

        public Task<Metadata> DeleteV2Async(string path)
        {
            return Task.Run(() =>
            {
                string local = Local(path);
                Metadata metadata = Describe(local);
                if (metadata is FolderMetadata)
                {
                    Directory.Delete(local, true);
                }
                else
                {
                    File.Delete(local);
                }
                return metadata;
            });
        }
    }

    public class Metadata
    {
        public string Name { get; internal set; }
        public string PathDisplay { get; internal set; }
    }

    public class FileMetadata : Metadata
    {
        public string Rev { get; internal set; }
        public ulong Size { get; internal set; }
    }

    public class FolderMetadata : Metadata
    {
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
