/*
 * Keeps named parameter values for one linked shader, which is looked up by key, and uploads them
 * every time the shader is enabled. SetParameter gives each new name a numeric id, registers that
 * id with the shader, then stores the value. Enable switches the shader on and sends each stored
 * value through the typed overload that matches its runtime type. Subclasses supply Update.
 */
namespace TE {
	using System.Collections.Generic;
	using AdvanceMath;

	public abstract class BatchLinkedShader {
		/// <summary>
		/// Next id to give out. It counts up from 0 and goes back to 0 after 99, so the 101st
		/// distinct name gets id 0.
		/// </summary>
		private int currentParameterId = 0;

		private ILinkedShader shader;
		private Dictionary <string, ParameterReference> parameterValues = new Dictionary <string, ParameterReference>();
		
		public abstract void Update(float deltatime);
		
		
		public BatchLinkedShader(string key) {
			shader = BatchLinkedShaderManager.GetLinkedShader(key);
		}
	
		public void SetParameter(string name, object value) {
			ParameterReference val;
			// For a new name TryGetValue leaves val null, which triggers registration; a known
			// name only has its value replaced.
			parameterValues.TryGetValue(name, out val);
			if (val == null) {
				shader.StoreParameterHandle((uint)currentParameterId, name);
				
				val = new ParameterReference(currentParameterId);
				parameterValues.Add(name, val);
				currentParameterId++;
				if (currentParameterId >= 100)
					currentParameterId = 0;
			}
			
			val.Value = value;
		}
		
		internal void Enable() {
			if (shader != null) {
				shader.Enable();
				
				
				foreach (var kvp in parameterValues) {
					ParameterReference val = kvp.Value;
					
					int parameterId = val.ParameterId;
					object parameterValue = val.Value;
					
					// Only float, Vector2D, Vector3D, Vector4D and ITexture values are uploaded;
					// values of other types are stored but never sent.
					var type = parameterValue.GetType();
					if (type == typeof(float)) {
						shader.SetParameter(parameterId, (float)parameterValue);
					} else if (type == typeof(Vector2D)) {
						Vector2D v = (Vector2D)parameterValue;
						shader.SetParameter(parameterId, ref v);
					} else if (type == typeof(Vector3D)) {
						Vector3D v = (Vector3D)parameterValue;
						shader.SetParameter(parameterId, ref v);
					} else if (type == typeof(Vector4D)) {
						Vector4D v = (Vector4D)parameterValue;
						shader.SetParameter(parameterId, ref v);
					}
					
					var tex = parameterValue as ITexture;
					if (tex != null) {
						shader.SetParameter(parameterId, tex);
					}
				}
				
			}
		}
		
		internal void Disable() {
			if (shader != null) {
				shader.Disable();
			}
		}

		private class ParameterReference {
			public readonly int ParameterId;
			public object Value;

			public ParameterReference(int parameterId) {
				ParameterId = parameterId;
			}
		}

	}
}
