using UnityEngine;
using System.IO;

using UniLinq; 

namespace IXNOTOR {
	/// <summary>
	/// Keeps downloaded files under persistentDataPath/sounwaysdata, tracks their total size in
	/// cacheSize, and deletes the least recently accessed files once it passes maxCacheSize.
	/// </summary>
	public class CFileCacheManager : MonoBehaviour {	
		
		static private string cacheDirectory = "sounwaysdata";
		static private string cacheXmlInfo = "sounwaysdata.xml";

		private long maxCacheSize = 500000000;
		public long MaxCacheSize { get{ return maxCacheSize; } set { maxCacheSize = value; } }
		private long cacheSize; // in bytes 
		private string cachePath;
		private string cacheFullPath;
		private static CFileCacheManager instance;
		

		//singleton
		public static CFileCacheManager Instance
		{
			get
			{
				// ReferenceEquals tests the plain C# reference; Unity's == would also report a
				// destroyed component as null.
				if (ReferenceEquals(instance, null))
				{
					instance = FindObjectOfType(typeof(CFileCacheManager)) as CFileCacheManager;			
					if (ReferenceEquals(instance, null)){							
						GameObject go = new GameObject("[FileCacheManager]");
						go.hideFlags = HideFlags.HideAndDontSave;						
						instance = go.AddComponent<CFileCacheManager>();
						// Init runs only for a manager created here, not for one found in the
						// scene.
						instance.Init();												
					}
				}
				return instance;
			}
		}		
		
		void Init() {			
			cachePath = Application.persistentDataPath;
			if (!checkCacheDirectory(cacheDirectory)) {
				createCacheDirectory(cacheDirectory);
			}

			// instance is assigned before Init is called, so this is this object's own cachePath.
			cacheFullPath = instance.cachePath + "/" + cacheDirectory;
			// The folder is measured only once; after that, cacheSize changes only through the
			// writes and deletes in this class.
			cacheSize = computeCacheSize(cacheDirectory);

			// use the configured max cache size when available
			if (IxnoTor.Instance != null) {
				maxCacheSize = IxnoTor.Instance.maxCacheSize;
			}
		}

		public void OnApplicationQuit(){
			DestroyImmediate(this.gameObject);
			instance = null;
		}
		
		/*
		 * Check if the cache directory exists.
		 * It expects the directory name as input.
		*/
		bool checkCacheDirectory(string directory) { 			
			if(Directory.Exists(cachePath + "/" + directory))
				return true;
			else 
				return false;
		}
		
		/*
		 * Create the cache directory.
		 * It expects the directory name as input.
		*/
		void createCacheDirectory(string directory) { 			
			try {
				Directory.CreateDirectory(cachePath + "/" + directory);				
			} catch (IOException) {
				// I/O exception
			}
		}
		
		/*
		 * Computes the size of the cached files. 
		 * It expects the directory name as input.
		 * this function runs only once, when the instance is created
		*/
		long computeCacheSize(string directory)  { 
	
			if(checkCacheDirectory(directory)) {			
				//1. get all files in a list
				string[] files= Directory.GetFiles(cachePath + "/" + directory, "*", System.IO.SearchOption.AllDirectories);				

				// 2. sum each file size
				long total = files.Sum(t => new System.IO.FileInfo(t).Length);				
				
				return total;	
			}
			return 0;
		}

		/*
		 * return true if the file from url is already in cache directory
		*/
		public bool IsFileCached(string url) {
			if(File.Exists(cacheFullPath + "/" + Path.GetFileName(url))) 
				return true; 
			return false;
		}

		/*
		 * Return a string to load file from cache directory 
		*/
		public string GetWWWFileCachePath(string url){
			string localFileName = Path.GetFileName(url);
			if(File.Exists(cacheFullPath + "/" + localFileName)){
				// update last access
				File.SetLastAccessTime(cacheFullPath  + "/" + localFileName, System.DateTime.Now);
				// wait a little bit to check if we need to free cache cache files				
				Invoke("cleanFileCache", 2);
				// Gives null when the file is not cached.
				return "file:///" + cacheFullPath + "/" + localFileName;
			}
			return null;
		}		
		
		/*
		 * clean old cache files
		*/
		void cleanFileCache() {
			if(cacheSize > maxCacheSize) {
				DirectoryInfo cacheDirectory = new DirectoryInfo(cacheFullPath);
			    FileInfo[] cacheFiles = cacheDirectory.GetFiles();
				// Oldest last access first.
				foreach (FileInfo file in cacheFiles.OrderBy(f=>f.LastAccessTime))
				{
				 // Stops as soon as the tracked size is back at or under the limit.
				 if (cacheSize > maxCacheSize) {
						deleteCachedFile(file);
					} else {
						break;
					}
				}			
			}			
		}

		
		/*
		 * delete a cached file
		*/
		void deleteCachedFile(FileInfo file) {		
				try {
					long length = file.Length;
					file.Delete();
					cacheSize -= length;
				} catch (IOException) {
					// I/O exception
				}
		}		

		
		/*
		 * Creates a cached file
		 * stores the file in the cache directory
		*/
		public void CreateCacheFile(string url, byte[] bytes){
			// Only the last URL segment is kept, so two URLs ending in the same file name share
			// one cache entry.
			string localFileName = Path.GetFileName(url);
			// if file not cached
			if(!IsFileCached(url)) {	
				using (FileStream SourceStream = new FileStream(cacheFullPath  + "/" + localFileName,FileMode.Create, FileAccess.ReadWrite, FileShare.None,
				                                               bufferSize: 4096, useAsync: false)){
					try {
						SourceStream.Write(bytes, 0, bytes.Length);
						SourceStream.Flush();
						SourceStream.Close();
						cacheSize += bytes.Length;
					} catch (IOException) {
						// A failed write lowers the limit by the file's size, but only while the
						// limit is larger than that size; the truncated file is removed.
						if(maxCacheSize > bytes.Length) 
							maxCacheSize -= bytes.Length;
						SourceStream.Close();
						File.Delete(cacheFullPath  + "/" + localFileName);
					}
				} 
			}
		}
		
		/*
		 * Creates a cached file
		 * stores the file in the cache directory
		*/
		public void CreateCacheFile(string url, string str){
			string localFileName = Path.GetFileName(url);
			// if file not cached
			if(!IsFileCached(url)) {	
				using (FileStream SourceStream = new FileStream(cacheFullPath  + "/" + localFileName,FileMode.Create, FileAccess.ReadWrite, FileShare.None,
				                                               bufferSize: 4096, useAsync: false)){
					try {
						StreamWriter writer = new StreamWriter(SourceStream);
						writer.Write(str);
						writer.Flush();
						SourceStream.Flush();					
						SourceStream.Close();
						cacheSize += writer.Encoding.GetByteCount(str);
					} catch (IOException) {
						if(maxCacheSize > str.Length) 
							maxCacheSize -= str.Length;
						SourceStream.Close();
						File.Delete(cacheFullPath  + "/" + localFileName);
					}
				} 
			}
		}
		
	}
}
