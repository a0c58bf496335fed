/*
 * Holds framebuffer-object GL functions in static delegate fields so that callers use one
 * interface. InitEXT fills the fields with the GL.Ext versions, and InitARB fills them with the
 * non-extension GL versions.
 */
namespace TE.SDL2 {
	using OpenTK.Graphics;
    using OpenTK.Graphics.OpenGL;
	

	public static class FBOHelper {
		#region Delegates
		public delegate void BindFramebufferType(FramebufferTarget target, uint framebuffer);
		public delegate FramebufferErrorCode CheckFramebufferStatusType(FramebufferTarget target);
		public delegate void FramebufferTexture2DType(FramebufferTarget target, FramebufferAttachment attachment, TextureTarget textarget, uint texture, int level);
		public delegate void GenFramebuffersType(int n, out uint framebuffers);
		#endregion

		/// <summary>
		/// These fields stay null until InitEXT or InitARB runs, and invoking one of them earlier
		/// throws a NullReferenceException.
		/// </summary>
		public static BindFramebufferType BindFramebuffer;
		public static FramebufferTexture2DType FramebufferTexture2D;
		public static GenFramebuffersType GenFramebuffers;
		public static CheckFramebufferStatusType CheckFramebufferStatus;

		// Use GL EXT Framebuffer object for FBO.
		public static void InitEXT() {
			BindFramebuffer = GL.Ext.BindFramebuffer;
			GenFramebuffers = GL.Ext.GenFramebuffers;
			FramebufferTexture2D = GL.Ext.FramebufferTexture2D;
			CheckFramebufferStatus = GL.Ext.CheckFramebufferStatus;
			Log.Write("Using GL EXT Framebuffer object for FBO.");
		}

		// Use GL ARB Framebuffer object for FBO.
		public static void InitARB() {
			// Overwrites whatever InitEXT assigned; whichever Init runs last decides which set is
			// used.
			BindFramebuffer = GL.BindFramebuffer;
			GenFramebuffers = GL.GenFramebuffers;
			FramebufferTexture2D = GL.FramebufferTexture2D;
			CheckFramebufferStatus = GL.CheckFramebufferStatus;
			Log.Write("Using GL ARB Framebuffer object for FBO.");
		}
	}
}
