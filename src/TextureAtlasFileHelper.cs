using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using ValraVel.ImageManipulation.Psd;

using System.Drawing.Imaging;

namespace TE
{
    public static class TextureAtlasFileHelper
    {
        #region consts and statics

        private static readonly Dictionary<string, string> psdLayerIdentifiers = new Dictionary<string, string>()
        {
            {"d", ""},
            {"n", STR_POSTFIX_NORMAL},
            {"g", STR_POSTFIX_GLOSS}
        };

        /// <summary>
        /// Added after directory
        /// </summary>
        public const string STR_DIRECTORY_APPENDIX_ATLAS = "#atlas";

        /// <summary>
        /// Added after directory
        /// </summary>
        public const string STR_DIRECTORY_APPENDIX_PREPROCESS = "#preprocess";

        /// <summary>
        /// Added after filename, before file extension
        /// </summary>
        public const string STR_POSTFIX_NORMAL = "#normal";

        /// <summary>
        /// Added after filename, before file extension
        /// </summary>
        public const string STR_POSTFIX_GLOSS = "#gloss";

        /// <summary>
        /// Added at the beginning of file that is excluded
        /// </summary>
        public const string STR_EXCLUDED = "#excluded#";

        /// <summary>
        /// Loaded as a single file (most cases only for diffuse file)
        /// </summary>
        public const string STR_ATLAS_NOT_EXCLUDED = "#excluded##atlas#";

        /// <summary>
        /// Loaded as a preprocessed single image with 'preprocess' interface.
        /// </summary>
        public const string STR_PREPROCESS_NOT_EXCLUDED = "#excluded##preprocess#";
        private static readonly string[] acceptedExtensions = { ".png", ".bmp", ".jpg" };
        #endregion

        #region accepter handlers

        public static bool IsFileExtensionAccepted(string extension)
        {
            for (int i = acceptedExtensions.Length, x = 0; x < i; x++)
            {
                string ext = acceptedExtensions[x];
                if (ext.Equals(extension)) return true;
            }
            return false;
        }

        public static bool IsFileAccepted(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            if (Directory.Exists(fileName) == false && IsFileExtensionAccepted(extension) == false) { return false; }


            if (fileName.Contains(STR_ATLAS_NOT_EXCLUDED)
                && fileName.LastIndexOf(STR_EXCLUDED) == fileName.IndexOf(STR_ATLAS_NOT_EXCLUDED)
                && fileName.IndexOf(STR_EXCLUDED) == fileName.LastIndexOf(STR_ATLAS_NOT_EXCLUDED))
            {
                return true;
            }
            else if (fileName.Contains(STR_PREPROCESS_NOT_EXCLUDED)
                && fileName.LastIndexOf(STR_EXCLUDED) == fileName.IndexOf(STR_PREPROCESS_NOT_EXCLUDED)
                && fileName.IndexOf(STR_EXCLUDED) == fileName.LastIndexOf(STR_PREPROCESS_NOT_EXCLUDED)) //psd and bmps are not atlases
            {
                return true;
            }

            return false;
        }

        public static bool IsAtlasFolder(string path)
        {
            return path.Contains(STR_ATLAS_NOT_EXCLUDED);
        }

        public static bool IsPreprocessFolder(string path)
        {
            return path.Contains(STR_PREPROCESS_NOT_EXCLUDED);
        }

        #endregion

        #region stripping

        /// <summary>
        /// Strips the extension from full or relative filename(includes path etc)
        /// </summary>
        /// <param name="fileName">fullname string to strip extension</param>
        /// <returns>stripped string</returns>
        public static string StripExtension(string fileName)
        {
            return Path.ChangeExtension(fileName, null).Replace(STR_POSTFIX_NORMAL, "").Replace(STR_POSTFIX_GLOSS, "");
        }

        /// <summary>
        /// Strips off the STR_ATLAS_NOT_EXCLUDED part from string
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string StripAtlasExcludedString(string path)
        {
            bool strip = true;

            while (strip)
            {
                //removes substring if found
                int position = path.IndexOf(STR_ATLAS_NOT_EXCLUDED);


                if (position > -1)
                {
                    path = path.Remove(position, STR_ATLAS_NOT_EXCLUDED.Length);
                }
                else
                {
                    strip = false; //no STR_ATLAS_NOT_EXCLUDED part found, stop
                }
            }
            return path;
        }

        public static string StripPreprocessExcludedString(string path)
        {
            bool strip = true;

            while (strip)
            {
                //removes substring if found
                int position = path.IndexOf(STR_PREPROCESS_NOT_EXCLUDED);


                if (position > -1)
                {
                    path = path.Remove(position, STR_PREPROCESS_NOT_EXCLUDED.Length);
                }
                else
                {
                    strip = false; //no STR_PREPROCESS_NOT_EXCLUDED part found, stop
                }
            }
            return path;
        }

        /// <summary>
        /// Return filename without excluded part when it exists, and leaves out the extension part.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string StripExcludedAndExtension(string path)
        {
            if (path.Length < 1)
            {
                return null; //nothing in path;
            }
            string returnPath = Path.GetFileNameWithoutExtension(path);

            int excludedLen = STR_EXCLUDED.Length;
            if (returnPath.Length > excludedLen && returnPath.Substring(0, excludedLen).Equals(STR_EXCLUDED))
            {
                returnPath = returnPath.Substring(excludedLen);
            }
            return returnPath;

        }
        #endregion

        #region psd loading

        /// <summary>
        /// PSD importing spesific method, it processes given PSD file and collects probable diffuse/normalmap/glossmap layers to
        /// dictionary.
        /// </summary>
        /// <param name="psdFile">PSD file which is going to be processed.</param>
        /// <returns>Found layers as PsdLayers in dictionary. Type of the dictionary is (string,PsdLayer) where string is pretty much
        /// the healthy layer file name.</returns>
        public static Dictionary<string, PsdLayer> ProcessPsd(string psdFile)
        {
            Dictionary<string, PsdLayer> eligableLayers = new Dictionary<string, PsdLayer>();
            PsdFileImport psd = new PsdFileImport(psdFile);

            string imageLayerType;

            foreach (PsdLayer layer in psd.Layers)
            {
                bool isEligable = psdLayerIdentifiers.TryGetValue(layer.Name, out imageLayerType);
                string newLayerName = Path.GetFileNameWithoutExtension(psdFile);

                if (isEligable)
                {
                    string r = "";

                    if (newLayerName.Length > STR_EXCLUDED.Length && newLayerName.Substring(0, STR_EXCLUDED.Length).Equals(STR_EXCLUDED))
                    {
                        r = newLayerName.Substring(STR_EXCLUDED.Length);
                    }
                    else
                    {
                        r = newLayerName;
                    }


                    r += imageLayerType;
                    if (!eligableLayers.ContainsKey(r)) eligableLayers.Add(r, layer);
                }
            }
            if (eligableLayers.Count == 0)
            {
                return null;
            }
            else
            {
                return eligableLayers;
            }
        }
        #endregion
    }



}
