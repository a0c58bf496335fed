/*
 * Keeps two dictionaries of compiled fragment and vertex shaders keyed by file base name, filled
 * from the shader directory tree and refreshed when files change. Init must run first: it creates
 * the shader core that every load goes through and a watcher that calls HandleFile for changed
 * files. LoadAssets is then called repeatedly, loading one listed file per call and reporting
 * progress. LookForFileChangesAndUpdateIfNeeded is polled to reload changed files and ask the
 * renderer to rebuild its shaders. Link files name a base shader plus define lines, so one source
 * file can yield several keyed variants.
 */
using System;
using System.Collections.Generic;
using System.IO;

using AdvanceMath;

namespace TE
{
	public static class ShaderManager
	{
		private static bool isInitialized = false;
		/// <summary>
		/// Keys are file names without extension. Two files with the same base name in different
		/// folders therefore share a key, and the later load replaces the earlier one.
		/// </summary>
		private static Dictionary<string, IFragmentShader> fragmentShaderCollection = new Dictionary<string, IFragmentShader>();
		private static Dictionary<string, IVertexShader> vertexShaderCollection = new Dictionary<string, IVertexShader>();

		/// <summary>
		/// Counts load attempts, including loads whose shader came back null; FindAndLoadAssets
		/// resets and reports it.
		/// </summary>
		private static int loadedFileNum = 0;
		private static List<string> filesToLoad = new List<string>();

		private static IShaderCore core;

		public static IShaderCore Core
		{
			get
			{
				return core;
			}
		}

		/// <summary>
		/// Set by HandleFile whenever it loads a shader file; cleared and then read in
		/// LookForFileChangesAndUpdateIfNeeded.
		/// </summary>
		private static bool filesModified = false;
		private static FileSystemChangeWatcher watcher;

		internal static void Init()
		{
			// Only the OpenGL_GLSL setting creates a core and marks the manager initialized. With
			// any other setting, core stays null and the watcher below is still created.
			ShaderImplementations shaderImplementation = PrivateConfig.ShaderImplementation;
			// only support Ogl for now
			if (shaderImplementation == ShaderImplementations.OpenGL_GLSL)
			{
				try
				{
					core = new TE.OpenGL.OpenGL_GLSL_ShaderCore();
				}
				catch (Exception exception)
				{
					throw exception;
				}
				isInitialized = true;
			}

			// HandleFile is the watcher's callback; it both loads the file and raises
			// filesModified.
			watcher = new FileSystemChangeWatcher(FileHandling.PathShaders, HandleFile);
		}

		static bool isFileListInitialized = false;
		static int loadedFileIndex = 0;
		internal static float LoadAssets()
		{
			// The file list is built once, on the first call. Files added to the tree afterwards
			// are not picked up by this path.
			if (!isFileListInitialized)
			{
				PopulateListOfFilesToLoad(filesToLoad, FileHandling.PathShaders);
				isFileListInitialized = true;
			}

			// Loads exactly one listed file per call. Files whose extension matches none of the
			// four cases, such as the .material files admitted by PopulateListOfFilesToLoad, are
			// skipped but still advance the index.
			if (loadedFileIndex < filesToLoad.Count)
			{
				string fileName = filesToLoad[loadedFileIndex];
				string key = Path.GetFileNameWithoutExtension(fileName);
				string extension = Path.GetExtension(fileName);
				switch (extension)
				{
					case ".fragg":
						LoadFrag(key, fileName);
						break;
					case ".vertg":
						LoadVert(key, fileName);
						break;
					case ".fraglink":
						LoadFragLink(key, fileName);
						break;
					case ".vertlink":
						LoadVertLink(key, fileName);
						break;
				}


				loadedFileIndex++;
			}
			else
			{
				// done!
				return 1.0f;
			}


			// Returns progress after this call. With 4 files the calls return 0.25, 0.5, 0.75 and
			// 1.0, and every later call returns 1.0 from the else branch; an empty list returns
			// 1.0 on the first call.
			return (float)loadedFileIndex / (float)filesToLoad.Count;
		}



		internal static void LookForFileChangesAndUpdateIfNeeded()
		{
			// Cleared first, so only loads done by HandleFile after this point decide whether the
			// renderer reinitializes its shaders.
			filesModified = false;

			if (watcher != null)
				watcher.NotifyChanges();


			if (filesModified)
			{
				GraphicsManager.Renderer.InitShaders();
			}
		}

		/// <summary>
		/// Logs an error and returns null when the key was never loaded or its load failed, so
		/// callers must handle null.
		/// </summary>
		public static IFragmentShader GetFragShader(string key)
		{
			if (!fragmentShaderCollection.ContainsKey(key))
			{
				Console.WriteLine("Asset not found: {0}", key);
				Log.Write("Using unavailable fragment shader asset " + key, DebugLevel.Error);
				return null;
			}

			return fragmentShaderCollection[key];
		}

		public static IVertexShader GetVertShader(string key)
		{
			if (!vertexShaderCollection.ContainsKey(key))
			{
				Console.WriteLine("Asset not found: {0}", key);
				Log.Write("Using unavailable vertex shader asset " + key, DebugLevel.Error);
				return null;
			}

			return vertexShaderCollection[key];
		}



		static void FindAndLoadAssets()
		{
			// Eager alternative to LoadAssets: walks the whole tree and loads every file through
			// HandleFile, which also sets filesModified.
			loadedFileNum = 0;

			FindAllShaderFilesInDirectoryTree(FileHandling.PathShaders);

			Log.Write("Registered " + loadedFileNum + " shader assets.", DebugLevel.Info);
		}

		/// <summary>
		/// Fills a list with the full filenames of all files to load
		/// </summary>
		/// <param name="listToPopulate"></param>
		static void PopulateListOfFilesToLoad(List<string> listToPopulate, string path)
		{
			// Depth-first: this directory's matching files are appended before any subdirectory's,
			// and that is the order LoadAssets follows.
			string[] foundFiles = Directory.GetFiles(path);
			for (int i = 0; i < foundFiles.Length; ++i)
			{
				if (FileHandling.IsIncludedToFileSearch(foundFiles[i]))
				{
					string extension = Path.GetExtension(foundFiles[i]);
					if (extension == FileHandling.FileExtensionFragmentShader ||
						extension == FileHandling.FileExtensionVertexShader ||
						extension == FileHandling.FileExtensionFragmentShaderLink ||
						extension == FileHandling.FileExtensionVertexShaderLink ||
						extension == ".material")
					{
						listToPopulate.Add(foundFiles[i]);
					}
				}
			}

			string[] dirs = Directory.GetDirectories(path);

			foreach (string dir in dirs)
				PopulateListOfFilesToLoad(listToPopulate, dir);
		}



		static void UnloadFrag(string key)
		{
			if (fragmentShaderCollection.ContainsKey(key))
			{
				IFragmentShader old = fragmentShaderCollection[key];
				fragmentShaderCollection.Remove(key);
				old.Dispose();
			}
		}
		/// <summary>
		/// Keys are copied first because removing from a Dictionary while enumerating its Keys
		/// throws InvalidOperationException. Each removed shader is disposed.
		/// </summary>
		public static void UnloadFrag()
		{
			List<string> keys = new List<string>();
			foreach (string key in fragmentShaderCollection.Keys)
			{
				keys.Add(key);
			}

			foreach (string key in keys)
			{
				IFragmentShader old = fragmentShaderCollection[key];
				fragmentShaderCollection.Remove(key);
				old.Dispose();
			}
		}

		static void UnloadVert(string key)
		{
			if (vertexShaderCollection.ContainsKey(key))
			{
				IVertexShader old = vertexShaderCollection[key];
				vertexShaderCollection.Remove(key);
				old.Dispose();
			}
		}
		/// <summary>
		/// Same copy-then-remove pattern, applied to the vertex shaders.
		/// </summary>
		public static void UnloadVert()
		{
			List<string> keys = new List<string>();
			foreach (string key in vertexShaderCollection.Keys)
			{
				keys.Add(key);
			}

			foreach (string key in keys)
			{
				IVertexShader old = vertexShaderCollection[key];
				vertexShaderCollection.Remove(key);
				old.Dispose();
			}
		}


		static void FindAllShaderFilesInDirectoryTree(string path)
		{
			LoadAllShaderFilesInDirectory(path);

			string[] dirs = Directory.GetDirectories(path);

			foreach (string dir in dirs)
				FindAllShaderFilesInDirectoryTree(dir);
		}



		static void LoadAllShaderFilesInDirectory(string path)
		{
			string[] foundFiles = Directory.GetFiles(path);
			foreach (string fileName in foundFiles)
			{
				HandleFile(fileName);
			}

		}

		static void HandleFile(string fileName)
		{
			if (FileHandling.IsIncludedToFileSearch(fileName))
			{
				string key = Path.GetFileNameWithoutExtension(fileName);
				string extension = Path.GetExtension(fileName);
				switch (extension)
				{
					case ".fragg":
						LoadFrag(key, fileName);
						filesModified = true;
						break;
					case ".vertg":
						LoadVert(key, fileName);
						filesModified = true;
						break;
					case ".fraglink":
						LoadFragLink(key, fileName);
						filesModified = true;
						break;
					case ".vertlink":
						LoadVertLink(key, fileName);
						filesModified = true;
						break;
				}
			}
		}

		private static void LoadFrag(string key, string fullFileName)
		{

			Log.Write("Loading FragmentShader from " + fullFileName, DebugLevel.Info);
			// The new shader is loaded before the old one is unloaded, and only a non-null result
			// replaces it, so a failed reload leaves the previous shader under its key.
			IFragmentShader frag = core.LoadFragmentShader(fullFileName, null, null);
			if (frag != null)
			{
				UnloadFrag(key);
				fragmentShaderCollection.Add(key, frag);
			}
			// Counted even when the load returned null.
			loadedFileNum++;
		}

		private static void LoadVert(string key, string fullFileName)
		{

			Log.Write("Loading VertexShader from " + fullFileName, DebugLevel.Info);
			IVertexShader vert = core.LoadVertexShader(fullFileName, null, null);
			if (vert != null)
			{
				UnloadVert(key);
				vertexShaderCollection.Add(key, vert);
			}

			loadedFileNum++;
		}

		private static void LoadFragLink(string key, string fullFileName)
		{
			Log.Write("Loading linked FragmentShader from " + fullFileName, DebugLevel.Info);
			DataFileParser parser = new DataFileParser(fullFileName, false, false);
			// The link file's first line is the base name of the target fragment shader, looked up
			// in the link file's own directory. Every remaining line becomes one entry of
			// localDefines.
			string targetFileName = Path.GetDirectoryName(fullFileName) + FileHandling.DirectorySeparator + parser.GetLine() + FileHandling.FileExtensionFragmentShader;

			if (!File.Exists(targetFileName))
			{
				Log.Write("Fraglink target '" + targetFileName + "' not found.", DebugLevel.Warning);
				parser.Close();
				// A missing target returns early, so nothing is loaded, replaced or counted.
				return;
			}

			List<string> localDefines = new List<string>();

			while (true)
			{
				string line = parser.GetLine();
				if (line == null)
					break;
				localDefines.Add(line);
			}
			parser.Close();

			// The link file's base name is passed to the core along with the defines. The result
			// is stored under the link file's key, not the target's.
			IFragmentShader frag = core.LoadFragmentShader(targetFileName, localDefines, Path.GetFileNameWithoutExtension(fullFileName));
			if (frag != null)
			{
				UnloadFrag(key);
				fragmentShaderCollection.Add(key, frag);
			}
			loadedFileNum++;
		}
		private static void LoadVertLink(string key, string fullFileName)
		{
			Log.Write("Loading linked VertexShader from " + fullFileName, DebugLevel.Info);

			DataFileParser parser = new DataFileParser(fullFileName, false, false); ;

			// Same layout as a fraglink: the first line names the target vertex shader in the same
			// directory, and the remaining lines are defines.
			string targetFileName = Path.GetDirectoryName(fullFileName) + FileHandling.DirectorySeparator + parser.GetLine() + FileHandling.FileExtensionVertexShader;

			List<string> localDefines = new List<string>();
			while (true)
			{
				string line = parser.GetLine();
				if (line == null)
					break;
				localDefines.Add(line);
			}
			parser.Close();

			IVertexShader vert = core.LoadVertexShader(targetFileName, localDefines, Path.GetFileNameWithoutExtension(fullFileName));
			if (vert != null)
			{
				UnloadVert(key);
				vertexShaderCollection.Add(key, vert);
			}
			loadedFileNum++;
		}

	}
}
