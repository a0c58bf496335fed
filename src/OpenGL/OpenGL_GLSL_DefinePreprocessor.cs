/*
 * Resolves #ifdef/#endif blocks in shader source. A block is kept when the name after #ifdef is in
 * the defines list and dropped otherwise. Kept blocks are preprocessed again recursively, so
 * nested #ifdefs are resolved the same way. Lines are matched after all spaces are removed. Any
 * other line is copied through with AppendLine, so line endings in the output follow the platform
 * newline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TK = OpenTK;

namespace TE.OpenGL
{
  /// <summary>
  /// This class handles #ifdef and #endif preprocessor statements in shader source code
  /// </summary>
  internal class OpenGL_GLSL_DefinePreprocessor
  {
    private const string STR_DEFINE = "#define";
    private const string STR_IFDEF = "#ifdef";
    private const string STR_ENDIF = "#endif";
    public static string Preprocess(string sourceCode, List<string> defines)
    {
      StringReader reader = new StringReader(sourceCode);
      string line;
      string lineWithoutWhitespaces = "";
      StringBuilder resultingString = new StringBuilder(sourceCode.Length);
      while ((line = reader.ReadLine()) != null)
      {
        lineWithoutWhitespaces = line.Replace(" ", "");
        // A line must have something after "#ifdef" to open a block; a bare "#ifdef" is copied
        // through. With spaces removed, "#ifdef USE_FOG" yields the name "USE_FOG". Tabs are not
        // removed.
        if (lineWithoutWhitespaces.Length > STR_IFDEF.Length && lineWithoutWhitespaces.StartsWith(STR_IFDEF, StringComparison.InvariantCulture))
        {
          string statement = lineWithoutWhitespaces.Substring(STR_IFDEF.Length);
          string lineWithoutWhitespaces2;
          int depth = 0;
          StringBuilder block = new StringBuilder();
          if (!defines.Contains(statement))
          {
            // depth counts inner #ifdefs, so only the #endif that matches the outer one ends the
            // skip. The post-decrement compares the old value, so the first #endif seen at depth 0
            // breaks. Every line up to it is dropped.
            while ((line = reader.ReadLine()) != null)
            {
              lineWithoutWhitespaces2 = line.Replace(" ", "");
              if (lineWithoutWhitespaces2.StartsWith(STR_IFDEF))
                depth++;
              else if (lineWithoutWhitespaces2.StartsWith(STR_ENDIF) && depth-- == 0)
                break;
            }
            continue;
          }
          else
          {
            // The kept body is collected without its closing #endif. Inner directives stay in the
            // block for the recursive call to resolve.
            while ((line = reader.ReadLine()) != null)
            {
              lineWithoutWhitespaces2 = line.Replace(" ", "");
              if (lineWithoutWhitespaces2.StartsWith(STR_IFDEF))
                depth++;
              else if (lineWithoutWhitespaces2.StartsWith(STR_ENDIF) && depth-- == 0)
                break;
              block.AppendLine(line);
            }
            resultingString.Append(Preprocess(block.ToString(), defines));
          }
        }
        else
        {
          resultingString.AppendLine(line);
        }
      }
      return resultingString.ToString();
    }
  }
}
