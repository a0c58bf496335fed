/*
 * An entity that owns one model render batch built from serialized vertex data and a texture name.
 * Init creates the batch and queues a pre-render task. In that task OnUploadMesh bakes the stored
 * vertices, and OnMeshUploaded then wraps the batch's shader texture and adds it to the
 * normal-mapped draw list. Remove clears that list and queues disposal of the batch. The internal
 * constructor instead copies vertices and shader data from an existing batch. The nested vertex
 * data type serializes the raw vertex structs as Base64.
 */
namespace TE {
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using AdvanceMath;

	[Editable("ModelRenderBatchEntity")]
	[Obfuscation(Feature = "properties renaming")]
	public class ModelRenderBatchEntity : Entity, IInitializable {
		private IModelRenderBatch model;


		/// <summary>
		/// Initializes a new instance of the <see cref="ModelRenderBatchEntity"/> class.
		/// </summary>
		public ModelRenderBatchEntity() {
			DontSerializeUnlessEmbeddedToOtherEntity = true;
			isUpdatedAlways = true;
			isRenderedAlways = true;
		}
		
		internal ModelRenderBatchEntity(IModelRenderBatch generateFrom, bool manageEntity) : base(manageEntity) {
			// ToArray copies the source list, so later edits to generateFrom's vertices do not
			// reach this entity.
			Vertices = new ModelRenderBatchEntityVerticeData() {
				vertices = (generateFrom.Vertices == null ? null : generateFrom.Vertices.ToArray())
			};
			// Only the texture name is kept; Init uses it later to look the shader texture up
			// again.
			this.Texture = generateFrom.Settings.ShaderTexture.Texture.Name;
			
			DontSerializeUnlessEmbeddedToOtherEntity = true;

			// This path sets ShaderTextureObj directly and does not add it to the draw list.
			ShaderTextureObj = new ShaderTextureRenderData(generateFrom.Settings.ShaderTexture);
			ShaderTextureObj.model = generateFrom;
			

			isUpdatedAlways = true;
			isRenderedAlways = true;
		}

		[Editable("Texture")]
		public string Texture {get;set;}


		[Editable("Vertices")]
		public ModelRenderBatchEntityVerticeData Vertices { get; set; }

		
		/// <summary>
		/// Method for updating the model render batch entity.
		/// </summary>
		/// <param name="deltaTime">Game time since the last update.</param>
		/// <param name="realDeltaTime">Real time since the last update.</param>
		public override void Update(float deltaTime, float realDeltaTime) {
			// If this entity is being edited in the editor, immediately remove itself.
			if (Globals.editingInEditor) {
				// Checking IsRemoved keeps Remove from running twice while the editor is active.
				if (!IsRemoved) {
					this.Remove();
				}
			}
		}
		
		/// <summary>
		/// Method that is called when this entity is removed from the game entity list.
		/// </summary>
		public override void Remove() {
			PreRenderTask task;
			NormalmappedDrawList.Clear();
			if (model != null) {
				// Disposal is deferred to the renderer's pre-render stage. The task has no first
				// action, only the delete step.
				task = new PreRenderTask(null, () => DeleteMesh(model));
				GraphicsManager.Renderer.AddPreRenderTask(task);
			}
			base.Remove();
		}

		private void OnUploadMesh(IModelRenderBatch model) {
			// Bakes as non-dynamic (false) from the deserialized vertex array, not from the
			// batch's own list.
			model.Bake(false, Vertices.vertices);
		}
		private void OnMeshUploaded(IModelRenderBatch model) {

			if (ShaderTextureObj != null) {
				// Warns when ShaderTextureObj was already set, for example by the internal
				// constructor; it is replaced in any case.
				Log.Write("ModelRenderBatchEntity.OnMeshUploaded() should not be called after setting ShaderTextureObj", DebugLevel.Warning);
			}

			ShaderTextureObj = new ShaderTextureRenderData(model.Settings.ShaderTexture);
			ShaderTextureObj.model = model;
			base.NormalmappedDrawList.Add(ShaderTextureObj);
		}


		
		private void DeleteMesh(IModelRenderBatch model) {
			model.Dispose();
		}
		
		public void Init(GameControllerBase gameControllerThatInitializes) {
			model = GraphicsManager.Core.CreateModelRenderBatch();
			model.Settings = new ModelRenderBatchSettings() {
				ShaderTexture = GraphicsManager.GetShaderTexture(Texture),
			};
			
			// Pairs the bake step with the step that registers the shader data for drawing.
			PreRenderTask task = new PreRenderTask(() => OnUploadMesh(model), () => OnMeshUploaded(model));
			GraphicsManager.Renderer.AddPreRenderTask(task);
		}



		public class ModelRenderBatchEntityVerticeData : ITrueEngineSerializableDataType {
			public VertexPositionTexcoordNormalScale[] vertices;
			
			public unsafe string Serialize() {
				if (vertices == null) {
					// A null array serializes to null, and DeSerialize turns null back into a null
					// array.
					return null;
				}
				
				// The byte buffer holds the vertex structs exactly as laid out in memory, copied
				// byte by byte through a pinned pointer.
				byte[] arrByte = new byte[vertices.Length * sizeof(VertexPositionTexcoordNormalScale)];

				fixed (VertexPositionTexcoordNormalScale* vPtr = vertices) {
					byte* bPtr = (byte*)vPtr;
					for (int i = 0; i < arrByte.Length; i++) {
						arrByte[i] = *bPtr;
						bPtr++;
					}
				}
				string ret = Convert.ToBase64String(arrByte, Base64FormattingOptions.None);
				return ret;
			}
			
			public unsafe object DeSerialize(string s) {
				VertexPositionTexcoordNormalScale[] verts;
				if (s == null) {
					verts = null;
				} else {
					var decodeArr = Convert.FromBase64String(s);
					// Integer division drops any trailing partial struct. A decoded length of 2.5
					// struct sizes yields 2 vertices.
					verts = new VertexPositionTexcoordNormalScale[decodeArr.Length / sizeof(VertexPositionTexcoordNormalScale)];

					fixed (byte* bPtr = decodeArr) {
						var vPtr = (VertexPositionTexcoordNormalScale*)bPtr;
						for (int i = 0; i < verts.Length; i++) {
							verts[i] = *vPtr;
							vPtr++;
						}
					}
				}

				ModelRenderBatchEntityVerticeData ret = new ModelRenderBatchEntityVerticeData() {
					vertices = verts
				};

				return ret;
			}

		}


	}


}
