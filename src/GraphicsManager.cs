/*
 * Loads every texture and atlas definition under the texture directory into static dictionaries
 * keyed by file name without extension, and serves lookups that can fall back to a default
 * texture. OBRect2D is a rotatable rectangle whose corners are recomputed only when read after a
 * change; it lays out atlas quads here and also acts as a bounding shape. Init must run first to
 * create the core and renderer. LoadAssets is then called repeatedly, loading one file per call;
 * on the last call it builds atlas sub-textures, pairs base, normal and gloss maps into shader
 * textures, and picks the defaults. Write times kept in lastModified let changed images be
 * reloaded in place.
 */
using System;
using System.Collections.Generic;
using AdvanceMath;
using System.IO;

namespace TE
{
	/// <summary>
	/// Distinct from Graphic Core, the manager handles all assets and provides easy access
	/// controlling and debugging.
	/// </summary>
	public static class GraphicsManager
	{
		public const int MAX_BUFFER_VERTICE_COUNT = 65535;
		
		private const string PATH_PREFIX_PRELOAD = "#preload#";
		
		private const string FILE_POSTFIX_NORMAL = "#normal";
		private const string FILE_POSTFIX_GLOSS = "#gloss";
		private const string FILE_NAME_ATLAS = "atlas";
		
		/// <summary>
		/// Shared scratch rectangle reused for every atlas quad. Its position and angle stay zero,
		/// so its corners depend only on the width, height and center offsets set per texture.
		/// </summary>
		private static readonly OBRect2D calculationObrect = new OBRect2D(0, 0, 0, 0, 0, 0, 0, 0);
		
		/// <summary>
		/// Write time of each texture file loaded from disk, keyed by full path; only
		/// LookForFileChangesAndUpdateIfNeeded reads it.
		/// </summary>
		private static Dictionary<string, DateTime> lastModified = new Dictionary<string, DateTime>();
		/// <summary>
		/// Paths found changed in the current scan. They are gathered here because lastModified
		/// cannot be written while it is being enumerated.
		/// </summary>
		private static Dictionary<string, DateTime> lastModifiedTemp = new Dictionary<string, DateTime>();
		
		private static bool isInitialized = false;
		
		private static Dictionary<string,ITexture> textureCollection = new Dictionary<string, ITexture>();
		private static Dictionary<string,IShaderTexture> shaderTextureCollection = new Dictionary<string, IShaderTexture>();
		private static List<TextureAtlasInfo> atlasCollection = new List<TextureAtlasInfo>();
		/// <summary>
		/// Pending pairings of base, normal and optional gloss texture keys (entry 2 is null
		/// without gloss). Both LoadTexture2D and GenerateTextureAtlases fill it;
		/// GenerateShaderTextures turns the entries into shader textures and then clears it.
		/// </summary>
		private static List<string[]> tempShaderTextureHolder = new List<string[]>();
		
		private static bool isFileListInitialized;
		/// <summary>
		/// Flat list of every file found under the texture directory, filled once; loadedFileIndex
		/// walks it one entry per LoadAssets call.
		/// </summary>
		private static List<string> filesToLoad = new List<string>();
		private static int numberOfFilesToLoad;
		private static int loadedFileIndex;
		private static bool assetLoadingFinished;
		
		private static RenderMode renderMode = RenderMode.Default;
		
		/// <summary>
		/// Distinct from Graphic Core, the manager handles all assets and provides easy access
		/// for creating, disposing, controlling and debugging any graphics related stuff.
		/// </summary>
		public static IGraphicsCore Core { get; set; }

		private static IShaderTexture defaultShaderTexture;
		private static ITexture defaultTexture;
		
		public static Camera Camera { get; internal set; }
		public static OpenGL_Renderer Renderer { get; internal set; }

		public static RenderMode RenderingMode {
			get { return renderMode; }
			set { renderMode = value; }
		}

		#region Initialization

		/// <summary>
		/// Creates the core and renderer for the profile's implementation. An exception while
		/// creating the OpenGL objects is logged and initialization continues, while DirectX
		/// throws. The draw sorter and camera are set up afterwards in both cases.
		/// </summary>
		internal static void Init() {
			switch (ProfileManager.CurrentProfile.GraphicsImplementation){
			case GraphicsImplementations.OpenGL:
					try {
						Core =  new TE.OpenGL.OpenGL_GraphicsCore();
						Renderer = new OpenGL_Renderer();
					} catch (Exception e) {
						Log.Write("Error initializing Graphics Manager: ", e, DebugLevel.Error);
					}
				
				isInitialized = true;
				break;
			case GraphicsImplementations.DirectX:
				throw new NotImplementedException();
			}

			RenderBufferNormalmappedDrawSorter.Init();
			
			Camera = new Camera();
		}
		
		/// <summary>
		/// Load on the content thread
		/// </summary>
		internal static float LoadAssets() {			
			// The directory is scanned only on the first call, so files added later are not picked
			// up by this loading pass.
			if (!isFileListInitialized) {
				PopulateListOfFilesToLoad(filesToLoad, FileHandling.PathTextures);
				isFileListInitialized = true;
			}
			
			// One file per call keeps each call short, and the caller polls the returned progress
			// until it reaches 1.
			if (loadedFileIndex < filesToLoad.Count) {
				string file = filesToLoad[loadedFileIndex];
				LoadFile(file);
				loadedFileIndex++;
			}
			// An empty file list meets this test on the first call, so finishing returns 1 and the
			// division below never sees a zero count.
			if (loadedFileIndex == filesToLoad.Count) {
				if (!assetLoadingFinished) {
					
					// Order matters here. Atlas generation adds shader pairings for atlas images,
					// GenerateShaderTextures resolves all pairings, and only then does a "default"
					// shader texture exist for SetDefaultTextures to find.
					GenerateTextureAtlases();
					GenerateShaderTextures();				
					SetDefaultTextures();
					
					assetLoadingFinished = true;
					
					// Bitmaps are kept only in the editor, where changed files can still be
					// reloaded.
					if (!Globals.inEditor) {
						DisposeTextureBitmaps();
					}
				}
				return 1;
			}
			// Progress as a fraction, e.g. 3 of 4 files loaded gives 0.75.
			return (float)(loadedFileIndex) / (float)(filesToLoad.Count);
		}
		
		/// <summary>
		/// Compares each recorded write time with the file's current one and reloads newer files in
		/// place. A reload of an image that has a #normal sibling queues a shader pairing again, so
		/// GenerateShaderTextures rebinds the existing shader texture to the reloaded maps. Stored
		/// times are refreshed only after the scan.
		/// </summary>
		internal static void LookForFileChangesAndUpdateIfNeeded(){
			lastModifiedTemp.Clear();
			foreach(KeyValuePair<string,DateTime> entry in lastModified){
				DateTime lastWriteTime = File.GetLastWriteTime(entry.Key);
				if(lastWriteTime.CompareTo(entry.Value) > 0){
					//File has changed, reload texture
					LoadTexture2D(Path.GetFileNameWithoutExtension(entry.Key), entry.Key, true);						
					// Only the key matters here; the stored time is replaced below with the real
					// write time.
					lastModifiedTemp.Add(entry.Key, new DateTime());
				}
			}
			GenerateShaderTextures();
			foreach(KeyValuePair<string, DateTime> entry in lastModifiedTemp){
				lastModified[entry.Key] = File.GetLastWriteTime(entry.Key);
			}
		}
		
		public static void DisposeTextureBitmaps(){
			foreach(var entry in textureCollection){
				entry.Value.DisposeBitmap();
			}
		}
		
		/// <summary>
		/// Same as the full overload with errors logged and the default texture returned when the
		/// key is missing.
		/// </summary>
		public static ITexture GetTexture(string key){
			return GetTexture(key, false, true);
		}

        public static ITexture GetTexture(string key, bool suppressErrors){
			return GetTexture(key, suppressErrors, true);
		}

		/// <summary>
		/// When the key is missing, a warning is logged unless suppressed, and either
		/// defaultTexture or null is returned. defaultTexture stays null until SetDefaultTextures
		/// has run, so early misses yield null even with the fallback requested.
		/// </summary>
		public static ITexture GetTexture(string key, bool suppressErrors, bool returnDefaultTextureIfNotFound){
			ITexture tex;
			var textureFound = textureCollection.TryGetValue(key, out tex);
			if (!textureFound) {
				if (!suppressErrors) {
					Log.Write("Asset not found: " + key + "  Using default texture.", DebugLevel.Warning);
				}
				if (returnDefaultTextureIfNotFound) {
					return defaultTexture;
				} else {
					return null;
				}
			}
			return tex;
		}
		
		public static IShaderTexture GetShaderTexture(string key){
			return GetShaderTexture(key, false, true);
		}

        public static IShaderTexture GetShaderTexture(string key, bool suppressErrors){
			return GetShaderTexture(key, suppressErrors, true);
		}

		/// <summary>
		/// Mirrors GetTexture for shader textures, falling back to defaultShaderTexture, which is
		/// also null until SetDefaultTextures has run.
		/// </summary>
		public static IShaderTexture GetShaderTexture(string key, bool suppressErrors, bool returnDefaultTextureIfNotFound){
			IShaderTexture tex;
			var textureFound = shaderTextureCollection.TryGetValue(key, out tex);
			if (!textureFound) {
				if (!suppressErrors) {
					Log.Write("ShaderTexture asset not found: " + key + "  Using default texture.", DebugLevel.Warning);
				}
				if (returnDefaultTextureIfNotFound) {
					return defaultShaderTexture;
				} else {
					return null;
				}
			}
			return tex;
		}
		
		/// <summary>
		/// Keys are copied first because removing entries while enumerating a dictionary's Keys
		/// throws. Base textures are disposed as they are removed; shader textures are only removed
		/// from the collection.
		/// </summary>
		public static void UnloadTextures(){
			List<string> alreadyDeletedkeys = new List<string>();
			foreach(string key in textureCollection.Keys){
				alreadyDeletedkeys.Add(key);}
			foreach(string key in alreadyDeletedkeys){
				ITexture tex = textureCollection[key];
				textureCollection.Remove(key);
				tex.Dispose();
			}
			alreadyDeletedkeys = new List<string>();
			foreach(string key in shaderTextureCollection.Keys){
				alreadyDeletedkeys.Add(key);}
			foreach(string key in alreadyDeletedkeys){
				IShaderTexture tex = shaderTextureCollection[key];
				shaderTextureCollection.Remove(key);
			}			
		}

		#endregion

		#region Memory management

		/// <summary>
		/// Running totals adjusted from other threads. The lock keeps concurrent additions from
		/// being lost.
		/// </summary>
		private static object _GPUTextureMemoryUsedLock = new object();
		private static long _GPUTextureMemoryUsedBytes = 0;
		public static long GPUTextureMemoryUsedBytes {
			get { return _GPUTextureMemoryUsedBytes; }
		}

		internal static void ChangeGPUTextureMemoryUsed(long changeAmountInBytes){
			lock(_GPUTextureMemoryUsedLock){
				_GPUTextureMemoryUsedBytes += changeAmountInBytes;
			}
		}

		private static object _GPUVBOMemoryUsedLock = new object();
		private static long _GPUVBOMemoryUsedBytes = 0;
		public static long GPUVBOMemoryUsedBytes {
			get { return _GPUVBOMemoryUsedBytes; }
		}

		internal static void ChangeGPUVBOMemoryUsed(long changeAmountInBytes){
			lock(_GPUVBOMemoryUsedLock){
				_GPUVBOMemoryUsedBytes += changeAmountInBytes;
			}
		}

		#endregion
		
		internal static Dictionary<string,ITexture> TextureList {
			get { return textureCollection; }
		}
		
		#region Asset Loading

		/// <summary>
		/// Recursive depth-first scan. Files in a directory are listed before its subdirectories
		/// are visited, and only image extensions and atlas definitions that pass the inclusion
		/// check are kept.
		/// </summary>
		private static void PopulateListOfFilesToLoad(List<string> listToPopulate, string path){
			foreach(string file in Directory.GetFiles(path)){
				if(FileHandling.IsIncludedToFileSearch(file)){
					string extension = Path.GetExtension(file);
					if (extension == ".png" || extension == ".jpg" || extension == ".bmp" || extension == ".tga" || extension == FileHandling.FileExtensionTextureAtlasDefinition) {
						listToPopulate.Add(file);
					}
				}
			}
			string[] dirs = Directory.GetDirectories(path);
			foreach(string directory in dirs){
				PopulateListOfFilesToLoad(listToPopulate, directory);
			}
		}
		/// <summary>
		/// Atlas definitions are only recorded here; their sub-textures are built once every image,
		/// including the atlas sheets, has loaded.
		/// </summary>
		private static void LoadFile(string fullFileName){
			string extension = Path.GetExtension(fullFileName);
			if(extension == FileHandling.FileExtensionTextureAtlasDefinition){
				LoadAtlas(fullFileName);
			} else {
				LoadTexture2D(Path.GetFileNameWithoutExtension(fullFileName), fullFileName, false);
			}			
		}
		
		/// <summary>
		/// Loads an image, or reloads it in place, under the given key. If a sibling named with
		/// #normal exists, it also queues a shader pairing for the image.
		/// </summary>
		private static void LoadTexture2D(string key, string fullFileName, bool reload){
			Log.Write("Loading Texture2D from " + fullFileName, DebugLevel.Info);
			string settingPath = TextureSettings.FindSettingFile(fullFileName);
			TextureSettings settings = new TextureSettings(settingPath);
			string dir = Path.GetDirectoryName(fullFileName);
			// Images in #atlas or #preprocess directories are not preloaded unless the path also
			// contains #preload#.
			if(dir.EndsWith("#atlas") || dir.EndsWith("#preprocess")){
				if(!dir.Contains(PATH_PREFIX_PRELOAD))
					settings.dontPreload = true;
			}
			// The test matches anywhere in the full path, so a file or directory name containing
			// #normal or #gloss counts as a normal or gloss map.
			bool isNormalOrGlossFile = fullFileName.Contains(FILE_POSTFIX_NORMAL) || fullFileName.Contains(FILE_POSTFIX_GLOSS);
			if(!isNormalOrGlossFile){
				string extension = Path.GetExtension(fullFileName);
				// For "rock.png" this gives "rock#normal.png" and "rock#gloss.png". The queued
				// entry is then {"rock", "rock#normal", "rock#gloss"}, or null in entry 2 when no
				// gloss file exists.
				string normalFilePath = fullFileName.Replace(extension, FILE_POSTFIX_NORMAL + extension);
				string glossFilePath = fullFileName.Replace(extension, FILE_POSTFIX_GLOSS + extension);
				bool normalFileExists = File.Exists(normalFilePath);
				if (normalFileExists) {
					string[] shaderLinekArr = new string[3];
					shaderLinekArr[0] = Path.GetFileNameWithoutExtension(fullFileName);
					shaderLinekArr[1] = Path.GetFileNameWithoutExtension(normalFilePath);
					if (File.Exists(glossFilePath)) {
						shaderLinekArr[2] = Path.GetFileNameWithoutExtension(glossFilePath);
					}
					tempShaderTextureHolder.Add(shaderLinekArr);
					
					// An image with a normal map skips polygon generation and loads as DXT5.
					settings.generatePoly = false;
					settings.format = TextureFormat.RgbaS3tcDxt5;
				}
			}
			ITexture tex;
			// A reload keeps the existing texture object, so it bypasses LoadTextureGeneral and
			// never replaces the dictionary entry or its center and polygon settings.
			if(reload) {
				// Reloaded in place, so that whoever holds the texture draws the new image.
				tex = textureCollection[key];
				tex.UnloadFromGPU();
				tex.LoadBitmap();
				tex.LoadToGPU();
				tex.DisposeBitmap();
				return;
			} else {
				tex = Core.LoadTexture(fullFileName, ref settings);
				// Only textures loaded from disk get a write time, so atlas reference textures are
				// not watched.
				lastModified[fullFileName] = File.GetLastWriteTime(fullFileName);
			}
			LoadTextureGeneral(key, tex, ref settings);
		}
		
		/// <summary>
		/// Definitions for which LoadFrom returns null are dropped without a log entry.
		/// </summary>
		private static void LoadAtlas(string fullFileName){
			TextureAtlasInfo info = TextureAtlasInfo.LoadFrom(fullFileName);
			if(info != null){
				atlasCollection.Add(info);
			}
		}


		/// <summary>
		/// Missing base or normal textures fall back to the default with a warning, and a missing
		/// gloss gives null. An existing shader texture is updated in place so holders see new
		/// maps; otherwise a new one is created under the base key.
		/// </summary>
		private static void GenerateShaderTextures() {
			foreach (string[] lineKeyArr in tempShaderTextureHolder) {
				ITexture tex = GetTexture(lineKeyArr[0], false, true);
				ITexture norm = GetTexture(lineKeyArr[1], false, true);
				ITexture gloss = null;
				if (lineKeyArr[2] != null) {
					gloss = GetTexture(lineKeyArr[2], true, false);
				}
				IShaderTexture tempShaderTexture;
				bool shaderExists = shaderTextureCollection.TryGetValue(lineKeyArr[0], out tempShaderTexture);
				if (shaderExists) {
					var shaderTexture = (IShaderTexture)tempShaderTexture;
					shaderTexture.Texture = tex;
					shaderTexture.NormalMap = norm;
					shaderTexture.GlossMap = gloss;
				} else {
					tempShaderTexture = Core.CreateShaderTexture(tex, norm, gloss);
					shaderTextureCollection.Add(lineKeyArr[0], tempShaderTexture);
				}
			}
			tempShaderTextureHolder.Clear();
		}
		
		/// <summary>
		/// Each atlas definition gets one model batch that collects a four-vertex quad for every
		/// image that has a base atlas sheet. The batch is baked later on the renderer.
		/// </summary>
		private static void GenerateTextureAtlases() {			
			for (int i = 0, l = atlasCollection.Count; i < l; i++ ) {
                TextureAtlasInfo info = atlasCollection[i];
                
                string dirName = Path.GetDirectoryName(info.FileName);
                string directory = Path.GetDirectoryName(info.FileName) + FileHandling.DirectorySeparator;
                IModelRenderBatch model = Core.CreateModelRenderBatch();
                var imageInfos = info.ImageInfoList;
                var atlasPreLoad = directory.Contains(PATH_PREFIX_PRELOAD);
                for (int j = 0, k = imageInfos.Count; j < k; j++ ) {
                	var imageInfo = imageInfos[j];
					int atlasId = imageInfo.AtlasId;
					// Atlas sheets are found by fixed key names. Atlas id 2 gives "atlas2",
					// "atlas#normal2" and "atlas#gloss2", each loaded earlier as an ordinary
					// image.
					string atlasKey = FILE_NAME_ATLAS + atlasId;
					ITexture atlasTex = GetTexture(atlasKey, true, false);
					ITexture atlasNormalTex = GetTexture(FILE_NAME_ATLAS + FILE_POSTFIX_NORMAL + atlasId, true, false);
					ITexture atlasGlossTex = GetTexture(FILE_NAME_ATLAS + FILE_POSTFIX_GLOSS + atlasId, true, false);
					string setFile = TextureSettings.FindSettingFile(directory + imageInfo.ImageName + ".f");
					TextureSettings settings = new TextureSettings(setFile);
					// Atlas sub-textures are preloaded only when the definition's directory
					// contains #preload#.
					settings.dontPreload = !atlasPreLoad;
					string picName = imageInfo.ImageName;
					string atlasNormalTexName = picName + FILE_POSTFIX_NORMAL;
					string atlasGlossTexName = picName + FILE_POSTFIX_GLOSS;
					                                     	
					ITexture tex = null;
					ITexture normTex = null;
					ITexture glossTex = null;
					if (atlasTex != null) {
						// Sheet size is written into the shared image info before any reference
						// texture is created, because GenerateModelForTexture scales by it.
						imageInfo.AtlasWidth = (int)atlasTex.Size.X;
						imageInfo.AtlasHeight = (int)atlasTex.Size.Y;
						tex = Core.CreateReferenceTexture(imageInfo, atlasTex, ref settings);
						LoadTextureGeneral(picName, tex, ref settings);
						if(settings.centerAuto){
							tex.Center = new Vector2D(tex.Size.X * 0.5f, tex.Size.Y * 0.5f);
							settings.centerX = tex.Center.X;
							settings.centerY = tex.Center.Y;
						}
					}
					if(atlasNormalTex != null) {
						// The same image info is renamed before each reference texture is created,
						// so the base texture must be created first under the original name. The
						// info keeps the last name assigned.
						imageInfo.ImageName = atlasNormalTexName;
						
						normTex = Core.CreateReferenceTexture(imageInfo, atlasNormalTex, ref settings);
						LoadTextureGeneral(atlasNormalTexName, normTex, ref settings);
					}
					if(atlasGlossTex != null) {
						imageInfo.ImageName = atlasGlossTexName;
						glossTex = Core.CreateReferenceTexture(imageInfo, atlasGlossTex, ref settings);
						LoadTextureGeneral(atlasGlossTexName, glossTex, ref settings);
					} else {
						// A null gloss name makes the queued pairing skip the gloss lookup.
						atlasGlossTexName = null;
					}
					
					if (tex != null) {
						//adding model for atlas texture
						GenerateModelForTexture(tex, model, settings.correctCenterOffset);
						if(normTex != null) {
							//keeping track of shader textures
							string[] shaderLineKeyArr = new string[3];
							shaderLineKeyArr[0] = picName;
							shaderLineKeyArr[1] = atlasNormalTexName;
							shaderLineKeyArr[2] = atlasGlossTexName;
							tempShaderTextureHolder.Add(shaderLineKeyArr);
						}
						IShaderTexture shaderText = Core.CreateShaderTexture(tex, normTex, glossTex);
						// Only the first image of each atlas id is kept under the atlas key;
						// shader textures created for later images of that id are not stored here.
						if (!shaderTextureCollection.ContainsKey(atlasKey)) {
							shaderTextureCollection.Add(atlasKey, shaderText);
						}	
					}
				}
				UploadModel(model);
			}
		}
		
		/// <summary>
		/// Removes and disposes the texture under the key; an absent key does nothing.
		/// </summary>
		private static void UnloadTexture2D(string key){
			if(textureCollection.ContainsKey(key)){
				ITexture tex = textureCollection[key];
				textureCollection.Remove(key);
				tex.Dispose();
			}
		}
		
		/// <summary>
		/// Appends one quad for an atlas texture and records where it starts in the batch, so the
		/// texture can draw its own four vertices out of the shared batch. Non-atlas textures add
		/// nothing.
		/// </summary>
		private static void GenerateModelForTexture(ITexture tex, IModelRenderBatch model, bool correctCenterOffset){			
			if(tex.IsInAtlas){
				Vector3D atlasTextureNormal = new Vector3D(0, 1, 1);//z == anything but 0
				
				TextureAtlasInfoSingleImage atlasInfo = tex.TextureAtlasInfo;
				float widthOrig = (float)(atlasInfo.Right - atlasInfo.Left);
				float heightOrig = (float)(atlasInfo.Bottom - atlasInfo.Top);
				// Example: Left 0.25, Right 0.5, AtlasWidth 1024 and WidthOriginal 256 give
				// widthOrig 0.25 and rx = 0.25 × 1024 / 256 = 1.
				var rx = (widthOrig * atlasInfo.AtlasWidth) / tex.TextureAtlasInfo.WidthOriginal;
				var ry = (heightOrig * atlasInfo.AtlasHeight) / tex.TextureAtlasInfo.HeightOriginal;
				calculationObrect.Width = rx;
				calculationObrect.Height = ry;

				if(correctCenterOffset){
					// Shifts the pivot by the visible top-left offset as a fraction of the
					// original size. With Width 1 and VisibleTopLeftX 64 of 256, CenterXOffset is
					// (1 − 0.25) × 0.5 = 0.375.
					calculationObrect.CenterXOffset = (calculationObrect.Width - ((float)atlasInfo.VisibleTopLeftX / (float)atlasInfo.WidthOriginal)) * 0.5f;
					calculationObrect.CenterYOffset = (calculationObrect.Height - ((float)atlasInfo.VisibleTopLeftY / (float)atlasInfo.HeightOriginal)) * 0.5f;
				} else {
					calculationObrect.CenterXOffset = calculationObrect.Width * 0.5f;
					calculationObrect.CenterYOffset = calculationObrect.Height * 0.5f;
				}
				
				Vector3D atlasTexCoordUpperLeft = new Vector3D((float)atlasInfo.Left, (float)atlasInfo.Top, 0);
				Vector3D atlasTexcoordUpperRight = new Vector3D((float)atlasInfo.Right, (float)atlasInfo.Top, 0);
				Vector3D atlasTexcoordLowerRight = new Vector3D((float)atlasInfo.Right, (float)atlasInfo.Bottom, 0);
				Vector3D atlasTexCoordLowerLeft = new Vector3D((float)atlasInfo.Left, (float)atlasInfo.Bottom, 0);
				
				// The start index is read before the vertices are added, so it points at this
				// quad's first vertex.
				atlasInfo.ModelRenderBatch = new ModelRenderBatchVirtual(model, model.VerticeCount, 4);
				// Vertices go in clockwise order from the upper left, each paired with the
				// matching atlas texture coordinate.
				model.AddVertice(new VertexPositionTexcoordNormalScale(calculationObrect.UpperLeftCorner.ToVector3D(0), atlasTexCoordUpperLeft, atlasTextureNormal));
				model.AddVertice(new VertexPositionTexcoordNormalScale(calculationObrect.UpperRightCorner.ToVector3D(0), atlasTexcoordUpperRight, atlasTextureNormal));
				model.AddVertice(new VertexPositionTexcoordNormalScale(calculationObrect.LowerRightCorner.ToVector3D(0), atlasTexcoordLowerRight, atlasTextureNormal));
				model.AddVertice(new VertexPositionTexcoordNormalScale(calculationObrect.LowerLeftCorner.ToVector3D(0), atlasTexCoordLowerLeft, atlasTextureNormal));
			}
		}
		
		/// <summary>
		/// Baking is queued as a pre-render task, so it runs when the renderer processes its tasks
		/// rather than on the loading thread.
		/// </summary>
		private static void UploadModel(IModelRenderBatch model){
			PreRenderTask uploadTask = new PreRenderTask(delegate{
				model.Bake(false);
			}, null);
			GraphicsManager.Renderer.AddPreRenderTask(uploadTask);
		}
		
		/// <summary>
		/// Applies the settings that every texture shares, then stores the texture under the key,
		/// disposing any texture already there. With centerAuto, a 64×32 texture gets center (32,
		/// 16), and that center is also written back into the settings.
		/// </summary>
		private static void LoadTextureGeneral(string key, ITexture texture, ref TextureSettings settings){
			if(settings.centerAuto){
				texture.Center = new Vector2D(texture.Size.X / 2f, texture.Size.Y / 2f);
				settings.centerX = texture.Center.X;
				settings.centerY = texture.Center.Y;
			}
			// Polygon generation is skipped for normal and gloss maps, detected by the texture's
			// name.
			if(settings.generatePoly && !texture.Name.Contains(FILE_POSTFIX_NORMAL) && !texture.Name.Contains(FILE_POSTFIX_GLOSS)){
				texture.Vertices = PhysicsManager.Core.PolygonFromTexture(texture, settings.polyPrecision, settings.polyGenerationAlphaTolerance);
				Log.Write("Polygon with " + texture.Vertices.Length + " vertices generated for texture " + texture.Name);
			}
			if(texture != null){
				UnloadTexture2D(key);
				textureCollection.Add(key, texture);
			}
		}
		
		/// <summary>
		/// Looks up the textures keyed "default". Until this runs the fallbacks are null, so a
		/// missing key returns null and the warning is logged instead of a fallback being assigned.
		/// </summary>
		private static void SetDefaultTextures(){
			ITexture tex = GetTexture("default");
			if (tex != null) {
				defaultTexture = tex;	
			} else {
				Log.Write("Could not find default texture in GraphicsManager.", DebugLevel.Warning);
			}
			IShaderTexture shaderTex = GetShaderTexture("default");
			if (shaderTex != null) {
				defaultShaderTexture = shaderTex;	
			} else {
				Log.Write("Could not find default shader texture in GraphicsManager.", DebugLevel.Warning);
			}
		}
		
		#endregion
	}
	
	/// <summary>
	/// Rectangle that can rotate about its position. The center offsets give the distance from the
	/// unrotated top-left corner to that position. Original sizes and offsets are kept apart from
	/// scaled ones, so changing a scale is not cumulative.
	/// </summary>
	public class OBRect2D : IBoundingShape {
		private float origWidth;
		private float origHeight;
		private float scaledWidth;
		private float scaledHeight;
		private float xScale;
		private float yScale;
		
		private Vector2D origCenter;
		private Vector2D scaledCenter;
		private Vector2D position;
		
		private float angle;
		private float angleSin;
		private float angleCos;
		
		private Vector2D upperLeftCorner;
		private Vector2D upperRightCorner;
		private Vector2D lowerLeftCorner;
		private Vector2D lowerRightCorner;
		
		public Vector2D AABBmin;
		public Vector2D AABBmax;
		
		private float depth;
		
		/// <summary>
		/// Set by every setter that moves the corners; corner getters recompute all four corners
		/// only when it is set.
		/// </summary>
		internal bool cornersNeedUpdate;
		
		public OBRect2D() : this(0, 0, 0, 0, 0, 0, 0, 0){}
		
		/// <summary>
		/// Reused buffer returned by GetCornerArray and overwritten on each call.
		/// </summary>
		private Vector2D[] corners = new Vector2D[4];
		/// <summary>
		/// Constructor of an OBRect2D with an angle.
		/// </summary>
		/// <param name="x">x position of the center of the OBRect2D.</param>
		/// <param name="y">y position of the center of the OBRect2D.</param>
		/// <param name="width">width of the OBRect2D.</param>
		/// <param name="height">height of the OBRect2D.</param>
		/// <param name="centerXOffset">x-offset of the center of the OBRect2D.</param>
		/// <param name="centerYOffset">y-offset of the center of the OBRect2D.</param>
		/// <param name="depth">z-position in the 3D world, i.e. depth value. Not used internally and therefore not updated anywhere.</param>
		/// <param name="degreeAngle">The angle of the OBRect2D in degrees.</param>
		public OBRect2D(float x, float y, float width, float height, float centerXOffset, float centerYOffset, float depth, float degreeAngle){
			position.X = x;
			position.Y = y;
			this.scaledWidth = width;
			this.scaledHeight = height;
			this.origWidth = width;
			this.origHeight = height;
			xScale = 1;
			yScale = 1;
			scaledCenter.X = centerXOffset;
			scaledCenter.Y = centerYOffset;
			origCenter = scaledCenter;
			this.depth = depth;
			
			angle = degreeAngle;
			// Sine and cosine are cached so the corners need no trigonometry when they are
			// recomputed.
			float rad = Matf.ToRadians(degreeAngle);
			angleSin = Matf.Sin(rad);
			angleCos = Matf.Cos(rad);
			cornersNeedUpdate = true;
		}
		
		/// <summary>
		/// Builds an axis-aligned rectangle from bounds, at depth 0.
		/// </summary>
		public OBRect2D(Bounds bounds) : this(new Vector2D(bounds.Left, bounds.Top), new Vector2D(bounds.Right, bounds.Bottom), 0) {}
		
		/// <summary>
		/// The position is the midpoint and the offsets are half the size, so rotation turns about
		/// the middle. Corners (0,0) and (10,4) give position (5,2), size 10×4 and offsets (5,2).
		/// </summary>
		public OBRect2D(Vector2D topLeftCorner, Vector2D lowerRightCorner, float z) {
			float w = lowerRightCorner.X - topLeftCorner.X;
			float h = lowerRightCorner.Y - topLeftCorner.Y;
			
			position = (lowerRightCorner + topLeftCorner) * 0.5f;
			scaledWidth = w;
			scaledHeight = h;
			origWidth = w;
			origHeight = h;
			xScale = 1;
			yScale = 1;
			scaledCenter.X = w * 0.5f;
			scaledCenter.Y = h * 0.5f;
			origCenter = scaledCenter;
			depth = z;
			
			angle = 0;
			float rad = Matf.ToRadians(angle);
			angleSin = Matf.Sin(rad);
			angleCos = Matf.Cos(rad);
			cornersNeedUpdate = true;
		}
		
		public static OBRect2D FromTexture(ITexture texture, Vector3D position, float angle) {
			return new OBRect2D(position.X, position.Y, texture.Size.X, texture.Size.Y, texture.Center.X, texture.Center.Y, position.Z, angle);
		}
		
		public static OBRect2D FromTexture(IShaderTexture texture, Vector3D position, float angle) {
			return FromTexture(texture, position, angle, 1);
		}
		
		public static OBRect2D FromTexture(IShaderTexture texture, Vector3D position, float angle, float scale) {
			// Size and center offset are scaled together, keeping the pivot at the same relative
			// spot. The scaled values become the rectangle's original size, so its XScale and
			// YScale still start at 1.
			return new OBRect2D(position.X, position.Y, texture.Size.X * scale, texture.Size.Y * scale, texture.Texture.Center.X * scale, texture.Texture.Center.Y * scale, position.Z, angle);
		}
		public static OBRect2D FromTexture(IShaderTexture texture, Vector3D position, float angle, Vector2D scale) {
			return new OBRect2D(position.X, position.Y, texture.Size.X * scale.X, texture.Size.Y * scale.Y, texture.Texture.Center.X * scale.X, texture.Texture.Center.Y * scale.Y, position.Z, angle);
		}
		
		/// <summary>
		/// Gets and sets the unscaled width; setting it keeps the current XScale applied to the
		/// scaled width.
		/// </summary>
		public float Width{
			get { return origWidth; }
			set { 
				origWidth = value;
				scaledWidth = origWidth * xScale;
				cornersNeedUpdate = true;
			}
		}
		public float Height{
			get { return origHeight; }
			set { 
				origHeight = value;
				scaledHeight = origHeight * yScale;
				cornersNeedUpdate = true;
			}
		}
		
		public float ScaledWidth {
			get { return scaledWidth; }
		}
		public float ScaledHeight {
			get { return scaledHeight; }
		}
		
		
		/// <summary>
		/// Gets and sets the unscaled offset; the scaled offset used for corners follows from
		/// XScale.
		/// </summary>
		public float CenterXOffset {
			get { return origCenter.X;}
			set { 
				origCenter.X = value;
				scaledCenter.X = origCenter.X * xScale;
				cornersNeedUpdate = true;
			}
		}
		public float CenterYOffset {
			get { return origCenter.Y;}
			set { 
				origCenter.Y = value;
				scaledCenter.Y = origCenter.Y * yScale;
				cornersNeedUpdate = true;
			}
		}

		public Vector2D UpperLeftCorner {
			get {
				if(cornersNeedUpdate){
					UpdateCorners();
				}
				return upperLeftCorner;
			}
		}
		
		public Vector2D UpperRightCorner {
			get {
				if(cornersNeedUpdate){
					UpdateCorners();
				}
				return upperRightCorner;
			}
		}

		public Vector2D LowerLeftCorner {
			get {
				if(cornersNeedUpdate){
					UpdateCorners();	
				}
				return lowerLeftCorner;
			}
		}
		public Vector2D LowerRightCorner {
			get {
				if(cornersNeedUpdate){
					UpdateCorners();
				}
				return lowerRightCorner;
			}
		}
		/// <summary>
		/// Fills the shared buffer like GetCornerArray, but returns a new array the caller may
		/// keep.
		/// </summary>
		public Vector2D[] GetCornerArrayCopy(){
			if(cornersNeedUpdate){
				UpdateCorners();
			}
			corners[0] = upperLeftCorner;
			corners[1] = upperRightCorner;
			corners[2] = lowerRightCorner;
			corners[3] = lowerLeftCorner;
			return new []{upperLeftCorner, upperRightCorner, lowerRightCorner, lowerLeftCorner};
		}
		/// <summary>
		/// Returns the internal array, which the next call overwrites. Order is upper left, upper
		/// right, lower right, lower left.
		/// </summary>
		public Vector2D[] GetCornerArray(){
			if(cornersNeedUpdate){
				UpdateCorners();
			}
			corners[0] = upperLeftCorner;
			corners[1] = upperRightCorner;
			corners[2] = lowerRightCorner;
			corners[3] = lowerLeftCorner;
			return corners;
		}
		/// <summary>
		/// Places the unrotated corners relative to the position and rotates each about the
		/// position. Position (0,0), offsets (5,5) and size 10×10 at angle 0 give (−5,−5), (5,−5),
		/// (−5,5) and (5,5).
		/// </summary>
		private void UpdateCorners() {
			upperLeftCorner = position - scaledCenter;
			RotatePoint(ref upperLeftCorner, ref position);
			
			upperRightCorner.X = position.X - scaledCenter.X + scaledWidth;
			upperRightCorner.Y = position.Y - scaledCenter.Y;				
			RotatePoint(ref upperRightCorner, ref position);
			
			lowerLeftCorner.X = position.X - scaledCenter.X;
			lowerLeftCorner.Y = position.Y - scaledCenter.Y + scaledHeight;
			RotatePoint(ref lowerLeftCorner, ref position);
			
			lowerRightCorner.X = position.X - scaledCenter.X + scaledWidth;
			lowerRightCorner.Y = position.Y - scaledCenter.Y + scaledHeight;
			RotatePoint(ref lowerRightCorner, ref position);
			cornersNeedUpdate = false;
		}
		
		public float XPos {
			get { return position.X; }
			set { 
				position.X = value;
				cornersNeedUpdate = true;
			}
		}
		
		public float YPos {
			get { return position.Y; }
			set { 
				position.Y = value;
				cornersNeedUpdate = true;
			}
		}
		
		/// <summary>
		/// Depth takes no part in corner calculation and does not mark the corners as changed.
		/// </summary>
		public float ZPos {
			get { return depth; }
			set { depth = value; }
		}
		
		/// <summary>
		/// Angle is in degrees.
		/// </summary>
		public float Angle {
			get { return angle;}
			set {
				angle = value;
				float rad = Matf.ToRadians(angle);
				angleSin = Matf.Sin(rad);
				angleCos = Matf.Cos(rad);
				cornersNeedUpdate = true;
			}
		}
		
		/// <summary>
		/// Rescales the width and x offset from the stored originals. Setting 2 and then 3 gives
		/// three times the original width, not six.
		/// </summary>
		public float XScale {
			get { return xScale; }
			set {
				xScale = value;
				scaledWidth = origWidth * value;
				scaledCenter.X = origCenter.X * value;
				cornersNeedUpdate = true;
			}
		}
		
		public float YScale {
			get { return yScale; }
			set {
				yScale = value;
				scaledHeight = origHeight * value;
				scaledCenter.Y = origCenter.Y * value;
				cornersNeedUpdate = true;
			}
		}

		public BoundingShapeType ShapeType {
			get { return BoundingShapeType.OBRect2D; }
		}
		
		public bool CollidesWith(AABCube3D cube){
			return Collision.CollidesWith(this, cube);
		}
		
		public bool CollidesWith(OBRect2D box){
			return Collision.CollidesWith(this, box);
		}
		
		public bool CollidesWith(Sphere3D sphere){
			return Collision.CollidesWith(this, sphere);
		}
		
		public bool CollidesWith(Vector3D point) {
			return Collision.CollidesWith(this, point);
		}
		
		public bool CollidesWith(IBoundingShape shape) {
			return Collision.CollidesWith(this, shape);
		}
		
		public Intersection IsInsideFrustum(FrustumCullerRadar culler) {
			return culler.IsRectFInFrustum(this);
		}
		
		/// <summary>
		/// Combines the 2D position with the stored depth.
		/// </summary>
		public Vector3D Position {
			get { return position.ToVector3D(depth); }
		}
		
		/// <summary>
		/// Area of the scaled rectangle, which rotation does not change.
		/// </summary>
		public float GetArea() {
			return scaledWidth * scaledHeight;
		}
		
		/// <summary>
		/// Draws the outline and both diagonals at the rectangle's depth.
		/// </summary>
		public void DebugRender(ColorF color){
			GraphicsManager.Core.DrawQuadBorder(UpperLeftCorner.ToVector3D(depth), UpperRightCorner.ToVector3D(depth), LowerRightCorner.ToVector3D(depth), LowerLeftCorner.ToVector3D(depth), color);
			GraphicsManager.Core.DrawLine3D(UpperLeftCorner.ToVector3D(depth), LowerRightCorner.ToVector3D(depth), 1, color);
			GraphicsManager.Core.DrawLine3D(LowerLeftCorner.ToVector3D(depth), UpperRightCorner.ToVector3D(depth), 1, color);
		}
		
		public void DebugRenderHighlighted(ColorF color){
			GraphicsManager.Core.DrawQuadBorder(UpperLeftCorner.ToVector3D(depth), UpperRightCorner.ToVector3D(depth), LowerRightCorner.ToVector3D(depth), LowerLeftCorner.ToVector3D(depth), color);
			// The diagonals are drawn with alpha scaled by 0.15, so 1.0 becomes 0.15.
			color.A = color.A * 0.15f;
			GraphicsManager.Core.DrawLine3D(UpperLeftCorner.ToVector3D(depth), LowerRightCorner.ToVector3D(depth), 1, color);
			GraphicsManager.Core.DrawLine3D(LowerLeftCorner.ToVector3D(depth), UpperRightCorner.ToVector3D(depth), 1, color);
		}
		
		public override string ToString() {
			var stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("UpperLeft: ");
			stringBuilder.Append(UpperLeftCorner);
			stringBuilder.Append(" UpperRight: ");
			stringBuilder.Append(UpperRightCorner);
			stringBuilder.Append(" LowerRight: ");
			stringBuilder.Append(LowerRightCorner);
			stringBuilder.Append(" LowerLeft: ");
			stringBuilder.Append(LowerLeftCorner);
			return stringBuilder.ToString();
		}

		/// <summary>
		/// MemberwiseClone copies the corners array by reference, so the copy and the original fill
		/// the same buffer through GetCornerArray.
		/// </summary>
		public OBRect2D GetCopy(){
			return MemberwiseClone() as OBRect2D;
		}

		private void RotatePoint(ref Vector2D point, ref Vector2D origin){
			Vector2D temp;
			// Rotation about the origin. At 90° (cos 0, sin 1), a point offset (5,−5) from the
			// origin moves to offset (5,5).
			temp.X = origin.X + ((point.X-origin.X) * angleCos - (point.Y-origin.Y) * angleSin);
			temp.Y = origin.Y + ((point.Y-origin.Y) * angleCos + (point.X-origin.X) * angleSin);
			point = temp;
		}
	}
}
