using System.Collections.Generic;

namespace TE
{
	/// <summary>
	/// The linked programs behind BatchLinkedShader: a key names a vertex and a fragment shader of
	/// ShaderManager with that same key, linked once and shared by every batch shader of the key.
	/// </summary>
	public static class BatchLinkedShaderManager
	{
		private static Dictionary<string, ILinkedShader> linkedShaders = new Dictionary<string, ILinkedShader>();

		/// <summary>
		/// Called once ShaderManager has loaded its files: drops programs linked from earlier
		/// shaders, so each key is linked again from the loaded ones when next asked for.
		/// </summary>
		internal static void LoadAssets()
		{
			foreach (ILinkedShader shader in linkedShaders.Values)
			{
				shader.Dispose();
			}
			linkedShaders.Clear();
		}

		public static ILinkedShader GetLinkedShader(string key)
		{
			ILinkedShader shader;
			if (!linkedShaders.TryGetValue(key, out shader))
			{
				shader = ShaderManager.Core.CreateLinkedShader(ShaderManager.GetVertShader(key), ShaderManager.GetFragShader(key));
				if (shader != null)
				{
					linkedShaders.Add(key, shader);
				}
			}
			return shader;
		}
	}
}
