/*
 * Loads level and gallery prefabs, and reads and writes XML data under Resources or the persistent
 * data folder. Level and gallery requests branch on whether a world is remote. Local worlds load
 * straight from Resources and answer synchronously. Remote worlds go through BundleCache, and if
 * no valid bundle is cached, through a DownloadManager download whose bytes are verified and
 * cached before the asset is pulled from the bundle. As IsRemoteWorld is written, every world
 * takes the local path. Save methods write XML under Assets/Resources/Data, and the matching loads
 * read it back through Resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

using Assets.Scripts.Common.Config;
using Assets.Scripts.Common.Etc;
using Assets.Scripts.PreProcessing;
using Assets.Scripts.Level.Solutions.Folder;

namespace Assets.Scripts.Managers
{
    public static class ResourceManager
    {
	    /// <summary>
	    /// Local worlds are always ready; a remote one is ready only once a non-null bundle for it
	    /// is cached.
	    /// </summary>
	    public static bool IsWorldReady(int worldNo)
	    {
		    if (!IsRemoteWorld(worldNo))
		    {
			    return true;
		    }

			var remoteBundleInfo = BundleCache.GetWorldRemoteBundleInfo(worldNo);
			return BundleCache.Contain(remoteBundleInfo);
	    }
	    
	    /// <summary>
	    /// Wraps the bundle callbacks in data callbacks. Errors and progress pass straight through,
	    /// and downloaded bytes go to BundleCache.Set, where a CRC mismatch produces the "Error
	    /// loading bundle" error.
	    /// </summary>
	    public static Coroutine DownloadWorld(int worldNo, BundleCallbacks callbacks)
	    {
		    var remoteBundleInfo = BundleCache.GetWorldRemoteBundleInfo(worldNo);
		    
		    var dataCallbacks = new DataCallbacks
		    {
			    OnError = callbacks.OnError,
			    OnProgress = callbacks.OnProgress,
			    OnLoad = data =>
			    {
				    var newBundle = BundleCache.Set(remoteBundleInfo, data);
				    if (newBundle == null)
				    {
					    callbacks.Error("Error loading bundle");
					    return;
				    }

				    callbacks.BundleLoaded(newBundle);
			    }
		    };
		    
			// The world must have an entry in the bundle list; otherwise remoteBundleInfo is null
			// here.
			var url = remoteBundleInfo.Url;
		    return DownloadManager.instance.Download(url, dataCallbacks);
	    }

	    public static void CancelDownloadWorld(Coroutine coroutine)
	    {
			DownloadManager.instance.CancelDownload(coroutine);
	    }

        /// <summary>
        /// Answers synchronously when a valid bundle is cached or on disk; otherwise it starts a
        /// download and answers when the download completes.
        /// </summary>
        private static void GetRemoteWorldBundle(int worldNo, BundleCallbacks callbacks)
        {
            if (!IsRemoteWorld(worldNo))
            {
                callbacks.Error(string.Format("{0} is not remote world", worldNo));
                return;
            }
			
			var remoteBundleInfo = BundleCache.GetWorldRemoteBundleInfo(worldNo);
            
			var bundle = BundleCache.Get(remoteBundleInfo);
			if (bundle != null)
			{
				callbacks.BundleLoaded(bundle);
				return;
			}
            
		    DownloadWorld(worldNo, callbacks);
        }

	    public static void GetLevel(int worldNo, int levelNo, GameObjectCallbacks callbacks)
	    {
		    var name = Utils.GetLevelName(worldNo, levelNo);
		    LoadAsset(worldNo, "Levels", name, callbacks);
	    }

	    public static void GetGalleryPages(int worldNo, IEnumerable<string> pageNames, GameObjectListCallbacks callbacks)
	    {
			if (IsRemoteWorld(worldNo))
		    {
			    var bundleCallbacks = new BundleCallbacks
			    {
				    OnError = callbacks.OnError,
				    OnProgress = callbacks.OnProgress,
				    OnLoad = newBundle =>
				    {
					    // Select is lazy, so each page is loaded from the bundle only when the
					    // receiver enumerates the result, and again on every enumeration.
					    var gameObjects = pageNames.Select(name => newBundle.Load(name, typeof (GameObject)) as GameObject);
					    callbacks.GameObjectListLoaded(gameObjects);
				    }
			    };
			    GetRemoteWorldBundle(worldNo, bundleCallbacks);
		    }
		    else
		    {
			    // Here too, pages load only when the result is enumerated, and a missing page
			    // appears as null rather than as an error.
			    var gameObjects = pageNames.Select(name => LoadLocalAsset("Gallery", worldNo, name));
			    callbacks.GameObjectListLoaded(gameObjects);
		    }
	    }

	    #region Animation Polygons
	    public static void SaveAnimationsPolygons(int worldNo, int levelNo, List<AnimationPolygons> polygons)
        {
            var name = Utils.GetLevelName(worldNo, levelNo);
            // Example: world 2 writes AnimationPolygons/world2/<level name>.xml under
            // Assets/Resources/Data.
            var relativePath = string.Format("AnimationPolygons/world{0}/{1}.xml", worldNo, name);
            var path = GetProjectDataPath(relativePath);

            FileEditor.SaveToXml(polygons, path);
        }

        public static List<AnimationPolygons> LoadAnimationsPolygons(int worldNo, int levelNo)
        {
            var name = Utils.GetLevelName(worldNo, levelNo);
            // Resources paths leave out both the Resources folder and the file extension, so this
            // matches the file SaveAnimationsPolygons wrote.
            var path = string.Format("Data/AnimationPolygons/world{0}/{1}", worldNo, name);
            // A missing file gives a null TextAsset, which is passed to LoadFromXml as is.
            var asset = Resources.Load(path) as TextAsset;

            return FileEditor.LoadFromXml<List<AnimationPolygons>>(asset);
        }
        #endregion

	    #region Remote bundles
	    public static void SaveRemoteBundlesInfo(List<RemoteBundleInfo> remoteBundlesInfo)
	    {
		    var path = GetProjectDataPath("remote_bundles.xml");
		    FileEditor.SaveToXml(remoteBundlesInfo, path);
	    }

		public static IEnumerable<RemoteBundleInfo> LoadRemoteBundlesInfo()
		{
		    // GetPlayerDataPath turns remote_bundles.xml into Data/remote_bundles, the Resources
		    // path of the file SaveRemoteBundlesInfo writes.
		    var path = GetPlayerDataPath("remote_bundles.xml");
		    var asset = Resources.Load(path) as TextAsset;

            return FileEditor.LoadFromXml<List<RemoteBundleInfo>>(asset);
		}
		#endregion

        #region Remote config
        public static void SaveRemoteConfig(string data)
        {
            // Writes the raw text to the persistent data folder, replacing any earlier file.
            var path = Path.Combine(Application.persistentDataPath, "config_google.xml");
            
            using (var writer = new StreamWriter(path))
            {
                writer.Write(data);
            }
        }

        public static RemoteConfigValues LoadRemoteConfig()
        {
            var path = Path.Combine(Application.persistentDataPath, "config_google.xml");
            // A missing file yields null, as does XML that fails to deserialize.
            if (!File.Exists(path))
            {
                return null;
            }

            var data = File.ReadAllBytes(path);
            var stream = new MemoryStream(data);

            var serializer = new XmlSerializer(typeof(RemoteConfigValues));
            try
            {
                // A null XmlResolver stops the reader from resolving external entities or DTDs.
                var reader = new XmlTextReader(stream) { XmlResolver = null };
                return serializer.Deserialize(reader) as RemoteConfigValues;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

	    #region Levels transitions
	    public static void SaveFolderGraph(int worldNo, int levelNo, Graph transitions)
	    {
		    var name = Utils.GetLevelName(worldNo, levelNo);
		    // Spelled out in full rather than built with GetProjectDataPath, but it names the same
		    // Data folder that LoadFolderGraph reads through Resources.
		    var path = String.Format("Assets/Resources/Data/FolderGraph/world{0}/{1}.xml", worldNo, name);
		    FileEditor.SaveToXml(transitions, path);
	    }

	    public static Graph LoadFolderGraph(int worldNo, int levelNo)
	    {
		    var name = Utils.GetLevelName(worldNo, levelNo);
		    var path = String.Format("Data/FolderGraph/world{0}/{1}", worldNo, name);
		    var asset = Resources.Load(path) as TextAsset;

		    return FileEditor.LoadFromXml<Graph>(asset);
	    }
	    #endregion

	    #region Animator controllers
	    public static RuntimeAnimatorController LoadAnimatorController(int worldNo, int levelNo)
	    {
		    var name = Utils.GetLevelName(worldNo, levelNo);
			var path = String.Format("AnimatorControllers/AnimatorController_{0}", name);
			return Resources.Load(path) as RuntimeAnimatorController;
	    }
	    #endregion
		
		#region Load level and gallery page
		private static void LoadAsset(int worldNo, string type, string name, GameObjectCallbacks callbacks)
		{
			// Shared by both branches, so a null asset becomes an "Asset not found" error either
			// way.
			var notify = new Action<GameObject>(asset =>
			{
				if (asset != null)
				{
					callbacks.GameObjectLoaded(asset);
				}
				else
				{
					callbacks.Error("Asset not found");
				}
			});

			if (IsRemoteWorld(worldNo))
			{
				var bundleCallbacks = new BundleCallbacks
				{
					OnError = callbacks.OnError,
					OnProgress = callbacks.OnProgress,
					OnLoad = bundle =>
					{
						var asset = bundle.Load(name, typeof (GameObject)) as GameObject;
						notify(asset);
					}
				};
				GetRemoteWorldBundle(worldNo, bundleCallbacks);
			}
			else
			{
				var asset = LoadLocalAsset(type, worldNo, name);
				notify(asset);
			}
		}

		private static GameObject LoadLocalAsset(string type, int worldNo, string name)
		{
			// Example: type Levels, world 1 and name X load Levels/world1/X from Resources.
			var path = string.Format("{0}/world{1}/{2}", type, worldNo, name);
			return Resources.Load<GameObject>(path);
		}
		#endregion

	    #region Paths
	    private static string GetProjectDataPath(string relativePath) 
		{
			return Path.Combine("Assets/Resources/Data", relativePath);
		}
		
		private static string GetPlayerDataPath(string relativePath)
		{
			var extension = Path.GetExtension(relativePath);
			// Path.GetExtension returns null only for a null path; an empty extension leaves the
			// path as it is apart from the Data/ prefix.
			if (extension == null)
			{
				return null;
			}
			relativePath = relativePath.Substring(0, relativePath.Length - extension.Length);
			return "Data/" + relativePath;
		}
	    #endregion

	    #region Other
        private static bool IsRemoteWorld(int worldNo)
        {
			// Every world is treated as local, so the bundle branches above are not taken.
			return false;
        }
        #endregion
    }
}
