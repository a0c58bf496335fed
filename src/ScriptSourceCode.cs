/*
 * Holds script text for serialization and compiles it on demand. CompiledScript tries to compile
 * at most once per Text value and caches the result, and assigning Text drops the cache and allows
 * a new attempt. Serialize and DeSerialize swap each CRLF pair with a fixed marker string.
 * Equality and hashing depend on Text only.
 */
using System;

namespace TE
{
    public class ScriptSourceCode : ITrueEngineSerializableDataType, ICloneable
    {
        private ScriptInstance compiledScript;
        public ScriptInstance CompiledScript
        {
            get
            {
                if (compiledScript == null)
                {
                    // Empty text is never compiled. A failed attempt that returns null is not
                    // retried until Text changes, because triedCompile is set in both cases.
                    if (!triedCompile && !string.IsNullOrEmpty(Text))
                    {
                        compiledScript = ScriptInstance.TryCreateScript(Text);
                    }

                    triedCompile = true;
                }
                return compiledScript;
            }
        }
        public const char DYNAMIC_SCRIPT_START_CHAR = '?';
        private const string REAL_NEWLINE = "\r\n";
        private readonly string OUTPUT_NEWLINE = "{" + '\u0007' + "{{}" + '\u001C';

        private bool triedCompile = false;

        private string text;
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                compiledScript = null;
                triedCompile = false;
            }
        }

        public ScriptSourceCode()
        {
            Text = string.Empty;
        }

        public string Serialize()
        {
            // Only CRLF pairs are replaced; a lone LF or CR passes through unchanged.
            string newString = Text.Replace(REAL_NEWLINE, OUTPUT_NEWLINE);
            return newString;
        }

        public object DeSerialize(string s)
        {
            // Returns a new instance and leaves this one unchanged.
            ScriptSourceCode newSourceCode = new ScriptSourceCode() { Text = s.Replace(OUTPUT_NEWLINE, REAL_NEWLINE) };
            return newSourceCode;
        }

        public override bool Equals(object obj)
        {
            ScriptSourceCode obj2 = obj as ScriptSourceCode;
            if(obj2 == null)
            {
                string str = obj as string;
                // A plain string with the same text also compares equal.
                if (str != null)
                {
                    return string.Equals(str, this.Text);
                }

                return false;
            }

            return string.Equals(obj2.Text, this.Text);
        }

        public override int GetHashCode()
        {
            // The setter accepts null, hence the zero hash.
            return Text != null ? Text.GetHashCode() : 0;
        }

        public object Clone()
        {
            return new ScriptSourceCode() { Text = Text };
        }
    }
}
