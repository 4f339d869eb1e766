/*
 * Reads, writes, copies and deletes files in the application's isolated storage, mostly images.
 * Every method opens its own user store and disposes it before returning. GetBitmapStream,
 * however, hands its open stream to the caller. Images are saved as JPEG through WriteableBitmap.
 * MoveReferenceFile seeds the store with database files bundled under Assets/db, which
 * InitializeHelper and InstanceHelper call on before a database is opened.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ECalendarClassLibrary.Helper
{
    public class ISHelper
    {
        //直接获取隔离存储图片资源
        public static BitmapImage GetBitmapImage(string path)
        {
            // Returns an empty image, not null, when the file is missing. The image is decoded in
            // SetSource, while the file is still open.
            BitmapImage bit = new BitmapImage() { CreateOptions = BitmapCreateOptions.None };
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (userStore.FileExists(path))
                {
                    using (IsolatedStorageFileStream iStream = userStore.OpenFile(path, FileMode.Open, FileAccess.Read))
                    {
                        bit.SetSource(iStream);
                    }
                }
            }
            return bit;
        }
        /// <summary>
        /// Returns null when the file is missing; otherwise the caller owns the open read stream
        /// and must dispose it.
        /// </summary>
        public static Stream GetBitmapStream(string path)
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return userStore.FileExists(path) ? userStore.OpenFile(path, FileMode.Open, FileAccess.Read) : null;
            }
        }
        //云端轮询保持文件名一致
        public static void ReNameFile(string sourceFileName, string key)
        {
            // Keeps the source's folder and replaces the name, e.g. "a/b/x.png" with key "k"
            // becomes "a/b/k.jpg"; a path with no '/' makes Substring throw. The source file is
            // copied, not moved, over any earlier copy under the same key.
            var path = sourceFileName.Substring(0, sourceFileName.LastIndexOf('/')) + "/" + key + ".jpg";
            using (IsolatedStorageFile istore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (istore.FileExists(sourceFileName))
                {
                    istore.CopyFile(sourceFileName, path, true);
                }
            }
        }
        public static void DeleteFilesInDirectory(string directory)
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (userStore.DirectoryExists(directory))
                {
                    directory += directory.EndsWith("/") ? "" : "/";
                    // GetFileNames returns bare file names, so each one is joined to the folder
                    // again before deleting; subfolders and their contents are left alone.
                    string[] filesRemaining = userStore.GetFileNames(directory + "*");
                    for (int i = 0; i < filesRemaining.Length; i++)
                        if (userStore.FileExists(directory + filesRemaining[i])) userStore.DeleteFile(directory + filesRemaining[i]);
                }
            }
        }
        public static void DeleteFilesAndDirectory(string path)
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Nothing happens unless the given file exists; its containing folder is then
                // emptied and removed. For "a/b/x.jpg", that folder is "a/b".
                if (userStore.FileExists(path))
                {
                    string directory = path.Substring(0, path.LastIndexOf('/'));
                    DeleteFilesInDirectory(directory);
                    // DeleteDirectory only removes an empty folder, so this works only when the
                    // folder holds no subfolders.
                    userStore.DeleteDirectory(directory);
                }
            }
        }
        //veryQuick存储图片到隔离存储中，无论Large和Thumb最好都是产生的jpg
        public static void StorageImageToIS(string directory, string path, BitmapImage bit, string flag = "Large")
        {
            WriteableBitmap wb = new WriteableBitmap(bit);
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // An existing file is deleted before it is rewritten; the folder is created only
                // when the file is new and the folder is missing.
                if (userStore.FileExists(path))
                {
                    userStore.DeleteFile(path);
                }
                else if (!userStore.DirectoryExists(directory))
                {
                    userStore.CreateDirectory(directory);
                }
                using (IsolatedStorageFileStream myFileStream = userStore.OpenFile(path, FileMode.Create))
                {
                    // Large saves at JPEG quality 100 and Thumb at 80, both at the source pixel
                    // size; any other flag leaves a newly created, empty file.
                    if (flag == "Large")
                    {
                        wb.SaveJpeg(myFileStream, bit.PixelWidth, bit.PixelHeight, 0, 100);
                    }
                    else if (flag == "Thumb")
                    {
                        wb.SaveJpeg(myFileStream, bit.PixelWidth, bit.PixelHeight, 0, 80);
                    }
                }
            }
        }

        //將访问application資源文件流写入到isolatedstoragefile中
        public void MoveReferenceFile(string fileName)
        {
            // Copies the bundled Assets/db/<fileName> to the store root once and never overwrites
            // an existing file. This is an instance method, unlike the rest, so callers create an
            // ISHelper.
            using (IsolatedStorageFile _UserStoreForApplication = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (_UserStoreForApplication.FileExists(fileName))
                {
                    return;
                }
                using (Stream resourceStream = Application.GetResourceStream(new System.Uri("Assets/db/" + fileName, System.UriKind.Relative)).Stream)
                {
                    using (IsolatedStorageFileStream stream = _UserStoreForApplication.CreateFile(fileName))
                    {
                        // Uses a 4096-byte buffer; the loop ends when Read returns 0 at end of
                        // stream, and each pass writes only the bytes just read.
                        byte[] bytes = new byte[0x1000];
                        int length = -1;
                        while ((length = resourceStream.Read(bytes, 0, bytes.Length)) > 0)
                        {
                            stream.Write(bytes, 0, length);
                        }
                    }
                }
            }
        }

    }
}
