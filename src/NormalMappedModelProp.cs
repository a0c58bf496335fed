namespace TE {
	/// <summary>
	/// Entity used for normalmapped models.
	/// </summary>
	public class NormalMappedModelProp : Entity {
		private bool isActive = true;


		/// <summary>
		/// Initializes a new instance of the <see cref="NormalMappedModelProp"/> class.
		/// </summary>
		/// <param name="model">IModelRenderBatch.</param>
		public NormalMappedModelProp(IModelRenderBatch model){

			BasicConstructor(model);
            		
			// Always visible and updated
			this.isRenderedAlways = true;
		}
        

		public override void EditorUpdate(float deltaTime, float realDeltatime){
            BoundingShape.XPos = XPosition;
            BoundingShape.YPos = YPosition;
            BoundingShape.ZPos = ZPosition;
            BoundingShape.Angle = ZAngle;
		}

		private void BasicConstructor(IModelRenderBatch model) {
			this.ShaderTextureObj = new ShaderTextureRenderData(model.Settings.ShaderTexture);
			this.ShaderTextureObj.model = model;
			base.NormalmappedDrawList.Add(ShaderTextureObj);
		}

	}
}
