using System;
using System.IO;
using AdvanceMath;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using Boolean = System.Boolean;

namespace TE.OpenGL
{
    public class OpenGLGdi_TextStyle : ITextStyle, IDisposable
    {
        #region const
        //Magic number specifying how much to skew each character depending on the text size being rendered.
        //This magic number has been tweaked to work with the base bitmap font specifications and may need to be adjusted.
        private const float SOME_SCALE_MAGIC_NUMBER = 0.333f;         //font scale

        //Extra percentage to draw the character size after Private Use symbols.
        //If too small then characters appear to be cut off. Too big and they start to run together.
        private const float PRIVATE_USE_SYMBOL_SIZE_EXTRA_PERCENTAGE = 0.2f;

        //Starting index within Unicode Private Use Area
        private const Int32 PRIVATE_USE_RANGE_START_INDEX = 0xE00A;
        #endregion
        #region locals

        //won't seep to make a difference while rendering
        [ThreadStatic]
        private Boolean correction = true;

        //charset
        private static String generalLatin = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~¡¢£¥§©«°·»¿ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÑÒÓÔÕÖØÙÚÛÜßàáâãäåæçèéêëìíîïñòóôõö÷øùúûüÿ€ŠšŒœŸ–—‘’‚‛“”„";
        private static String privateUsePlaystation = "";
        private static String privateUseXbox360 = ""; //A B X Y LB RB LT RT L R BACK START D-PAD-DOWN D-PAD-UP D-PAD-LEFT D-PAD-RIGHT
        private static String charactersNeeded = generalLatin + privateUsePlaystation + privateUseXbox360;
        private static Byte[] glyphIndexTable = new Byte[65536]; //index and array of indices for gliphs
        private Int32 fontSize; 
        private Int32 fontHeight;
        private Int32 fontTextureID;
        private System.Drawing.Font font;
        private Boolean antiAlias = true;
        private GlyphLayout[] glyphLayouts = new GlyphLayout[charactersNeeded.Length];
        private String fullFileName;
        private String key;
        private ITexture textureObj;

        private Int32 textureWidth = 1024;
        private Int32 textureHeight = 2048;
        private Single italicsOffset;

        private Int32 correctL = 9;
        private Int32 correctR = 8;


        #endregion

        /// <summary>
        /// Constructs a new bitmap style font. Fullfilename is without file extensions added
        /// </summary>
        /// <param name="fullFileName">fullFileName without png extensions.</param>        
        public OpenGLGdi_TextStyle(String fullFileName, String key, Single emSize, TextRenderingStyle style, Boolean antiAlias, char[] additionalChars)
        {
            this.fullFileName = fullFileName;
            this.key = key;
            switch (style)
            {
                case TextRenderingStyle.Italic: break;
                case TextRenderingStyle.Bold: break;
                case TextRenderingStyle.BoldItalic: break;
                case TextRenderingStyle.Strikeout: break;
                case TextRenderingStyle.Underline: break;
            }



            this.antiAlias = antiAlias;
            CreateBitmapFont(additionalChars);

            fontHeight--;
            if (fontHeight <= 0)
            {
                fontHeight = 1;
            }

        }
        public string AssetName { get { return key; } }

        /// <summary>
        /// Sets text to reserve more spaces between letters.
        /// </summary>
        /// <param name="on">value <see cref="Boolean"/>. When value is "true", text will be drawn with much more space between letters</param>        
        public void SetCorrection(Boolean on)
        {
            if (on)
            {
                this.correctL = 9;
                this.correctR = 8;
            }
            else
            {
                this.correctL = 0;
                this.correctR = 0;
            }
            this.correction = on;
        }
        /// <summary>
        /// Gets width that font will use too render a specific string
        /// </summary>    
        /// <returns>Width that font will use to render parameter: text</returns>    
        public Single GetWidth(string text)
        {
            int length = 0;
            int textLength = 0;
            if (this.correction)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    Char c = text[i];
                    if (c == '\n')
                    {
                        if (length > textLength)
                        {
                            textLength = length;
                        }
                        length = 0;
                    }
                    length += this.glyphLayouts[glyphIndexTable[c]].width - correctL;
                }
                if (length > textLength)
                {
                    return length * SOME_SCALE_MAGIC_NUMBER;
                }
                return textLength * SOME_SCALE_MAGIC_NUMBER;
            }
            else
            {
                Int32 numb = 10;
                GlyphLayout gl = null;
                for (int i = 0; i < text.Length; i++)
                {
                    Int32 c = text[i];
                    if (c == numb)
                    {
                        if (length > textLength)
                        {
                            textLength = length;
                            length = 0;
                        }
                        else {
                            length = 0;
                        }
                    }
                    else
                    {
                        gl = this.glyphLayouts[glyphIndexTable[c]];
                        if (gl != null)
                            length += gl.width;
                    }
                }
                if (length > textLength)
                {
                    return length * SOME_SCALE_MAGIC_NUMBER;
                }
                return textLength * SOME_SCALE_MAGIC_NUMBER;
            }
        }

        /// <summary>
        /// Gets height that font will use too render a specific string
        /// </summary>    
        /// <returns>Height that font will use to render parameter: text</returns>    
        public Single GetHeight(string text)
        {
            int numLines = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if ('\n' == text[i])
                {
                    numLines++;
                }
            }
            numLines++;
            return this.fontHeight * numLines * SOME_SCALE_MAGIC_NUMBER;
        }

        public Single LineHeight { get { return this.fontHeight * SOME_SCALE_MAGIC_NUMBER; } }

        #region drawString methods
        public void DrawString(string text, Single x, Single y, Single z, ColorF color)
        {
            DrawString(text, x, y, z, color, 1f, 1f, 0f,
                    TextAlignment.Left, 0, text.Length - 1, BlendingMode.Default);
        }

        public void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle)
        {
            DrawString(text, x, y, z, color, scaleX, scaleY, angle,
                                TextAlignment.Left, 0, text.Length - 1, BlendingMode.Default);
        }

        public void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle, BlendingMode blending)
        {
            DrawString(text, x, y, z, color, scaleX, scaleY, angle,
                                TextAlignment.Left, 0, text.Length - 1, blending);
        }

        public void DrawString(string text, float x, float y, float z, ColorF color, float scaleX, float scaleY, float angle, TextAlignment format, BlendingMode blending)
        {
            DrawString(text, x, y, z, color, scaleX, scaleY, angle, format, 0, text.Length - 1, blending);
        }

        public void DrawString(string text, Single x, Single y, Single z, ColorF color, Single scaleX, Single scaleY, Single angle, TextAlignment format)
        {
            DrawString(text, x, y, z, color, scaleX, scaleY, angle, format, 0, text.Length - 1, BlendingMode.Default);
        }

        public void DrawString(string text, Single x, Single y, Single z, ColorF color, Single scaleX, Single scaleY, Single angle, TextAlignment format, Int32 startIndex, Int32 endIndex)
        {
            DrawString(text, x, y, z, color, scaleX, scaleY, angle, format, startIndex, endIndex, BlendingMode.Default);
        }

        public void DrawString(string text, Single x, Single y, Single z, ColorF color, Single scaleX, Single scaleY, Single angle, TextAlignment format, Int32 startIndex, Int32 endIndex, BlendingMode blending)
        {
            italicsOffset = 0;
            scaleX *= SOME_SCALE_MAGIC_NUMBER;
            scaleY *= SOME_SCALE_MAGIC_NUMBER;
            if (text.Length < 1) return;

            GlyphLayout gl = null;
            int character;
            int currentPosX = 0;
            int startPosX = startIndex;
            int dirX = 1;
            int _correctL = this.correctL;
            float currentPosY = 0;

            switch (format)
            {
                case TextAlignment.Right:
                    dirX = -1;
                    _correctL = this.correctR;
                    for (; startPosX < endIndex; startPosX++)
                    {
                        if (text[startPosX] == '\n')
                        {
                            currentPosY += fontHeight;
                        }
                    }
                    break;

                case TextAlignment.Center:
                    //move horizontally to the left
                    for (int i = startIndex; i <= endIndex; i++)
                    {
                        character = (Int32)text[i];
                        //stop after \n
                        if (character == 10)
                        {
                            break;
                        }
                        gl = this.glyphLayouts[glyphIndexTable[character]];
                        currentPosX += gl.width - correctL;
                    }
                    currentPosX /= -2;
                    break;

                default:
                    dirX = 1;
                    _correctL = this.correctL;
                    break;
            }

            OpenTK.Graphics.OpenGL.GL.PushMatrix();//for save and undo changed
            GL_StateMachine.BlendingEnabled = true;
            switch (blending)
            {
                case BlendingMode.Default:
                    GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
                    break;
                case BlendingMode.Additive:
                    GL_StateMachine.SetBlend(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
                    break;
            }
            if (GraphicsManager.RenderingMode == RenderMode.Default)
            {
                GL_StateMachine.Texture2DEnabled = true;

                GL_StateMachine.BindTexture(fontTextureID);
            }
            else {
                GraphicsManager.Renderer.PostFxBlurMaskSetAttributesAndEnableShader(this.textureObj, z, 0, 0);
            }
            OpenTK.Graphics.OpenGL.GL.Translate(x, y, 0);
            OpenTK.Graphics.OpenGL.GL.Scale(scaleX, scaleY, 1.0f);

            if (angle != 0.0f)
                OpenTK.Graphics.OpenGL.GL.Rotate(angle, 0.0f, 0.0f, 1.0f);

            OpenTK.Graphics.OpenGL.GL.Begin(BeginMode.Quads);


            while (startPosX >= startIndex && startPosX <= endIndex)
            {
                character = text[startPosX];

                // Private Use Area (PUA) logic :
                // - all PUA range chars are assumed to be 'extra large' in size - so we'll scale them to prevent adjacent chars from touching
                gl = this.glyphLayouts[glyphIndexTable[character]];

                // Quad size 'percent increase' for PUA characters
                float quadSizeExtraPercentage = (character > PRIVATE_USE_RANGE_START_INDEX) ? PRIVATE_USE_SYMBOL_SIZE_EXTRA_PERCENTAGE : 0f;

                if (gl != null)
                {
                    if (dirX < 0)
                    {
                        currentPosX += (gl.width - _correctL) * dirX;
                    }

                    // \n
                    if (character == 10)
                    {
                        currentPosY += fontHeight * dirX;
                        currentPosX = 0;
                        if (format == TextAlignment.Center)
                        {
                            //move horizontally to the left
                            for (int i = startPosX + 1; i <= endIndex; i++)
                            {
                                character = (Int32)text[i];
                                //stop after \n
                                if (character == 10)
                                {
                                    break;
                                }
                                gl = glyphLayouts[glyphIndexTable[character]];
                                currentPosX += gl.width - correctL;
                            }
                            currentPosX /= -2;
                        }
                    }
                    else if (character == 12)
                    {
                        if (italicsOffset == 0.0f) italicsOffset = 20;
                        else italicsOffset = 0.0f;
                    }
                    else
                    {
                        x = 0;
                        y = 0;

                        // aligned to top
                        DrawQuad(
                            currentPosX + gl.width + x, currentPosY + y, z,
                            currentPosX + x, currentPosY + gl.height + y,
                            gl.storedX + gl.width, gl.storedY,
                            gl.storedX, gl.storedY + gl.height,
                            color, // Color to use
                            quadSizeExtraPercentage
                            );


                        if (dirX > 0)
                        {
                            currentPosX += (gl.width - _correctL) * dirX;
                        }
                    }
                }
                startPosX += dirX;
            }


            OpenTK.Graphics.OpenGL.GL.End();
            OpenTK.Graphics.OpenGL.GL.PopMatrix();

        }
        #endregion




        public static byte[] IntToByteArray(int value)
        {
            byte[] b = new byte[4];
            b[0] = (byte)(value >> 24);
            b[1] = (byte)(value >> 16);
            b[2] = (byte)(value >> 8);
            b[3] = (byte)(value);
            return b;
        }
        public void Dispose()
        {
            GL_StateMachine.BindTexture(0);
            GL.DeleteTexture(fontTextureID);
        }

        #region locals
        /// <summary>
        /// Creates bitmap font from the font texture and its data file.
        /// </summary>
        private void CreateBitmapFont(Char[] customCharsArray)
        {
            try
            {
                String fullFileNamePng = Path.GetDirectoryName(this.fullFileName) + FileHandling.DirectorySeparator + this.key + ".png";
                String fullFileNameIni = Path.GetDirectoryName(this.fullFileName) + FileHandling.DirectorySeparator + this.key + FileHandling.PropertiesPathContains + FileHandling.FileExtensionIni;
                TextureSettings ts = new TextureSettings()
                {
                    centerX = 0,
                    centerY = 0,
                    wrappingMode = TextureWrappingMode.ClampToEdge
                };
                textureObj = new OpenGL_Texture(fullFileNamePng, ref ts);
                this.fontTextureID = textureObj.GLTextureHandle;

                LoadSettingFromDataFile(fullFileNameIni, customCharsArray);

            }
            catch (Exception e)
            {
                Log.Write("Error occured while loading font.", e, DebugLevel.Error);
            }

        }

        /// <summary>
        /// Returns no glyph image.
        /// </summary>
        private Bitmap GetGlyphImage(char ch)
        {

            return null;
        }

        /// <summary>
        /// Reads from the data file that specifies position of each character in the .PNG file
        /// </summary>
        /// <seealso cref="PopulateIndexTable"/>
        /// <seealso cref="GlyphLayout"/>
        private void LoadSettingFromDataFile(string fullFileName, char[] customCharsArray)
        {
            DataFileParser file = new DataFileParser(fullFileName, false, false);
            this.fontHeight = file.GetLineInt();
            String name;
            PopulateIndexTable();
            GlyphLayout gl;
            for (int i = 0; i < this.glyphLayouts.Length; i++)
            {
                name = i.ToString();
                gl = new GlyphLayout()
                {
                    height = file.GetLineInt(),
                    width = file.GetLineInt(),
                    storedX = file.GetLineInt(),
                    storedY = file.GetLineInt()
                };
                this.glyphLayouts[i] = gl;
            }
            file.Close();
        }

        /// <summary>
        /// Populates glyphIndexTable. The index table must contain all chars which are going to be drawn.
        /// </summary>
        private void PopulateIndexTable()
        {
            for (int i = 0; i < charactersNeeded.Length; i++)
            {
                Char c = charactersNeeded[i];
                glyphIndexTable[c] = (Byte)i;
            }
        }

        /// <summary>
        /// Draws a quad at the specified (X, Y) point.
        /// </summary>
        private void DrawQuad(
            Single drawX, Single drawY, Single drawZ, Single drawX2, Single drawY2,
            Single srcX, Single srcY, Single srcX2, Single srcY2, ColorF color, Single quadSizeExtraPercentage)
        {
            Single quadWidth = drawX2 - drawX;
            Single quadThickness = drawY2 - drawY;

            Single texX = srcX / textureWidth;
            Single texY = srcY / textureHeight;

            Single texWidth = srcX2 - srcX;
            Single texHeight = srcY2 - srcY;

            Single texWidthUvSpace = texWidth / textureWidth;
            Single texHeightUvSpace = texHeight / textureHeight;


            Single xExtent = quadSizeExtraPercentage * quadWidth;
            Single yExtent = quadSizeExtraPercentage * quadThickness;

            GL_StateMachine.SetColor4(color.R, color.G, color.B, color.A);
            GL.TexCoord2(texX, texY);
            GL.Vertex3(drawX + italicsOffset - xExtent, drawY - yExtent, drawZ);

            GL.TexCoord2(texX, texY + texHeightUvSpace);
            GL.Vertex3(drawX - xExtent, drawY + quadThickness + yExtent, drawZ);

            GL.TexCoord2(texX + texWidthUvSpace, texY + texHeightUvSpace);
            GL.Vertex3(drawX + quadWidth + xExtent, drawY + quadThickness + yExtent, drawZ);

            GL.TexCoord2(texX + texWidthUvSpace, texY);
            GL.Vertex3(drawX + quadWidth + italicsOffset + xExtent, drawY - yExtent, drawZ);
        }

        #endregion
        #region internal classes
        class GlyphLayout
        {
            public Int32 width;
            public Int32 height;
            public Int32 storedX;
            public Int32 storedY;
        }
        #endregion
    }
}
