/*
 * Wraps one linked GLSL program built from a vertex and a fragment shader, and sets its uniform
 * values by slot index. A caller first maps a slot to a uniform location with
 * StoreParameterHandle; the SetParameter overloads then look the location up by that slot and do
 * nothing when it is negative. Float, color and 2D/3D vector uniforms are cached per slot and
 * uploaded only when the value differs, while the Vector4D and four-float overloads upload every
 * time. Sampler uniforms get a texture unit on first use that they keep afterwards. Enable and
 * Disable switch the current GL program, and Dispose deletes it.
 */
using System;
using System.Collections.Generic;
using OpenTK.Graphics.OpenGL;
using AdvanceMath;

namespace TE.OpenGL
{
	public class OpenGL_GLSL_LinkedShader : ILinkedShader
	{
		/// <summary>
		/// Size of every per-slot array below, so a slot index must lie in 0..99 or the array
		/// access throws.
		/// </summary>
		private const int MAX_PARAMETER_COUNT = 100;
		private bool isInitialized = false;
		private int programHandle;
		private string name;
		internal int vertShader;
		internal int fragShader;
		/// <summary>
		/// Maps a sampler's uniform location to the texture unit it was given; created lazily by
		/// the texture overloads of SetParameter.
		/// </summary>
		private Dictionary<int, int> allocatedTextureUnits;
		/// <summary>
		/// Next free texture unit; it only grows, so each distinct sampler location gets its own
		/// unit.
		/// </summary>
		private int nextAllocatedTextureUnit = 0;

		public string Metadata;

		private bool compiledSuccesfully = true;
		private int lastSetParameterId = -1;
		/// <summary>
		/// Uniform location per slot; -1 means unset or not found, which turns SetParameter for
		/// that slot into a no-op.
		/// </summary>
		private int[] parameterHandles = new int[MAX_PARAMETER_COUNT];
		private int[] bindedTextures = new int[MAX_PARAMETER_COUNT];
		private float[] bindedFloats = new float[MAX_PARAMETER_COUNT];
		private Vector2D[] bindedVectors2D = new Vector2D[MAX_PARAMETER_COUNT];
		private Vector3D[] bindedVectors3D = new Vector3D[MAX_PARAMETER_COUNT];
		private ColorF[] bindedColors = new ColorF[MAX_PARAMETER_COUNT];

		internal OpenGL_GLSL_LinkedShader(OpenGL_GLSL_VertexShader vertShader, OpenGL_GLSL_FragmentShader fragShader)
			: this(vertShader, fragShader, null)
		{
		}

		internal OpenGL_GLSL_LinkedShader(OpenGL_GLSL_VertexShader vertShader, OpenGL_GLSL_FragmentShader fragShader, string metadata)
		{
			programHandle = GL.CreateProgram();

			this.vertShader = vertShader.ShaderHandle;
			this.fragShader = fragShader.ShaderHandle;

			GL.AttachShader(programHandle, this.vertShader);
			GL.AttachShader(programHandle, this.fragShader);

			GL.LinkProgram(programHandle);
			// The random suffix keeps names distinct when the same shader pair is linked more than
			// once; the name is used in log messages and ToString.
			name = vertShader.Name + " - " + fragShader.Name
				+ " - " + Matf.Random.Next();
			Metadata = metadata;

			// Every slot starts at -1 so that setting a slot never stored with
			// StoreParameterHandle is skipped rather than writing to location 0.
			for (int i = 0; i < MAX_PARAMETER_COUNT; i++)
			{
				parameterHandles[i] = -1;
			}

			int linkingStatus;
			GL.GetProgram(programHandle, ProgramParameter.LinkStatus, out linkingStatus);
			string error = GL.GetProgramInfoLog(programHandle);

			// A failed link is only logged as a warning and flagged; the object is still built and
			// usable as a handle.
			if (linkingStatus < 1)
			{
				Log.Write("Error linking shader '" + name + "':\n" + error, DebugLevel.Warning);
				compiledSuccesfully = false;
			}
		}

		public bool HasParameter(string parameter)
		{
			int handle = GL.GetUniformLocation(programHandle, parameter);
			return (handle >= 0);
		}

		public void StoreParameterHandle(uint index, string parameter)
		{
			int handle = OpenTK.Graphics.OpenGL.GL.GetUniformLocation(programHandle, parameter);
			// A missing uniform stores a negative location, so later sets for this slot are
			// silently skipped after this one warning.
			parameterHandles[index] = handle;

			if (handle < 0)
			{
				Log.Write("Shader " + name + " doesn't have parameter " + parameter + ".", DebugLevel.Warning);
			}

			ShaderManager.Core.CheckForErrors(name, "StoreParameterHandle " + index);
			lastSetParameterId = (int)index;
		}

		public void SetParameter(int index, ITexture texture)
		{
			int handle = parameterHandles[index];
			if (handle < 0)
			{
				return;
			}

			if (allocatedTextureUnits == null)
			{
				allocatedTextureUnits = new Dictionary<int, int>();
			}

			int textureUnit;
			// Units are assigned in first-use order and reused on later calls: if location 3 is
			// seen first it gets unit 0, then location 7 gets unit 1, and setting location 3 again
			// keeps unit 0.
			bool b = allocatedTextureUnits.TryGetValue(handle, out textureUnit);
			if (!b)
			{
				textureUnit = nextAllocatedTextureUnit;
				nextAllocatedTextureUnit++;
				allocatedTextureUnits.Add(handle, textureUnit);
			}

			GL_StateMachine.Texture2DEnabled = true;
			// The sampler uniform holds the unit number, and the texture is bound on that unit, so
			// both must use the same textureUnit.
			GL.Uniform1(handle, textureUnit);
			TextureUnit target = (TextureUnit)(textureUnit + 0x84c0);
			GL.ActiveTexture(target);
			GL.BindTexture(TextureTarget.Texture2D, texture.GLTextureHandle);
			GL_StateMachine._texture = texture.GLTextureHandle;
			// Unit 0 is made active again so later texture binds outside the shader affect the
			// default unit.
			GL.ActiveTexture(TextureUnit.Texture0);
		}

		public void SetParameter(int index, ITextureDepth texture)
		{
			int handle = parameterHandles[index];
			if (handle < 0)
			{
				return;
			}

			int textureHandle = texture.GLTextureHandle;

			if (allocatedTextureUnits == null)
			{
				allocatedTextureUnits = new Dictionary<int, int>();
			}

			int textureUnit;
			bool b = allocatedTextureUnits.TryGetValue(handle, out textureUnit);
			if (!b)
			{
				textureUnit = nextAllocatedTextureUnit;
				nextAllocatedTextureUnit++;
				allocatedTextureUnits.Add(handle, textureUnit);
			}

			GL_StateMachine.Texture2DEnabled = true;
			GL.Uniform1(handle, textureUnit);
			TextureUnit target = (TextureUnit)(textureUnit + 0x84c0);
			GL.ActiveTexture(target);
			GL_StateMachine.BindTexture(textureHandle);
			GL.ActiveTexture(TextureUnit.Texture0);
		}

		public void SetParameter(int index, int texture)
		{
			int handle = parameterHandles[index];
			if (handle < 0)
			{
				return;
			}

			if (allocatedTextureUnits == null)
			{
				allocatedTextureUnits = new Dictionary<int, int>();
			}

			int textureUnit;
			bool b = allocatedTextureUnits.TryGetValue(handle, out textureUnit);
			if (!b)
			{
				textureUnit = nextAllocatedTextureUnit;
				nextAllocatedTextureUnit++;
				allocatedTextureUnits.Add(handle, textureUnit);
			}

			GL.Uniform1(handle, textureUnit);
			TextureUnit target = (TextureUnit)(textureUnit + 0x84c0);
			GL.ActiveTexture(target);
			GL.BindTexture(TextureTarget.Texture2D, texture);
			GL_StateMachine._texture = texture;
			GL.ActiveTexture(TextureUnit.Texture0);
		}

		public void SetParameter(int index, ref ColorF color)
		{
			int handle = parameterHandles[index];
			if (handle < 0)
			{
				return;
			}

			// Skips the GL call when the cached color for this slot already matches.
			if (!bindedColors[index].Equals(color))
			{
				GL.Uniform4(handle, color.R, color.G, color.B, color.A);
				bindedColors[index] = color;
			}
		}

		public void SetParameter(int index, float value)
		{
			int handle = parameterHandles[index];
			if (handle < 0)
			{
				return;
			}

			if (bindedFloats[index] != value)
			{
				GL.Uniform1(handle, value);
				bindedFloats[index] = value;
			}
		}

		public void SetParameter(int index, ref Vector2D value)
		{
			int handle = parameterHandles[index];
			if (handle < 0)
			{
				return;
			}

			if (bindedVectors2D[index] != value)
			{
				GL.Uniform2(handle, value.X, value.Y);
				bindedVectors2D[index] = value;
			}
		}

		public void SetParameter(int index, float x, float y)
		{
			int handle = parameterHandles[index];
			if (handle < 0)
			{
				return;
			}

			// Packs the components so the same per-slot cache as the Vector2D overload applies.
			Vector2D v = new Vector2D(x, y);
			if (bindedVectors2D[index] != v)
			{
				GL.Uniform2(handle, x, y);
				bindedVectors2D[index] = v;
			}
		}

		public void SetParameter(int index, ref Vector3D value)
		{
			int handle = parameterHandles[index];
			if (handle < 0)
			{
				return;
			}

			if (bindedVectors3D[index] != value)
			{
				GL.Uniform3(handle, value.X, value.Y, value.Z);
				bindedVectors3D[index] = value;
			}
		}

		public void SetParameter(int index, float x, float y, float z)
		{
			int handle = parameterHandles[index];
			if (handle < 0)
			{
				return;
			}

			Vector3D v = new Vector3D(x, y, z);
			if (bindedVectors3D[index] != v)
			{
				GL.Uniform3(handle, x, y, z);
				bindedVectors3D[index] = v;
			}
		}

		public void SetParameter(int index, ref Vector4D value)
		{
			int handle = parameterHandles[index];
			if (handle < 0)
			{
				return;
			}

			// Unlike the smaller vectors, four-component values are not cached and are uploaded on
			// every call.
			GL.Uniform4(handle, value.X, value.Y, value.Z, value.W);
		}

		public void SetParameter(int index, float x, float y, float z, float w)
		{
			int handle = parameterHandles[index];
			if (handle < 0)
			{
				return;
			}

			GL.Uniform4(handle, x, y, z, w);
		}

		public void Dispose()
		{
			// Deletes only a live program; resetting the handle to 0 makes a second Dispose skip
			// the delete. The attached shaders are not deleted here.
			if (programHandle != 0)
			{
				GL.DeleteProgram(programHandle);
			}

			programHandle = 0;
			GC.SuppressFinalize(this);
		}

		public override string ToString()
		{
			return name;
		}

		public void Enable()
		{
			GL.UseProgram(programHandle);
		}

		public void Disable()
		{
			GL.UseProgram(0);
			// Leaves unit 0 active, matching the state the texture overloads restore.
			GL.ActiveTexture(TextureUnit.Texture0);
		}
	}
}
