/*
 * Mirrors OpenGL fixed-function state in static fields and issues a GL call only when the
 * requested value differs from the cached one, so repeating a setter with the same value costs
 * nothing. The cache stays accurate only while every change to these states goes through this
 * class on the thread that owns the GL context. A GL call made elsewhere leaves the cache stale,
 * and a later set to the cached value is then skipped. The initial field values are taken to be
 * the context's starting state, and several match the OpenGL defaults, such as texturing disabled,
 * a clear depth of 1.0 and all color and depth masks on.
 */
using System;
using OpenTK.Graphics.OpenGL;

namespace TE.OpenGL
{
    public static class GL_StateMachine
    {
        private static bool _texture2DEnabled = false;
        /// <summary>
        /// Handle of the texture this class believes is bound to Texture2D. It is internal, so
        /// other code in the assembly can read or reset it.
        /// </summary>
        internal static int _texture = 0;
        public static bool Texture2DEnabled
        {
            get
            {
                return _texture2DEnabled;
            }
            set
            {
                if (_texture2DEnabled != value)
                {
                    if (value)
                        GL.Enable(EnableCap.Texture2D);
                    else
                        GL.Disable(EnableCap.Texture2D);

                    _texture2DEnabled = value;
                }
            }
        }
        public static void BindTexture(ITexture value)
        {
            // A null texture counts as handle 0, so binding null when nothing is bound does
            // nothing; otherwise it unbinds.
            if ((value == null ? 0 : value.GLTextureHandle) != _texture)
            {
                if (value == null)
                {
                    GL.BindTexture(TextureTarget.Texture2D, 0);
                    _texture = 0;
                }
                else
                {
                    GL.BindTexture(TextureTarget.Texture2D, value.GLTextureHandle);
                    _texture = value.GLTextureHandle;
                }
            }
        }
        /// <summary>
        /// Shares the cache with the ITexture overload, so the two overloads can be mixed.
        /// </summary>
        public static void BindTexture(int value)
        {
            if (value != _texture)
            {
                GL.BindTexture(TextureTarget.Texture2D, value);
                _texture = value;
            }
        }
        private static bool _vertexArrayEnabled = false;
        /// <summary>
        /// Client-state arrays for pointer-based drawing; each flag is toggled with Enable or
        /// DisableClientState only when it changes.
        /// </summary>
        public static bool VertexArray { get { return _vertexArrayEnabled; } set { if (_vertexArrayEnabled != value) { if (value) GL.EnableClientState(ArrayCap.VertexArray); else GL.DisableClientState(ArrayCap.VertexArray); _vertexArrayEnabled = value; } } }
        private static bool _colorArrayEnabled = false;
        public static bool ColorArray { get { return _colorArrayEnabled; } set { if (_colorArrayEnabled != value) { if (value) GL.EnableClientState(ArrayCap.ColorArray); else GL.DisableClientState(ArrayCap.ColorArray); _colorArrayEnabled = value; } } }
        private static bool _texCoordArrayEnabled = false;
        public static bool TexCoordArray { get { return _texCoordArrayEnabled; } set { if (_texCoordArrayEnabled != value) { if (value) GL.EnableClientState(ArrayCap.TextureCoordArray); else GL.DisableClientState(ArrayCap.TextureCoordArray); _texCoordArrayEnabled = value; } } }
        private static bool _normalArrayEnabled = false;
        public static bool NormalArray { get { return _normalArrayEnabled; } set { if (value != _normalArrayEnabled) { if (value) GL.EnableClientState(ArrayCap.NormalArray); else GL.DisableClientState(ArrayCap.NormalArray); _normalArrayEnabled = value; } } }
        private static ColorF _color4;
        /// <summary>
        /// ColorF equality decides whether glColor4 is sent, so setting an equal color again issues
        /// nothing.
        /// </summary>
        public static ColorF Color4 { get { return _color4; } set { if (!_color4.Equals(value)) { GL.Color4(value.R, value.G, value.B, value.A); _color4 = value; } } }
        public static void SetColor4(float r, float g, float b, float a) {
            Color4 = new ColorF(r, g, b, a);
        }
        private static bool _colorMaterial = false;
        public static bool ColorMaterial { get { return _colorMaterial; } set { if (value) GL.Enable(EnableCap.ColorMaterial); else GL.Disable(EnableCap.ColorMaterial); _colorMaterial = value; } }
        private static bool _blendingEnabled = false;
        public static bool BlendingEnabled { get { return _blendingEnabled; } set { if (_blendingEnabled != value) { if (value) GL.Enable(EnableCap.Blend); else GL.Disable(EnableCap.Blend); _blendingEnabled = value; } } }
        private static BlendingFactorSrc _blendSrc;
        private static BlendingFactorDest _blendDest;
        private static BlendingFactorSrc _blendSrcA;
        private static BlendingFactorDest _blendDestA;
        /// <summary>
        /// Sets the same factors for color and alpha through BlendFuncSeparate and shares all four
        /// cached factors with SetBlendSeparate. Example: after SetBlendSeparate(SrcAlpha,
        /// OneMinusSrcAlpha, One, One), a call to SetBlend(SrcAlpha, OneMinusSrcAlpha) still sends
        /// a GL call because the alpha factors differ.
        /// </summary>
        public static void SetBlend(BlendingFactorSrc blendSrc, BlendingFactorDest blendDest) {
            if (_blendSrc != blendSrc || _blendDest != blendDest || _blendSrcA != blendSrc || _blendDestA != blendDest) {
                _blendSrc = blendSrc;
                _blendDest = blendDest;
                _blendSrcA = blendSrc;
                _blendDestA = blendDest;
                // Blending is switched on only when the factors change; a call with unchanged
                // factors leaves BlendingEnabled as it is.
                BlendingEnabled = true;
                GL.BlendFuncSeparate(blendSrc, blendDest, blendSrc, blendDest);
            }
        }

        public static void SetBlendSeparate(BlendingFactorSrc blendSrc, BlendingFactorDest blendDest, BlendingFactorSrc blendSrcA, BlendingFactorDest blendDestA)
        {
            if (_blendSrc != blendSrc || _blendDest != blendDest || _blendSrcA != blendSrcA || _blendDestA != blendDestA)
            {
                _blendSrc = blendSrc;
                _blendDest = blendDest;
                _blendSrcA = blendSrcA;
                _blendDestA = blendDestA;
                BlendingEnabled = true;
                GL.BlendFuncSeparate(blendSrc, blendDest, blendSrcA, blendDestA);
            }
        }
        private static float _lineWidth;
        /// <summary>
        /// Shares _lineWidth with the LineWidth property, so both paths update the same cache.
        /// </summary>
        public static void SetLineWidth(float value) {
            if (value != _lineWidth) {
                GL.LineWidth(value);
                _lineWidth = value;
            }
        }
        public static float LineWidth { get { return _lineWidth; } set { if (value != _lineWidth) { GL.LineWidth(value); _lineWidth = value; } } }
        private static ColorF _clearColor;
        /// <summary>
        /// The clear color, depth and stencil only set the values that later clear calls use.
        /// </summary>
        public static ColorF ClearColor { get { return _clearColor; } set { if (!_clearColor.Equals(value)) { GL.ClearColor(value.R, value.G, value.B, value.A); _clearColor = value; } } }
        private static double _clearDepth = 1.0;
        public static double ClearDepth { get { return _clearDepth; } set { if (value != _clearDepth) { GL.ClearDepth(value); _clearDepth = value; } } }
        private static int _clearStencil = 0;
        public static int ClearStencil { get { return _clearStencil; } set { if (value != _clearStencil) { GL.ClearStencil(value); _clearStencil = value; } } }
        private static bool _depthTestEnabled = false;
        public static bool DepthTestEnabled { get { return _depthTestEnabled; } set { if (value != _depthTestEnabled) { if (value) GL.Enable(EnableCap.DepthTest); else GL.Disable(EnableCap.DepthTest); _depthTestEnabled = value; } } }
        private static DepthFunction _depthFunction;
        public static DepthFunction DepthFunction { get { return _depthFunction; } set { if (value != _depthFunction) { GL.DepthFunc(value); _depthFunction = value; } } }
        private static bool _alphaTestEnabled = false;
        public static bool AlphaTestEnabled { get { return _alphaTestEnabled; } set { if (value != _alphaTestEnabled) { if (value) GL.Enable(EnableCap.AlphaTest); else GL.Disable(EnableCap.AlphaTest); _alphaTestEnabled = value; } } }
        private static AlphaFunction _alphaFunc;
        private static float _alphaTestRef = 0.0f;
        public static void SetAlphaFunction(AlphaFunction func, float threshold) {
            // Function and threshold are both compared exactly, so a threshold that differs even
            // slightly still issues a call.
            if (func != _alphaFunc || threshold != _alphaTestRef) {
                GL.AlphaFunc(func, threshold);
                _alphaFunc = func;
                _alphaTestRef = threshold;
            }
        }
        private static bool _stencilTestEnabled = false;
        public static bool StencilTestEnabled { get { return _stencilTestEnabled; } set { if (value != _stencilTestEnabled) { if (value) GL.Enable(EnableCap.StencilTest); else GL.Disable(EnableCap.StencilTest); _stencilTestEnabled = value; } } }
        private static StencilFunction _stencilFunction;
        /// <summary>
        /// Stencil write mask, kept apart from _stencilFuncMask, which is the comparison mask.
        /// </summary>
        private static uint _stencilMask;
        private static int _stencilFuncRef = 0;
        private static int _stencilFuncMask;
        public static void SetStencilFunction(StencilFunction func, int reference, int mask) {
            // glStencilFunc sends function, reference and mask together, so a change in any one of
            // them resends all three.
            if (func != _stencilFunction || reference != _stencilFuncRef || mask != _stencilFuncMask) {
                GL.StencilFunc(func, reference, mask);
                _stencilFunction = func;
                _stencilFuncRef = reference;
                _stencilFuncMask = mask;
            }
        }
        public static uint StencilMask {
            get {
                return _stencilMask;
            }
            set {
                if (value != _stencilMask) {
                    GL.StencilMask(value);
                    _stencilMask = value;
                }
            }
        }
        private static StencilOp _stencilOperationFail;
        private static StencilOp _stencilOperationZFail;
        private static StencilOp _stencilOperationZPass;
        /// <summary>
        /// The order is stencil-fail, depth-fail, depth-pass, which is the order glStencilOp
        /// expects.
        /// </summary>
        public static void SetStencilOperation(StencilOp fail, StencilOp zFail, StencilOp zPass) {
            if (fail != _stencilOperationFail || zFail != _stencilOperationZFail || zPass != _stencilOperationZPass) {
                _stencilOperationFail = fail;
                _stencilOperationZFail = zFail;
                _stencilOperationZPass = zPass;
                GL.StencilOp(fail, zFail, zPass);
            }
        }
        private static bool _cullFaceEnabled = false;
        public static bool CullFaceEnabled { get { return _cullFaceEnabled; } set { if (value != _cullFaceEnabled) { if (value) GL.Enable(EnableCap.CullFace); else GL.Disable(EnableCap.CullFace); _cullFaceEnabled = value; } } }
        private static CullFaceMode _cullFaceMode;
        public static CullFaceMode CullFaceMode { get { return _cullFaceMode; } set { if (value != _cullFaceMode) { GL.CullFace(value); _cullFaceMode = value; } } }

        private static bool colorMaskR = true, colorMaskG = true, colorMaskB = true, colorMaskA = true;
        /// <summary>
        /// All four channels are compared and sent together in one call.
        /// </summary>
        public static void ColorMask(bool r, bool g, bool b, bool a) {
            if(r != colorMaskR || g != colorMaskG || b != colorMaskB || a != colorMaskA) {
                GL.ColorMask(r, g, b, a);
                colorMaskR = r; colorMaskG = g; colorMaskB = b; colorMaskA = a;
            }
        }
        private static bool depthMaskValue = true;
        /// <summary>
        /// Turning depth writes off does not disable depth testing, which DepthTestEnabled controls
        /// separately.
        /// </summary>
        public static void DepthMask(bool value) {
            if(value != depthMaskValue) {
                GL.DepthMask(value);
                depthMaskValue = value;
            }
        }
        private static bool _scissorTest = false;
        public static bool ScissorTest {
            get { return _scissorTest; }
            set {
                if (value != _scissorTest) {
                    if (value)
                        GL.Enable(EnableCap.ScissorTest);
                    else
                        GL.Disable(EnableCap.ScissorTest);
                    _scissorTest = value;
                }
            }
        }
        private static int _scissorX = 0, _scissorY = 0, _scissorW = 0, _scissorH = 0;
        /// <summary>
        /// The region is in window coordinates with (x, y) at the lower-left corner, as glScissor
        /// defines, and it clips only while ScissorTest is on.
        /// </summary>
        public static void SetScissorRegion(int x, int y, int width, int height) {
            if (x != _scissorX || y != _scissorY || width != _scissorW || height != _scissorH) {
                _scissorX = x;
                _scissorY = y;
                _scissorW = width;
                _scissorH = height;
                GL.Scissor(x, y, width, height);
            }
        }
    }
}
