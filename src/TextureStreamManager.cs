/*
 * Streams textures on demand. On the update thread, LoadTexture marks a texture referenced and
 * loads its bitmap on a pool task. The GPU upload is handed to the renderer as a pre-render task,
 * and flag updates return through updateTasks. Immediate uploads are queued on updateTasks,
 * drained by Update; others wait in roomEndTasks until LoadTexturesToGPUOnRoomEnd waits for
 * pending bitmap loads and drains them. ResetTextureRefCounts, then fresh LoadTexture calls, then
 * FreeUnUsedStreamedTextures release whatever was not referenced again. The singleton is created
 * lazily under a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TE
{
	public class TextureStreamManager
	{
		private static object _lock = new object();
		private static TextureStreamManager _instance;

		ThreadPoolTaskSynchronizer taskSyncronizer = new ThreadPoolTaskSynchronizer();
		ThreadSafeTaskQueue roomEndTasks = new ThreadSafeTaskQueue();
		ThreadSafeTaskQueue updateTasks = new ThreadSafeTaskQueue();

		List<ITexture> referencedTextures = new List<ITexture>();

		private TextureStreamManager()
		{
		}

		public static TextureStreamManager Instance
		{
			get
			{
				lock (_lock)
				{
					if (_instance == null)
					{
						_instance = new TextureStreamManager();
					}

					return _instance;
				}
			}
		}

		public void Update(float deltaTime)
		{
			if (!PrivateConfig.TextureStreamingEnabled)
			{
				return;
			}

			updateTasks.ExecuteTasks();
		}

		public void LoadTextures(IEnumerable<string> textures, bool uploadImmediately)
		{
			if (!PrivateConfig.TextureStreamingEnabled)
			{
				return;
			}

			foreach (string tex in textures)
			{
				LoadTexture(tex, uploadImmediately);
			}
		}

		public void LoadTexture(string name, bool uploadImmediately)
		{
			// Attempt to find a texture with the given name, and queue its loading to GPU memory
			IShaderTexture normalTex = GraphicsManager.GetShaderTexture(name, true, false);
			// A shader texture takes priority; the plain texture lookup runs only when none is
			// found.
			if (normalTex != null)
			{
				LoadTexture(normalTex, uploadImmediately);
				return;
			}

			ITexture tex = GraphicsManager.GetTexture(name);
			if (tex != null)
			{
				LoadTexture(tex, uploadImmediately);
				return;
			}
		}

		public void LoadTexture(IShaderTexture tex, bool uploadImmediately)
		{
			// We load gloss and normal map always as well, if there were any. 
			LoadTexture(tex.Texture, uploadImmediately);
			// Missing gloss or normal maps arrive as null and are dropped by the null check in the
			// overload below.
			LoadTexture(tex.GlossMap, uploadImmediately);
			LoadTexture(tex.NormalMap, uploadImmediately);
		}

		// uploadImmediately specifies whether or not the texture will be left on the GPU, and by extension if it will be available the next frame or at the end of the room
		public void LoadTexture(ITexture tex, bool uploadImmediately)
		{
			// referencedTextures and the streaming flags are touched without locks, so calls from
			// other threads are rejected.
			if (Thread.CurrentThread != UpdateManager.UpdateThread)
			{
				Log.Write("Trying to call TextureStreamManager.LoadSingleTexture() outside the Update thread.", DebugLevel.Error);
				return;
			}

			if (tex == null)
			{
				return;
			}
			if (tex.IsInAtlas)
			{
				// A texture inside an atlas is redirected to its atlas texture, so the whole atlas
				// is referenced and streamed once.
				tex = tex.ReferencedAtlasTexture;
			}
			// Only textures flagged dontPreload are streamed; any other texture returns here
			// unchanged.
			if (!tex.Settings.dontPreload)
			{
				return;
			}

			// A texture already marked for the GPU in this cycle is never downgraded; a later
			// request with false still keeps it ReferencedGPU.
			if (tex.TextureStreamingState.ReferenceState == TextureStreamingState.ReferenceStateEnum.ReferencedGPU)
			{
				uploadImmediately = true;
			}

			tex.TextureStreamingState.ReferenceState = uploadImmediately ? TextureStreamingState.ReferenceStateEnum.ReferencedGPU : TextureStreamingState.ReferenceStateEnum.ReferencedBitmap;

			if (!referencedTextures.Contains(tex))
			{
				referencedTextures.Add(tex);
			}
			// An already loading texture keeps its queue, so a later immediate request does not
			// move a pending room-end upload forward.
			if (tex.TextureStreamingState.isLoaded || tex.TextureStreamingState.isLoading)
			{
				// If texture is already either loaded or loading the texture is ready to be used by the renderer
				return;
			}
			tex.TextureStreamingState.isLoaded = false;
			tex.TextureStreamingState.isLoading = true;

			#region Debug
			Log.Write("TextureStreamManager uploading " + tex.FileName);
			#endregion

			// Runs on a pool thread; the bitmap load happens there, and only queuing touches the
			// shared queues.
			taskSyncronizer.StartTask((taskData) =>
			{
				tex.LoadBitmap();

				// Immediate uploads continue on the next Update; the others wait for
				// LoadTexturesToGPUOnRoomEnd.
				var taskQueue = uploadImmediately ? updateTasks : roomEndTasks;
				taskQueue.QueueTask(() =>
				{
					if (!referencedTextures.Contains(tex))
					{
						// Texture was freed while its bitmap was loading, so it is not uploaded
						tex.TextureStreamingState.isLoaded = false;
						tex.TextureStreamingState.isLoading = false;
						return;
					}

					// The GPU upload runs on the renderer; the flags return to the update thread
					// through updateTasks, so isLoading stays true until then and blocks repeat
					// loads.
					PreRenderTask preRenderTask = new PreRenderTask(() =>
					{
						tex.LoadToGPU();
						updateTasks.QueueTask(() =>
						{
							tex.TextureStreamingState.isLoaded = true;
							tex.TextureStreamingState.isLoading = false;
						});
					});

					preRenderTask.StrForToString = "UPLOADING " + tex.FileName;
					GraphicsManager.Renderer.AddPreRenderTask(preRenderTask);
				});
			});
		}

		public void LoadTexturesToGPUOnRoomEnd()
		{
			if (!PrivateConfig.TextureStreamingEnabled)
			{
				return;
			}

			if (Thread.CurrentThread != UpdateManager.UpdateThread)
			{
				Log.Write("Trying to call TextureStreamManager.LoadTexturesToGPU() outside the Update thread.", DebugLevel.Error);
				return;
			}

			// Waits until every pending bitmap task has queued its room-end callback before
			// draining them.
			taskSyncronizer.WaitUntilTasksCompleted();

			roomEndTasks.ExecuteTasks();
		}

		public void ResetTextureRefCounts()
		{
			foreach (ITexture tex in referencedTextures)
			{
				// Every tracked texture becomes Free until LoadTexture marks it referenced again
				// before the next sweep.
				tex.TextureStreamingState.ReferenceState = TextureStreamingState.ReferenceStateEnum.Free;
			}
		}

		public void FreeUnUsedStreamedTextures()
		{
			if (!PrivateConfig.TextureStreamingEnabled)
			{
				return;
			}

			// Iterates backwards so RemoveAt does not skip the following entry.
			for (int i = referencedTextures.Count - 1; i > -1; i--)
			{
				ITexture tex = referencedTextures[i];
				// Only settled, loaded, streamed textures are considered; those still loading are
				// left for a later sweep.
				if (!tex.TextureStreamingState.isLoading && tex.TextureStreamingState.isLoaded && tex.Settings.dontPreload)
				{
					// Textures that are Free or ReferencedBitmap lose their GPU copy; a
					// ReferencedBitmap texture keeps its bitmap, so a later upload skips the disk
					// load.
					if (tex.TextureStreamingState.ReferenceState != TextureStreamingState.ReferenceStateEnum.ReferencedGPU)
					{
						PreRenderTask preRenderTask = new PreRenderTask(() =>
						{
							tex.UnloadFromGPU();
							updateTasks.QueueTask(() =>
							{
								tex.TextureStreamingState.isLoaded = false;
								tex.TextureStreamingState.isLoading = false;
							});
						});

						preRenderTask.StrForToString = "FREEING " + tex.FileName;
						GraphicsManager.Renderer.AddPreRenderTask(preRenderTask);
						// Cleared now, so a later LoadTexture starts a fresh load rather than
						// treating the texture as ready.
						tex.TextureStreamingState.isLoaded = false;
					}

					// Free textures also drop their bitmap and tracking; for example, one not
					// re-requested after a reset is unloaded fully.
					if (tex.TextureStreamingState.ReferenceState == TextureStreamingState.ReferenceStateEnum.Free)
					{
						tex.UnloadBitmap();
						referencedTextures.RemoveAt(i);
					}
				}
			}
		}

		public void FreeAllStreamedTextures()
		{
			if (!PrivateConfig.TextureStreamingEnabled)
			{
				return;
			}

			// Queues a GPU unload for every tracked texture regardless of reference state, then
			// forgets them all; bitmaps are not unloaded here.
			foreach (ITexture tex in referencedTextures)
			{
				// Gives each closure its own variable, since older C# compilers share one foreach
				// variable across all iterations.
				var texRef = tex;
				PreRenderTask preRenderTask = new PreRenderTask(() =>
				{
					texRef.UnloadFromGPU();
					updateTasks.QueueTask(() =>
					{
						texRef.TextureStreamingState.isLoaded = false;
						texRef.TextureStreamingState.isLoading = false;
					});
				});
				preRenderTask.StrForToString = "FREEING " + texRef.FileName;
				GraphicsManager.Renderer.AddPreRenderTask(preRenderTask);
			}
			referencedTextures.Clear();

			// Logs streamed textures that still report loaded or hold a GL handle.
			foreach (var kvp in GraphicsManager.TextureList)
			{
				var tex = kvp.Value;
				if (tex.Settings.dontPreload)
				{
					if (tex.TextureStreamingState.isLoaded || tex.GLTextureHandle > 0)
					{
						Log.Write("NOT FREED FOR SOME REASON  " + kvp.Key);
					}
				}
			}
		}
	}
}
