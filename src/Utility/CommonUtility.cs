/*
 * Static helpers for visual-tree searches, isolated-storage files, an image cache, tile pinning,
 * system-tray progress, email checks and JSON or XML deserialization. CacheImage saves a
 * BitmapImage as a JPEG named after the last path segment of its URI. LoadImage uses the same
 * naming to read it back and falls back to the network URI when no usable copy exists. CreateTile,
 * UpdateTile and IsAlreadyPin all identify a tile by the address uri + "?" + httpArgs, so they
 * agree on which tile they mean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;
using Microsoft.Phone.Shell;
using System.Xml.Serialization;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Info;

namespace TalmeTra.Utility
{
    public class CommonUtility
    {
		/// <summary>
		/// Breadth-first search below root for the match of type T at position order, counting from
		/// zero. Each node's children are visited last to first, and matched children are still
		/// queued, so their descendants are searched too. With order 1 the first T found is skipped
		/// and the second returned; with fewer than order + 1 matches the result is null.
		/// </summary>
		public static T FindChildOfType<T>(DependencyObject root,int order) where T : class
		{
		  	var queue = new Queue<DependencyObject>();
		  	queue.Enqueue(root);
		
		  	while(queue.Count > 0)
		    {
		        DependencyObject current = queue.Dequeue();
			
		      	for(int i = VisualTreeHelper.GetChildrenCount(current) - 1; 0 <= i; i--)
		        {
		            var child = VisualTreeHelper.GetChild(current, i);
		            var typedChild = child as T;
			
		            if(typedChild != null)
		            {
		                if (order == 0)
		                {
		                    return typedChild;
		                }
		                else
		                {
		                    --order;
		                }
		            }
		      	    queue.Enqueue(child);
		        }
		    }
		
		  	return null;
		}
        //递归查找XML树
        public static UIElement FindElementRecursive(FrameworkElement parent, Type targetType)
        {
            // Depth-first search in child order. Each child is compared by exact runtime type, so
            // a subclass of targetType does not match. A non-matching child is searched fully
            // before its next sibling, and the first hit is returned, or null.
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            UIElement _returnElement = null;
            if (childrenCount > 0)
            {
                for (int i = 0; i < childrenCount; i++)
                {
                    Object element = VisualTreeHelper.GetChild(parent, i);

                    if (element.GetType() == targetType)
                    {
                        return element as UIElement;
                    }
                    else
                    {
                        _returnElement = FindElementRecursive(VisualTreeHelper.GetChild(parent, i) as FrameworkElement, targetType);
                        if (_returnElement != null)
                        {
                            return _returnElement;
                        }
                    }
                }
            }
            return _returnElement;
        }
        //递归查找XML树，取VisualStateGroup
        public static VisualStateGroup FindVisualState(FrameworkElement element, string name)
        {
            if (element == null)
                return null;

            // Looks only at the groups declared on this element itself, not on its descendants,
            // and returns the first whose Name equals name, or null.
            System.Collections.IList groups = VisualStateManager.GetVisualStateGroups(element);
            foreach (VisualStateGroup group in groups)
                if (group.Name == name)
                    return group;
            return null;
        }
        /// <summary>
        /// 获得手机的UDID
        /// </summary>
        /// <returns>手机的UDID</returns>
        public static string GetDeviceUniqueID()
        {
            byte[] myDeviceID = null;
            object uniqueId;
            if (DeviceExtendedProperties.TryGetValue("DeviceUniqueId", out uniqueId))
            {
                myDeviceID = (byte[])uniqueId;
            }

            // Without the property (the capability not granted) the id is empty.
            return Convert.ToBase64String(myDeviceID ?? new byte[0]);
        }

        #region Isolated Storage

        public static Stream GetISFileStream(string fileName)
        {
            // The caller owns the returned stream and must close it. FileMode.Open throws if the
            // file is missing; LoadImage checks ISFileExists before calling this.
            using (IsolatedStorageFile mydomain = IsolatedStorageFile.GetUserStoreForApplication())
            {
                IsolatedStorageFileStream sourceFile = new IsolatedStorageFileStream(fileName, FileMode.Open, mydomain);
                return sourceFile;
            }
                
        }

        public static bool ISFileExists(string fileName)
        {
            bool isFileExisted = false;

            using (IsolatedStorageFile mydomain = IsolatedStorageFile.GetUserStoreForApplication())
            {
                isFileExisted = mydomain.FileExists(fileName);
            }

            return isFileExisted;
        }

        public static void EnsureDirectoryExist(string directory)
        {
            using (IsolatedStorageFile mydomain = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!mydomain.DirectoryExists(directory))
                {
                    mydomain.CreateDirectory(directory);
                }
            }
        }

        public static void DeleteFile(string fileName)
        {
            using (IsolatedStorageFile mydomain = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (mydomain.FileExists(fileName))
                {
                    mydomain.DeleteFile(fileName);
                }
            }
        }

        public static void ClearCache()
        {
            using (IsolatedStorageFile mydomain = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Remove deletes the whole user store with every file and directory in it. The
                // Shared directories are then recreated empty, Shared/Transfers being where
                // OfflineVideo places downloaded files, and all pinned tiles are deleted.
                mydomain.Remove();

                EnsureDirectoryExist("Shared/Transfers");
                EnsureDirectoryExist("Shared/ShellContent");
                EnsureDirectoryExist("Shared/Media");
                DeleteAllTile();
            }
        }

        public static void CacheImage(BitmapImage resource, string fileName = null)
        {
            if (resource == null)
                return;

            if (fileName == null)
            {
                fileName = resource.UriSource.LocalPath;
                int index = fileName.LastIndexOf('/');
                fileName = fileName.Substring(index + 1);
            }

            using (IsolatedStorageFile mydomain = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (mydomain.FileExists(fileName))
                    return;

                using (IsolatedStorageFileStream destFile = mydomain.CreateFile(fileName))
                {
                    WriteableBitmap wb = new WriteableBitmap(resource);
                    wb.SaveJpeg(destFile, wb.PixelWidth, wb.PixelHeight, 0, 100);
                    destFile.Close();
                }
            }
        }
        #endregion

        #region cache image
        /// <summary>
        /// Returns the cached copy when a file named after the URI's last path segment exists and
        /// decodes; otherwise it returns a BitmapImage that loads from imageUri itself. A null or
        /// empty imageUri yields null, and imageUri must be absolute or the Uri constructor throws.
        /// </summary>
        public static BitmapImage LoadImage(string imageUri)
        {
            BitmapImage storedImage = null;
            if (string.IsNullOrEmpty(imageUri))
            {
                return storedImage;
            }
            string localPath = new Uri(imageUri, UriKind.Absolute).LocalPath;
            int index = localPath.LastIndexOf('/');
            string fileName = localPath.Substring(index + 1);
            if (ISFileExists(fileName))
            {
                storedImage = new BitmapImage();
                Stream sourceFile = GetISFileStream(fileName);
                try
                {
                    storedImage.SetSource(sourceFile);
                }
                catch (Exception)
                {
                    storedImage = null;
                    sourceFile.Close();
                    DeleteFile(fileName);
                }
                sourceFile.Close();
            }
            if (null == storedImage)
            {
                storedImage = new BitmapImage();
                storedImage.UriSource = new Uri(imageUri, UriKind.Absolute);
            }
            return storedImage;
        }

        /// <summary>
        /// Accepts a full URL or a path and deletes the cache entry named by its last segment, the
        /// same name CacheImage and LoadImage use; a string without a slash is used whole.
        /// </summary>
        public static void ClearImageCache(string fileName)
        {
            if (fileName == null)
                return;

            int index = fileName.LastIndexOf('/');
            fileName = fileName.Substring(index + 1);
            CommonUtility.DeleteFile(fileName);
        }
        #endregion

        #region other
        public static bool IsEmail(string source)
        {
            // Rejects early when there is no @ or it is the first character, when fewer than 3
            // characters follow the @, or when the total length is below 5. A null source throws.
            if (source.IndexOf("@") < 1 || source.Substring(source.IndexOf("@")).Length < 4 || source.Length < 5)
            {
                return false;
            }
            // The ending must be 2–7 letters (.example, as suggested), or 1–3 digits for a bracketed address.
            return System.Text.RegularExpressions.Regex.IsMatch(source, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,7}|[0-9]{1,3})(\]?)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        public static void ShowSystemTrayProgressIndicater(bool visible)
        {
            // Showing makes the tray visible at half opacity with a fresh indeterminate
            // ProgressIndicator on each call; hiding removes the indicator before hiding the tray.
            if (visible)
            {
                SystemTray.IsVisible = visible;
                SystemTray.Opacity = 0.5;
                SystemTray.ProgressIndicator = new ProgressIndicator() { IsIndeterminate = visible };
                SystemTray.ProgressIndicator.IsVisible = visible;
            }
            else
            {
                SystemTray.ProgressIndicator = null;
                SystemTray.IsVisible = visible;
            }
        }
        #endregion

        #region pin tile
        /// <summary>
        /// A tile is identified by its whole address, uri + "?" + httpArgs. A new tile is created
        /// only if none matches.
        /// </summary>
        public static void CreateTile(string uri, HttpArgs httpArgs, StandardTileData newTileData)
        {
            // With uri /Page.xaml and httpArgs rendering as id=5, the address is /Page.xaml?id=5,
            // compared as exact text with each active tile's NavigationUri.
            string content = httpArgs.ToString();
            string fullUri = uri + "?" + content;
            ShellTile tile = ShellTile.ActiveTiles.FirstOrDefault(x =>
                {
                    return x.NavigationUri.ToString() == fullUri;
                });
            if (tile == null)
            {
                ShellTile.Create(new Uri(fullUri, UriKind.Relative), newTileData);
            }
        }

        public static void UpdateTile(string uri, HttpArgs httpArgs, StandardTileData updateTileData)
        {
            string content = httpArgs.ToString();
            string fullUri = uri + "?" + content;
            ShellTile tile = ShellTile.ActiveTiles.FirstOrDefault(x =>
                {
                    return x.NavigationUri.ToString() == fullUri;
                });
            if (tile != null)
            {
                tile.Update(updateTileData);
            }
        }

        public static void DeleteAllTile()
        {
            IEnumerable<ShellTile> tiles = ShellTile.ActiveTiles;
            if (tiles != null)
            {
                // Each tile's Delete is tried on its own and any exception is swallowed, so one
                // tile that cannot be deleted does not stop the rest.
                foreach (ShellTile tile in tiles)
                {
                    try
                    {
                        tile.Delete();
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Uses the same whole-address match as CreateTile.
        /// </summary>
        public static bool IsAlreadyPin(string uri, HttpArgs httpArgs)
        {
            bool bRet = false;
            string content = httpArgs.ToString();
            string fullUri = uri + "?" + content;
            ShellTile tile = ShellTile.ActiveTiles.FirstOrDefault(x =>
            {
                return x.NavigationUri.ToString() == fullUri;
            });
            if (tile != null)
            {
                bRet = true;
            }
            return bRet;
        }
        #endregion

        /// <summary>
        /// T needs a public parameterless constructor, because Activator creates an instance only
        /// to supply the runtime type for the serializer. That instance is then replaced by the
        /// object read from the UTF-8 bytes of jsonString.
        /// </summary>
        public static T DeserializeFromJsonString<T>(string jsonString)
        {
            T iresult = Activator.CreateInstance<T>();
            MemoryStream mStream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(iresult.GetType());
            iresult = (T)serializer.ReadObject(mStream);
            mStream.Close();
            mStream.Dispose();
            return iresult;
        }

        /// <summary>
        /// Reads one JSON object of type T from the stream's current position; the stream is left
        /// open for the caller to close.
        /// </summary>
        public static T Deserialize<T>(Stream stream)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            T iresult = (T)serializer.ReadObject(stream);
            return iresult;
        }

        /// <summary>
        /// Reads the whole stream to text first, and an empty stream returns default(T), null for
        /// reference types, without using XmlSerializer. Disposing the StreamReader also closes
        /// xmlStream.
        /// </summary>
        public static T DeserializeFromXmlStream<T>(Stream xmlStream)
        {
            T returnedResult = default(T);
            using (StreamReader streamReader = new StreamReader(xmlStream))
            {
                string fileContent = streamReader.ReadToEnd();
                if (!string.IsNullOrEmpty(fileContent))
                {
                    using (StringReader textReader = new StringReader(fileContent))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(T));
                        returnedResult = (T)serializer.Deserialize(textReader);
                    }
                }
            }
            return returnedResult;
        }

        public static void OpenMarketplaceDetailTask()
        {
            MarketplaceDetailTask task = new MarketplaceDetailTask();
            task.ContentType = MarketplaceContentType.Applications;
            task.ContentIdentifier = "00000000-0000-0000-0000-000000000000";
            task.Show();
        }
    }
}
